using UnityEngine;
using UnityEngine.UI;

public class FpsMeasure : MonoBehaviour {
   
    int frameCount;
    float nextTime;
    public Text fps_txt;

    // Use this for initialization
    void Start () {
        nextTime = Time.time + 1;
    }
   
    // Update is called once per frame
    void Update () {
        frameCount++;
        // Advancing nextTime by one second keeps the sampling windows aligned to whole seconds, so
        // a slow frame does not shift later windows.
        if (Time.time >= nextTime) {
            Resolution res = Screen.currentResolution;//here you can detect what's your current rate
            // Shows, for example, 1920x1080@60 and 58fps.
            fps_txt.text = Screen.width + "x" + Screen.height + "@"+ res.refreshRate +"\n" + frameCount + "fps";
            frameCount = 0;
            nextTime++;
        }

    }
}

/*
 * Shows a share guide overlay in an additively loaded scene with a sliding arrow. Awake stores the
 * instance so dismiss can reach it from outside; a screen tap or dismiss fades it out and unloads
 * the scene.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class EveryplayShareGuideSceneController : MonoBehaviour
{
    static EveryplayShareGuideSceneController _instance;


    public CanvasGroup canvasGroup;
    public GameObject arrow;
    public Button screen_btn;


    public static void show()
    {
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("everyplayShareGuide", UnityEngine.SceneManagement.LoadSceneMode.Additive);
    }


    public static void dismiss()
    {
        // This is null until the scene's Awake runs, so an early dismiss does nothing.
        if (_instance != null)
        {
            _instance.hide();
        }
    }


    public static EveryplayShareGuideSceneController Instance
    {
        get { return _instance; }
    }


    void Awake()
    {
        _instance = this;
    }


    void Start()
    {
        screen_btn.onClick.AddListener(onScreenButtonTap);

        // Default Restart loops make the arrow slide and jump back, a thousand times.
        arrow.transform.DOLocalMoveX(-450.0f, 0.5f).SetLoops(1000);


        gameObject.SetActive(true);

        canvasGroup.alpha = 0.0f;
        canvasGroup.DOFade(1.0f, 0.5f);
    }


    public void hide()
    {
        canvasGroup.DOFade(0.0f, 0.33f).OnComplete(() =>
        {
            UnityEngine.SceneManagement.SceneManager.UnloadScene("everyplayShareGuide");
        });
    }


    void onScreenButtonTap()
    {
        hide();
    }
}

/*
 * Plays a transition built from the images and a rotating container. close() activates the object,
 * grows each image's fill to 0.5 and turns the container to 180 degrees. open() shrinks the fills
 * to 0, turns the container back to 0 and then deactivates the object. Both return their DOTween
 * sequence, so callers can wait on it or chain onto it.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// ExecuteInEditMode makes Start run in the editor too.
/// </summary>
[ExecuteInEditMode]
public class TransitionCanvas : MonoBehaviour {
public Image[] images;
public GameObject container;

void Start()
{
    container.transform.localRotation = Quaternion.Euler(0, 0, 179);
    foreach (var image in images) {
        image.fillAmount = 0.5f;
    }
    gameObject.SetActive(true);
}


    public Sequence open() {
        var ease = Ease.OutSine;
        const float duration = 0.5f;
        Sequence result = DOTween.Sequence ();
        foreach (var image in images) {
            result.Join(image.DOFillAmount(0f, duration).SetEase(ease));
        }
        result.Join(container.transform.DOLocalRotate(new Vector3(0f, 0f, 0f), duration).SetEase(ease));
        // Appended after the joined tweens, so deactivation waits until they all finish.
        result.AppendCallback (() => {this.gameObject.SetActive(false);} );
        return result;
    }

    public Sequence close() {
        gameObject.SetActive(true);
        var ease = Ease.OutSine;
        const float duration = 0.5f;
        Sequence result = DOTween.Sequence ();
        foreach (var image in images) {
            result.Join(image.DOFillAmount(0.5f, duration).SetEase(ease));
        }
        result.Join(container.transform.DOLocalRotate(new Vector3(0f, 0f, 180f), duration).SetEase(ease));
        return result;
    }

	
}

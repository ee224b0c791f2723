/*
 * Shows a modal dialog in an additively loaded scene. show stores the title, body and up to two
 * button actions in statics, which Start applies to the UI once the scene loads. Start fades and
 * scales the window in and drops the header or cancel button when it has no content. A tap
 * disables the buttons, fades out and runs the chosen action, and the scene unloads when the fade
 * ends.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pairs a button label with an optional callback; a null callback makes the button only close the
/// dialog.
/// </summary>
public class DialogAction
{
    public string title;
    public Action action;

    public DialogAction(string _title, Action _action = null)
    {
        title = _title;
        action = _action;
    }
}


public class DialogSceneController : MonoBehaviour
{
    static string title_str;
    static string body_str;
    static DialogAction positiveAction;
    static DialogAction negativeAction;


    public GameObject window;
    public CanvasGroup canvasGroup;
    public Text header_txt;
    public Text body_txt;
    public Button positive_btn;
    public Button negative_btn;
    public Text positiveButtonLabel_txt;
    public Text negativeButtonLabel_txt;


    public static void show(string title, string body, DialogAction _positiveAction, DialogAction _negativeAction = null)
    {
        title_str = title;
        body_str = body;
        positiveAction = _positiveAction;
        negativeAction = _negativeAction;
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("dialog", UnityEngine.SceneManagement.LoadSceneMode.Additive);
    }


    /// <summary>
    /// Takes keys, resolves them through LocalizedString, then behaves as show.
    /// </summary>
    public static void showWithLocalize(string titleKey, string bodyKey, DialogAction _positiveAction, DialogAction _negativeAction = null)
    {
        show(LocalizedString.getString(titleKey), LocalizedString.getString(bodyKey), _positiveAction, _negativeAction);
    }


    void Start()
    {
        positive_btn.onClick.AddListener(onOKButtonTap);
        negative_btn.onClick.AddListener(onCancelButtonTap);

        canvasGroup.alpha = 0.0f;
        canvasGroup.DOFade(1.0f, 0.25f);

        window.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        window.transform.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.25f);

        if (string.IsNullOrEmpty(title_str))
        {
            Destroy(header_txt.gameObject);
        }
        else
        {
            header_txt.text = title_str;
        }

        body_txt.text = body_str;

        if (positiveAction != null)
        {
            // With no positive action, the button keeps the label set in the scene and a tap only
            // closes.
            positiveButtonLabel_txt.text = positiveAction.title;
        }

        // After Destroy takes effect, negative_btn compares equal to null under Unity's equality,
        // which close relies on.
        if (negativeAction == null)
        {
            Destroy(negative_btn.gameObject);
        }
        else
        {
            negativeButtonLabel_txt.text = negativeAction.title;
        }
    }


    void onOKButtonTap()
    {
        close();

        // The action runs right after the fade-out starts, not after the unload.
        if (positiveAction != null && positiveAction.action != null) positiveAction.action();
    }


    void onCancelButtonTap()
    {
        close();

        if (negativeAction.action != null) negativeAction.action();
    }


    void close()
    {
        // A second tap during the fade-out would run the action and the unload again.
        positive_btn.interactable = false;
        if (negative_btn != null) negative_btn.interactable = false;
        window.transform.DOScale(new Vector3(0.8f, 0.8f, 0.8f), 0.25f);
        canvasGroup.DOFade(0.0f, 0.25f).OnComplete(() =>
        {
            UnityEngine.SceneManagement.SceneManager.UnloadScene("dialog");
        });
    }

}

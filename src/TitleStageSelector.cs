/*
 * Shows stage buttons in pages of nine, animating them in and highlighting the last selected
 * stage. Start subscribes to every button and the page arrows, then derives the opening page from
 * Main.lastSelectedStageId before the first updatePage. updatePage assigns stage ids to the
 * containers and rebuilds a scale-in sequence. A stage tap records the selection only when the
 * button has a model or the build is a develop build, but always forwards the stage id.
 */
using UnityEngine;
using UnityEngine.UI;
using Zalnerio;
using DG.Tweening;

public class TitleStageSelector : MonoBehaviour {
    /// <summary>
    /// Raised with the tapped button's stage id on every tap.
    /// </summary>
    public IntEvent onClickStage_evt = new IntEvent();

    public TitleStageButtonContainer[] buttonContainers;
    public int page;

    public Button nextPage_btn;
    public Button prevPage_btn;
    public Text comingSoon_txt;
    private Sequence buttonAppear_seq;

    // Use this for initialization
    void Start () {
        for(int i = 0; i < buttonContainers.Length; i++) {
            var container = buttonContainers[i];
            var tsButton = container.button;
            tsButton.onClickEvent.AddListener(onStageButtonTap);
        }

        nextPage_btn.onClick.AddListener(onNextPageButtonTap);
        prevPage_btn.onClick.AddListener(onPrevPageButtonTap);

        // Maps a stage id to its zero-based page, e.g. stage 10 gives ceil(10/9) - 1 = 1.
        page = Mathf.CeilToInt(Main.lastSelectedStageId / 9f) - 1;
        updatePage();
    }
	
    public void updateFriendBadges() {
        for (int i = 0; i < buttonContainers.Length; i++) {
            var container = buttonContainers[i];
            var tsButton = container.button;
            tsButton.updateFriendBadge();
        }
    }

    private void onNextPageButtonTap() {
        page++;
        updatePage();
    }

    private void onPrevPageButtonTap() {
        page--;
        updatePage();
    }
    private void updatePage() {
        if (buttonAppear_seq != null) {
            // Stops the previous appear sequence before a new one starts, so two scale tweens
            // never drive the same button.
            buttonAppear_seq.Kill(false);
        }
        comingSoon_txt.gameObject.SetActive(false);
        buttonAppear_seq = DOTween.Sequence();
        for (int i = 0; i < buttonContainers.Length; i++) {
            var container = buttonContainers[i];
            container.gameObject.SetActive(true);
            var tsButton = container.button;
            // Container index plus nine per page, e.g. index 0 on page 1 is stage 10.
            int stageId = i + 1 + page * 9;
            tsButton.updateView(stageId);
            // Scale starts at zero so the joined tween grows each button into view.
            tsButton.transform.localScale = new Vector3();
            Vector3 scale;
            if (stageId == Main.lastSelectedStageId) {
                scale = new Vector3(1.5f, 1.5f, 1.5f);
                tsButton.setSelected(true);
            }
            else {
                scale = new Vector3(1f, 1f, 1f);
                tsButton.setSelected(false);
            }
            buttonAppear_seq.Join(
                tsButton.transform.DOScale(scale, 0.25f)
                    .SetEase(Ease.OutBack)
                    .SetDelay(0.05f)
            );
        }
        buttonAppear_seq.OnComplete(() => {

        });

        nextPage_btn.gameObject.SetActive(false);
        prevPage_btn.gameObject.SetActive(false);

        if (page > 0) {
            prevPage_btn.gameObject.SetActive(true);
        }

        // The arrows limit paging to pages 0 through 3.
        if (page < 3) {
            nextPage_btn.gameObject.SetActive(true);
        }
    }

    private void scaleUpCube(int stageId) {
        // Maps the id back to its slot on the page, e.g. stage 12 gives (11 % 9) = 2, the third
        // container.
        var i = (stageId - 1) % 9;
        for(int ii = 0; ii < buttonContainers.Length; ii++) {
            var container = buttonContainers[ii];
            var tsButton = container.button;
            if (ii == i) {
                tsButton.transform.DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.25f)
                    .SetEase(Ease.OutBack);
                tsButton.setSelected(true);
            }
            else {
                tsButton.transform.DOScale(new Vector3(1f, 1f, 1f), 0.25f)
                    .SetEase(Ease.OutBack);
                tsButton.setSelected(false);
            }
        }
    }

    private void onStageButtonTap(TitleStageButton sender) {
        if(sender.model != null
            || Utils.checkDevelopBuild()) {
            Main.lastSelectedStageId = sender.getStageId();
            scaleUpCube(Main.lastSelectedStageId);
        }

        // Invoked even when the selection above was not recorded.
        this.onClickStage_evt.Invoke(sender.getStageId());
    }
}

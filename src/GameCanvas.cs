/*
 * Drives the in-game overlay: a stage 1 tutorial caption tied to the player's brick position, and
 * a marker that pops at each tap. The caption hides on a miss or a stage clear. A tutorial entry
 * equal to string.Empty hides the caption, any other non-null entry shows that text, and null
 * changes nothing. A tap restarts a tween that grows and fades the marker, tinted by whether the
 * tap was near a beat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zalnerio;
using DG.Tweening;

public class GameCanvas : MonoBehaviour
{
    public GameController gameController;
    
    public Slider progress_slider;
    public Text progress_txt;
    public RawImage tapPosition_img;
    public Image tutorial_img;
    public Text tutorial_txt;

    private Sequence tapPosition_seq;
    private List<string> _tutorialScenario;
    
    private void Start()
    {
        gameController.player.onCurrentBrickChanged.AddListener(onPlayerBrickChanged);
        gameController.onMiss.AddListener(onMiss);
        gameController.onStageClear_evt.AddListener(onStageClear);

        // On stage 1, all non-empty tutorial lines are joined into one string for FontPreloader;
        // Aggregate needs at least one non-empty line.
        if (GameController.stageId == 1)
        {
            // preload text data for first tutorial.
            var text = createTutorialScenario().
                Where(obj => !string.IsNullOrEmpty(obj)).
                Aggregate((a, b) => a + b);
            FontPreloader.Instance.preload(tutorial_txt, text);
        }
    }

    private void onMiss()
    {
        tutorial_img.gameObject.SetActive(false);
    }

    private void onStageClear()
    {
        tutorial_img.gameObject.SetActive(false);
    }

    private List<string> createTutorialScenario()
    {
        // Each list index is matched against the brick position passed to onPlayerBrickChanged, so
        // the order and counts of the entries below set where each caption appears.
        var scenario = new List<string>();

        // 1
        scenario.addEmpty(5);
        scenario.Add(LocalizedString.getString("TUTORIAL_JUMP_HOLE"));
        scenario.addEmpty(5);

        // 6
        scenario.Add(string.Empty);

        // 7
        scenario.addEmpty(3);
        scenario.Add(LocalizedString.getString("TUTORIAL_NICE"));
        scenario.addEmpty(4);
        scenario.Add(LocalizedString.getString("TUTORIAL_JUMP_AGAIN"));
        scenario.addEmpty(5);

        // 20
        scenario.Add(string.Empty);
        scenario.addEmpty(5);

        // 26
        scenario.Add(LocalizedString.getString("TUTORIAL_OK"));
        scenario.addEmpty(5);
        scenario.Add(LocalizedString.getString("TUTORIAL_CLIMB"));
        scenario.addEmpty(6);

        // 39
        scenario.Add(string.Empty);
        scenario.addEmpty(5);

        // 45
        scenario.Add(LocalizedString.getString("TUTORIAL_GREAT"));
        scenario.addEmpty(5);
        
        // 51
        scenario.Add(LocalizedString.getString("TUTORIAL_ARROW1"));
        scenario.addEmpty(8);
        scenario.Add(LocalizedString.getString("TUTORIAL_ARROW2"));
        scenario.addEmpty(8);
        scenario.Add(string.Empty);

        // 70
        scenario.addEmpty(3);
        scenario.Add(LocalizedString.getString("TUTORIAL_STAIRS"));
        scenario.addEmpty(7);

        // 81
        scenario.Add(string.Empty);
        scenario.addEmpty(5);

        // 87
        scenario.Add(LocalizedString.getString("TUTORIAL_DOWN"));
        scenario.addEmpty(7);

        // 99
        scenario.Add(string.Empty);
        scenario.addEmpty(5);

        // 105
        scenario.Add(LocalizedString.getString("TUTORIAL_THATS_ALL"));
        scenario.addEmpty(7);
        // TUTORIAL_FINISH is used as a format string whose {0} is filled with the localized STEPS
        // text.
        scenario.Add(string.Format(LocalizedString.getString("TUTORIAL_FINISH"), LocalizedString.getString("STEPS")));

        return scenario;
    }

    private void onPlayerBrickChanged(int pos)
    {
        // Captions appear only on stage 1, and only while that stage has not been cleared.
        if (GameController.stageId != 1) return;
        if (gameController.stageModel.isCleared) return;

        // The scenario is built on the first brick change and kept, so the localized lookups
        // happen once.
        if (_tutorialScenario == null)
        {
            _tutorialScenario = createTutorialScenario();
        }

        // Past the end of the scenario the caption keeps whatever state it was last given.
        if (pos >= _tutorialScenario.Count) return;

        var text = _tutorialScenario[pos];

        if (text == null) return;

        // An empty entry hides the caption; any other text shows the caption with that text.
        if (text == string.Empty)
        {
            tutorial_img.gameObject.SetActive(false);
        }
        else
        {
            tutorial_img.gameObject.SetActive(true);
            tutorial_txt.text = text;
        }
    }

    public void onTap()
    {
        // Taps are ignored while the music controller's object is inactive.
        if (!gameController.musicController.gameObject.activeSelf) return;

        // Kills the previous marker animation so a quick second tap starts again from the fresh
        // scale and alpha set below.
        tapPosition_seq.Kill();

        tapPosition_img.transform.position = Input.mousePosition;
        tapPosition_img.transform.localScale = new Vector3(0.2f, 0.2f);
        tapPosition_img.setAlpha(0.66f);

        Color color;
        // A tap within the 0.3 tolerance of a beat gets hue 360; other taps get hue 200.
        if (gameController.musicController.checkIfNearBeat(0.3f))
        {
            color = Utils.createColorFromHSB(360, 100, 100);
        }
        else
        {
            color = Utils.createColorFromHSB(200, 100, 100);
        }

        tapPosition_img.material.SetColor("_TintColor", color);

        // Both tweens are joined so they run together for 0.33 s: scale goes from 0.2 to 0.66 with
        // OutExpo while alpha fades from 0.66 to 0.
        tapPosition_seq = DOTween.Sequence();
        tapPosition_seq.Join(
            tapPosition_img.transform.DOScale(0.66f, 0.33f).
                SetEase(Ease.OutExpo)
        );

        tapPosition_seq.Join(
            tapPosition_img.DOFade(0, 0.33f).
                SetEase(Ease.InCirc)
        );
    }
}

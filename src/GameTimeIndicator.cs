/*
 * Shows the elapsed time and the medal that time would earn, only on stages already cleared. After
 * onGameStarted, Update measures wall-clock time since gameStartedAt, refreshes the label, and
 * asks TimeAttackIndex for the medal, animating the icon only when the medal changes. During a
 * perfect challenge, GOLD is shown as PLATINA and the challenge label pulses every two beats.
 * Reaching SILVER ends the challenge. A failed challenge shows, in seconds, how early or late the
 * tap was. A miss or a clear hides the whole indicator.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zalnerio;

public class GameTimeIndicator : MonoBehaviour
{
    public GameController gameController;
    public Text time1_txt;
    public Text time2_txt;
    public Image medal_iv;
    public Text perfectChallenge_txt;
    public SpriteHolder sprites;

    private RectTransform rectTransform;
    /// <summary>
    /// Starting at GOLD means a first medal of GOLD causes no animation, while any other first
    /// medal does.
    /// </summary>
    private Medal lastFrameMedal = Medal.GOLD;
    private bool gameStarted;
    private int lastFrameSec = -1;
    private Medal currentMedal;
    private Tween labelTween;
    public AudioSource audioSource;

    void Start()
    {
        rectTransform = transform as RectTransform;

        if (!gameController.stageModel.isCleared)
        {
            gameObject.SetActive(false);
            return;
        }

        gameController.onGameStarted.AddListener(onGameStarted);
        gameController.onMiss.AddListener(onGameFinished);
        gameController.onStageClear_evt.AddListener(onGameFinished);
        gameController.musicController.onBeatChangedEvent.AddListener(onBeatChanged);
        gameController.onPerfectChallengeFailed.AddListener(onChallengeFailed);

        perfectChallenge_txt.gameObject.SetActive(false);

        if (gameController.inPerfectChallenge)
        {
            perfectChallenge_txt.gameObject.SetActive(true);
            updateMedalImage(Medal.PLATINA);
            currentMedal = Medal.PLATINA;
            lastFrameMedal = Medal.PLATINA;
        }

        updateTimeLabel(0, 0, 0);
    }

    void onGameStarted()
    {
        gameStarted = true;
    }

    void onGameFinished()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        // Skips frames while the game is paused, i.e. timeScale at or near 0.
        if (Time.timeScale <= 0.01) return;
        if (!gameStarted) return;

        var ts = System.DateTime.Now - gameController.gameStartedAt;
        updateTimeLabel(ts.Minutes, ts.Seconds, ts.Milliseconds);

        currentMedal = TimeAttackIndex.checkMedal(gameController.stageModel.stageId, ts);

        // パーフェクトチャレンジ中は GOLD になっても PLATINA 扱い
        if (currentMedal == Medal.GOLD && gameController.inPerfectChallenge)
        {
            currentMedal = Medal.PLATINA;
        }

        if (currentMedal != lastFrameMedal)
        {
            updateMedalImage(currentMedal);
        }

        lastFrameMedal = currentMedal;
    }

    void updateMedalImage(Medal medal)
    {
        if (medal == Medal.NONE)
        {
            // NONE slides the panel to x = -60 and shrinks the icon to nothing instead of swapping
            // sprites.
            rectTransform.DOAnchorPosX(-60, 0.25f);
            medal_iv.rectTransform.DOScale(new Vector3(0, 0), 0.25f);
        }
        else
        {
            medal_iv.sprite = sprites.getSpriteForMedal(medal);
            medal_iv.rectTransform.DOPunchScale(new Vector3(0.3f, 0.3f, 0), 0.5f);

            // Dropping to SILVER ends the perfect challenge: the flag is cleared, the sound plays
            // and the label fades.
            if (medal == Medal.SILVER && gameController.inPerfectChallenge)
            {
                gameController.inPerfectChallenge = false;
                audioSource.Play();
                perfectChallenge_txt.DOFade(0, 0.25f);
            }
        }
    }

    void updateTimeLabel(int m, int s, int ms)
    {
        if (s != lastFrameSec)
        {
            // The minutes and seconds part is rebuilt only when the second changes, e.g. "01:07.".
            // The hundredths part below changes every frame: 45 ms gives "045", then "04".
            time1_txt.text = m.ToString("D2") + ":" + s.ToString("D2") + ".";
        }

        time2_txt.text = ms.ToString("D3").Substring(0, 2);

        lastFrameSec = s;
    }

    void onChallengeFailed()
    {
        audioSource.Play();
        // The beat pulse is completed first so it does not keep changing the alpha that is set to
        // 1 here.
        labelTween.Complete();
        perfectChallenge_txt.setAlpha(1);

        var gap = calcBeatGap();
        // A negative gap means early, so the sign is flipped to show a positive number in
        // TIMING_EARLY.
        if (gap < 0)
        {
            gap *= -1;
            perfectChallenge_txt.text = string.Format(
                LocalizedString.getString("TIMING_EARLY"), gap
            );
        }
        else
        {
            perfectChallenge_txt.text = string.Format(
                LocalizedString.getString("TIMING_LATE"), gap
            );
        }

        var seq = DOTween.Sequence();
        // Shakes sideways by up to 50 units, 30 times, with no randomness, holds for 1.5 s, then
        // fades out.
        seq.Append(perfectChallenge_txt.transform.DOShakePosition(0.66f, new Vector3(50, 0, 0), 30, 0));
        seq.AppendInterval(1.5f);
        seq.Append(perfectChallenge_txt.DOFade(0, 0.25f));
    }

    void onBeatChanged()
    {
        if (!gameController.inPerfectChallenge) return;

        // On every even beat the label jumps back to full alpha and fades to 0.25 over two beats.
        if (gameController.musicController.beatCount % 2 == 0)
        {
            var duration = gameController.musicController.getDurationOf1BeatInSeconds() * 2;

            if (labelTween != null)
                labelTween.Complete();

            perfectChallenge_txt.setAlpha(1);
            labelTween = perfectChallenge_txt.DOFade(0.25f, duration).
                SetEase(Ease.InSine);
        }
    }

    // 実際の楽曲位置とタイミングボタンがぴったり合っているときに 0 を返し、
    // それより早いと -、それより遅いと + が返る
    float calcBeatGap()
    {
        var beatGap = 0f;

        var pos = gameController.musicController.getCurrentPositionAtBeat();
        // Positions past half a beat count as early for the next beat. For example, with a 0.5 s
        // beat, 0.8 gives -0.2 beats, which is -0.1 s, while 0.3 gives +0.15 s.
        if (pos > 0.5f)
        {
            beatGap = pos - 1;
        }
        else
        {
            beatGap = pos;
        }

        return beatGap * gameController.musicController.getDurationOf1BeatInSeconds();
    }
}

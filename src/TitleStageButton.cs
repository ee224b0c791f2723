using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TitleStageButton : MonoBehaviour {
	public Button button;
	public Text stageId_txt;
	public Text progress_txt;
	public Image medal_iv;
	public GameObject lock_img;
	public GameObject selected_img;
	public GameObject friendBadge;
	public Text friendCount_txt;
	public SpriteHolder sprites;

	public readonly TitleStageButtonEvent onClickEvent = new TitleStageButtonEvent();

	int stageId;
	StageModel _model;

	/// <summary>
	/// Null while the stage is locked.
	/// </summary>
	public StageModel model {
		get { return _model; }
	}

	void Awake () {
		button.onClick.AddListener (() => onClickEvent.Invoke (this));
	}

	public int getStageId () {
		return stageId;
	}

	public void updateView (int stageId) {
		this.stageId = stageId;
		_model = Main.db.findStageById (stageId);
		stageId_txt.text = stageId.ToString ();
		lock_img.SetActive (_model == null);
		progress_txt.gameObject.SetActive (_model != null);
		medal_iv.gameObject.SetActive (_model != null && _model.achievedMedal != Medal.NONE);
		if (_model != null) {
			progress_txt.text = _model.getProgressString ();
			medal_iv.sprite = sprites.getSpriteForMedal (_model.achievedMedal);
		}
		updateFriendBadge ();
	}

	public void setSelected (bool selected) {
		selected_img.SetActive (selected);
	}

	/// <summary>
	/// Counts the Facebook friends who have reached this stage; hidden when there are none.
	/// </summary>
	public void updateFriendBadge () {
		int count = 0;
		if (FacebookUtils.friendUsers != null) {
			count = FacebookUtils.friendUsers.Count (user => user.reachedStage == stageId);
		}
		friendBadge.SetActive (count > 0);
		friendCount_txt.text = count.ToString ();
	}
}

/// <summary>
/// A concrete subclass, so that the event can be shown and serialized in the Inspector.
/// </summary>
public class TitleStageButtonEvent : UnityEvent<TitleStageButton> {}

/*
 * Holds one stage's saved progress: whether it is open, cleared, its retry count, brick position
 * and line, and its best medal. Instances live in Main.db's stage list.
 */
using UnityEngine;

[System.Serializable]
public class StageModel {
	public bool isOpened = false;
	public int stageId = 0;
	public float progress = 0;
	public bool isCleared = false;
	public int retryCount = 0;
	public int progressBrickPosition = 0;
	public int progressBrickLine = 0;
	public Medal achievedMedal = Medal.NONE;

	/// <summary>
	/// Returns the existing record when the id is already present. Otherwise it creates an opened
	/// record, adds it, and saves the database straight away.
	/// </summary>
	static public StageModel openStage(int stageId) {
		StageModel found = Main.db.findStageById (stageId);
		if (found != null) {
			Debug.Log ("既にStage#" + stageId + "は存在します");
			return found;
		}
		Debug.Log ("Stage#" + stageId + "をopenします");
		var stageModel = new StageModel(); 
		stageModel.stageId = stageId;
		stageModel.isOpened = true;
		Main.db.addStage (stageModel);
		Main.db.save ();
		return stageModel;
	}

	public string getProgressString() {
		if (isCleared) {
			return "100%";
		} else {
			// Rounds up, so a progress of 0.421 reads "43%".
			return Mathf.CeilToInt (progress * 100).ToString () + "%";
		}
	}

	public override string ToString() {
		return "<StageModel> stageId=" + this.stageId + ", progress=" + this.progress;
	}
}

/*
 * Builds and coordinates a stage of three StageLine rows plus a spectrum row. initialize reads the
 * stage text (one line per row, or a development string instead) and marks a saved progress
 * position on one row. Each row then creates its bricks. line1 is built first because every row
 * asks the stage for its length, which comes from line1's goal position. Other methods forward
 * calls to all three rows or pick a row by index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Stage : MonoBehaviour {
	public GameController gameController;
	public GameObject brick_prefab;
	public StageLine line0;
	public StageLine line1;
	public StageLine line2;
	public SpectrumLine spectrumLine;
	List<StageLine> lines;
	
	public static int baseSpacing = 4;
	
	/// <summary>
	/// Loads the text resource at stages/stage plus the id (stage 3 reads stages/stage3) and
	/// returns its lines, or null if no such asset exists.
	/// </summary>
	public static string[] getStageData(int stageId) {
		string path = "stages/stage" + stageId;
		TextAsset textAsset = Resources.Load(path) as TextAsset;

		if (textAsset == null) {
			return null;
		}
		
		return textAsset.text.Split('\n');
	}
	
	void Awake() {
		// Index order matters: progressBrickLine and getBrickAt use 0, 1 and 2 to select line0,
		// line1 and line2.
		lines = new List<StageLine>() {line0, line1, line2};
		
		// Gives each row its back-reference, which createStage needs for the stage length and game
		// controller.
		line0.stage = this;
		line1.stage = this;
		line2.stage = this;
		spectrumLine.stage = this;
	}

	public void updateAllFriendBalloons() {
		line0.updateAllFriendBalloons();
		line1.updateAllFriendBalloons();
		line2.updateAllFriendBalloons();
	}

	public int getStageLength() {
		return line1.getGoalPosition();
	}
	
	public void initialize(int stageId, string stageDataForDev_str = null) {
		string[] stageData = getStageData(stageId);
		
		if (stageDataForDev_str != null) {
			stageData = stageDataForDev_str.Split('\n');
		}
		
		// Must precede createStage, since rows read bestScorePos while building their bricks.
		applyBestScorePosition(stageId);

		line1.createStage(stageData[1], brick_prefab);
		line0.createStage(stageData[0], brick_prefab);
		line2.createStage(stageData[2], brick_prefab);
	}
	
	private void applyBestScorePosition(int stageId) {
		StageModel stageModel = Main.db.findStageById(stageId);

		// Only an uncleared stage with progress past position 0 gets a marker.
		if (stageModel.isCleared) return;
		if (stageModel.progressBrickPosition == 0) return;

		StageLine line = lines[stageModel.progressBrickLine];
		line.bestScorePos = stageModel.progressBrickPosition;
	}
	
	public void lightUpBricks(int centerPosition) {
		// The middle row starts at once; the outer rows start 0.25 s later.
		line0.lightUpBricks(centerPosition, 0.25f);
		line1.lightUpBricks(centerPosition, 0);
		line2.lightUpBricks(centerPosition, 0.25f);
	}
	
	public void fadeOutBricks(int lineIndex, int centerPosition) {
		line0.fadeOutBricks(centerPosition);
		line1.fadeOutBricks(centerPosition);
		line2.fadeOutBricks(centerPosition);
	}

	public Brick getBrickAt(int lineIndex, int brickIndex) {
		StageLine line = lines[lineIndex];
		return line.getBrickAt(brickIndex);
	}

	public int getTotalBricksCount() {
		List<int> counts = new List<int>();
		foreach (StageLine sl in lines) {
			counts.Add(sl.getTotalBricksCount());
		}

		// Returns the longest row's brick count.
		return counts.Max();
	}
}

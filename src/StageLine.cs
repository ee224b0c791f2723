/*
 * Builds and runs one row of bricks from a comma-separated stage string. createStage creates one
 * brick per field except the last. Each field holds a digit height, optional type letters, and an
 * optional dash-separated dummy height and change distance. Building a brick also attaches
 * friends, the saved best position and random coins. Later calls light up, shrink away or look up
 * bricks around a position, or refresh friend balloons. stage and bestScorePos must be set before
 * createStage.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class StageLine : MonoBehaviour {
	public int lineNumber;
	[HideInInspector]
	public Stage stage;
	
	string[] stageData;
	List<Brick> _bricks;
	
	[HideInInspector]
	public int bestScorePos = -1;

	/// <summary>
	/// Only positive results are reused; -1 (no goal) is recomputed on each call.
	/// </summary>
	int goalPositionCache = -1;

	public void createStage(string stageData_str, GameObject brick_prefab) {
		stageData = stageData_str.Split(',');
		setupStageInternal(brick_prefab);
	}

	public void updateAllFriendBalloons() {
		List<RemoteUser> facebookFriends = findCurrentLineFriends();

		for (int i=0; i < _bricks.Count; i++) {
			Brick b = _bricks[i];

			// A missing or empty friend list clears each brick's list before its balloons refresh.
			if (facebookFriends == null || facebookFriends.Count == 0) {
				b.facebookFriendUsers = null;
			} else {
				// A friend appears on the brick whose index equals their reached position, e.g.
				// position 12 lands on brick 12.
				b.facebookFriendUsers = facebookFriends.Where(x => x.reachedPosition == i).ToList();
			}

			b.updateFriendBalloons();
		}
	}

	public int getGoalPosition() {
		if (stageData == null) {
			return -1;
		}

		if (goalPositionCache > 0) {
			return goalPositionCache;
		}

		int position = -1;
		int count = stageData.Length;
		for (int i = 0; i < count; i++) {
			string str = stageData[i];
			if (str.Contains("g")) {
				position = i;
				break;
			}
		}

		goalPositionCache = position;
		return position;
	}

	public Brick getBrickAt(int index) {
		if (_bricks == null) {
			return null;
		}

		if (index < _bricks.Count) {
			return _bricks[index];
		}

		return null;
	}

	public int getTotalBricksCount() {
		if (_bricks == null) {
			return 0;
		}

		return _bricks.Count;
	}

	public void lightUpBricks(int centerPosition, float baseDelay = 0) {
		// Covers up to 20 bricks from centerPosition forward and up to 10 behind it. Each is
		// delayed 1/25 s more than its neighbour, counting outward, plus baseDelay; e.g. forward
		// index 4 starts at 0.16 s + baseDelay.
		List<Brick> forwards = getBricksForward(centerPosition, 20);
		List<Brick> backwards = getBricksBackward(centerPosition, 10);
		
		for (int i = 0; i < forwards.Count; i++) {
			Brick brick = forwards[i];
			brick.lightUp(i / 25.0f + baseDelay);
		}
		
		for (int i = 0; i < backwards.Count; i++) {
			Brick brick = backwards[i];
			brick.lightUp(i / 25.0f + baseDelay);
		}
	}
	
	public void fadeOutBricks(int centerPosition) {
		List<Brick> forwards = getBricksForward(centerPosition, 20);
		List<Brick> backwards = getBricksBackward(centerPosition, 10);
		
		for (int i = 0; i < forwards.Count; i++) {
			Brick brick = forwards[i];
			// Each brick shrinks to zero scale over 0.25 s with the same outward stagger, then is
			// deactivated.
			brick.transform.DOScale(new Vector3(), 0.25f).SetDelay(i / 25.0f).OnComplete(delegate() {
				brick.gameObject.SetActive(false);
			});
		}
		
		for (int i = 0; i < backwards.Count; i++) {
			Brick brick = backwards[i];
			brick.transform.DOScale(new Vector3(), 0.25f).SetDelay(i / 25.0f).OnComplete(delegate() {
				brick.gameObject.SetActive(false);
			});
		}
	}
	
	public List<Brick> getBricksForward(int position, int count) {
		// Clips at the row end: with 50 bricks, position 40 and count 20 return bricks 40-49.
		// position must lie within the row or GetRange throws.
		int lastPosition = position + count;
		int realCount = count;
		
		if (lastPosition > _bricks.Count)  {
			realCount = _bricks.Count - position;
		}

		return _bricks.GetRange(position, realCount);
	}
	
	public List<Brick> getBricksBackward(int position, int count) {
		// Clips at the row start: position 4 with count 10 returns bricks 3, 2, 1, 0, nearest
		// first; position itself is excluded.
		int firstPosition = position - count;
		int realCount = count;
		
		if (firstPosition < 0) {
			firstPosition = 0;
			realCount = position;
		}
		
		List<Brick> bricks = _bricks.GetRange(firstPosition, realCount);
		bricks.Reverse();
		return bricks;
	}
	
	List<RemoteUser> findCurrentLineFriends() {
		if (FacebookUtils.friendUsers == null) {
			return null;
		}
		
		List<RemoteUser> facebookFriends =
			FacebookUtils.friendUsers.Where(user =>
			{
				// Keeps friends who reached the current GameController.stageId on this row's
				// lineNumber.
				if (user.reachedStage != GameController.stageId) return false;
				if (user.reachedLine != lineNumber) return false;
				return true;
			}).ToList();
		return facebookFriends;
	}
	
	void setupStageInternal(GameObject brick_prefab) {
		List<RemoteUser> facebookFriends = findCurrentLineFriends();
		
		_bricks = new List<Brick>();
		// Reads line1's goal, so line1 must already hold its stage data.
		int length = stage.getStageLength();
		bool hasEternalLife = AppDelegate.Instance.hasEternalLife();
		int count = stageData.Length;

		// Loops to count - 1, so the final field gets no brick.
		for (int i = 0; i < count - 1; i++) {
			Brick brick = NNExtensions.createInstance<Brick>(this, brick_prefab);
			string str = stageData[i];
			
			// Only the first character is the height, so heights run 0-9 and 0 marks a hole.
			string height_str = str[0] + "";
			brick.height = int.Parse(height_str);
			brick.dummyHeight = extractDummyHeight(str);
			brick.heightChangeDistance = extractHeightChangeDistance(str);
			
			brick.type = getBrickTypeFromString(str);
			
			if (str.Contains("l")) {
				brick.isLandingPoint = true;
			}
			
			if (brick.height == 0) {
				brick.isHole = true;
			}
			
			brick.posX = i;
			brick.transform.parent = transform;
			brick.transform.localPosition = new Vector3(i * Stage.baseSpacing, 0, 0);

			if (facebookFriends != null) {
				brick.facebookFriendUsers = facebookFriends.Where(x => x.reachedPosition == i).ToList();
			}
			
			brick.lineNumber = lineNumber;
			brick.gameController = stage.gameController;
			
			if (i == bestScorePos) {
				brick.isBestScorePosition = true;
			}
			
			// Coins are placed only when the player lacks eternal life.
			if (!hasEternalLife) {
				putCoinIfNeeded(brick, length);
			}

			_bricks.Add(brick);
		}
	}
	
	void putCoinIfNeeded(Brick brick, int stageLength) {
		// Holes, positions 0-2, bricks at or past the goal and jump bricks never get coins.
		if (brick.height == 0) return;
		if (brick.posX < 3) return;
		if (brick.posX >= stageLength) return;
		if (brick.type == BrickType.FRONT_JUMP || brick.type == BrickType.REAR_JUMP) return;
		// Random.value above 0.1 returns, so about one eligible brick in ten gets a coin.
		if (Random.value > 0.1f) return;
		
		brick.hasCoin = true;
	}
	
	int extractDummyHeight(string str) {
		if (str.Length == 1) return -1;
		if (!str.Contains("-")) return -1;

		// For a field such as 2-4-3, returns the second part, 4.
		string[] a = str.Split('-');
		return int.Parse(a[1]);
	}
	
	int extractHeightChangeDistance(string str) {
		// Returns the third dash part, e.g. 3 for 2-4-3, or -1 when there is no dummy height.
		if (extractDummyHeight(str) == -1) return -1;
		
		string[] a = str.Split('-');
		return int.Parse(a[2]);
	}
	
	BrickType getBrickTypeFromString(string str) {
		// A one-character field is NORMAL; otherwise r is checked before f and f before g, so the
		// first match in that order wins.
		if (str.Length == 1) return BrickType.NORMAL;
		if (str.Contains("r")) return BrickType.REAR_JUMP;
		if (str.Contains("f")) return BrickType.FRONT_JUMP;
		if (str.Contains("g")) return BrickType.GOAL;
		return BrickType.NORMAL;
	}
}

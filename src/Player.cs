/*
 * Moves the player along a stage in time with the music. Each frame, the x position is derived
 * from the beats elapsed plus completed leaps, and entering a brick further right raises an event.
 * Beat callbacks from the MusicController resolve each beat: holes, walls and the goal, coins,
 * lane changes on jump bricks, and launching the ball toward the next height. Jump input counts
 * only near a beat. It either flags the jump for the coming beat or performs a late jump at once.
 * nextIsUserJump, isLeaping and nextBumpHeight carry that decision from input to the beat handler.
 * A miss or a clear disables the component and raises the matching event.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;
using DG.Tweening;
using UnityEngine.Events;

public class Player : MonoBehaviour {

	public GameController gameManager;
	public MusicController musicController;
	public Stage stage;
	public Ball ball;
	public readonly UnityEvent onMissedEvent = new UnityEvent ();
	public readonly UnityEvent onStageClearedEvent = new UnityEvent ();
	/// <summary>
	/// Raised with a brick's x index whenever the player reaches a brick further right.
	/// </summary>
	public readonly IntEvent onCurrentBrickChanged = new IntEvent ();

	public ParticleSystem miss_particle;
	public GameObject particleGround;
	public GameObject graphic;
	public GameObject spotlight_gfx;
	public GameObject shadow;
	public GameObject hair;

	public CriAtomSource audioSource;

	[HideInInspector]
	public int totalJumpCount;

	/// <summary>
	/// Starts at 1, so the first leap plays jump2; see playNextLeapSound for the cycle.
	/// </summary>
	private int leapSoundCount = 1;

	private bool missed;
	private bool gameStarted;
	private bool nextIsUserJump;
	/// <summary>
	/// True while one beat covers two bricks; calculatePositionX doubles the advance per beat.
	/// </summary>
	private bool isLeaping;
	/// <summary>
	/// Each finished leap adds one brick to getProgress, because that beat moved two bricks instead
	/// of one.
	/// </summary>
	private int leapCount;
	// スキップ中のbeatの数
	private int restBeatCount;

	/// <summary>
	/// Set when a lane change starts and cleared at the next beat; lateJump refuses while it is
	/// set.
	/// </summary>
	private bool lineChangeJumping;

	//どのくらい道を正しく移動したか
	private int correctLineJumpCount;

	//どのくらい道を間違って移動したか
	private int unfavorableLineJumpCount;

	/// <summary>
	/// Height the ball is sent to; landing on or meeting a brick taller than this is a collision
	/// and a miss.
	/// </summary>
	private int nextBumpHeight = 1;

	/// <summary>
	/// Set when input falls within 0.15 of a beat; consumed to spin the brick.
	/// </summary>
	private bool nextJumpIsPerfect;

	private List < AudioClip > jumpSounds;

	/// <summary>
	/// Cleared by a user jump and restored at the middle of each beat, so only one press counts per
	/// beat.
	/// </summary>
	private bool userCanJump = true;

	/// <summary>
	/// Lane index used for brick lookups; jump bricks move it by one.
	/// </summary>
	private int _currentLineNumber = 1;

	/// <summary>
	/// Starts at -1, so the first brick found (x of 0 or more) raises onCurrentBrickChanged.
	/// </summary>
	private int _prevBrickPosX = -1;

	public int currentLineNumber {
		get {
			return _currentLineNumber;
		}
	}


	void Start () {
		// Beat listeners are attached only when a controller is assigned.
		if ( musicController != null ) {
			musicController.onBeatChangedEvent.AddListener ( onBeatChanged );
			musicController.onMiddleOfBeatEvent.AddListener ( onMiddleOfBeat );
		}
		miss_particle.gameObject.SetActive ( false );
		setupSounds ();
	}

	void Update () {
		// set position
		float currentPositionX = calculatePositionX ();
		transform.setLocalPositionX ( currentPositionX );
		checkCurrentBrickPosAndInvokeEventIfNeeded ();
	}

	private void checkCurrentBrickPosAndInvokeEventIfNeeded() {
		var currentBrick = getCurrentBrick ();
		if ( currentBrick == null ) {
			return;
		}
		int currentBrickPos = currentBrick.posX;
		// Fires only on increase: 3 to 4 fires, 4 to 4 does not, and a step back is recorded
		// silently.
		if ( currentBrickPos > _prevBrickPosX ) {
			onCurrentBrickChanged.Invoke ( currentBrickPos );
		}
		_prevBrickPosX = currentBrickPos;
	}

	public bool shouldShowLineJumpHint() {
		// For example, 2 unfavorable against 1 correct lane jump shows the hint.
		return unfavorableLineJumpCount > correctLineJumpCount;
	}

	public void jump() {
		if ( ! musicController.gameObject.activeSelf ) {
			// momentが有効でないならreturn
			return;
		}

		if ( missed ) {
			return;
		}

		if ( restBeatCount > 0 ) {
			return;
		}

		if ( ! userCanJump ) {
			print ( 1 );
			return;
		}

		// The first accepted press starts the game with a leap and does not count toward
		// totalJumpCount.
		if ( ! gameStarted ) {
			isLeaping = true;
			ball.jump ( 1, 1, false, 1f );
			if ( UserDefaults.getJumpSoundEnabled () ) {
				audioSource.Play ( "startJump" );
			}
			gameStarted = true;
			return;
		}

		// Presses farther than 0.3 from a beat are ignored without causing a miss.
		if ( ! musicController.checkIfNearBeat ( 0.3f ) ) {
			return;
		}

		var nextBrick = getNextBrick ();
		if (nextBrick.type == BrickType.GOAL) {
			print ("次のbrickがゴールなのでジャンプしません");
			return;
		}
		if ( musicController.checkIfNearBeat ( 0.15f ) ) {
			nextJumpIsPerfect = true;
		} 

		// A press just before the beat is deferred for onBeatChanged to read. A press just after
		// the beat came too late for that handler, so lateJump hops immediately.
		if ( musicController.checkIfNearEndOfBeat ( 0.3f ) ) {
			nextIsUserJump = true;
		} else {
			lateJump ();
		}

		totalJumpCount++;
	}


	public string getProgressString() {
		var ratio = getProgressRatio ();
		// Rounds up, so a ratio of 0.423 shows "43%".
		return Mathf.CeilToInt ( ratio * 100f ) + "%";
	}

	public int getProgress() {
		if ( musicController == null ) {
			return 0;
		}
		// Index of the brick under the player at the start of a beat; 10 beats with 2 leaps gives
		// brick 12.
		return musicController.beatCount + leapCount;
	}

	public float getProgressRatio() {
		float currentPosX = transform.localPosition.x;
		// Stage length in world units. With a 40-brick stage, standing on brick 20 gives 0.5.
		float stageLength = stage.getStageLength () * Stage.baseSpacing;
		return currentPosX / stageLength;
	}

	public int getProgressRatioInInt() {
		return Mathf.CeilToInt ( getProgressRatio() * 100 );
	}

	float calculatePositionX() {
		if ( musicController == null ) {
			return 0f;
		}
		int spacing = Stage.baseSpacing;
		float basePositionX = getProgress () * spacing;
		if ( isLeaping ) {
			// Halfway through a beat at progress 5, this gives 5.5 bricks normally, or 6 while
			// leaping, so a leap reaches two bricks ahead by the next beat.
			return basePositionX + musicController.getCurrentPositionAtBeat () * spacing * 2f;
		}
		return basePositionX + musicController.getCurrentPositionAtBeat () * spacing;
	}

	Brick getCurrentBrick() {
		if ( musicController == null ) {
			return null;
		}
		var positionX = calculatePositionX ();
		int position = Mathf.FloorToInt ( positionX / Stage.baseSpacing );
		// Near the end of a beat, the lookup moves one brick ahead, so decisions made just before
		// the beat use the brick about to be landed on; x at 4.8 bricks gives brick 5.
		if ( musicController.checkIfNearEndOfBeat ( 0.3f )) {
			position++;
		}
		return stage.getBrickAt ( _currentLineNumber, position );
	}

	Brick getNextBrick(int offset = 1) {
		var currentBrick = getCurrentBrick ();
		if ( currentBrick == null ) { 
			return null;
		}
		int currentBrickPosX = currentBrick.posX;
		// Same lane, relative to the current brick; an offset of 2 looks past the next brick.
		return stage.getBrickAt ( _currentLineNumber, currentBrickPosX + offset );
	}

	bool checkNextBrickIsWall() {
		// A "wall" here is any brick taller than the current one.
		return this.getNextBrick ().height > this.getCurrentBrick ().height;
	}

	bool checkNextNextBrickIsWall() {
		return this.getNextBrick (2).height > this.getCurrentBrick ().height;
	}

	void onMiddleOfBeat() {
		userCanJump = true;
		if ( isLeaping ) {
			return;
		}
		// When not leaping toward a wall the ball isn't being sent high enough to clear, the
		// player has run into it; for example, nextBumpHeight 1 against a height-2 brick is a
		// miss.
		if ( this.checkNextBrickIsWall () ) {
			var nextBrick = getNextBrick ();
			if ( nextBumpHeight < nextBrick.height ) {
				print ( "ジャンプをせずに壁にぶつかったのでミス!");
				onMiss ();
				return;
			}
		}
	}
		
	void onBeatChanged() {
		lineChangeJumping = false;
		if ( restBeatCount > 0 ) {
			restBeatCount--;
			return;
		}
		// Cleared before getCurrentBrick so the position already includes the finished leap.
		if ( this.isLeaping ) {
			this.isLeaping = false;
			leapCount++;
		}

		// Hole, then goal, then collision are checked in that order before any landing effects.
		var currentBrick = this.getCurrentBrick ();

		if ( currentBrick.isHole ) {
			print ( "穴に落ちました");
			onMiss ();
			return;
		}
		if ( currentBrick.type == BrickType.GOAL ) {
			onStageClear ();
			return;
		}

		if ( getCurrentBrick() != null && nextBumpHeight < getCurrentBrick ().height ) {
			print ( "りーぷして壁にぶつかりました nextBumpHeight=" + nextBumpHeight + ", currentBrick=" + getCurrentBrick());
			onMiss ();
			return;
		}

		// Computed before the lane number changes, so getTargetBrick still sees the lane the jump
		// starts from.
		var targetBrick = this.getTargetBrick();

		currentBrick.stepAnimation ();

		if ( currentBrick.hasCoin ) {
			audioSource.Play ( "coin" );
			CoinModel.increment ( 1, true );
			gameManager.pickedCoinCount++;
		}
		if ( nextJumpIsPerfect ) {
			currentBrick.spinAnimation ();
			nextJumpIsPerfect = false;
		}
		// Jump bricks change lane on their own, so a user jump pressed for the same beat is
		// counted as unfavorable.
		if ( currentBrick.type == BrickType.REAR_JUMP || currentBrick.type == BrickType.FRONT_JUMP  ) {
			if ( nextIsUserJump ) {
				unfavorableLineJumpCount++;
			} else {
				correctLineJumpCount++;
			}
			if (currentBrick.type == BrickType.REAR_JUMP) {
				if ( UserDefaults.getJumpSoundEnabled () ) {
					audioSource.Play("lineJump2");
				}
				_currentLineNumber--;
			} else {
				if ( UserDefaults.getJumpSoundEnabled () ) {
					audioSource.Play("lineJump1");
				}
				_currentLineNumber++;
			}
			nextIsUserJump = false;
			// The z move lasts one beat, carrying the player across lanes while the ball arcs.
			transform.DOLocalMoveZ ( targetBrick.transform.position.z, musicController.getDurationOf1BeatInSeconds() ).SetEase ( Ease.Linear );
			ball.jump ( currentBrick.height, targetBrick.height, false, 2f );
			nextBumpHeight = targetBrick.height;
			lineChangeJumping = true;
			return;
		}


		nextBumpHeight = calculateNextBumpHeight ( );

		// A deferred user jump uses up this beat's input until onMiddleOfBeat.
		if ( nextIsUserJump ) {
			playJumpSound ();
			userCanJump = false;
		}
		ball.jump ( currentBrick.height, nextBumpHeight, false, 1f);

		nextIsUserJump = false;
	}


	private void onStageClear() {
		audioSource.Play ( "stageClear" );
		// Disabling stops Update, so the position freezes while the ball rises.
		this.enabled = false;
		ball.transform.DOLocalMoveY ( 60f, 1f ).SetEase ( Ease.OutQuart );
		this.onStageClearedEvent.Invoke ();
	}

	void onMiss() {
		// missed blocks further input; unsubscribing below stops further beat handling.
		missed = true;
		hair.SetActive ( false );
		audioSource.Play ( "miss" );
		spotlight_gfx.SetActive ( true );
		spotlight_gfx.transform.setLocalScaleX ( 0f );
		SpriteRenderer spotlightRenderer = spotlight_gfx.GetComponent < SpriteRenderer > ();
		spotlightRenderer.setAlpha ( 0f );
		// Over 0.25 seconds, the spotlight fades in and widens to 5x while the ground particles
		// grow.
		var sq = DOTween.Sequence ();
		sq.Append ( spotlightRenderer.DOFade ( 1f, 0.25f ) );
		sq.Join ( spotlight_gfx.transform.DOScaleX ( 5f, 0.25f ) );
		particleGround.SetActive ( true );
		particleGround.transform.localScale = Vector3.zero;
		sq.Join ( particleGround.transform.DOScale ( new Vector3 ( 3f, 0, 3f ), 0.25f ));
		miss_particle.gameObject.SetActive ( true );
		miss_particle.Play();
		graphic.SetActive ( false );
		shadow.SetActive ( false );
		onMissedEvent.Invoke ();
		this.enabled = false;
		musicController.onBeatChangedEvent.RemoveListener ( onBeatChanged );
		musicController.onMiddleOfBeatEvent.RemoveListener ( onMiddleOfBeat );
		ball.onMiss ();

		this.enabled = false;
	 }

	private void updateShadow() {
		// Alpha falls from 1 at height 0 to 0 at 30, and scale is 3 + height/5; a height of 10
		// gives alpha 0.67 and scale 5.
		float height = ball.transform.localPosition.y + Stage.baseSpacing;
		if ( height < 0 ) {
			shadow.GetComponent < SpriteRenderer > ().setAlpha ( 1f );
		} else {
			shadow.GetComponent < SpriteRenderer > ().setAlpha ( 1f - height / 30f );
		}
		float scale = 3f + height / 5f;
		shadow.transform.localScale = new Vector3 ( scale, scale, 1 );
	}

	Brick getTargetBrick() {
		Brick currentBrick = getCurrentBrick ();
		// Jump bricks target the neighbouring lane at progress+1. Otherwise, a user jump lands on
		// a wall or leaps two bricks.
		if ( currentBrick.type == BrickType.REAR_JUMP ) {
			return stage.getBrickAt ( _currentLineNumber - 1, this.getProgress () + 1 );
		} else if ( currentBrick.type == BrickType.FRONT_JUMP ) {
			return stage.getBrickAt ( _currentLineNumber + 1, this.getProgress () + 1 );
		} else if ( this.nextIsUserJump ) {
			if ( this.checkNextBrickIsWall () ) {
				return getNextBrick ();
			} else {
				return getNextBrick (2);
			}
		} else {
			return getNextBrick ();
		}
	}

	//遅いジャンプをしたら歩幅が広くなってどんどん遅れてしまうように見えるのを解消したメソッド
	void lateJump() {
		if ( lineChangeJumping ) {
			print ("行移動ジャンプ中は lateJump はできません");
			return;
		}
		userCanJump = false;
		playJumpSound ();
		nextIsUserJump = true;
		var currentBrick = this.getCurrentBrick ();
		// nextIsUserJump was just set, so the user-jump branch is taken and isLeaping may be set.
		// The flag is cleared afterwards so the coming beat runs a normal hop.
		nextBumpHeight = calculateNextBumpHeight ();

		ball.jump (currentBrick.height, nextBumpHeight, true, 1f);
		nextIsUserJump = false;
		if (nextJumpIsPerfect) {
			currentBrick.spinAnimation ();
			nextJumpIsPerfect = false;
		}

	}

	int calculateNextBumpHeight() {
		// Without a user jump, the ball stays level before a wall (and hits it at mid-beat) or
		// follows the next brick. With one, it climbs one above the current brick onto a wall, or
		// leaps two bricks. For example, current 1, next 1 and next-next 3 gives a leap landing at
		// height 1.
		if (!nextIsUserJump) {
			if (this.checkNextBrickIsWall ()) {
				return this.getCurrentBrick ().height;
			} else {
				return getNextBrick ().height;
			}
		}

		if ( this.checkNextBrickIsWall () ) {
			return getCurrentBrick ().height + 1;
		}
		if ( this.checkNextNextBrickIsWall() ) {
			print ( "次の次のブロックが壁のため、現在と同じ高さを返します" );
			this.isLeaping = true;
			return getCurrentBrick ().height;
		}
		this.isLeaping = true;
		return getNextBrick ( 2 ).height;
	}

	void playJumpSound() {
		if ( ! UserDefaults.getJumpSoundEnabled () ) {
			return;
		}
		int currentBrickHeight = getCurrentBrick ().height;
		int nextBrickHeight = getNextBrick ().height;
		// Rising to a taller brick plays an up sound; a level or lower brick plays the cycling
		// leap sound.
		if ( nextBrickHeight > currentBrickHeight ) {
			playUpSound ();
		} else {
			playNextLeapSound ();
		}
	}

	void playUpSound() {
		int height = getNextBrick ( 1 ).height;
		// The clip name uses height minus 1, so height 3 plays "up1-2"; height 5 plays "up1-1".
		if ( height == 5 ) {
			audioSource.Play ( "up1-1");
		} else {
			audioSource.Play ( "up1-" + ( height - 1 ) );
		}
	}

	void playNextLeapSound() {
		// leapSoundCount 1 plays jump2, 7 plays jump8, and 8 wraps to jump1.
		int soundNumber = leapSoundCount % 8 + 1;
		audioSource.Play ( "jump" + soundNumber );
		leapSoundCount++;
	}

	void setupSounds() {
	}
}

/*
 * Represents one column of the stage: a bar scaled to its height, with an arrow, a coin, a
 * best-score flag, a goal particle and friends' balloons placed on top. Setup waits until the
 * brick first becomes visible, and while visible the brick listens to the music's beat. A brick
 * whose dummyHeight is not -1 first shows that height. Once the player's progress reaches posX -
 * heightChangeDistance, it animates to its real height on a beat and clears dummyHeight, so the
 * change happens once. The game calls the step, spin and light-up methods to animate the bar.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using System;
using Zalnerio;
using Parse;


public class Brick : MonoBehaviour {

	public GameObject bar;

	public GameObject barContainer;

	public GameObject optionsContainer;

	public MeshRenderer barRenderer;


	public ParticleSystem goal_particle;

	public GameObject sideJumpArrow;

	public GameObject bestScoreFlag;

	public SpriteSheetPlayer stepParticle;
	
	public GameObject friendBalloon_prefab;

	public GameObject missPoint;

	public GameObject coin;

	[HideInInspector]
	public GameController gameController;

	[HideInInspector]
	public int posX;

	[HideInInspector]
	public int lineNumber;

	/// <summary>
	/// In the code, -1 means no dummy: getInitialHeight then uses height, and changeHeightIfNeeded
	/// does nothing.
	/// </summary>
	[HideInInspector]
	/**
	 * -1 なら 表示しない
	 */
	public int dummyHeight;

	[HideInInspector]
	public int heightChangeDistance;

	[HideInInspector]
	public bool isHole;

	[HideInInspector]
	public bool hasCoin;

	/// <summary>
	/// A landing point gets a yellow bar instead of defaultColor.
	/// </summary>
	[HideInInspector]
	public bool isLandingPoint;

	/**
	 * ゲーム中のブロックの高さ
	 * 0 の場合はブロックを登場させない
	 * isHole 判定に使っているので、穴がない場合は必ず 1以上 にしてください
	 *
	 */
	[HideInInspector]
	public int height = 1;

	[HideInInspector]
	public BrickType type;

	[HideInInspector]
	public bool isBestScorePosition;

	/// <summary>
	/// Friends shown as balloons; only the four most recently updated are used.
	/// </summary>
	[HideInInspector]
	public List<RemoteUser> facebookFriendUsers;


	public static Color defaultColor = Utils.createColorFromHSB(202,100, 98);


	public static Color steppedColor = AppColors.pink2;

	/// <summary>
	/// Ensures the setup in OnBecameVisible runs only on the first appearance.
	/// </summary>
	private bool isInitialized = false;

	/// <summary>
	/// Limits spinAnimation to one spin per brick.
	/// </summary>
	private bool spinned;


	private List<StageFriendBalloon> friendBalloons;



	// Use this for initialization
	void Start () {
		
			this.createFriendBalloonIfNeeded ();

	}


	protected void OnBecameVisible () {
		// OnBecameInvisible removes the beat listener, so it is added back on each appearance.
		if (this.gameController != null) {
			this.gameController.musicController.onBeatChangedEvent.AddListener(onBeatChanged);
		}

		// Everything below runs once; later appearances only resubscribe to the beat.
		if (this.isInitialized) {
			return;
		}

		this.isInitialized = true;



		if (this.isLandingPoint) {
			this.barRenderer.material.color = AppColors.yellow;
		} else {
			this.barRenderer.material.color = defaultColor;
		}
		this.setBarHeight();
		this.enabled = true;

		// The arrow appears now only if the initially shown height is above zero; otherwise
		// showArrow runs after the height change.
		if (this.getInitialHeight() > 0) {
			this.showArrow();
		}

		if (this.type == BrickType.GOAL) {
			this.goal_particle.gameObject.SetActive(true);
		}

		if (this.isBestScorePosition) {
			this.bestScoreFlag.SetActive(true);
		}

		if (this.hasCoin) {
			this.coin.gameObject.SetActive(true);
		}

	}

	private void showArrow() {
		if (this.type == BrickType.REAR_JUMP) {
			this.sideJumpArrow.SetActive(true);
		}

		if (this.type == BrickType.FRONT_JUMP) {
			this.sideJumpArrow.SetActive(true);
			this.sideJumpArrow.transform.rotation = Quaternion.Euler(270, 0, 0);
		}
	}

	/// <summary>
	/// Destroys any existing balloons, skipping null or destroyed ones, and rebuilds them from
	/// facebookFriendUsers. missPoint is hidden first, and the rebuild shows it again only if
	/// height is 0.
	/// </summary>
	public void updateFriendBalloons() {
		if (this.friendBalloons != null && this.friendBalloons.Count > 0) {
			this.missPoint.SetActive(false);

			this.friendBalloons.ForEach((balloon) => {
				if (balloon == null) {
					return;
				}
				if (balloon.gameObject == null) {
					return;
				}
				GameObject.Destroy(balloon.gameObject);

			});
			this.friendBalloons = null;
		}

		this.createFriendBalloonIfNeeded ();


	}

	/// <summary>
	/// Shared by all bricks, so neighbouring columns read nearby values from one noise row.
	/// </summary>
	private static float perlinNoiseSeed;

	/// <summary>
	/// Gives a seed from 0 to 0.999 in steps of 0.001.
	/// </summary>
	public static void resetPerlinNoiseSeed() {
		perlinNoiseSeed = UnityEngine.Random.Range(0, 1000) / 1000f;

	}


	/// <summary>
	/// Builds a balloon for a placeholder user in the lowest slot, with random names turned on.
	/// </summary>
	public StageFriendBalloon addDummyFriendBalloon() {
		var user = new RemoteUser();
		user.facebookId = "100000000000001";
		return this.createFriendBalloonInternal(user, 0, true);
	}
		

	public float getBarHeight() {
		return this.bar.transform.localScale.y;
	}

	/// <summary>
	/// Heights under 0.2 collapse the bar to zero scale rather than leaving a thin sliver.
	/// </summary>
	public void setBarHeight(float height) {
		if (height < 0.2) {
			bar.transform.localScale = new Vector3(0, 0, 0);

		} else {
			bar.transform.localScale = new Vector3(1, height, 1);
		}
	}


	public void lightUp(float delay=0.0f) {

		this.barRenderer.material.color = steppedColor;

		// Int Range gives 10 to 49, and the duration grows with it: 30 takes 1 s.
		var scaleY = UnityEngine.Random.Range (10, 50);

	
		this.bar.transform.DOScaleY(scaleY, scaleY / 30f).SetEase(Ease.OutExpo).SetDelay(delay);

	}



	/**
	 * PlayerMovement で使用
	 */
	public int getActualHeight() {
		return this.height * Stage.baseSpacing;
	}


	public void stepAnimation() {

		this.missPoint.SetActive(false);

		this.takeCoinAnimation();

		var targetY = this.height * Stage.baseSpacing;

		// Starts wider and 2 units shorter than the final height, then springs to its resting
		// scale over 0.25 s.
		bar.transform.localScale = new Vector3 () {
			x = 1.5f,
			y = targetY - 2,
			z = 1.5f
		};
		this.barRenderer.material.color = Brick.steppedColor;
		
		bar.transform.DOScale(new Vector3(){
			x = 1f,
			y = targetY,
			z = 1f
		},  0.25f).SetEase(Ease.OutBack);

	}

	private void takeCoinAnimation() {
		if (!this.hasCoin) {
			return;
		}

		this.coin.transform.DOLocalMoveY(8, 0.33f).SetEase(Ease.OutExpo);

		// While the coin rises, the sequence spins it twice, shrinks it to nothing and then
		// deactivates it.
		var seq = DOTween.Sequence();


		seq.Append(this.coin.transform.DORotate(new Vector3(-90, 720, 0), 0.33f, RotateMode.LocalAxisAdd));
		seq.Append(this.coin.transform.DOScale(new Vector3(0, 0, 0), 0.25f));

		seq.AppendCallback(()=>{
			this.coin.SetActive(false);
		});

	}


	public void spinAnimation() {
		if (this.spinned) {
			return;
		}

		this.bar.transform.DORotate(new Vector3(0, 360, 0), 0.25f, RotateMode.FastBeyond360);

		this.stepParticle.gameObject.SetActive(true);
		this.spinned = true;

	}
	/// <summary>
	/// Does nothing without friends; otherwise it takes up to four of the most recently updated
	/// users and stacks a balloon for each. Names show only when the whole list has exactly one
	/// user.
	/// </summary>
	private void createFriendBalloonIfNeeded() {

		if (this.facebookFriendUsers == null) {
			return;
		}

		if (this.facebookFriendUsers.Count == 0) {
			return;
		}

		this.friendBalloons = new List<StageFriendBalloon>();

		int counter = 0;
		this.facebookFriendUsers
			.OrderByDescending(user => user.UpdatedAt)
			.Take(4)
			.ToList()
			.ForEach((user) => {
				
			var balloon = this.createFriendBalloonInternal(user, counter);
			if (this.facebookFriendUsers.Count > 1) {
				balloon.shouldShowName = false;
			} else {
				balloon.shouldShowName = true;
			}
			this.friendBalloons.Add(balloon);
			counter++;

		});


	

		// A hole that has friends also gets the miss marker.
		if (this.height == 0) {
			this.missPoint.SetActive(true);
		}
	}


	private StageFriendBalloon createFriendBalloonInternal(RemoteUser user, int counter, bool shouldUseRandomName=false) {
		var balloon = this.createInstance <StageFriendBalloon> (this.friendBalloon_prefab);
		balloon.shouldUseRandomNameForDebug = shouldUseRandomName;
		balloon.user = user;

		balloon.transform.SetParent (this.optionsContainer.transform);
		// Balloons stack 4 units apart from 0.5: slots 0 to 3 sit at 0.5, 4.5, 8.5 and 12.5.
		float posY = 0.5f + counter * 4;

		float posZ = 0;
		// Balloons sit 1.5 forward on bricks that have height and flush on holes.
		if (this.height > 0) {
			posZ = 1.5f;
		}
		balloon.transform.localPosition = new Vector3(0, posY, posZ);
		return balloon;
	}




	/// <summary>
	/// Hides the bar container for zero height, scales the bar and moves the options to its top; an
	/// initial height of 2 puts both at 2 × baseSpacing.
	/// </summary>
	private void setBarHeight() {
		var initialHeight = this.getInitialHeight();

		if (initialHeight == 0) {
			this.barContainer.SetActive(false);


		} else {
			this.barContainer.SetActive(true);

		}


		initialHeight *= Stage.baseSpacing;

		this.bar.transform.localScale = new Vector3(1f, initialHeight, 1f);
		this.optionsContainer.transform.setLocalPositionY(initialHeight);
	}

	private int getInitialHeight() {
		if (this.dummyHeight == -1) {
			return this.height;
		} else {
			return this.dummyHeight;
		}
	}

	/// <summary>
	/// Stops updates and the beat listener while off screen; OnBecameVisible adds the listener
	/// back.
	/// </summary>
	protected void OnBecameInvisible () {
		this.enabled = false;

		if (this.gameController != null) {
			this.gameController.musicController.onBeatChangedEvent.RemoveListener(onBeatChanged);

		}


	}

	private void onBeatChanged() {
		// Jump arrows pulse on each beat.
		if (this.type == BrickType.FRONT_JUMP || this.type == BrickType.REAR_JUMP) {
			this.sideJumpArrow.transform.localScale = new Vector3(5, 6, 1);
			this.sideJumpArrow.transform.DOScale(new Vector3(4, 4, 1), 0.25f).SetEase(Ease.OutExpo);
		}


		this.changeHeightIfNeeded();

	}

	/// <summary>
	/// Runs only for bricks still showing a dummy height, once the player's progress reaches posX -
	/// heightChangeDistance: with posX 20 and a distance of 5, it starts at progress 15.
	/// </summary>
	private void changeHeightIfNeeded() {
		if (this.height == 0 && this.dummyHeight == -1) {
			return;
		}
		if (this.dummyHeight == -1) {
			return;
		}

		if (this.gameController.player.getProgress() < this.posX - this.heightChangeDistance) {
			return;
		}

		this.gameObject.SetActive(true);

		this.barContainer.SetActive(true);
		var DURATION = 0.25f;

		var barHeight = this.height * Stage.baseSpacing;

		// A target of 0 turns the brick into a hole, so the brick is deactivated when the shrink
		// ends.
		bar.transform.DOScaleY(barHeight, DURATION).OnComplete(()=> {
			if (barHeight == 0) {
				this.gameObject.SetActive(false);
			}
		});


		this.optionsContainer.transform.DOLocalMoveY(barHeight, DURATION);

		//jump! 
		this.dummyHeight = -1;
		this.showArrow();
	}



	/**
	 * ランダムなハニカム色を返す
	 */
	private Color createLightColor() {


		// The hue comes from Perlin noise at posX / 3 on the shared seed row, shifted by 0.5 and
		// wrapped into 0–1, so 0.7 becomes 0.2; saturation of 20–99% and value of 80–99% are
		// random on each call.
		float h =  Mathf.PerlinNoise(posX / 3f, perlinNoiseSeed);

		// 黄色～緑色に変
		h += 0.5f;
		// もし色相が1を超えたら1を引いて戻す
		if (h > 1) {
			h -= 1;
		}

		int s = UnityEngine.Random.Range(20, 100);
		int v = UnityEngine.Random.Range(80, 100);



		return Color.HSVToRGB(h, s / 100f, v / 100f);
	}

	public override string ToString() {
		return "Brick line=" + this.lineNumber + ", posX=" + this.posX + ", type=" + this.type + ", height=" + this.height;
	}
	
}

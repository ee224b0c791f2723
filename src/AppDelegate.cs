/*
 * Runs app-wide services from one persistent component. The first access to Instance creates it,
 * and its Awake starts the Facebook SDK, saves the Parse installation, subscribes to push
 * notifications and starts Unity IAP. Friends' scores reload when the Facebook SDK finishes
 * initializing, when the app resumes and when a push arrives, and each successful reload raises
 * onLoadFacebookFriendsScoresComplete. As the IStoreListener, it keeps the store controller from
 * OnInitialized and reports purchases through onPurchaseCompleteEvent and onPurchaseFailedEvent.
 * Its product lookups depend on that controller.
 */
using System;
using DG.Tweening;
using Zalnerio;
using Parse;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class AppDelegate : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Raised only when a friends-score reload reports success; a failed reload raises nothing.
	/// </summary>
	public readonly UnityEngine.Events.UnityEvent onLoadFacebookFriendsScoresComplete = new UnityEngine.Events.UnityEvent();

	/// <summary>
	/// Carries the id of the purchased product.
	/// </summary>
	public readonly StringEvent onPurchaseCompleteEvent = new StringEvent();

	/// <summary>
	/// Carries no product id or failure reason, since those are only logged.
	/// </summary>
	public readonly UnityEngine.Events.UnityEvent onPurchaseFailedEvent = new UnityEngine.Events.UnityEvent();

	private IStoreController _storeController;

	private AppDelegate() {}

	static private AppDelegate mInstance;

	/// <summary>
	/// Creates a GameObject with this component on first access; AddComponent runs Awake at once,
	/// so SDK, push and store setup all start from here.
	/// </summary>
	static public AppDelegate Instance
	{
		get
		{
			if (mInstance == null)
			{
				var obj = new GameObject("AppDelegate");
				mInstance = obj.AddComponent<AppDelegate>();

				// Keeps the object across scene loads so its listeners and the store controller
				// stay alive.
				DontDestroyOnLoad(mInstance);
			}
	
			return mInstance;
		}
	}


	void Awake()
	{

		// The callback runs once the SDK is ready, and friends' scores can only load after it
		// because reloadFacebookFriendsScores returns early until FB.IsInitialized is true.
		Facebook.Unity.FB.Init (() => {
			// App activation is reported only on device builds, not in the editor.
			if (!Application.isEditor) {
				Facebook.Unity.FB.ActivateApp ();
			}
			this.reloadFacebookFriendsScores();
		});

		if (!Utils.checkDevelopBuild () && !Application.isEditor) {
			print("プロダクションビルドなのでロガーを無効にします");
		}

		// Saves asynchronously; the continuation only logs either the object id or the error.
		ParseInstallation.CurrentInstallation.SaveAsync().ContinueWith(t => {
			if (t.Exception == null) {
				print("installationを保存しました。" + ParseInstallation.CurrentInstallation.ObjectId);
				print (ParseInstallation.CurrentInstallation);

			} else {
				Debug.LogError("installationの保存に失敗しました");
				Debug.LogError(t.Exception);
				Debug.LogError(t.getParseErrorString());
			}

		});

		// Unsubscribed in OnDestroy so the static event stops calling this component once it is
		// destroyed.
		ParsePush.ParsePushNotificationReceived += onPushNotificationReceived;
		initializeIAP();
	}

	/// <summary>
	/// Reloads friends' scores on every push received. On Android it also passes the raw payload
	/// and the current activity to the native helper, and other platforms return before any Java
	/// call.
	/// </summary>
	private void onPushNotificationReceived(object sender, ParsePushNotificationEventArgs args) {

		// 入ってこないかも
		print("フォアグラウンドでプッシュ通知を受信しました。" + args.StringPayload);
		var data = args.Payload;

		print(data.Keys);
		reloadFacebookFriendsScores();

		// Android向け。ネイティブ通知を表示する
		if (Application.platform != RuntimePlatform.Android) {
			return;
		}
		AndroidJavaClass parseUnityHelperClass = new AndroidJavaClass("com.parse.ParsePushUnityHelper");
		AndroidJavaClass unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

		parseUnityHelperClass.CallStatic("handleParsePushNotificationReceived", activity, args.StringPayload);

	}

	void Start()
	{
	}

	void OnApplicationPause(bool pause)
	{
		print ("AppDelegate OnApplicationPause:" + pause);
		this.handleFB(pause);
	}

	void OnDestroy() {
		print("AppDelegate OnDestroy");
		ParsePush.ParsePushNotificationReceived -= this.onPushNotificationReceived;
	}

	/// <summary>
	/// Reloads only on resume, when pause is false; pausing does nothing.
	/// </summary>
	private void handleFB(bool pause) {
		if (pause) {
			return;
		}
		this.reloadFacebookFriendsScores();

	}

	/// <summary>
	/// Returns silently before the SDK is ready, so early calls from resume or push are dropped
	/// rather than queued.
	/// </summary>
	private void reloadFacebookFriendsScores() {
		if (!Facebook.Unity.FB.IsInitialized) {
			return;
		}

		FacebookUtils.reloadFacebookFriendsScores((success) => {

			if (success) {
				print ("FB友達のスコアのロードが完了しました");
				this.onLoadFacebookFriendsScoresComplete.Invoke();

			}
			
		});
	}



	/// <summary>
	/// Stores the controller that storeController and the product getters read; until this runs
	/// they see null.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		this._storeController = controller;
		foreach (var product in controller.products.all) {
			
		}

	}

	/// <summary>
	/// Returns Complete right after notifying listeners, so the store treats the transaction as
	/// finished, consumables such as the coin pack included.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		Debug.Log("Purchase OK: " + e.purchasedProduct.definition.id);
		Debug.Log("Receipt: " + e.purchasedProduct.receipt);

		this.onPurchaseCompleteEvent.Invoke(e.purchasedProduct.definition.id);

		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
	{
		Debug.Log("Purchase failed: " + item.definition.id);
		Debug.Log(r);
		this.onPurchaseFailedEvent.Invoke();
	}

	/// <summary>
	/// Only logs, and storeController stays null, so hasEternalLife keeps returning false.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("Billing failed to initialize!");
		switch (error)
		{
		case InitializationFailureReason.AppNotKnown:
			Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
			break;
		case InitializationFailureReason.PurchasingUnavailable:
			// Ask the user if billing is disabled in device settings.
			Debug.Log("Billing disabled!");
			break;
		case InitializationFailureReason.NoProductsAvailable:
			// Developer configuration error; check product metadata.
			Debug.Log("No products available for purchase!");
			break;
		}
	}


	public IStoreController storeController {
		get {
			return _storeController;
		}
	}

	/// <summary>
	/// Looks up the unlimited_life id, registered as NonConsumable. It dereferences
	/// storeController, so callers must first check that it is non-null, as hasEternalLife does.
	/// </summary>
	public Product eternalLifeProduct {
		get {
			var product = this.storeController.products.WithID("jp.zalnerio.steps.unlimited_life");
			return product;
		}
	}



	public Product coinProduct {
		get {
			var product = this.storeController.products.WithID("jp.zalnerio.steps.coin500");
			return product;
		}
	}


	/// <summary>
	/// Returns false before the store initializes or if the product is not configured; otherwise
	/// ownership comes from the product's receipt.
	/// </summary>
	public bool hasEternalLife() {
		if (this.storeController == null) {
			return false;
		}

		if (this.eternalLifeProduct == null) {
			print ("eternalLifeProduct が AddProduct されていません");
			return false;
		}

		return eternalLifeProduct.hasReceipt;
	}

	/// <summary>
	/// Registers each product id with its type; the getters above find products with WithID only if
	/// their ids match these.
	/// </summary>
	private void initializeIAP() {
		var m = StandardPurchasingModule.Instance();
		// Sets how the fake store UI behaves when no real store is present, as in the editor.
		m.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;

		var builder = ConfigurationBuilder.Instance(m);

		builder.Configure<IGooglePlayConfiguration>().SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");

		builder.AddProduct("jp.zalnerio.steps.coin500", ProductType.Consumable);
		builder.AddProduct("jp.zalnerio.steps.unlimited_life", ProductType.NonConsumable);
		builder.AddProduct("jp.zalnerio.steps.eternal_life", ProductType.NonConsumable);
		builder.AddProduct("jp.zalnerio.steps.eternal_life_test", ProductType.Consumable);
		builder.AddProduct("android.test.purchased", ProductType.Consumable);

		// Initialization is asynchronous and ends in OnInitialized or OnInitializeFailed on this
		// object.
		UnityPurchasing.Initialize(this, builder);
	}




}

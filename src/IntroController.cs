/*
 * Runs the first-run screen, which offers a Facebook login or an anonymous sign-up before the
 * title scene. Both paths first require an internet connection. The Facebook path reuses an
 * existing token, or logs in, grants 200 coins, saves the installation and reloads friends' scores
 * before moving on. The anonymous path signs up a user with random credentials, then saves the
 * installation and goes to the title.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Fabric.Answers;
using Parse;

public class IntroController : MonoBehaviour {

	public Button login_btn;
	public Button notYet_btn;
	public GameObject balloon;

	// Use this for initialization
	void Start () {

		// Initializes Main before any button can be used.
		Main.initialize ();


		login_btn.onClick.AddListener (fbLogin);
		notYet_btn.onClick.AddListener (notYet);
		balloon.transform.localScale = Vector3.zero;
		balloon.transform.DOScale (new Vector3 (1, 1, 1), 0.5f).SetEase (Ease.OutElastic).SetDelay(0.5f);
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyUp(KeyCode.Escape)) {
			Zalnerio.Utils.quitApplication ();
		}
	}

	void fbLogin(){

		if (!Zalnerio.Utils.checkInternetReachableAndShowDialog ()) {
			return;
		}

		// When a token already exists, the login step is skipped. The result of the score reload
		// is ignored, and the title is opened either way.
		if (ParseFacebookUtils.AccessToken != null) {
			print ("[デバッグ用]すでにFBログインしているので、友達のスコアをロードします");
			FacebookUtils.reloadFacebookFriendsScores ((success)=>{
				gotoTitle();
			});
			return;
		}

		FacebookUtils.facebookLogin (() => {
			LoadingSceneController.show ();
		}, (success,error) => {

			print (string.Format("FacebookUtils.facebookLoginの結果 success={0}, error={1}",success,error));
			if(error != null){
				Answers.LogLogin("facebook",false,new Dictionary<string,object>{
					{"scene","intro"},
					{"error",error}
				});

				// Dismissing the loading scene is delayed by one second before the error dialog
				// appears.
				Zalnerio.Utils.Instance.setTimeout(()=>{
					LoadingSceneController.dismiss();
					DialogSceneController.show(null,error,new DialogAction("OK"));
				},1f);
				return;
			}
			// No error but no success is treated as a user cancel and logged as one.
			if(!success){
				Answers.LogLogin("facebook",false,new Dictionary<string,object>{
					{"scene","intro"},
					{"error","cancelled"}
				});
				Zalnerio.Utils.Instance.setTimeout(()=>{
					LoadingSceneController.dismiss();
				},1f);
				return;

			}
			saveInstallation();

			Answers.LogLogin("facebook",true,new Dictionary<string,object>{
				{"scene","intro"}
			});
			// Each successful login through this path grants the 200 coins again.
			CoinModel.increment(200 , true);
			Tracker.logReceiveCoin(200, "Facebookログイン完了");
			FacebookUtils.reloadFacebookFriendsScores ((friendsLoaded)=>{
				gotoTitle();
			});
		});
			
	}

	void notYet(){

		if (!Zalnerio.Utils.checkInternetReachableAndShowDialog ()) {
			return;
		}

		if (ParseUser.CurrentUser != null) {
			Debug.LogWarning ("すでにログイン済みです");
			saveInstallation ();
			gotoTitle ();
			return;
		}

		print ("ログインします。");
		var user = new RemoteUser();
		// Format "N" yields 32 hex digits with no hyphens. Neither value is stored here, so only
		// the session created by sign-up keeps this user usable.
		user.Username = Guid.NewGuid().ToString("N");
		user.Password = Guid.NewGuid().ToString("N");

		LoadingSceneController.show ();
		// The continuation is moved to the main thread before it touches scenes and UI.
		user.SignUpAsync().OnMainThread().ContinueWith((Task t) => {
			if(t.IsFaulted){
				LoadingSceneController.dismiss();
				DialogSceneController.show(null,t.getParseErrorString(),new DialogAction("OK"),null);

				Answers.LogLogin("anony",false,new Dictionary<string,object>{
					{"error",t.getParseErrorString()}
				});
			}else{
				print ("ログイン完了!");
				Answers.LogLogin("anony",true);
				saveInstallation();
				gotoTitle();
			}
		});

	}

	void gotoTitle(){
		SceneManager.LoadSceneAsync ("title");
	}

	void saveInstallation(){
		ParseInstallation pi = ParseInstallation.CurrentInstallation;
		if (ParseUser.CurrentUser != null) {
			// Links the installation to the current user, if there is one, before the save.
			pi["user"] = ParseUser.CurrentUser;
		}
		// The save is started but not awaited, so the app name below is read immediately.
		pi.SaveAsync ();
		UserDefaults.appName = pi.AppName;
	}
}

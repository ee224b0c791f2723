/*
 * Checks the game rules by running the game inside the test process. xUnit gives every test in
 * RuleTests one shared StartedGame, which loads scenes, lists them and reads their Text
 * components. A module initializer sets the data folder before any of this runs. Tests drive the
 * game with Program.run commands, or through Engine.Invoke. They change PlayerPrefs, static
 * fields, the culture or Application settings, and restore them in finally blocks so later tests
 * see the normal game.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
	/// <summary>
	/// The host, started once in the test process on a data folder of its own, left at the intro.
	/// </summary>
	public sealed class StartedGame {
		// The game reads its data folder once (DataBase.SavePath), and the job tests touch DataBase
		// side by side with these, so the folder is set before any test runs.
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void setDataFolder() {
			// A module initializer runs before any other code in this assembly, so the game always
			// reads this fresh "game-rules" temp folder and never a leftover one.
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("game-rules").FullName);
		}

		/// <summary>
		/// xUnit builds this once for RuleTests. The one-second wait after start lets the game
		/// reach the intro before the first test runs.
		/// </summary>
		public StartedGame() {
			Program.start();
			Program.run("wait 1");
		}

		/// <summary>
		/// The half-second wait lets the game run after the load is requested, so the test reads
		/// the new scene and not the old one.
		/// </summary>
		public void load(string scene) {
			Engine.Invoke(() => SceneManager.LoadScene(scene));
			Program.run("wait 0.5");
		}

		/// <summary>
		/// Gives the names in scene index order, so a test can compare an exact sequence such as
		/// splash followed by dialog.
		/// </summary>
		public IEnumerable<string> scenes() {
			return Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name);
		}

		/// <summary>
		/// GetComponentsInChildren without includeInactive finds only active Text objects. First
		/// throws when no Text has this name, which fails the test.
		/// </summary>
		public string text(string name) {
			return Enumerable.Range(0, SceneManager.sceneCount)
				.SelectMany(i => SceneManager.GetSceneAt(i).GetRootGameObjects())
				.SelectMany(root => root.GetComponentsInChildren<Text>())
				.First(text => text.name == name).text;
		}
	}

	/// <summary>
	/// The rules the jobs rest on, in the test process.
	/// </summary>
	public class RuleTests : IClassFixture<StartedGame> {
		readonly StartedGame game;

		public RuleTests(StartedGame game) {
			this.game = game;
		}

		[Fact]
		public void csvReaderKeepsQuotedFieldsAndDropsCarriageReturns() {
			// Inside quotes, a doubled quote becomes one quote and the CRLF becomes a single \n,
			// so row A's text is x, "y" then z. A trailing comma adds no empty field.
			var rows = CSVReader.LoadFromString("id,text\r\nA,\"x, \"\"y\"\"\r\nz\"\r\nB,last");
			Assert.Equal(new[] { "id", "text" }, rows[0]);
			Assert.Equal(new[] { "A", "x, \"y\"\nz" }, rows[1]);
			Assert.Equal(new[] { "B", "last" }, rows[2]);
			Assert.Equal(new[] { new List<string> { "a", "b" } }, CSVReader.LoadFromString("a,b,"));
			Assert.Empty(CSVReader.LoadFromString(""));
		}

		[Fact]
		public void localizedStringsFallBackToEnglishAndToTheKey() {
			// The culture is saved here and put back in finally, so a failing assert cannot leave
			// Japanese or French for later tests.
			var culture = CultureInfo.CurrentUICulture;
			try {
				CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
				Assert.Equal("設定", LocalizedString.getString("settings"));
				// An empty translation gives the English text.
				Assert.Equal("OK", LocalizedString.getString("OK"));
				CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
				// The lookup works whatever the key's case. An unknown key comes back upper-cased,
				// and a null key gives an empty string.
				Assert.Equal("Settings", LocalizedString.getString("SETTINGS"));
				Assert.Equal("NO_SUCH_KEY", LocalizedString.getString("no_such_key"));
				Assert.Equal(string.Empty, LocalizedString.getString(null));
			} finally {
				CultureInfo.CurrentUICulture = culture;
			}
		}

		[Fact]
		public void stageDataGivesHeightsTypesDummyHeightsAndTheGoal() {
			// The middle row is lane 1. "2-0-3" is height 2 with dummy height 0 and change
			// distance 3, "3l" is a landing point and "0" is a hole. "1rg" is typed REAR_JUMP even
			// though it holds the first g. The longest row, lane 2, has nine entries, which
			// matches the total brick count of 9.
			GameController.stageDataForDev_str = "1,1,1,1,1,1,\n1,2-0-3,3l,0,1rg,2g,1f,\n1,1,1,1,1,1,1,1,9,\n";
			try {
				game.load("game");
				var stage = GameObject.Find("stage").GetComponent<Stage>();
				var bricks = Enumerable.Range(0, 7).Select(i => stage.getBrickAt(1, i)).ToArray();
				Assert.Equal(new[] { 1, 2, 3, 0, 1, 2, 1 }, bricks.Select(brick => brick.height));
				Assert.Equal(new[] { -1, 0, -1, -1, -1, -1, -1 }, bricks.Select(brick => brick.dummyHeight));
				Assert.Equal(3, bricks[1].heightChangeDistance);
				Assert.True(bricks[2].isLandingPoint);
				Assert.True(bricks[3].isHole);
				Assert.Equal(new[] { BrickType.NORMAL, BrickType.NORMAL, BrickType.NORMAL, BrickType.NORMAL, BrickType.REAR_JUMP, BrickType.GOAL, BrickType.FRONT_JUMP },
					bricks.Select(brick => brick.type));
				// The entry after the last separator is not a brick; the goal is the first "g".
				Assert.Null(stage.getBrickAt(1, 7));
				Assert.Equal(9, stage.getTotalBricksCount());
				Assert.Equal(4, stage.getStageLength());
			} finally {
				// Cleared so that later loads of the game scene use the normal stage files.
				GameController.stageDataForDev_str = null;
			}
		}

		[Fact]
		public void medalTimesAreInclusiveFromGoldDown() {
			// For stage 1, gold still holds at exactly 56300 ms and is lost 10 ms later. Bronze
			// holds through exactly 58750 ms.
			Assert.Equal(TimeSpan.FromMilliseconds(57400), TimeAttackIndex.getIndexes(1)[1]);
			Assert.Equal(Medal.GOLD, TimeAttackIndex.checkMedal(1, TimeSpan.FromMilliseconds(56300)));
			Assert.Equal(Medal.SILVER, TimeAttackIndex.checkMedal(1, TimeSpan.FromMilliseconds(56310)));
			Assert.Equal(Medal.BRONZE, TimeAttackIndex.checkMedal(1, TimeSpan.FromMilliseconds(58750)));
			Assert.Equal(Medal.NONE, TimeAttackIndex.checkMedal(1, TimeSpan.FromMilliseconds(58760)));
		}

		[Fact]
		public void medalCoinsPayTheNewMedalLessTheOldOne() {
			var holder = new GameObject("holder");
			// The object is inactive before AddComponent, so Unity does not call the controller's
			// Awake. The private method is then reached through reflection.
			holder.SetActive(false);
			var controller = holder.AddComponent<GameController>();
			var calc = typeof(GameController).GetMethod("calcMedalCoinAmount", BindingFlags.NonPublic | BindingFlags.Instance);
			int coins(Medal old, Medal won) {
				return (int)calc.Invoke(controller, new object[] { old, won });
			}
			Assert.Equal(0, coins(Medal.GOLD, Medal.NONE));
			// Bronze is worth 5, silver 15 and gold 30, and the payout is new minus old: bronze to
			// gold gives 30−5=25. An equal or lower medal pays 0.
			Assert.Equal(5, coins(Medal.NONE, Medal.BRONZE));
			Assert.Equal(15, coins(Medal.NONE, Medal.SILVER));
			Assert.Equal(10, coins(Medal.BRONZE, Medal.SILVER));
			Assert.Equal(30, coins(Medal.NONE, Medal.GOLD));
			Assert.Equal(25, coins(Medal.BRONZE, Medal.GOLD));
			Assert.Equal(15, coins(Medal.SILVER, Medal.GOLD));
			Assert.Equal(0, coins(Medal.GOLD, Medal.GOLD));
			Assert.Equal(30, coins(Medal.GOLD, Medal.PLATINA));
		}

		[Fact]
		public void livesAndCoinsNeverGoBelowZero() {
			// A stored negative life reads as 0, and decrement then refuses and reports false.
			PlayerPrefs.SetInt("life", -3);
			Assert.Equal(0, LifeModel.getCurrentValue());
			Assert.False(LifeModel.decrement());
			PlayerPrefs.SetInt("life", 1);
			Assert.True(LifeModel.decrement());
			Assert.Equal(0, LifeModel.getCurrentValue());

			PlayerPrefs.SetInt("coin", 150);
			Assert.False(CoinModel.use(151));
			Assert.Equal(150, CoinModel.getCurrentValue());
			Assert.True(CoinModel.use(100));
			// The balance runs down over half a second, never below the target on the way.
			Program.run("wait 0.25");
			Assert.InRange(CoinModel.getCurrentValue(), 51, 149);
			Program.run("wait 0.3");
			Assert.Equal(50, CoinModel.getCurrentValue());
		}

		[Fact]
		public void theGiftCoinComesAnHourAfterTheLastOne() {
			// With no stored time, a new timer puts the next gift an hour away, which shows as
			// 59:59.
			PlayerPrefs.SetString("giftCoin_nextGiftAt", "");
			GiftCoinTimer timer = null;
			Engine.Invoke(() => timer = new GameObject("timer").AddComponent<GiftCoinTimer>());
			Assert.False(timer.canGetGiftCoin());
			Assert.Equal("59:59", timer.getNextGiftAtString());
			// The time is stored as the string form of DateTime.ToBinary. A second in the past
			// makes the gift available.
			PlayerPrefs.SetString("giftCoin_nextGiftAt", DateTime.Now.AddSeconds(-1).ToBinary().ToString());
			Assert.True(timer.canGetGiftCoin());
		}

		[Fact]
		public void theDataBaseLoadsWhatItSavedAndRefusesOtherTypes() {
			var db = new DataBase();
			foreach (var id in new[] { 3, 1, 2 }) {
				db.addStage(new StageModel { stageId = id, isOpened = true, achievedMedal = Medal.SILVER });
			}
			// The duplicate id 1 is not kept, so loading gives back exactly 3, 1, 2 in the order
			// they were added.
			db.addStage(new StageModel { stageId = 1 });
			db.save();
			var loaded = DataBase.load();
			Assert.Equal(new[] { 3, 1, 2 }, loaded.stages.Select(stage => stage.stageId));
			Assert.Equal(Medal.SILVER, loaded.findStageById(2).achievedMedal);
			// Each id is compared with the one before it, not with the largest.
			Assert.Equal(2, loaded.getForwardestStageModel().stageId);

			using (var file = File.Create(Path.Combine(Application.persistentDataPath, "database.bin"))) {
				// The file is overwritten with a serialized list of strings, which load answers
				// with no stages. Main.db.save then writes the game's own database back for later
				// tests.
				new BinaryFormatter().Serialize(file, new List<string> { "stage" });
			}
			Assert.Empty(DataBase.load().stages);
			Main.db.save();
		}

		[Fact]
		public void storedFlagsAreTrueOnlyWhenStoredAsOne() {
			// A value never stored reads as null. A stored 2 is not 1, so the flag reads false.
			Assert.Null(UserDefaults.lastRateVersion);
			PlayerPrefs.SetInt("shouldShowIntro", 2);
			Assert.False(UserDefaults.shouldShowIntro);
			UserDefaults.neverShowRateAppDialog = true;
			Assert.Equal(1, PlayerPrefs.GetInt("neverShowRateAppDialog", 0));
			Assert.True(UserDefaults.neverShowRateAppDialog);
		}

		[Fact]
		public void onAndroidTheRefusingLicenceKeepsTheGameAtTheSplash() {
			Application.platform = RuntimePlatform.Android;
			try {
				game.load("splash");
				// Three seconds gives the licence check time to answer. The dialog scene then sits
				// beside the splash instead of replacing it.
				Program.run("wait 3");
				Assert.Equal(new[] { "splash", "dialog" }, game.scenes());
				Assert.Equal("LICENSE CHECK FAILED", game.text("body_txt"));
			} finally {
				Application.platform = RuntimePlatform.LinuxPlayer;
			}
		}

		[Fact]
		public void offlineTheIntroShowsTheConnectionDialog() {
			Application.internetReachability = NetworkReachability.NotReachable;
			try {
				game.load("intro");
				Program.run("click notYet_btn");
				Program.run("wait 1");
				Assert.Contains("dialog", game.scenes());
				Assert.StartsWith("Could not connect to server.", game.text("body_txt"));
				// No Parse user is signed in while offline.
				Assert.Null(Parse.ParseUser.CurrentUser);
			} finally {
				Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			}
		}
	}
}

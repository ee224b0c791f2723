/*
 * Drives the built game through HostPlayer, one player per test. Each test passes a list of text
 * commands (wait, click, set, key, show, pause) to run, then checks the returned text and the JSON
 * and binary save files in the player's data path. Several tests call run more than once on one
 * player and rely on that path outliving a run, so a later run starts from the saves and prefs of
 * the earlier one. write and saveStages seed those files between runs. Environment entries chosen
 * before a run set the language, the Facebook account file, the product name and the web origin;
 * the web origin points at a LocalServer that records the request paths it gets.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using Xunit;

// The host plays in real time, so the job test classes run side by side.
[assembly: CollectionBehavior(MaxParallelThreads = 8)]

namespace Game.Tests {
	/// <summary>
	/// One test for each part of play, each through the built host as a player drives it.
	/// </summary>
	public abstract class JobTests {
		// Commands and lists of commands, in order.
		protected static string[] with(params object[] parts) {
			// Each part must be a string or a string[], and any other type throws
			// InvalidCastException in the cast. For example, with("a", new[] { "b", "c" }, "d")
			// gives a, b, c, d. A null part becomes a single null command, because null as
			// string[] falls through to the cast.
			return parts.SelectMany(part => part as string[] ?? new[] { (string)part }).ToArray();
		}

		// A save file as the game writes it, with these stages opened and the first ones cleared.
		protected static void saveStages(HostPlayer player, int opened, int cleared, int lastRetryCount = 0) {
			// Builds ids 1 to opened, marking an id as cleared when id <= cleared. Only the last
			// opened stage gets lastRetryCount. For example, saveStages(p, 1, 0, 49) writes stage
			// 1 as opened, not cleared, with 49 retries. File.Create overwrites any earlier
			// database.bin, so calling this between runs resets stage progress but leaves
			// playerprefs.json and parse.json alone.
			var db = new DataBase();
			for (int id = 1; id <= opened; id++) {
				db.stages.Add(new StageModel { stageId = id, isOpened = true, isCleared = id <= cleared, retryCount = id == opened ? lastRetryCount : 0 });
			}
			using (var file = File.Create(Path.Combine(player.dataPath, "database.bin"))) {
				new BinaryFormatter().Serialize(file, db);
			}
		}
	}

	public class StartJobTests : JobTests {
		[Fact]
		public void launchGoesToTheIntroFirstAndToTheTitleLater() {
			var player = new HostPlayer();
			// notYet_btn leaves the intro without a login. The first run must pass through the
			// intro and log the opening of stage 1 before any other save exists.
			var first = player.run("wait 1", "show", "click notYet_btn", "wait 1");
			Assert.Contains("Stage#1をopenします", first);
			Assert.Contains("遅延推定完了!0", first);
			Assert.Contains("== scene intro", first);
			// The same player keeps its files, so this run starts from what the first one saved
			// and goes straight to the title.
			var second = player.run("wait 1", "show");
			Assert.Contains("== scene title", second);
			Assert.DoesNotContain("== scene intro", second);
		}

		[Fact]
		public void startWithoutFacebookSignsUpAnAnonymousUser() {
			var player = new HostPlayer();
			var output = player.run(with(HostPlayer.toTitle, "show"));
			Assert.Contains("== scene title", output);
			var parse = player.read("parse.json");
			Assert.Contains("\"className\": \"_User\"", parse);
			Assert.Contains("\"className\": \"_Installation\"", parse);
			// A null currentUser would mean the anonymous sign-up made objects but never logged
			// the user in.
			Assert.DoesNotContain("\"currentUser\": null", parse);
		}

		[Fact]
		public void facebookLoginAddsCoinsAndACancelledOneStays() {
			var player = new HostPlayer();
			// FACEBOOK_ACCOUNT is not set yet, so the login does not complete: the player stays on
			// the intro and never reaches the loading scene.
			var cancelled = player.run("wait 1", "click login_btn", "wait 2", "show");
			Assert.Contains("== scene intro", cancelled);
			Assert.DoesNotContain("== scene loading", cancelled);
			player.write("account.json", "{\"id\": \"f0\", \"name\": \"Me\", \"friends\": []}");
			player.environment["FACEBOOK_ACCOUNT"] = Path.Combine(player.dataPath, "account.json");
			// Once the account file exists and is named in the environment, the same clicks reach
			// the title, and the coin total in the prefs becomes 700.
			var output = player.run("wait 1", "click login_btn", "wait 2", "show");
			Assert.Contains("== scene title", output);
			Assert.Contains("\"coin\":700", player.read("playerprefs.json"));
			Assert.Contains("\"facebookId\": \"f0\"", player.read("parse.json"));
		}

		[Fact]
		public void settingsShowAndKeepTheLatency() {
			var player = new HostPlayer();
			var output = player.run(with(HostPlayer.toTitle, "click settings_btn", "wait 0.5", "set latency_slider 120", "show", "key escape", "wait 1"));
			Assert.Contains("latency_txt: 120ms", output);
			// The back key closes the settings alone, and saves as OK does.
			Assert.DoesNotContain("アプリを終了します", output);
			Assert.Contains("\"musicLatency\":120", player.read("playerprefs.json"));
			// This second run reopens the settings to check that 120 survived a restart. Escape
			// pressed on the title, with no window open, is what logs the quit line this time.
			output = player.run("wait 1", "click settings_btn", "wait 0.5", "show", "click ok_btn", "wait 1", "key escape", "wait 0.5");
			Assert.Contains("latency_txt: 120ms", output);
			Assert.Contains("アプリを終了します", output);
		}

		[Fact]
		public void textsFollowTheSystemLanguage() {
			var player = new HostPlayer();
			// The texts follow this value; the other tests leave LANG unset and assert the English
			// texts.
			player.environment["LANG"] = "ja_JP.UTF-8";
			var output = player.run(with("wait 1", "show", HostPlayer.toTitle, "show"));
			Assert.Contains("not_yet: 今はしない", output);
			Assert.Contains("settings: 設定", output);
		}

		[Fact]
		public void progressIsKeptAcrossAStart() {
			var player = new HostPlayer();
			// One jump and five seconds of waiting end in a miss at 8%, which costs one life. The
			// latency set afterwards must reach the prefs before the run ends.
			player.run(with(HostPlayer.toStage(1), "click jump_btn", "wait 5", "click title_btn", "wait 2",
				"click settings_btn", "wait 0.5", "set latency_slider 50", "click ok_btn", "wait 1"));
			var prefs = player.read("playerprefs.json");
			// Read before the restart, so the comparison below shows that the next start reuses
			// the Parse user instead of signing up a new one.
			var user = System.Text.Json.Nodes.JsonNode.Parse(player.read("parse.json"))["currentUser"].ToString();
			var output = player.run("wait 1", "show", "click settings_btn", "wait 0.5", "show");
			Assert.Contains("progress_txt: 8%", output);
			Assert.Contains("latency_txt: 50ms", output);
			// prefs was read after the first run, so the life count here is the one left after its
			// single miss.
			Assert.Contains("\"life\":9", prefs);
			Assert.Equal(user, System.Text.Json.Nodes.JsonNode.Parse(player.read("parse.json"))["currentUser"].ToString());
		}
	}

	public class TitleJobTests : JobTests {
		[Fact]
		public void choosingAStagePagesOpensTheGameOrTheNoLifeScreen() {
			var player = new HostPlayer();
			saveStages(player, 4, 3);
			var output = player.run(with(HostPlayer.toTitle, "click stage_btn4", "wait 1", "show", "click nextPage_btn", "wait 1", "show",
				"click prevPage_btn", "wait 1", "click stage_btn5", "wait 1.5", "show", "click stage_btn1", "wait 1.5", "show"));
			// Text before the first "== scene" lands in pages[0], so pages[1] to pages[4] are the
			// four show commands in order.
			var pages = output.Split("== scene");
			// Stage 4 is open, but its data is not made yet.
			Assert.StartsWith(" title", pages[1]);
			Assert.Contains("comingSoon_txt: Coming soon", pages[1]);
			Assert.Contains("stageId_txt: 18", pages[2]);
			// The newline makes this match only a text of exactly 9, not one that merely starts
			// with 9. The second page must not repeat the first page's stages.
			Assert.DoesNotContain("stageId_txt: 9\n", pages[2]);
			// Stage 5 is beyond the four opened stages, so clicking it leaves the title in place.
			Assert.StartsWith(" title", pages[3]);
			Assert.Contains("stageId_txt: Stage 1", pages[4]);
			// Overwriting the prefs with zero lives, and the intro flag off, sends the next stage
			// click to the noLife scene instead of the game.
			player.write("playerprefs.json", "{\"ints\":{\"life\":0,\"shouldShowIntro\":0}}");
			Assert.Contains("== scene noLife", player.run("wait 1", "click stage_btn1", "wait 1", "show"));
		}

		[Fact]
		public void noLivesCoinsAndTheStore() {
			var player = new HostPlayer();
			player.write("playerprefs.json", "{\"ints\":{\"life\":0}}");
			// Both useCoin_btn clicks come without a wait between them, so both land before the
			// screen can change.
			var output = player.run(with(HostPlayer.toTitle, "click stage_btn1", "wait 1", "show", "click howToGetCoin_btn", "wait 1", "show", "click giftCoin_btn",
				"click closeHowToGetCoinWindow_btn", "wait 1", "click useCoin_btn", "click useCoin_btn", "wait 3", "show"));
			Assert.Contains("== scene noLife", output);
			// The first gift is an hour away: the open how-to window does not offer it.
			Assert.Contains("[closeHowToGetCoinWindow_btn]", output);
			Assert.DoesNotContain("[giftCoin_btn]", output);
			// A double tap refills twice, and pays for both.
			Assert.Contains("\"coin\":300", player.read("playerprefs.json"));
			// Starting from 500 coins and 0 lives, the asserted 300 and 20 mean each refill cost
			// 100 coins and gave 10 lives.
			Assert.Contains("\"life\":20", player.read("playerprefs.json"));
			// ToBinary gives a long, which is stored as a string two hours in the past, so the
			// next gift is already due when this run starts.
			var past = System.DateTime.Now.AddHours(-2).ToBinary();
			player.write("playerprefs.json", "{\"ints\":{\"life\":0,\"coin\":50,\"shouldShowIntro\":0},\"strings\":{\"giftCoin_nextGiftAt\":\"" + past + "\"}}");
			// The due gift is tapped first with the how-to window closed, where it is not to be had.
			output = player.run("wait 1", "click stage_btn1", "wait 1", "click giftCoin_btn", "click useCoin_btn", "wait 1", "show", "click positive_btn", "click positive_btn", "wait 1",
				"click giftCoin_btn", "wait 4", "click closeHowToGetCoinWindow_btn", "wait 1", "click buyCoin_btn", "wait 1", "show", "click positive_btn", "wait 1", "click playAd_btn", "wait 4");
			// 50 coins are not enough for a refill, so useCoin_btn opens the dialog with this
			// body.
			Assert.Contains("body_txt: You don't have enough coins.", output);
			// The dialog's OK counts once: a second tap during its fade-out finds no button to run it again.
			Assert.Contains("no active button positive_btn", output);
			Assert.Contains("header_txt: Purchase failed", output);
			// 50, the gift of 30 (once) and the rewarded ad's 20.
			Assert.Contains("\"coin\":100", player.read("playerprefs.json"));
		}

		[Fact]
		public void theGameOpeningShowsTheStageClearRatio() {
			var player = new HostPlayer();
			player.write("parse.json", "{\"currentUser\": null, \"objects\": [{\"className\": \"StageStatics\", \"objectId\": \"s1\", \"stage1\": 0.42}]}");
			// A stored ratio of 0.42 is shown as the percentage 42 with its two decimals in a
			// smaller size.
			Assert.Contains("ratio_txt: 42<size=50>.00</size>%", player.run(with(HostPlayer.toStage(1), "show")));
		}
	}

	public class PlayJobTests : JobTests {
		[Fact]
		public void playingAStageShowsHintsProgressAndClears() {
			var player = new HostPlayer();
			// clear returns the taps that get through the whole of stage 1. Splitting it after the
			// fifth tap puts the first show at the second hole's hint, at 20% progress.
			var taps = HostPlayer.clear(HostPlayer.stageData(1));
			// Up to the jump over the second hole, whose hint shows from brick 20.
			var output = player.run(with(HostPlayer.toStage(1), taps.Take(5).ToArray(), "show", taps.Skip(5).ToArray(), "wait 1", "show"));
			Assert.Contains("tutorial_txt: Another hole! Tap on the beat again.", output);
			Assert.Contains("progress_txt: 20%", output);
			Assert.Contains("header_txt: Stage 1 cleared!", output);
			Assert.Contains("retryCount_txt: Cleared on your first try!", output);
		}
	}

	public class MissJobTests : JobTests {
		[Fact]
		public void missingUsesALifeCountsTheRetryAndKeepsTheBest() {
			var player = new HostPlayer();
			var output = player.run(with(HostPlayer.toStage(1), "click jump_btn", "wait 5", "show",
				"click retry_btn", "wait 2", "show", "click jump_btn", "wait 5", "click title_btn", "wait 2", "show"));
			// The best progress stays at the 8% of the first miss, because the second miss reaches
			// no further.
			Assert.Contains("currentbBestProgress_txt: Best: 8%", output);
			Assert.Contains("life_txt: 9", output);
			Assert.Contains("retryCount_txt: 2nd try", output);
			Assert.Contains("Amplitude: event miss {progress=8,", output);
			// With 500 coins the first miss keeps the ad balloon at scale zero: its buttons are not there.
			Assert.DoesNotContain("[playAd_btn]", output);
			// Only the last title scene is searched, so the 8% must come from the progress saved
			// by the misses, not from a game scene.
			Assert.Contains("progress_txt: 8%", output.Substring(output.LastIndexOf("== scene title")));
			player.write("playerprefs.json", "{\"ints\":{\"life\":1,\"shouldShowIntro\":0}}");
			// One life, one miss and a retry leave no life to start again with, so the retry leads
			// to noLife.
			Assert.Contains("== scene noLife", player.run("wait 1", "click stage_btn1", "wait 1.5", "click jump_btn", "wait 5", "click retry_btn", "wait 1", "show"));
		}

		[Fact]
		public void pauseStopsTheGameAndCountsDownOnResume() {
			var player = new HostPlayer();
			var output = player.run(with(HostPlayer.toStage(1), "click jump_btn", "wait 1", "key escape", "wait 2", "show",
				"click resume_btn", "wait 1.2", "show", "wait 3", "show", "pause on", "wait 1", "show"));
			var scenes = output.Split("== scene ");
			Assert.Contains(scenes, scene => scene.StartsWith("gamePause") && scene.Contains("[resume_btn]"));
			Assert.Contains(scenes, scene => scene.StartsWith("gamePause") && scene.Contains("number_txt: 2"));
			// Time stands still through the pause and its countdown, then the ball goes on.
			var progress = System.Text.RegularExpressions.Regex.Matches(output, "progress_txt: (\\d+)%").Select(match => int.Parse(match.Groups[1].Value)).ToArray();
			Assert.Equal(progress[0], progress[1]);
			Assert.True(progress[2] > progress[1]);
			// "pause on" pauses the host application, and the game must answer by showing its
			// pause scene.
			Assert.StartsWith("gamePause", scenes.Last());
		}

		[Fact]
		public void sharingSendsTheShareTextToTheAndroidIntent() {
			var player = new HostPlayer();
			var output = player.run(with(HostPlayer.toStage(1), "click jump_btn", "wait 6", "click share_btn", "wait 1"));
			Assert.Contains("putExtra(android.intent.extra.TEXT, I made it 8% of the way through Stage 1!", output);
			Assert.Contains("#StepsStage1", output);
			Assert.Contains("AndroidJavaObject(android.content.Intent).setType(image/png)", output);
			Assert.Contains("startActivity", output);
			// The saved 49 retries plus this run's miss give the 50 times that the retry-count
			// share text quotes.
			saveStages(player, 1, 0, 49);
			output = player.run("wait 1", "click stage_btn1", "wait 1.5", "click jump_btn", "wait 6", "show", "click share_btn", "wait 2");
			Assert.Contains("== scene shareRetryCount", output);
			Assert.Contains("putExtra(android.intent.extra.TEXT, I've retried Stage 1 50 times", output);
			Assert.Contains("AndroidJavaObject(android.content.Intent).setType(image/png)", output);
		}
	}

	public class ClearJobTests : JobTests {
		[Fact]
		public void clearingOpensTheNextStageAndLaterClearsGiveMedals() {
			var player = new HostPlayer();
			saveStages(player, 2, 1);
			var taps = HostPlayer.clear(HostPlayer.stageData(2));
			// The second argument to clear adds the five voluntary leaps that the comment below
			// describes.
			var leaps = HostPlayer.clear(HostPlayer.stageData(2), 5);
			// Closes the medal screen, goes back to the title and replays stage 2 with the given
			// taps, then shows the clear scene.
			string[] again(string[] clear) {
				return with("click close_btn", "wait 4", "click title_btn", "wait 2", "click stage_btn2", "wait 1.5", clear, "wait 1", "show");
			}
			// The first clear, a plain one, one with five voluntary leaps, and the same all on the beat.
			var output = player.run(with(HostPlayer.toStage(2), taps, "wait 1", "show", "click title_btn", "wait 2", "show",
				"click stage_btn2", "wait 1.5", taps, "wait 1", "show", again(leaps), again(leaps)));
			var scenes = output.Split("== scene ");
			Assert.Contains(scenes, scene => scene.StartsWith("stageClear") && scene.Contains("header_txt: Stage 2 cleared!"));
			// Stage 3 is open on the title: it shows its progress.
			Assert.Equal(3, scenes.First(scene => scene.StartsWith("title")).Split("progress_txt:").Length - 1);
			// The medal follows the clear time on the real clock: bronze (16.8 s), gold (14.1 s), then platina.
			var medalTimes = scenes.Where(scene => scene.StartsWith("medalAchieved")).Select(scene => scene.Split("time_txt: ")[1].Split('\n')[0]);
			// The first 15 characters hold the size tag and the whole seconds. Math.Min keeps
			// Substring in range for the shorter "All perfect!", which is 12 characters.
			Assert.Equal(new[] { "<size=64>00:16.", "<size=64>00:14.", "All perfect!" }, medalTimes.Select(time => time.Substring(0, Math.Min(15, time.Length))));
			var medalCoins = System.Text.RegularExpressions.Regex.Matches(output, "Amplitude: event receive coin \\{amount=(\\d+), note=メダル").Select(match => match.Groups[1].Value);
			// Three medal scenes but only two medal coin events: 5 first, then 25.
			Assert.Equal(new[] { "5", "25" }, medalCoins);
		}
	}

	public class AdJobTests : JobTests {
		[Fact]
		public void everyNinthPlayShowsTheInterstitialAtTheRetry() {
			var player = new HostPlayer();
			// Repeat yields the same four-command array nine times. Flattening it gives 36
			// commands, which make nine misses, each followed by a retry.
			var plays = Enumerable.Repeat(new[] { "click jump_btn", "wait 5", "click retry_btn", "wait 2" }, 9).SelectMany(play => play).ToArray();
			var output = player.run(with(HostPlayer.toStage(1), plays, "show"));
			// Split gives one more piece than there are matches, so Length - 2 == 1 means the ad
			// line appears exactly twice.
			Assert.Equal(1, output.Split("広告を表示します").Length - 2);
			Assert.Contains("AppLovin: showing an interstitial", output);
			// Nine misses after the first try make this the tenth try.
			Assert.Contains("retryCount_txt: 10th try", output);
		}
	}

	public class OnlineJobTests : JobTests {
		[Fact]
		public void theRateDialogComesOnceForThisVersion() {
			var player = new HostPlayer();
			saveStages(player, 3, 2);
			var output = player.run(with(HostPlayer.toStage(3), HostPlayer.clear(HostPlayer.stageData(3)), "wait 2", "show", "click later_btn", "wait 1"));
			Assert.Contains("== scene rateApp", output);
			// The JsonNode indexer gives null for a missing key, so "later" must store no rate
			// version.
			Assert.Null(System.Text.Json.Nodes.JsonNode.Parse(player.read("playerprefs.json"))["strings"]["lastRateVersion"]);
			// saveStages rewrites only the stage database, so the prefs from the "later" choice
			// still apply in this run.
			saveStages(player, 3, 2, 39);
			output = player.run("wait 1", "click stage_btn3", "wait 1.5", "click jump_btn", "wait 6", "show", "click never_btn", "wait 1");
			Assert.Contains("== scene rateApp", output);
			Assert.Contains("\"lastRateVersion\":\"1.0\"", player.read("playerprefs.json"));
			// After "never" stores version 1.0, a stage with a new retry count must not bring the
			// dialog back.
			saveStages(player, 3, 2, 79);
			Assert.DoesNotContain("== scene rateApp", player.run("wait 1", "click stage_btn3", "wait 1.5", "click jump_btn", "wait 6", "show"));
		}

		[Fact]
		public void friendsStandOnTheirBricksAndArePassed() {
			// An empty route table still records every request path, which is what the picture
			// check below relies on.
			using (var server = new LocalServer(new System.Collections.Generic.Dictionary<string, string>())) {
				var player = new HostPlayer();
				player.write("account.json", "{\"id\": \"f0\", \"name\": \"Me\", \"friends\": [{\"id\": \"f1\", \"name\": \"Friend\"}]}");
				// The friend is stored at position 10 on stage 1. After four taps and ten seconds,
				// the player must be past it, which gives the PASSED message and a reached
				// position of 24.
				player.write("parse.json", "{\"currentUser\": null, \"objects\": [{\"className\": \"_User\", \"objectId\": \"u1\", \"facebookId\": \"f1\", \"reachedStage\": 1, \"reachedPosition\": 10, \"reachedLine\": 1}]}");
				player.environment["FACEBOOK_ACCOUNT"] = Path.Combine(player.dataPath, "account.json");
				player.environment["WWW_ORIGIN"] = server.origin;
				var taps = HostPlayer.clear(HostPlayer.stageData(1));
				var output = player.run(with("wait 1", "click login_btn", "wait 2", "show", "click stage_btn1", "wait 1.5", taps.Take(4).ToArray(), "wait 10"));
				Assert.Contains("friendCount_txt: 1", output);
				Assert.Contains("stage1で自分より進んでいるユーザーは1人います", output);
				Assert.Contains("/f1/picture", server.requests);
				var parse = player.read("parse.json");
				Assert.Contains("\"message\": \"PASSED\"", parse);
				Assert.Contains("\"reachedPosition\": 24", parse);
				// Signed out of Facebook on this phone, the friends request fails while the Parse user stays linked.
				player.environment.Remove("FACEBOOK_ACCOUNT");
				// Without the account file, the friends request cannot succeed, but the run must
				// still load stage 1 without logging an exception.
				Assert.DoesNotContain("Exception", player.run("wait 1", "click stage_btn1", "wait 1.5"));
			}
		}

		[Fact]
		public void aDevelopBuildReloadsTheStageData() {
			// Only the fourth link of the entry is the stage's CSV address; the local server
			// answers at /stage1.csv.
			var feed = "<feed><entry><title>stage1</title><link href='a'/><link href='b'/><link href='c'/><link href='https://sheets.example/stage1.csv'/></entry></feed>";
			// Three lines of eight cells, one of which carries a suffix. The clear below computes
			// its taps from this same text, so the reload must replace stage 1 for those taps to
			// reach the end.
			var stage = "1,1,1,1,1,1,1,1,\n1,1,1,1,1,1g,1,1,\n1,1,1,1,1,1,1,1,\n";
			using (var server = new LocalServer(new System.Collections.Generic.Dictionary<string, string> {
				{ "/feeds/worksheets/SPREADSHEET_ID/public/values", feed }, { "/stage1.csv", stage } })) {
				var player = new HostPlayer();
				// A "[DEV]" product name is what gives the stage screen its reloadStageData_btn,
				// which the commands below click.
				player.environment["PRODUCT_NAME"] = "[DEV] Game";
				player.environment["WWW_ORIGIN"] = server.origin;
				var output = player.run(with(HostPlayer.toStage(1), "click reloadStageData_btn", "wait 2", HostPlayer.clear(stage), "wait 1", "show"));
				Assert.Contains("/feeds/worksheets/SPREADSHEET_ID/public/values", server.requests);
				Assert.Contains("/stage1.csv", server.requests);
				Assert.Contains("header_txt: Stage 1 cleared!", output);
			}
		}
	}
}

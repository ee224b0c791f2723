using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests {
	/// <summary>
	/// One test a job (shared/JOBS.md), each through the built host as a player drives it.
	/// </summary>
	public class JobTests {
		// Commands and lists of commands, in order.
		static string[] with(params object[] parts) {
			return parts.SelectMany(part => part as string[] ?? new[] { (string)part }).ToArray();
		}

		// A save file as the game writes it, with these stages opened and the first ones cleared.
		static void saveStages(HostPlayer player, int opened, int cleared) {
			var db = new DataBase();
			for (int id = 1; id <= opened; id++) {
				db.stages.Add(new StageModel { stageId = id, isOpened = true, isCleared = id <= cleared, progress = id <= cleared ? 1 : 0 });
			}
			using (var file = File.Create(Path.Combine(player.dataPath, "database.bin"))) {
				new BinaryFormatter().Serialize(file, db);
			}
		}

		[Fact]
		public void launchGoesToTheIntroFirstAndToTheTitleLater() {
			var player = new HostPlayer();
			var first = player.run("wait 1", "show", "click notYet_btn", "wait 1");
			Assert.Contains("Stage#1をopenします", first);
			Assert.Contains("遅延推定完了!0", first);
			Assert.Contains("== scene intro", first);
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
			Assert.DoesNotContain("\"currentUser\": null", parse);
		}

		[Fact]
		public void facebookLoginAddsCoinsAndACancelledOneStays() {
			var player = new HostPlayer();
			var cancelled = player.run("wait 1", "click login_btn", "wait 2", "show");
			Assert.Contains("== scene intro", cancelled);
			Assert.DoesNotContain("== scene loading", cancelled);
			player.write("account.json", "{\"id\": \"f0\", \"name\": \"Me\", \"friends\": []}");
			player.environment["FACEBOOK_ACCOUNT"] = Path.Combine(player.dataPath, "account.json");
			var output = player.run("wait 1", "click login_btn", "wait 2", "show");
			Assert.Contains("== scene title", output);
			Assert.Contains("\"coin\":700", player.read("playerprefs.json"));
			Assert.Contains("\"facebookId\": \"f0\"", player.read("parse.json"));
		}

		[Fact]
		public void choosingAStagePagesOpensTheGameOrTheNoLifeScreen() {
			var player = new HostPlayer();
			var output = player.run(with(HostPlayer.toTitle, "click nextPage_btn", "wait 1", "show",
				"click prevPage_btn", "wait 1", "click stage_btn2", "wait 1.5", "show", "click stage_btn1", "wait 1.5", "show"));
			var pages = output.Split("== scene");
			Assert.Contains("stageId_txt: 18", pages[1]);
			Assert.DoesNotContain("stageId_txt: 9\n", pages[1]);
			Assert.StartsWith(" title", pages[2]);
			Assert.Contains("stageId_txt: Stage 1", pages[3]);
			player.write("playerprefs.json", "{\"ints\":{\"life\":0,\"shouldShowIntro\":0}}");
			Assert.Contains("== scene noLife", player.run("wait 1", "click stage_btn1", "wait 1", "show"));
		}

		[Fact]
		public void settingsShowAndKeepTheLatency() {
			var player = new HostPlayer();
			var output = player.run(with(HostPlayer.toTitle, "click settings_btn", "wait 0.5", "set latency_slider 120", "show", "click ok_btn", "wait 1"));
			Assert.Contains("latency_txt: 120ms", output);
			Assert.Contains("\"musicLatency\":120", player.read("playerprefs.json"));
			Assert.Contains("latency_txt: 120ms", player.run("wait 1", "click settings_btn", "wait 0.5", "show"));
		}

		[Fact]
		public void playingAStageShowsHintsProgressAndClears() {
			var player = new HostPlayer();
			var taps = HostPlayer.clear(HostPlayer.stageData(1));
			// Up to the jump over the second hole, whose hint shows from brick 20.
			var output = player.run(with(HostPlayer.toStage(1), taps.Take(5).ToArray(), "show", taps.Skip(5).ToArray(), "wait 1", "show"));
			Assert.Contains("tutorial_txt: Another hole! Tap on the beat again.", output);
			Assert.Contains("progress_txt: 20%", output);
			Assert.Contains("header_txt: Stage 1 cleared!", output);
			Assert.Contains("retryCount_txt: Cleared on your first try!", output);
		}
	}
}

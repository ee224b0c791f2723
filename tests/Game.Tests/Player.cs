using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Game.Tests {
	/// <summary>
	/// Plays the built host as a player does: a process of its own with a fresh data folder, typed
	/// commands on its input, and what it printed as the answer.
	/// </summary>
	public sealed class HostPlayer {
		public readonly string dataPath = Directory.CreateTempSubdirectory("game-test").FullName;
		public readonly Dictionary<string, string> environment = new Dictionary<string, string>();

		public string run(params string[] commands) {
			var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll")) {
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				UseShellExecute = false,
			};
			start.Environment["PERSISTENT_DATA_PATH"] = dataPath;
			foreach (var pair in environment) {
				start.Environment[pair.Key] = pair.Value;
			}
			using (var process = Process.Start(start)) {
				var output = process.StandardOutput.ReadToEndAsync();
				foreach (var command in commands) {
					process.StandardInput.WriteLine(command);
				}
				process.StandardInput.Close();
				process.WaitForExit();
				// Kept beside the data, to read when a test fails.
				File.AppendAllText(Path.Combine(dataPath, "host-output.txt"), output.Result);
				return output.Result;
			}
		}

		public void write(string file, string text) {
			File.WriteAllText(Path.Combine(dataPath, file), text);
		}

		public string read(string file) {
			return File.ReadAllText(Path.Combine(dataPath, file));
		}

		/// <summary>
		/// From the splash to the title, signed up without Facebook on a first start.
		/// </summary>
		public static readonly string[] toTitle = { "wait 1", "click notYet_btn", "wait 1" };

		public static string[] toStage(int slot) {
			return toTitle.Concat(new[] { "click stage_btn" + slot, "wait 1.5" }).ToArray();
		}

		/// <summary>
		/// The taps that clear a stage's data: the first tap starts the music, then one tap just
		/// after the beat that lands on the brick before each hole or wall, and before the first
		/// flat stretches as many voluntary leaps as asked, then the wait to the goal.
		/// </summary>
		public static string[] clear(string stageData, int leaps = 0) {
			var lanes = stageData.Split('\n').Take(3).Select(row => row.Split(',')).ToArray();
			int height(int lane, int position) {
				return lanes[lane][position][0] - '0';
			}
			bool flat(int lane, int position) {
				return Enumerable.Range(position, 3).All(at => lanes[lane][at].Length == 1 && height(lane, at) == height(lane, position));
			}
			var commands = new List<string> { "click jump_btn" };
			int frame = 1, lane = 1, position = 2, beat = 1;
			while (!lanes[lane][position].Contains('g')) {
				var entry = lanes[lane][position];
				int next = position + 1;
				if (entry.Contains('r') || entry.Contains('f')) {
					lane += entry.Contains('r') ? -1 : 1;
				} else if (height(lane, next) == 0 || height(lane, next) > height(lane, position) || (leaps > 0 && flat(lane, position))) {
					// Two frames after the beat: within the perfect timing, and a late jump.
					int tapFrame = beat * 30 + 2;
					commands.Add("wait " + ((tapFrame - frame) / 60.0).ToString(CultureInfo.InvariantCulture));
					commands.Add("click jump_btn");
					frame = tapFrame + 1;
					if (height(lane, next) == 0) {
						next++;
					} else if (height(lane, next) == height(lane, position)) {
						leaps--;
						next++;
					}
				}
				position = next;
				beat++;
			}
			commands.Add("wait " + ((beat * 30 + 30 - frame) / 60.0).ToString(CultureInfo.InvariantCulture));
			return commands.ToArray();
		}

		public static string stageData(int stageId) {
			return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "stages", "stage" + stageId + ".txt"));
		}
	}
}

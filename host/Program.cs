// The start: does Unity's part (the scenes, loading `splash` first, the frame loop) and reads
// typed commands, one a line, from standard input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
	public static void Main(string[] args) {
		start();
		string line;
		while ((line = Console.ReadLine()) != null && run(line)) {
		}
	}

	public static void start() {
		Scenes.register();
		SceneManager.LoadScene("splash");
		Engine.Frame();
	}

	/// <summary>
	/// Runs one typed command; each runs at least one frame. Returns false on quit.
	/// </summary>
	public static bool run(string line) {
		var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) {
			return true;
		}
		switch (words[0]) {
		case "quit":
			return false;
		case "show":
			show();
			break;
		case "click":
			// A tap reaches the game on its main thread, as Unity's input does.
			Engine.Invoke(() => click(words.Length > 1 ? words[1] : ""));
			break;
		case "set":
			var slider = find<Slider>(words.Length > 1 ? words[1] : "");
			if (slider != null && words.Length > 2) {
				Engine.Invoke(() => slider.value = float.Parse(words[2], CultureInfo.InvariantCulture));
			}
			break;
		case "key":
			Engine.PressKey(KeyCode.Escape);
			break;
		case "pause":
			Engine.SendApplicationPause(words.Length > 1 && words[1] == "on");
			break;
		case "wait":
			Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
			return true;
		default:
			Console.WriteLine("commands: show, click NAME, set NAME VALUE, key escape, pause on|off, wait SECONDS, quit");
			break;
		}
		Engine.Frame();
		return true;
	}

	static void show() {
		for (int i = 0; i < SceneManager.sceneCount; i++) {
			var scene = SceneManager.GetSceneAt(i);
			Console.WriteLine("== scene " + scene.name);
			foreach (var root in scene.GetRootGameObjects()) {
				foreach (var text in root.GetComponentsInChildren<Text>()) {
					if (!string.IsNullOrEmpty(text.text) && seen(text)) {
						Console.WriteLine("  " + text.name + ": " + text.text.Replace("\n", "\\n"));
					}
				}
				foreach (var control in root.GetComponentsInChildren<Selectable>()) {
					if ((control is Button || control is Toggle) && seen(control)) {
						Console.WriteLine("  [" + control.name + "]" + (control.interactable ? "" : " (disabled)"));
					}
				}
			}
		}
	}

	static void click(string name) {
		var toggle = find<Toggle>(name, true);
		if (toggle != null) {
			toggle.isOn = !toggle.isOn;
			return;
		}
		var button = find<Button>(name, true);
		if (button == null || !button.interactable) {
			Console.WriteLine("no active button " + name);
			return;
		}
		button.onClick.Invoke();
	}

	// What Unity draws and lets a tap hit: active, and not scaled to zero through its parents.
	static bool seen(Component control) {
		var scale = control.transform.lossyScale;
		return control.gameObject.activeInHierarchy && scale.x != 0 && scale.y != 0;
	}

	// The top-most scene first, as the player sees and taps it.
	static T find<T>(string name, bool seenOnly = false) where T : Component {
		for (int i = SceneManager.sceneCount - 1; i >= 0; i--) {
			var found = SceneManager.GetSceneAt(i).GetRootGameObjects()
				.SelectMany(root => root.GetComponentsInChildren<T>())
				.FirstOrDefault(c => c.name == name && (!seenOnly || seen(c)));
			if (found != null) {
				return found;
			}
		}
		return null;
	}
}

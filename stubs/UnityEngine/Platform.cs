// Stand-in for Unity's platform services: Application, Screen, SystemInfo, PlayerPrefs, Debug, Resources, JsonUtility, WWW and the Android bridge.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine {
	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum SystemLanguage { Chinese, English, French, Japanese, ChineseSimplified, ChineseTraditional }

	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public static class Application {
		public static string persistentDataPath {
			get {
				var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "Game");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool isEditor { get { return false; } }
		public static bool isShowingSplashScreen { get { return false; } }
		public static bool genuineCheckAvailable { get { return false; } }
		public static bool genuine { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string productName {
			get { var name = Environment.GetEnvironmentVariable("PRODUCT_NAME"); return string.IsNullOrEmpty(name) ? "Game" : name; }
		}
		/// <summary>
		/// This and identifier are fixed here; Unity returns the version and bundle identifier set
		/// in the project's player settings.
		/// </summary>
		public static string version { get { return "1.0"; } }
		public static string identifier { get { return "com.example.game"; } }
		/// <summary>
		/// Only Japanese and French are told apart here, and every other culture, Chinese included,
		/// reads as English; Unity reports each language it recognises.
		/// </summary>
		public static SystemLanguage systemLanguage {
			get {
				switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) {
					case "ja": return SystemLanguage.Japanese;
					case "fr": return SystemLanguage.French;
					default: return SystemLanguage.English;
				}
			}
		}

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL(" + url + ")"); }

		// No renderer: the capture is a blank (black) PNG of the screen's size.
		public static void CaptureScreenshot(string filename) {
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename), BlankPng(Screen.width, Screen.height));
		}

		static byte[] BlankPng(int width, int height) {
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			var header = new byte[13];
			BigEndian(header, 0, (uint)width);
			BigEndian(header, 4, (uint)height);
			header[8] = 8; // 8 bits a channel, colour type 2 (RGB)
			header[9] = 2;
			Chunk(png, "IHDR", header);
			var pixels = new MemoryStream();
			using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(new byte[(width * 3 + 1) * height]);
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Chunk(Stream s, string type, byte[] data) {
			var buf = new byte[12 + data.Length];
			BigEndian(buf, 0, (uint)data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, buf, 4);
			data.CopyTo(buf, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++) {
				crc ^= buf[i];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BigEndian(buf, 8 + data.Length, ~crc);
			s.Write(buf);
		}
		static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
	}

	public static class Screen {
		public static int width { get; private set; } = 1136;
		public static int height { get; private set; } = 640;
		/// <summary>
		/// Only the refresh rate is set here, so width and height keep their defaults, unlike
		/// Unity, which gives the display's current mode.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { refreshRate = 60 }; } }
		/// <summary>
		/// The fullscreen flag is ignored here; Unity switches the window to or from fullscreen.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
	}

	public static class SystemInfo {
		/// <summary>
		/// Fixed here; Unity reports the device's model.
		/// </summary>
		public static string deviceModel { get { return "Linux"; } }
	}

	// Kept in playerprefs.json in persistentDataPath: read at first use, written by Save only.
	public static class PlayerPrefs {
		sealed class Store {
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}
		static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true };
		static Store store;
		static string storePath;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
		static Store Current {
			get {
				var path = FilePath;
				if (store != null && path == storePath) return store;
				storePath = path;
				try { store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), json) ?? new Store() : new Store(); } catch (Exception e) {
					Debug.LogError("PlayerPrefs: " + path + " is not readable, starting empty: " + e.Message);
					store = new Store();
				}
				return store;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) { return Current.ints.TryGetValue(key, out var v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Current.strings.TryGetValue(key, out var v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { DeleteKey(key); Current.ints[key] = value; }
		public static void SetString(string key, string value) { DeleteKey(key); Current.strings[key] = value; }
		public static void DeleteKey(string key) { Current.ints.Remove(key); Current.strings.Remove(key); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, json)); }
	}

	// One line a message on standard output, with the level: "[Log] text", "[Warning] ...", "[Error] ...", "[Exception] ...".
	public static class Debug {
		static readonly object gate = new object();

		static void Write(string level, object message) {
			var text = (message == null ? "Null" : message.ToString()).Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
			lock (gate) {
				Console.Out.WriteLine("[" + level + "] " + text);
				Console.Out.Flush();
			}
		}

		public static void Log(object message) { Write("Log", message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		// The engine's own reflection frames are left out of the trace.
		public static void LogException(Exception exception) {
			Write("Exception", string.Join("\n", exception.ToString().Split('\n').Where(l =>
				!l.Contains("System.Reflection.") && !l.Contains("InvokeStub_") && !l.Contains("UnityEngine.Hooks.Call")).Select(l => l.TrimEnd('\r'))));
		}
		public static void LogWarningFormat(string format, params object[] args) { Write("Warning", string.Format(format, args)); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) {}
	}

	public class TextAsset : Object {
		public TextAsset(string text) { this.text = text ?? ""; }
		public string text { get; }
		public override string ToString() { return text; }
	}

	public static class Resources {
		// Resources/<path>.<any extension> beside the build output, as a TextAsset.
		public static Object Load(string path) {
			var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			var file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*")
				.Where(f => !f.EndsWith(".meta", StringComparison.Ordinal)).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
			if (file == null) return null;
			var bytes = File.ReadAllBytes(file);
			string text;
			using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) text = reader.ReadToEnd();
			return new TextAsset(text) { name = Path.GetFileName(full) };
		}
	}

	public static class JsonUtility {
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
		/// <summary>
		/// System.Text.Json fills public fields and public properties only, unlike Unity's
		/// JsonUtility, which also fills private [SerializeField] fields and never uses properties.
		/// </summary>
		public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
	}

	// A real HTTP GET, started at construction and finished on another thread; the frame loop never waits for it.
	// WWW_ORIGIN (such as http://127.0.0.1:8080) replaces every URL's scheme and host; it must be on this machine,
	// and without it no request leaves the machine.
	public sealed class WWW : CustomYieldInstruction {
		static readonly HttpClient http = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };
		volatile bool done;
		byte[] data = new byte[0];
		string failure;

		public WWW(string url) {
			var origin = Environment.GetEnvironmentVariable("WWW_ORIGIN");
			if (string.IsNullOrEmpty(origin)) { Fail("offline: set WWW_ORIGIN"); return; }
			if (!Uri.TryCreate(origin, UriKind.Absolute, out var o) || !o.IsLoopback) { Fail("offline: WWW_ORIGIN must be an address on this machine"); return; }
			if (!Uri.TryCreate(url, UriKind.Absolute, out var u)) { Fail("malformed URL: " + url); return; }
			var target = o.GetLeftPart(UriPartial.Authority) + u.PathAndQuery;
			Task.Run(() => Fetch(target));
		}

		async Task Fetch(string target) {
			try {
				using (var response = await http.GetAsync(target).ConfigureAwait(false)) {
					data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				failure = e.Message;
			} finally {
				done = true;
			}
		}

		void Fail(string message) { failure = message; done = true; }

		public string error { get { return done ? failure : null; } }
		public byte[] bytes { get { return done ? data : new byte[0]; } }
		public string text {
			get {
				using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) return reader.ReadToEnd();
			}
		}
		public Texture2D texture { get { var tex = new Texture2D(2, 2); tex.LoadImage(bytes); return tex; } }
		public Texture2D textureNonReadable { get { return texture; } }
		public override bool keepWaiting { get { return !done; } }
	}

	// The Android bridge: no Java here, so every call is logged with its arguments; object results are new stand-ins.
	public class AndroidJavaObject : IDisposable {
		readonly string label;

		public AndroidJavaObject(string className, params object[] args) : this(Stand.In, "AndroidJavaObject", className) { Log("<init>", args); }
		internal enum Stand { In }
		internal AndroidJavaObject(Stand _, string kind, string className) { this.className = className; label = kind + "(" + className + ")"; }

		internal string className { get; }

		public void Call(string methodName, params object[] args) { Log(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { Log(methodName, args); return Result<T>(methodName); }
		public void CallStatic(string methodName, params object[] args) { Log(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { Log(methodName, args); return Result<T>(methodName); }
		public T GetStatic<T>(string fieldName) { Debug.Log(label + "." + fieldName); return Result<T>(fieldName); }
		/// <summary>
		/// Does nothing here; Unity's Dispose releases the Java object reference.
		/// </summary>
		public void Dispose() {}
		public override string ToString() { return label; }

		void Log(string member, object[] args) {
			Debug.Log(label + "." + member + "(" + string.Join(", ", (args ?? new object[0]).Select(Arg)) + ")");
		}
		static string Arg(object a) { return a == null ? "null" : a is bool b ? (b ? "true" : "false") : Convert.ToString(a, CultureInfo.InvariantCulture); }
		/// <summary>
		/// Any result type other than AndroidJavaObject gives its default (null, zero or false)
		/// here, where Unity returns what the Java call returned.
		/// </summary>
		T Result<T>(string member) {
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(Stand.In, "AndroidJavaObject", className + "." + member) : default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(Stand.In, "AndroidJavaClass", className) { Debug.Log(this + ".<init>()"); }
	}
}

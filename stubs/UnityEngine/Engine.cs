// Stand-in for Unity's player loop, scenes, main thread, coroutines, Time and Input (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	// What the host drives: scenes are builders, frames run one at a time (1/60 s of game time each).
	public static class Engine {
		internal sealed class SceneData {
			public readonly string name;
			public SceneData(string name) { this.name = name; }
		}

		internal static readonly SceneData ddol = new SceneData("DontDestroyOnLoad");
		internal static readonly List<SceneData> loaded = new List<SceneData>();
		static SceneData active, building;
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		static readonly List<(string name, LoadSceneMode mode)> loads = new List<(string, LoadSceneMode)>();
		static readonly List<string> unloads = new List<string>();
		static readonly List<Object> doomed = new List<Object>();
		internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysPressed = new HashSet<KeyCode>();
		static readonly MainThread scheduler = new MainThread();
		static readonly object gate = new object();
		internal static Thread mainThread;

		// New objects join the scene being built, else the active scene (the last one loaded Single).
		internal static SceneData SceneForNew { get { return building ?? active; } }
		// While a builder runs, Awake/OnEnable wait until it returns, since it wires fields after AddComponent.
		internal static bool Deferring { get { return building != null; } }

		public static void RegisterScene(string name, Action build) { builders[name] = build; }

		public static void Frame() {
			lock (gate) {
				if (mainThread != null) throw new InvalidOperationException("Engine.Frame cannot run inside a frame");
				Pace();
				OnMain(FrameBody);
			}
		}

		// The game times a clear with DateTime.Now, as on a phone whose frames take their real time: frames
		// start 1/60 s apart on a Stopwatch, and the next few make up for a late one (on a busy machine), so
		// the clock keeps to the game time. A longer gap, such as waiting for a typed command, is not made up.
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		static long lastFrameTicks = long.MinValue / 2;

		static void Pace() {
			long period = System.Diagnostics.Stopwatch.Frequency / 60;
			long due = lastFrameTicks + period;
			long now;
			while ((now = clock.ElapsedTicks) < due) {
				if (due - now > System.Diagnostics.Stopwatch.Frequency / 500) Thread.Sleep(1); else Thread.Yield();
			}
			lastFrameTicks = now - due < 4 * period ? due : now;
		}

		public static void Run(float seconds) {
			int frames = Math.Max(1, (int)Math.Round(seconds * 60));
			for (int i = 0; i < frames; i++) Frame();
		}

		public static void PressKey(KeyCode key) { lock (keysPressed) keysPressed.Add(key); }

		public static void SendApplicationPause(bool paused) {
			Invoke(() => {
				foreach (var mb in behaviours.ToArray())
					if (!mb.destroyed && mb.awoken && !mb.go.isPrefab) Hooks.Call(mb, mb.hooks.OnApplicationPause, new object[] { paused });
			});
		}

		// The hierarchy leaves its scene and gets no lifecycle: an asset that Instantiate copies into live objects.
		public static void MakePrefab(GameObject root) {
			foreach (var g in Subtree(root, false)) g.isPrefab = true;
			var t = root.transform;
			t.parentT?.children.Remove(t);
			t.parentT = null;
			root.sceneData = null;
		}

		// Runs host code (a click, a slider change ...) on the main thread as frame code runs, logging exceptions.
		public static void Invoke(Action action) {
			lock (gate) {
				Action body = () => {
					try { action(); } catch (Exception e) { Debug.LogException(e); }
				};
				if (mainThread == Thread.CurrentThread) body(); else OnMain(body);
			}
		}

		static void OnMain(Action body) {
			mainThread = Thread.CurrentThread;
			try {
				var task = new Task(body);
				task.RunSynchronously(scheduler);
				if (task.IsFaulted) Debug.LogException(task.Exception.GetBaseException());
			} finally {
				mainThread = null;
			}
		}

		static void FrameBody() {
			Time.Advance();
			keysUp.Clear();
			lock (keysPressed) { keysUp.UnionWith(keysPressed); keysPressed.Clear(); }
			AudioSource.Tick(Time.unscaledDeltaTime);
			var pending = loads.ToArray();
			loads.Clear();
			foreach (var l in pending) Load(l.name, l.mode);
			scheduler.RunQueued();

			foreach (var mb in behaviours.ToArray()) {
				if (mb.destroyed || mb.started || !mb.awoken || !mb.enabled || mb.go.isPrefab || !mb.go.activeInHierarchy) continue;
				mb.started = true;
				Hooks.Call(mb, mb.hooks.Start);
				// No camera culling here: a visible-callback comes once, right after Start.
				if (mb.hooks.OnBecameVisible != null && !mb.destroyed && mb.go.activeInHierarchy) Hooks.Call(mb, mb.hooks.OnBecameVisible);
			}
			var live = behaviours.ToArray();
			foreach (var mb in live) if (mb.hooks.Update != null && Running(mb)) Hooks.Call(mb, mb.hooks.Update);
			foreach (var co in coroutines.ToArray()) {
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy) Finish(co);
				else if (co.Ready) Step(co);
			}
			try { DG.Tweening.TweenRunner.Update(Time.deltaTime, Time.unscaledDeltaTime); } catch (Exception e) { Debug.LogException(e); }
			foreach (var mb in live) if (mb.hooks.LateUpdate != null && Running(mb)) Hooks.Call(mb, mb.hooks.LateUpdate);
			EndOfFrame();
		}

		static bool Running(MonoBehaviour mb) { return !mb.destroyed && mb.started && mb.enabled && mb.go.activeInHierarchy; }

		static void EndOfFrame() {
			var names = unloads.ToArray();
			unloads.Clear();
			foreach (var name in names) {
				var scene = loaded.FirstOrDefault(s => s.name == name);
				if (scene == null) { Debug.LogWarning("UnloadScene: scene '" + name + "' is not loaded"); continue; }
				loaded.Remove(scene);
				if (active == scene) active = loaded.LastOrDefault();
				foreach (var g in objects.ToArray())
					if (!g.destroyed && g.transform.parentT == null && g.sceneData == scene) DestroyNow(g);
			}
			while (doomed.Count > 0) {
				var batch = doomed.ToArray();
				doomed.Clear();
				foreach (var o in batch) DestroyNow(o);
			}
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
			coroutines.RemoveAll(c => c.done);
		}

		// Scenes

		internal static void QueueLoad(string name, LoadSceneMode mode) { loads.Add((name, mode)); }
		internal static void QueueUnload(string name) { unloads.Add(name); }

		static void Load(string name, LoadSceneMode mode) {
			if (!builders.TryGetValue(name, out var build)) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered (Engine.RegisterScene)");
			} else {
				if (mode == LoadSceneMode.Single) {
					foreach (var g in objects.ToArray())
						if (!g.destroyed && g.transform.parentT == null && !g.isPrefab && g.sceneData != ddol) DestroyNow(g);
					loaded.Clear();
				}
				var scene = new SceneData(name);
				loaded.Add(scene);
				if (mode == LoadSceneMode.Single || active == null) active = scene;
				building = scene;
				try { build(); } catch (Exception e) { Debug.LogException(e); } finally { building = null; }
				foreach (var mb in behaviours.ToArray())
					if (!mb.destroyed && !mb.awoken && !mb.go.isPrefab && mb.go.activeInHierarchy) Awake(mb);
			}
		}

		// Lifecycle

		internal static void Awake(MonoBehaviour mb) {
			mb.awoken = true;
			Hooks.Call(mb, mb.hooks.Awake);
			if (!mb.destroyed && mb.enabled && !mb.enabledState && mb.go.activeInHierarchy) Enable(mb);
		}
		static void Enable(MonoBehaviour mb) { mb.enabledState = true; Hooks.Call(mb, mb.hooks.OnEnable); }
		static void Disable(MonoBehaviour mb) { mb.enabledState = false; Hooks.Call(mb, mb.hooks.OnDisable); }

		internal static void EnabledChanged(MonoBehaviour mb) {
			if (mb.enabled) {
				if (mb.awoken && !mb.enabledState && mb.go != null && !mb.go.isPrefab && mb.go.activeInHierarchy) Enable(mb);
			} else if (mb.enabledState) {
				Disable(mb);
			}
		}

		// An inactive object's behaviours get Awake when first activated; deactivation stops their coroutines.
		internal static void ActiveChanged(GameObject go, bool nowActive) {
			if (go.isPrefab) return;
			foreach (var g in Subtree(go, true)) {
				foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) {
					if (mb.destroyed) continue;
					if (!nowActive) {
						if (mb.enabledState) Disable(mb);
						mb.StopAllCoroutines();
					} else if (!g.activeInHierarchy) {
						continue;
					} else if (!mb.awoken) {
						if (!Deferring) Awake(mb);
					} else if (mb.enabled && !mb.enabledState) {
						Enable(mb);
					}
				}
			}
		}

		internal static List<GameObject> Subtree(GameObject root, bool onlyActive) {
			var list = new List<GameObject>();
			void Walk(Transform t) {
				list.Add(t.go);
				foreach (var c in t.children) if (!onlyActive || c.go.selfActive) Walk(c);
			}
			Walk(root.transform);
			return list;
		}

		// Destroy takes effect at the end of the frame.
		internal static void Destroy(Object obj) {
			if (obj is null) return;
			doomed.Add(obj);
		}

		static void DestroyNow(Object obj) {
			if (obj.destroyed) return;
			if (obj is GameObject go) {
				var all = Subtree(go, false);
				var mbs = all.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
				foreach (var mb in mbs) if (mb.enabledState) Disable(mb);
				foreach (var mb in mbs) if (mb.awoken) Hooks.Call(mb, mb.hooks.OnDestroy);
				foreach (var g in all) {
					g.destroyed = true;
					foreach (var c in g.components) c.destroyed = true;
				}
				foreach (var mb in mbs) mb.StopAllCoroutines();
				go.transform.parentT?.children.Remove(go.transform);
			} else if (obj is Transform) {
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			} else if (obj is Component c) {
				if (c is MonoBehaviour mb) {
					if (mb.enabledState) Disable(mb);
					if (mb.awoken) Hooks.Call(mb, mb.hooks.OnDestroy);
					mb.StopAllCoroutines();
				}
				c.destroyed = true;
				c.go.components.Remove(c);
			} else {
				obj.destroyed = true;
			}
		}

		// Coroutines: the first step runs at once, later steps after Update each frame.

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			owner.routines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co) {
			while (!co.done) {
				if (co.stack.Count == 0) { Finish(co); return; }
				var top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); } catch (Exception e) { Debug.LogException(e); Finish(co); return; }
				if (co.done) return;
				if (!moved) { co.stack.Pop(); continue; }
				var y = top.Current;
				co.yieldFrame = Time.frameCount;
				// A nested IEnumerator (also WaitUntil and WWW) runs now, to completion before its parent goes on.
				if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.wait = y;
				if (y is WaitForSeconds w) co.resumeAt = Time.timeD + w.seconds;
				return;
			}
		}

		static void Finish(Coroutine co) {
			co.done = true;
			co.owner.routines.Remove(co);
		}
	}

	sealed class MainThread : TaskScheduler {
		readonly List<Task> queue = new List<Task>();
		protected override void QueueTask(Task task) { lock (queue) queue.Add(task); }
		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) {
			return Engine.mainThread == Thread.CurrentThread && TryExecuteTask(task);
		}
		protected override IEnumerable<Task> GetScheduledTasks() { lock (queue) return queue.ToArray(); }
		public override int MaximumConcurrencyLevel { get { return 1; } }
		// Tasks queued while these run wait for the next frame. A continuation that throws is logged, as frame code is.
		internal void RunQueued() {
			Task[] batch;
			lock (queue) { batch = queue.ToArray(); queue.Clear(); }
			foreach (var t in batch)
				if (TryExecuteTask(t) && t.IsFaulted) Debug.LogException(t.Exception.InnerExceptions.Count == 1 ? t.Exception.InnerException : t.Exception);
		}
	}

	public class YieldInstruction {}

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int yieldFrame;
		internal double resumeAt;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

		internal bool Ready {
			get {
				switch (wait) {
					case WaitForSeconds _: return Time.frameCount > yieldFrame && Time.timeD >= resumeAt - 1e-6;
					default: return Time.frameCount > yieldFrame;
				}
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() {}
	}

	public sealed class WaitUntil : CustomYieldInstruction {
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	/// <summary>
	/// Unlike Unity's, this has no isDone, progress or completed event; a coroutine that yields it
	/// resumes on the next frame, after the queued load has already run at that frame's start.
	/// </summary>
	public class AsyncOperation : YieldInstruction {}

	// Time passes only as frames run: each frame is exactly 1/60 s, scaled by timeScale for game time.
	public static class Time {
		const double Step = 1.0 / 60;
		internal static double timeD;
		static float dt = (float)Step, udt = (float)Step, scale = 1;
		static int frames;

		public static float deltaTime { get { return dt; } }
		public static float unscaledDeltaTime { get { return udt; } }
		public static float time { get { return (float)timeD; } }
		public static int frameCount { get { return frames; } }
		public static float timeScale { get { return scale; } set { scale = Math.Max(0, value); } }

		internal static void Advance() {
			frames++;
			udt = (float)Step;
			dt = (float)(Step * scale);
			timeD += Step * scale;
		}
	}

	public static class Input {
		/// <summary>
		/// There is no keyboard: only keys sent by Engine.PressKey read as up, each for exactly the
		/// next frame to run, and never as down or held first as a real key would in Unity.
		/// </summary>
		public static bool GetKeyUp(KeyCode key) { return Engine.keysUp.Contains(key); }
		// No pointer here: taps land in the middle of the screen.
		public static Vector3 mousePosition { get { return new Vector3(Screen.width / 2f, Screen.height / 2f, 0); } }
	}

	public enum KeyCode { Escape = 27 }
}

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single, Additive }

	public struct Scene {
		internal readonly Engine.SceneData data;
		internal Scene(Engine.SceneData data) { this.data = data; }
		public string name { get { return data?.name; } }
		public GameObject[] GetRootGameObjects() {
			var d = data;
			return Engine.objects.Where(g => d != null && !g.destroyed && !g.isPrefab && g.transform.parent == null && g.sceneData == d).ToArray();
		}
	}

	// Loads are applied at the start of the next frame, unloads at the end of the current one.
	public static class SceneManager {
		public static int sceneCount { get { return Engine.loaded.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene(Engine.loaded[index]); }
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.QueueLoad(sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
			Engine.QueueLoad(sceneName, mode);
			return new AsyncOperation();
		}
		/// <summary>
		/// Unity's UnloadScene unloads at once and returns whether it did; this one only queues the
		/// unload and returns whether the scene is loaded at the call, so a scene whose load is
		/// still queued reads false and its unload logs a warning at the end of this frame, before
		/// the load runs.
		/// </summary>
		public static bool UnloadScene(string sceneName) {
			Engine.QueueUnload(sceneName);
			return Engine.loaded.Any(s => s.name == sceneName);
		}
	}
}

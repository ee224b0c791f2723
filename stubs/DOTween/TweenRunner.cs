// Stands in for DOTween's update loop (DG.Tweening): the engine stand-in calls it once a frame.
using System.Collections.Generic;

namespace DG.Tweening {
	internal static class TweenRunner {
		// Free-running tweens in creation order; nested ones are driven by their sequence.
		static readonly List<Tween> tweens = new List<Tween>();

		internal static void Add(Tween t) { tweens.Add(t); }
		internal static void Remove(Tween t) { tweens.Remove(t); }

		// Called after coroutines, before LateUpdate. Tweens made by callbacks wait for the next frame.
		internal static void Update(float deltaTime, float unscaledDeltaTime) {
			foreach (var t in tweens.ToArray())
				if (t.active && !t.isSequenced) t.Advance(t.unscaled ? unscaledDeltaTime : deltaTime);
			tweens.RemoveAll(t => !t.active);
		}

		internal static int CompleteAll(bool withCallbacks) {
			int n = 0;
			foreach (var t in tweens.ToArray())
				if (t.DoComplete(withCallbacks)) n++;
			tweens.RemoveAll(t => !t.active);
			return n;
		}
	}
}

// Stand-in for DOTween's entry points (DG.Tweening): DOTween, the settings and control extensions.
using DG.Tweening.Core;

namespace DG.Tweening {
	public static class DOTween {
		public static Sequence Sequence() => new DG.Tweening.Sequence();

		// A target-less tween that hands each value to the setter.
		public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
			=> new Tweener(null, duration, () => p => setter(Tween.Lerp(startValue, endValue, p)));

		// Completes every free-running tween except infinite loops; with callbacks, sequence callbacks
		// and OnStart fire too (OnComplete always does). Returns how many were completed.
		public static int CompleteAll(bool withCallbacks = false) => TweenRunner.CompleteAll(withCallbacks);
	}

	public static class TweenSettingsExtensions {
		public static T SetEase<T>(this T t, Ease ease) where T : Tween {
			if (t != null && t.active) t.ease = ease;
			return t;
		}

		// Ignored once the tween has started or joined a sequence, as in DOTween.
		public static T SetDelay<T>(this T t, float delay) where T : Tween {
			if (t != null && t.active && !t.locked) t.delay = delay;
			return t;
		}

		// loops -1 = infinite.
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween {
			if (t != null && t.active && !t.locked) {
				t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
				t.loopType = loopType;
			}
			return t;
		}

		// true: runs on unscaled time (for a sequence, its nested tweens too).
		public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween {
			if (t != null && t.active) t.unscaled = isIndependentUpdate;
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween {
			if (t != null && t.active) t.onStart = action;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
			if (t != null && t.active) t.onComplete = action;
			return t;
		}
	}

	// Like DOTween's, these are harmless on null, killed or nested tweens.
	public static class TweenExtensions {
		// complete: jumps to the end first (OnComplete fires).
		public static void Kill(this Tween t, bool complete = false) {
			if (t == null || !t.active || t.isSequenced) return;
			if (complete) t.DoComplete(false);
			t.Die();
		}

		// Tweens here always autoplay (DOTween's default) and nothing pauses them, so Play only hands
		// the tween back for chaining.
		public static T Play<T>(this T t) where T : Tween => t;

		// Jumps to the end of all loops and fires OnComplete; infinite loops are left running.
		public static void Complete(this Tween t, bool withCallbacks = false) {
			if (t != null) t.DoComplete(withCallbacks);
		}
	}
}

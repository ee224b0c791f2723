// Stand-in for DOTween's core types (DG.Tweening): Tween, Tweener, Sequence, their enums and eases.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.Tweening.Core {
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening {
	public delegate void TweenCallback();
	public enum Ease { Linear, InSine, OutSine, InQuad, OutQuad, InQuart, OutQuart, InOutQuart, OutExpo, InCirc, OutElastic, OutBack, OutBounce }
	public enum LoopType { Restart, Yoyo }
	public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

	public abstract class Tween {
		internal bool active = true, isSequenced, locked, unscaled, started, playedOnce, complete;
		internal float delay, elapsedDelay, duration, position;
		internal int loops = 1, gotoId;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad; // DOTween's default ease
		internal object target;
		internal TweenCallback onStart, onComplete;

		internal Tween() { TweenRunner.Add(this); }

		internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
		// A destroyed UnityEngine.Object compares equal to null through its overloaded ==.
		internal bool TargetGone => target is UnityEngine.Object o && o == null;

		// One frame of a free-running tween: the delay first, then the tween itself.
		internal void Advance(float dt) {
			if (TargetGone) { Die(); return; }
			locked = true;
			if (elapsedDelay < delay) {
				elapsedDelay += dt;
				if (elapsedDelay < delay) return;
				dt = elapsedDelay - delay;
				elapsedDelay = delay;
			}
			if (!Goto(Math.Min(position + dt, FullDuration), true)) Die();
		}

		// Moves to a time within all loops (delay excluded). False when the target is gone, so the
		// caller kills the tween without callbacks. `update` false is DOTween's goto mode: no OnStart
		// and no sequence callbacks, but OnComplete still fires.
		internal bool Goto(float to, bool update) {
			if (TargetGone) return false;
			int id = ++gotoId;
			if (!started) {
				started = locked = true;
				if (!Startup()) return false;
			}
			if (update && !playedOnce) {
				playedOnce = true;
				Fire(onStart);
				if (id != gotoId || !active) return true;
			}
			position = to;
			Apply(to, update, id);
			if (id != gotoId || !active) return true;
			if (to < FullDuration) { complete = false; return true; }
			if (complete) return true;
			complete = true;
			if (!isSequenced) Die(); // auto-kill once finished
			Fire(onComplete);
			return true;
		}

		internal bool DoComplete(bool withCallbacks) {
			if (!active || isSequenced || loops < 0 || complete) return false;
			elapsedDelay = delay;
			if (!Goto(FullDuration, withCallbacks)) Die();
			return true;
		}

		internal virtual void Die() { active = false; }
		internal abstract bool Startup();
		internal abstract void Apply(float to, bool update, int id);

		// Like DOTween's safe mode, a failing callback is logged instead of breaking the update.
		internal static void Fire(TweenCallback callback) {
			if (callback == null) return;
			try { callback(); }
			catch (Exception e) { UnityEngine.Debug.LogWarning("A tween callback failed: " + e); }
		}

		// Exact at both ends (p = 0 gives a, p = 1 gives b); unclamped for overshooting eases.
		internal static float Lerp(float a, float b, float p) => a * (1 - p) + b * p;

		internal static float Eval(Ease ease, float t) {
			if (t <= 0) return 0;
			if (t >= 1) return 1;
			const float s = 1.70158f;
			switch (ease) {
			case Ease.InSine: return 1 - (float)Math.Cos(t * Math.PI / 2);
			case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
			case Ease.InQuad: return t * t;
			case Ease.OutQuad: return t * (2 - t);
			case Ease.InQuart: return t * t * t * t;
			case Ease.OutQuart: { float u = 1 - t; return 1 - u * u * u * u; }
			case Ease.InOutQuart: { if (t < 0.5f) return 8 * t * t * t * t; float u = 1 - t; return 1 - 8 * u * u * u * u; }
			case Ease.OutExpo: return 1 - (float)Math.Pow(2, -10 * t);
			case Ease.InCirc: return 1 - (float)Math.Sqrt(1 - t * t);
			case Ease.OutElastic: return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075) * 2 * Math.PI / 0.3) + 1);
			case Ease.OutBack: { float u = t - 1; return u * u * ((s + 1) * u + s) + 1; }
			case Ease.OutBounce:
				if (t < 1 / 2.75f) return 7.5625f * t * t;
				if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
				if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
				t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
			default: return t;
			}
		}
	}

	// A tween of one value: `setup` reads the start value when the tween starts and returns the
	// setter of the eased progress (0 = start, 1 = end).
	public class Tweener : Tween {
		readonly Func<Action<float>> setup;
		Action<float> apply;

		internal Tweener(object target, float duration, Func<Action<float>> setup) {
			this.target = target;
			this.duration = duration;
			this.setup = setup;
		}

		internal override bool Startup() { apply = setup(); return true; }

		internal override void Apply(float to, bool update, int id) {
			int loop; float t;
			if (duration <= 0 || to >= FullDuration) { loop = Math.Max(loops, 1) - 1; t = 1; }
			else { loop = (int)(to / duration); t = Math.Min(1, (to - loop * duration) / duration); }
			bool back = loopType == LoopType.Yoyo && loop % 2 == 1;
			float e = Eval(ease, back ? 1 - t : t);
			apply(e);
		}
	}

	// A timeline of nested tweens and callbacks; the nested ones are driven only by it.
	public sealed class Sequence : Tween {
		sealed class Item { internal float start, end; internal Tween tween; internal TweenCallback callback; internal bool dead; }
		List<Item> items = new List<Item>();
		float lastInsert, inner = -1; // inner time of the current loop; -1 = before the start
		int innerLoop;

		internal Sequence() { ease = Ease.Linear; } // sequences default to linear in DOTween

		public Sequence Append(Tween t) => Insert(duration, t);
		// Starts together with the previous Append/Join (its own delay included).
		public Sequence Join(Tween t) => Insert(lastInsert, t);

		public Sequence AppendInterval(float interval) {
			if (!locked) { lastInsert = duration; duration += interval; }
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback) {
			if (!locked && callback != null) {
				lastInsert = duration;
				items.Add(new Item { start = duration, end = duration, callback = callback });
			}
			return this;
		}

		Sequence Insert(float at, Tween t) {
			if (locked || t == null || !t.active || t.isSequenced || t == this) return this;
			TweenRunner.Remove(t);
			// The nested tween's delay becomes an interval before it.
			at += t.delay;
			lastInsert = at;
			t.isSequenced = t.locked = true;
			t.delay = t.elapsedDelay = 0;
			if (t.loops < 0) t.loops = 1; // no infinite loops inside a sequence
			var it = new Item { start = at, end = at + t.FullDuration, tween = t };
			items.Add(it);
			if (it.end > duration) duration = it.end;
			return this;
		}

		internal override bool Startup() {
			items = items.OrderBy(i => i.start).ToList();
			// An empty sequence without callbacks is killed, as in DOTween.
			return items.Count > 0 || onStart != null || onComplete != null;
		}

		internal override void Die() {
			active = false;
			foreach (var it in items) if (it.tween != null) it.tween.Die();
		}

		internal override void Apply(float to, bool update, int id) {
			int loop; float local;
			if (duration <= 0 || to >= FullDuration) { loop = Math.Max(loops, 1) - 1; local = duration; }
			else { loop = (int)(to / duration); local = Math.Min(duration, to - loop * duration); }
			while (innerLoop < loop) {
				// Finishes the current loop, then turns back (Yoyo) or rewinds silently (Restart).
				float end = loopType == LoopType.Yoyo && innerLoop % 2 == 1 ? 0 : duration;
				if (!Cycle(inner, end, update, id)) return;
				innerLoop++;
				if (loopType == LoopType.Yoyo) inner = end;
				else {
					if (!Cycle(end, -1, false, id)) return;
					inner = -1;
				}
			}
			float pos = loopType == LoopType.Yoyo && loop % 2 == 1 ? duration - local : local;
			if (ease != Ease.Linear && duration > 0) pos = duration * Eval(ease, pos / duration);
			if (Cycle(inner, pos, update, id)) inner = pos;
		}

		// Plays the nested tweens and callbacks between two inner times in time order. False when a
		// callback killed or moved this sequence.
		bool Cycle(float from, float to, bool update, int id) {
			bool fwd = to >= from;
			int n = items.Count;
			for (int k = 0; k < n; k++) {
				var it = items[fwd ? k : n - 1 - k];
				if (it.dead) continue;
				if (it.tween == null) {
					bool hit = fwd ? from < it.start && it.start <= to : to <= it.start && it.start < from;
					if (!hit || !update) continue;
					Fire(it.callback);
				} else {
					var t = it.tween;
					if (fwd ? to < it.start || from > it.end : !t.started || from < it.start || to > it.end) continue;
					float at = to >= it.end ? t.FullDuration : to <= it.start ? 0 : to - it.start;
					if (!t.Goto(at, update)) {
						// A nested tween whose target is gone leaves; an emptied sequence dies.
						it.dead = true;
						t.Die();
						if (items.All(i => i.dead)) { Die(); return false; }
					}
				}
				if (id != gotoId || !active) return false;
			}
			return true;
		}
	}
}

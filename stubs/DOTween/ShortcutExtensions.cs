// Stand-in for DOTween's shortcut extensions (DG.Tweening): the DO* methods on engine objects.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
	public static class ShortcutExtensions {
		/// <summary>
		/// The fixed seed makes the shake jitter the same on every run, whereas DOTween draws it
		/// from Unity's random generator.
		/// </summary>
		static readonly System.Random rng = new System.Random(1);

		static float Lerp(float a, float b, float p) => Tween.Lerp(a, b, p);
		static Vector3 Lerp(Vector3 a, Vector3 b, float p) => new Vector3(Lerp(a.x, b.x, p), Lerp(a.y, b.y, p), Lerp(a.z, b.z, p));
		static Vector2 Lerp(Vector2 a, Vector2 b, float p) => new Vector2(Lerp(a.x, b.x, p), Lerp(a.y, b.y, p));
		static Color Lerp(Color a, Color b, float p) => new Color(Lerp(a.r, b.r, p), Lerp(a.g, b.g, p), Lerp(a.b, b.b, p), Lerp(a.a, b.a, p));
		static Tweener Make(UnityEngine.Object target, float duration, Func<Action<float>> setup) => new Tweener(target, duration, setup);

		// Punch/shake offset factor at progress p: n steps back and forth that shrink and end at 0.
		static float Wave(float p, int n, float elasticity, float[] jitter) {
			float ph = p * n;
			int k = (int)Math.Floor(ph);
			if (k < 0 || k >= n) return 0;
			float w0 = Peak(k, n, elasticity, jitter), w1 = Peak(k + 1, n, elasticity, jitter);
			return w0 + (w1 - w0) * (ph - k);
		}
		static float Peak(int i, int n, float elasticity, float[] jitter)
			=> i <= 0 || i >= n ? 0 : (1 - (i - 1f) / n) * (i % 2 == 1 ? 1 : -elasticity) * (jitter == null ? 1 : jitter[i]);
		static int Steps(int vibrato, float duration) => Math.Max(2, (int)(vibrato * duration));

		// Transform

		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
			=> Make(t, duration, () => { var s = t.localScale; return p => t.localScale = Lerp(s, endValue, p); });

		public static Tweener DOScale(this Transform t, float endValue, float duration)
			=> t.DOScale(new Vector3(endValue, endValue, endValue), duration);

		public static Tweener DOScaleX(this Transform t, float endValue, float duration)
			=> Make(t, duration, () => { float s = t.localScale.x; return p => { var v = t.localScale; v.x = Lerp(s, endValue, p); t.localScale = v; }; });

		public static Tweener DOScaleY(this Transform t, float endValue, float duration)
			=> Make(t, duration, () => { float s = t.localScale.y; return p => { var v = t.localScale; v.y = Lerp(s, endValue, p); t.localScale = v; }; });

		public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
			=> Make(t, duration, () => { float s = t.localPosition.x; return p => { var v = t.localPosition; v.x = Lerp(s, endValue, p); t.localPosition = v; }; });

		public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration)
			=> Make(t, duration, () => { float s = t.localPosition.y; return p => { var v = t.localPosition; v.y = Lerp(s, endValue, p); t.localPosition = v; }; });

		public static Tweener DOLocalMoveZ(this Transform t, float endValue, float duration)
			=> Make(t, duration, () => { float s = t.localPosition.z; return p => { var v = t.localPosition; v.z = Lerp(s, endValue, p); t.localPosition = v; }; });

		// Moves to endValue with jumpPower of height added as numJumps parabolas. As in DOTween it is a
		// sequence with the transform as target and the default ease (OutQuad).
		public static Sequence DOLocalJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) {
			if (numJumps < 1) numJumps = 1;
			var jump = Make(t, duration, () => {
				var s = t.localPosition;
				return p => {
					float q = p * numJumps, f = q - (float)Math.Floor(q);
					var v = Lerp(s, endValue, p);
					v.y += jumpPower * 4 * f * (1 - f);
					if (snapping) v = new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
					t.localPosition = v;
				};
			}).SetEase(Ease.Linear);
			var seq = DOTween.Sequence().Append(jump).SetEase(Ease.OutQuad);
			seq.target = t;
			return seq;
		}

		public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
			=> Rotate(t, endValue, duration, mode, false);

		public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
			=> Rotate(t, endValue, duration, mode, true);

		// Fast: the shortest way per euler axis; FastBeyond360: the full euler difference;
		// LocalAxisAdd turns by endValue around the local axes.
		static Tweener Rotate(Transform t, Vector3 endValue, float duration, RotateMode mode, bool local) => Make(t, duration, () => {
			var q0 = local ? t.localRotation : t.rotation;
			var s = local ? t.localEulerAngles : t.eulerAngles;
			var e = endValue;
			if (mode == RotateMode.Fast) e = new Vector3(s.x + Shortest(e.x - s.x), s.y + Shortest(e.y - s.y), s.z + Shortest(e.z - s.z));
			return p => {
				Quaternion q;
				if (mode == RotateMode.LocalAxisAdd) q = q0 * Quaternion.Euler(endValue.x * p, endValue.y * p, endValue.z * p);
				else q = Quaternion.Euler(p == 1 ? endValue : Lerp(s, e, p));
				if (local) t.localRotation = q; else t.rotation = q;
			};
		});
		static float Shortest(float d) {
			d %= 360;
			return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
		}

		// Bounces the scale by punch and back to where it started.
		public static Tweener DOPunchScale(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1) {
			int n = Steps(vibrato, duration);
			return Make(t, duration, () => {
				var s = t.localScale;
				return p => { float w = Wave(p, n, elasticity, null); t.localScale = new Vector3(s.x + punch.x * w, s.y + punch.y * w, s.z + punch.z * w); };
			});
		}

		// Shakes the local position by up to strength and back to where it started; randomness (in
		// degrees, 0..180) spreads the size of each swing.
		public static Tweener DOShakePosition(this Transform t, float duration, Vector3 strength, int vibrato = 10, float randomness = 90) {
			int n = Steps(vibrato, duration);
			var jitter = new float[n + 1];
			// Randomness here only shortens each swing along the one strength direction (at 90, a
			// factor from 0.5 to 1), while DOTween turns each swing to a random direction within
			// that angle.
			for (int i = 0; i <= n; i++) jitter[i] = 1 - (float)rng.NextDouble() * Math.Min(180, Math.Abs(randomness)) / 180;
			return Make(t, duration, () => {
				var s = t.localPosition;
				return p => { float w = Wave(p, n, 1, jitter); t.localPosition = new Vector3(s.x + strength.x * w, s.y + strength.y * w, s.z + strength.z * w); };
			});
		}

		// RectTransform

		public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration)
			=> Make(t, duration, () => { var s = t.anchoredPosition; return p => t.anchoredPosition = Lerp(s, endValue, p); });

		public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration)
			=> Make(t, duration, () => { float s = t.anchoredPosition.x; return p => { var v = t.anchoredPosition; v.x = Lerp(s, endValue, p); t.anchoredPosition = v; }; });

		public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration)
			=> Make(t, duration, () => { float s = t.anchoredPosition.y; return p => { var v = t.anchoredPosition; v.y = Lerp(s, endValue, p); t.anchoredPosition = v; }; });

		// Bounces the anchored position by punch and back to where it started.
		public static Tweener DOPunchAnchorPos(this RectTransform t, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false) {
			int n = Steps(vibrato, duration);
			return Make(t, duration, () => {
				var s = t.anchoredPosition;
				return p => {
					float w = Wave(p, n, elasticity, null);
					var v = new Vector2(s.x + punch.x * w, s.y + punch.y * w);
					t.anchoredPosition = snapping ? new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : v;
				};
			});
		}

		// Graphics (Image, Text, RawImage ...), sprites, canvas groups, materials

		// Only the alpha changes; the colour is read each frame so a DOColor can run alongside.
		public static Tweener DOFade(this Graphic g, float endValue, float duration)
			=> Make(g, duration, () => { float s = g.color.a; return p => { var c = g.color; c.a = Lerp(s, endValue, p); g.color = c; }; });

		public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
			=> Make(r, duration, () => { float s = r.color.a; return p => { var c = r.color; c.a = Lerp(s, endValue, p); r.color = c; }; });

		public static Tweener DOFade(this CanvasGroup g, float endValue, float duration)
			=> Make(g, duration, () => { float s = g.alpha; return p => g.alpha = Lerp(s, endValue, p); });

		public static Tweener DOColor(this Graphic g, Color endValue, float duration)
			=> Make(g, duration, () => { var s = g.color; return p => g.color = Lerp(s, endValue, p); });

		// The end value is clamped to 0..1, as in DOTween.
		public static Tweener DOFillAmount(this Image image, float endValue, float duration) {
			endValue = Math.Max(0, Math.Min(1, endValue));
			return Make(image, duration, () => { float s = image.fillAmount; return p => image.fillAmount = Lerp(s, endValue, p); });
		}

		public static Tweener DOFloat(this Material m, float endValue, string property, float duration)
			=> Make(m, duration, () => { float s = m.GetFloat(property); return p => m.SetFloat(property, Lerp(s, endValue, p)); });
	}
}

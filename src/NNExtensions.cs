using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using Parse;
using UnityEngine;
using UnityEngine.UI;

public static class NNExtensions {

	public static T createInstance<T>(this Component owner, GameObject prefab) where T : Component {
		var obj = UnityEngine.Object.Instantiate(prefab);
		return obj.GetComponent<T>();
	}

	/// <summary>
	/// Run with StartCoroutine; the action runs after the given number of frames.
	/// </summary>
	public static IEnumerator waitForFramesAndAction(this MonoBehaviour behaviour, int frames, Action action) {
		for (int i = 0; i < frames; i++) {
			yield return null;
		}
		action();
	}

	public static void setLocalPositionX(this Transform transform, float x) {
		var position = transform.localPosition;
		position.x = x;
		transform.localPosition = position;
	}

	public static void setLocalPositionY(this Transform transform, float y) {
		var position = transform.localPosition;
		position.y = y;
		transform.localPosition = position;
	}

	public static void setLocalScaleX(this Transform transform, float x) {
		var scale = transform.localScale;
		scale.x = x;
		transform.localScale = scale;
	}

	public static void setAlpha(this Graphic graphic, float alpha) {
		var color = graphic.color;
		color.a = alpha;
		graphic.color = color;
	}

	public static void setAlpha(this SpriteRenderer renderer, float alpha) {
		var color = renderer.color;
		color.a = alpha;
		renderer.color = color;
	}

	// popIn の前に呼んで大きさを0にしておく
	public static void minimize(this Component component) {
		component.gameObject.minimize();
	}

	public static void minimize(this GameObject obj) {
		obj.transform.localScale = Vector3.zero;
	}

	public static Tweener popIn(this Component component, float duration = 0.25f, Ease ease = Ease.OutBack) {
		return component.gameObject.popIn(duration, ease);
	}

	public static Tweener popIn(this GameObject obj, float duration = 0.25f, Ease ease = Ease.OutBack) {
		return obj.transform.DOScale(Vector3.one, duration).SetEase(ease);
	}

	/// <summary>
	/// Adds a CanvasGroup when the object has none, so a window can always be faded.
	/// </summary>
	public static CanvasGroup getCanvasGroup(this GameObject obj) {
		var canvasGroup = obj.GetComponent<CanvasGroup>();
		if (canvasGroup == null) {
			canvasGroup = obj.AddComponent<CanvasGroup>();
		}
		return canvasGroup;
	}

	/// <summary>
	/// Adds count nulls. A null entry keeps the current tutorial hint, unlike string.Empty.
	/// </summary>
	public static void addEmpty(this List<string> list, int count) {
		for (int i = 0; i < count; i++) {
			list.Add(null);
		}
	}

	/// <summary>
	/// The code and message of the task's ParseException, for dialogs and logs.
	/// </summary>
	public static string getParseErrorString(this Task task) {
		if (task.Exception == null) {
			return null;
		}
		foreach (var e in task.Exception.InnerExceptions) {
			var parseException = e as ParseException;
			if (parseException != null) {
				return string.Format("[{0}] {1}", parseException.Code, parseException.Message);
			}
		}
		return task.Exception.InnerException.Message;
	}
}

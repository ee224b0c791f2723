// Stand-in for Unity's UI (UnityEngine.UI), its events (UnityEngine.Events), CanvasGroup and Canvas: state only, no drawing.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase {}

	// Invoking iterates a snapshot, so a listener may add or remove listeners.
	[Serializable]
	public class UnityEvent : UnityEventBase {
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.Remove(call); }
		public void Invoke() { foreach (var call in calls.ToArray()) call(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase {
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) { foreach (var call in calls.ToArray()) call(arg0); }
	}
}

namespace UnityEngine {
	public sealed class CanvasGroup : Behaviour {
		[SerializeField] float m_Alpha = 1;
		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
	}

	public sealed class Canvas : Behaviour {}
}

namespace UnityEngine.UI {
	public abstract class Graphic : MonoBehaviour {
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] Material m_Material;
		[NonSerialized] bool ownMaterial;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		// Each graphic gets a material of its own at first use, so setting its properties touches no other graphic.
		public virtual Material material {
			get {
				if (!ownMaterial) {
					m_Material = m_Material != null ? new Material(m_Material) : new Material();
					ownMaterial = true;
				}
				return m_Material;
			}
		}
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public abstract class MaskableGraphic : Graphic {}

	public class Image : MaskableGraphic {
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public class RawImage : MaskableGraphic {
		[SerializeField] Texture m_Texture;
		public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
	}

	public class Text : MaskableGraphic {
		// No font files here: a text starts with a built-in placeholder font, as the editor gives Arial.
		static readonly Font builtin = new Font("Arial");
		[SerializeField] string m_Text = "";
		[SerializeField] Font m_Font = builtin;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] FontStyle m_FontStyle = FontStyle.Normal;
		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font { get { return m_Font; } set { m_Font = value; } }
		public int fontSize { get { return m_FontSize; } }
		public FontStyle fontStyle { get { return m_FontStyle; } }
	}

	public class Selectable : MonoBehaviour {
		[SerializeField] bool m_Interactable = true;
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		// The Image on this object (the button's background), added if there is none.
		public Image image {
			get { return GetComponent<Image>() ?? gameObject.AddComponent<Image>(); }
		}
	}

	public class Button : Selectable {
		[Serializable] public class ButtonClickedEvent : UnityEvent {}
		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } }
	}

	public class Toggle : Selectable {
		[SerializeField] bool m_IsOn;
		public bool isOn {
			get { return m_IsOn; }
			set { m_IsOn = value; }
		}
	}

	public class Slider : Selectable {
		[Serializable] public class SliderEvent : UnityEvent<float> {}
		[SerializeField] float m_MaxValue = 1;
		[SerializeField] float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
		// Clamped to the range; only a change raises onValueChanged.
		public float value {
			get { return m_Value; }
			set {
				float v = Mathf.Clamp(value, 0, m_MaxValue);
				if (v == m_Value) return;
				m_Value = v;
				m_OnValueChanged.Invoke(v);
			}
		}
	}
}

// Stand-in for UnityEngine's Object, GameObject, Component, Transform and MonoBehaviour (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute {}
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute {}
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute {
		/// <summary>
		/// The tooltip text is dropped in this stub; Unity's attribute keeps it in its tooltip
		/// field.
		/// </summary>
		public TooltipAttribute(string tooltip) {}
	}
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute {
		/// <summary>
		/// The limits are dropped here; Unity's attribute keeps them in its min and max fields.
		/// </summary>
		public RangeAttribute(float min, float max) {}
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute {}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute {
		public readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public class Object {
		static int lastId;
		int id = Interlocked.Increment(ref lastId);
		string objName;
		// Set at the end of the frame in which Destroy was called, as in Unity.
		internal bool destroyed;

		public virtual string name { get { return objName; } set { objName = value; } }
		internal virtual bool IsAlive { get { return !destroyed; } }

		// A destroyed object (or a component of a destroyed GameObject) equals null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			if (a is null) return b is null || !b.IsAlive;
			if (b is null) return !a.IsAlive;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o is not null && o.IsAlive; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !IsAlive; }
		public override int GetHashCode() { return id; }
		public override string ToString() { return IsAlive ? name + " (" + GetType().FullName + ")" : "null"; }

		/// <summary>
		/// Unity's Destroy also takes an optional delay in seconds, which this stub lacks.
		/// </summary>
		public static void Destroy(Object obj) { Engine.Destroy(obj); }
		public static void DontDestroyOnLoad(Object target) {
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.sceneData = Engine.ddol;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Instantiate(original); }
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool selfActive = true;
		internal bool isPrefab;
		internal Engine.SceneData sceneData;
		readonly RectTransform rt;

		public GameObject(string name) {
			this.name = name;
			sceneData = Engine.SceneForNew;
			// Every GameObject here gets a RectTransform, where Unity's new GameObject(name) gets
			// a plain Transform.
			rt = new RectTransform();
			rt.go = this;
			components.Add(rt);
			Engine.objects.Add(this);
		}

		public Transform transform { get { return rt; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return selfActive; } }
		public bool activeInHierarchy {
			get {
				for (Transform t = rt; t != null; t = t.parentT) if (!t.go.selfActive) return false;
				return true;
			}
		}

		public void SetActive(bool value) {
			if (selfActive == value) return;
			bool before = activeInHierarchy;
			selfActive = value;
			if (before != activeInHierarchy) Engine.ActiveChanged(this, !before);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			if (typeof(Transform).IsAssignableFrom(type)) return rt;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			var c = CreateComponent(type);
			if (c is MonoBehaviour mb && !isPrefab && activeInHierarchy && !Engine.Deferring) Engine.Awake(mb);
			return c;
		}
		// Creates the component without lifecycle calls (AddComponent and Instantiate add those).
		internal Component CreateComponent(Type type) {
			Component.constructingOwner = this;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); } finally { Component.constructingOwner = null; }
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour mb) {
				mb.hooks = Hooks.Of(type);
				Engine.behaviours.Add(mb);
			}
			return c;
		}

		public T GetComponent<T>() {
			foreach (var c in components) if (c is T t && !c.destroyed) return t;
			return default(T);
		}
		public Component GetComponent(Type type) {
			foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var found = new List<T>();
			foreach (var g in Engine.Subtree(this, !includeInactive)) {
				if (!includeInactive && !g.activeInHierarchy) continue;
				foreach (var c in g.components) if (c is T t && !c.destroyed) found.Add(t);
			}
			return found.ToArray();
		}

		// Active objects of the loaded scenes (prefab assets are not in a scene).
		public static GameObject Find(string name) {
			// Only whole names match here; Unity's Find reads a name containing '/' as a path down
			// the hierarchy.
			foreach (var g in Engine.objects)
				if (!g.destroyed && !g.isPrefab && g.name == name && g.activeInHierarchy) return g;
			return null;
		}

		// Calls the named method, private ones too, on every MonoBehaviour of this object.
		public void SendMessage(string methodName, object value) {
			bool received = false;
			foreach (var mb in components.OfType<MonoBehaviour>().ToArray()) {
				for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
					var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == methodName && (x.GetParameters().Length == 0
							|| x.GetParameters().Length == 1 && (value == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(value))));
					if (m == null) continue;
					received = true;
					Hooks.Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
					break;
				}
			}
			if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public class Component : Object {
		[ThreadStatic] internal static GameObject constructingOwner;
		internal GameObject go;

		public Component() { go = constructingOwner; }

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go?.transform; } }
		/// <summary>
		/// Only the getter is overridden, so setting a component's name stores it on the component
		/// and leaves its GameObject's name unchanged; in Unity, setting a component's name renames
		/// its GameObject.
		/// </summary>
		public override string name { get { return go?.name; } }
		internal override bool IsAlive { get { return !destroyed && go is not null && !go.destroyed; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
	}

	public class Transform : Component {
		internal Transform parentT;
		internal readonly List<Transform> children = new List<Transform>();
		internal Vector3 lp;
		internal Quaternion lr = Quaternion.identity;
		internal Vector3 ls = Vector3.one;

		internal Transform() {}

		public Vector3 localPosition { get { return lp; } set { lp = value; } }
		public Quaternion localRotation { get { return lr; } set { lr = value; } }
		public Vector3 localScale { get { return ls; } set { ls = value; } }
		/// <summary>
		/// Neither localEulerAngles nor eulerAngles has a setter here, unlike Unity's Transform,
		/// where both can be assigned.
		/// </summary>
		public Vector3 localEulerAngles { get { return lr.eulerAngles; } }
		public Vector3 position {
			get { return parentT == null ? lp : parentT.TransformPoint(lp); }
			set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return parentT == null ? lr : parentT.rotation * lr; }
			set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
		public Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			for (var t = p; t != null; t = t.parentT) if (t == this) { Debug.LogError("A transform cannot be its own ancestor"); return; }
			var scene = root.go.sceneData;
			bool wasActive = go.activeInHierarchy;
			Vector3 wp = position, wsc = lossyScale;
			Quaternion wr = rotation;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (p == null) go.sceneData = scene;
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				// A zero parent scale cannot be divided out; that axis keeps its local scale.
				var ps = p == null ? Vector3.one : p.lossyScale;
				ls = new Vector3(ps.x == 0 ? ls.x : wsc.x / ps.x, ps.y == 0 ? ls.y : wsc.y / ps.y, ps.z == 0 ? ls.z : wsc.z / ps.z);
			}
			if (wasActive != go.activeInHierarchy) Engine.ActiveChanged(go, !wasActive);
		}

		public Vector3 TransformPoint(Vector3 p) {
			for (var t = this; t != null; t = t.parentT) p = t.lr * Vector3.Scale(t.ls, p) + t.lp;
			return p;
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (parentT != null) p = parentT.InverseTransformPoint(p);
			p = Quaternion.Inverse(lr) * (p - lp);
			return new Vector3(ls.x == 0 ? 0 : p.x / ls.x, ls.y == 0 ? 0 : p.y / ls.y, ls.z == 0 ? 0 : p.z / ls.z);
		}
		public void Rotate(Vector3 eulers) { lr = lr * Quaternion.Euler(eulers); }
	}

	// UI layout is not computed: the anchored position is the local x/y, the rect is sizeDelta around the centre.
	public sealed class RectTransform : Transform {
		internal Vector2 size = new Vector2(100, 100);
		internal RectTransform() {}
		public Vector2 anchoredPosition { get { return new Vector2(lp.x, lp.y); } set { lp = new Vector3(value.x, value.y, lp.z); } }
		public Rect rect { get { return new Rect(-size.x / 2, -size.y / 2, size.x, size.y); } }
	}

	public class Behaviour : Component {
		[SerializeField] bool m_Enabled = true;
		public bool enabled {
			get { return m_Enabled; }
			set {
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		internal Hooks hooks;
		internal bool awoken, started, enabledState;
		internal readonly List<Coroutine> routines = new List<Coroutine>();

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new ArgumentNullException(nameof(routine));
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}
		public Coroutine StartCoroutine(string methodName) {
			for (var t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				var m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) return StartCoroutine((IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null));
			}
			Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return null;
		}
		public void StopAllCoroutines() {
			foreach (var co in routines) co.done = true;
			routines.Clear();
		}
	}

	// The lifecycle methods of a behaviour type, found by reflection (private ones and those of base classes too).
	sealed class Hooks {
		static readonly Dictionary<Type, Hooks> cache = new Dictionary<Type, Hooks>();
		public MethodInfo Awake, OnEnable, OnDisable, Start, Update, LateUpdate, OnDestroy, OnBecameVisible, OnApplicationPause;

		public static Hooks Of(Type type) {
			lock (cache) {
				if (cache.TryGetValue(type, out var h)) return h;
				h = new Hooks {
					Awake = Find(type, "Awake"), OnEnable = Find(type, "OnEnable"), OnDisable = Find(type, "OnDisable"),
					Start = Find(type, "Start"), Update = Find(type, "Update"), LateUpdate = Find(type, "LateUpdate"),
					OnDestroy = Find(type, "OnDestroy"), OnBecameVisible = Find(type, "OnBecameVisible"),
					OnApplicationPause = Find(type, "OnApplicationPause", typeof(bool)),
				};
				return cache[type] = h;
			}
		}
		static MethodInfo Find(Type type, string name, params Type[] args) {
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
				if (m != null) return m;
			}
			return null;
		}

		// An exception in game code is logged and the caller goes on, as Unity's player loop does.
		public static void Call(MonoBehaviour mb, MethodInfo m, object[] args = null) {
			if (m == null) return;
			try {
				m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
	}

	// Instantiate: copies a hierarchy with the fields Unity would serialize, re-pointing references inside it to the copy.
	static class Cloner {
		public static Object Instantiate(Object original) {
			if (original is null || !original.IsAlive) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component src, Component dst)>();
			var root = Copy(srcGo, null, map, pairs);
			root.name = srcGo.name + "(Clone)";
			foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
			if (!Engine.Deferring)
				foreach (var (_, dst) in pairs)
					if (dst is MonoBehaviour mb && !mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Engine.Awake(mb);
			return map[original];
		}

		static GameObject Copy(GameObject s, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs) {
			var d = new GameObject(s.name) { selfActive = s.selfActive };
			var st = (RectTransform)s.transform;
			var dt = (RectTransform)d.transform;
			dt.lp = st.lp; dt.lr = st.lr; dt.ls = st.ls; dt.size = st.size;
			if (parent != null) { dt.parentT = parent; parent.children.Add(dt); }
			map[s] = d;
			map[st] = dt;
			foreach (var c in s.components.ToArray()) {
				if (c is Transform || c.destroyed) continue;
				var n = d.CreateComponent(c.GetType());
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (var child in st.children.ToArray()) Copy(child.go, dt, map, pairs);
			return d;
		}

		// Public and [SerializeField] fields are copied; readonly and [NonSerialized] ones, and types Unity does
		// not serialize (events, delegates, dictionaries ...), keep the new instance's own values.
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0) {
			for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType) {
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
					if (!Serializable(f.FieldType, depth)) continue;
					f.SetValue(dst, CopyValue(f.FieldType, f.GetValue(src), map, depth));
				}
			}
		}

		static bool Serializable(Type t, int depth, bool element = false) {
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (typeof(UnityEventBase).IsAssignableFrom(t) || depth > 7) return false;
			var e = ElementType(t);
			if (e != null) return !element && Serializable(e, depth, true);
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType
				&& !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
		}
		static Type ElementType(Type t) {
			if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		}

		static object CopyValue(Type t, object v, Dictionary<Object, Object> map, int depth) {
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
			if (t.IsValueType || v is string) return v;
			var e = ElementType(t);
			if (t.IsArray) {
				var src = (Array)v;
				var arr = Array.CreateInstance(e, src.Length);
				for (int i = 0; i < src.Length; i++) arr.SetValue(CopyValue(e, src.GetValue(i), map, depth), i);
				return arr;
			}
			if (e != null) {
				var list = (IList)Activator.CreateInstance(t);
				foreach (var item in (IList)v) list.Add(CopyValue(e, item, map, depth));
				return list;
			}
			var copy = Activator.CreateInstance(v.GetType(), true);
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}
	}
}

// Stand-in for the Unity engine (UnityEngine): scene objects, components, the MonoBehaviour lifecycle, coroutines (each yield waits a frame),
// Invoke, messages and the frame loop (Engine.Tick). No renderer: objects hold state only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_Destroyed;
		string m_Name = "";

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = !a, bNull = !b;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other is Object o ? this == o : (other == null && !this); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float delay) { if (obj) Engine.s_DestroyQueue.Add((obj, Time.time + delay)); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		/// <summary>
		/// An empty body in this stub: the object gets no mark, while Unity keeps an object marked
		/// this way alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj) { }

		public static Object Instantiate(Object original) { return Instantiate(original, null, false); }
		/// <summary>
		/// The worldPositionStays argument is ignored here, because the copy is always parented
		/// with SetParent(parent, false). A copy of an object with no registered factory gets only
		/// value-type and string fields, whereas Unity also copies serialized object references.
		/// </summary>
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
		{
			GameObject source = original is Component c ? c.gameObject : (GameObject)original;
			GameObject copy = Engine.Clone(source, parent);
			if (original is Component comp)
			{
				int index = source.m_Components.IndexOf(comp);
				return copy.m_Components[index];
			}
			return copy;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
	}

	public class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsPrefab;
		internal Action<GameObject> m_Factory;

		public GameObject(string name)
		{
			this.name = name;
			m_Components.Add(new Transform { m_GameObject = this });
			Engine.s_Roots.Add(this);
		}

		public Transform transform { get { return (Transform)m_Components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || !m_ActiveSelf) return false;
				Transform parent = transform.m_Parent;
				return parent == null ? !m_IsPrefab : parent.gameObject.activeInHierarchy;
			}
		}
		public int layer { get; set; }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			m_ActiveSelf = value;
			Engine.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.m_GameObject = this;
			m_Components.Add(component);
			if (component is MonoBehaviour mb) Engine.s_Behaviours.Add(mb);
			if (activeInHierarchy) Engine.RefreshComponent(component);
			return component;
		}

		public T GetComponent<T>() { return m_Components.OfType<T>().FirstOrDefault(); }
		public Component GetComponent(Type type) { return m_Components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
		public T[] GetComponents<T>() { return m_Components.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			Engine.Walk(this, includeInactive, go => found.AddRange(go.m_Components.OfType<T>()));
			return found.ToArray();
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		/// <summary>
		/// The options argument is ignored in this stub, so nothing is logged when no component
		/// receives the message, unlike Unity with RequireReceiver.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Engine.Walk(this, false, go => Engine.Send(go, methodName, parameter));
		}

		/// <summary>
		/// The name is matched exactly against each object's name here, whereas Unity reads a name
		/// containing slashes as a hierarchy path.
		/// </summary>
		public static GameObject Find(string name)
		{
			GameObject result = null;
			foreach (GameObject root in Engine.s_Roots.ToArray())
			{
				Engine.Walk(root, false, go => { if (result == null && go.name == name) result = go; });
				if (result != null) break;
			}
			return result;
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		internal GameObject m_GameObject;
		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, null, options); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		/// <summary>
		/// This gives the local rotation even under a rotated parent, whereas Unity gives the world
		/// rotation; eulerAngles and localEulerAngles below do the same.
		/// </summary>
		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
		public Vector3 eulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value.x, value.y, value.z); } }
		public Vector3 localEulerAngles { get { return eulerAngles; } set { eulerAngles = value; } }
		public Vector3 position
		{
			// Only the parent's position is added here, while Unity also applies the parent's
			// rotation and scale; with a parent at (1,0,0) scaled by 2, a local (1,0,0) gives
			// (2,0,0) here rather than Unity's (3,0,0).
			get { return m_Parent == null ? localPosition : m_Parent.position + localPosition; }
			set { localPosition = m_Parent == null ? value : value - m_Parent.position; }
		}
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		/// <summary>
		/// A root object is left where it is in this stub, while Unity also moves a root to the end
		/// of the scene's root order.
		/// </summary>
		public void SetAsLastSibling() { if (m_Parent != null) { m_Parent.m_Children.Remove(this); m_Parent.m_Children.Add(this); } }
		public void SetParent(Transform newParent) { SetParent(newParent, true); }
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 world = position;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			else Engine.s_Roots.Remove(gameObject);
			m_Parent = newParent;
			if (newParent != null) newParent.m_Children.Add(this);
			else if (!gameObject.m_Destroyed) Engine.s_Roots.Add(gameObject);
			if (worldPositionStays) position = world;
			Engine.Refresh(gameObject);
		}
		/// <summary>
		/// An empty body in this stub: the transform is not turned, unlike Unity, which rotates it
		/// to face the point.
		/// </summary>
		public void LookAt(Vector3 worldPosition) { }
		/// <summary>
		/// Only the object's position is subtracted here, while Unity also undoes the transform's
		/// rotation and scale.
		/// </summary>
		public Vector3 InverseTransformPoint(Vector3 point) { return point - position; }
		public IEnumerator GetEnumerator() { return m_Children.ToList().GetEnumerator(); }
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;
		public bool enabled
		{
			get { return m_Enabled; }
			set { if (m_Enabled != value) { m_Enabled = value; if (m_GameObject != null) Engine.RefreshComponent(this); } }
		}
		public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started, m_EnableCalled;

		public void Invoke(string methodName, float time) { Engine.s_Invokes.Add(new Engine.PendingInvoke { m_Target = this, m_Method = methodName, m_Time = Time.time + time }); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartRoutine(this, routine); }
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo method = Engine.FindMethod(GetType(), methodName);
			object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
			return Engine.StartRoutine(this, (IEnumerator)method.Invoke(this, args));
		}
		public void StopAllCoroutines() { Engine.s_Coroutines.RemoveAll(c => c.m_Owner == this); }
	}

	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal int m_LastFrame = -1;
	}

	public class YieldInstruction { }
	public class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>The engine loop: what Unity's player does each frame. The host calls Tick once a frame.</summary>
	public static class Engine
	{
		internal class PendingInvoke { public MonoBehaviour m_Target; public string m_Method; public float m_Time; }

		internal static readonly List<GameObject> s_Roots = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		internal static readonly List<(Object, float)> s_DestroyQueue = new List<(Object, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

		public static bool QuitRequested { get; internal set; }

		/// <summary>The scene's root objects, in creation order.</summary>
		public static IReadOnlyList<GameObject> Roots { get { return s_Roots; } }

		/// <summary>Runs one frame of deltaTime seconds: Start, Update, LateUpdate, Invokes, coroutines, end-of-frame destroys.</summary>
		public static void Tick(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;
			MonoBehaviour[] behaviours = s_Behaviours.ToArray();
			foreach (MonoBehaviour b in behaviours)
			{
				if (!b.m_Started && b.isActiveAndEnabled)
				{
					b.m_Started = true;
					Call(b, "Start");
				}
			}
			foreach (MonoBehaviour b in behaviours) if (b.m_Started && b.isActiveAndEnabled) Call(b, "Update");
			foreach (MonoBehaviour b in behaviours) if (b.m_Started && b.isActiveAndEnabled) Call(b, "LateUpdate");

			foreach (PendingInvoke invoke in s_Invokes.Where(i => i.m_Time <= Time.time).ToArray())
			{
				s_Invokes.Remove(invoke);
				if (invoke.m_Target) Call(invoke.m_Target, invoke.m_Method);
			}
			foreach (Coroutine routine in s_Coroutines.ToArray()) Step(routine);

			foreach ((Object, float) entry in s_DestroyQueue.Where(d => d.Item2 <= Time.time).ToArray())
			{
				s_DestroyQueue.Remove(entry);
				DestroyNow(entry.Item1);
			}
			Input.EndFrame();
		}

		/// <summary>The player ends: every behaviour hears OnApplicationQuit.</summary>
		public static void Shutdown()
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray()) if (b.m_Awoken) Call(b, "OnApplicationQuit");
			QuitRequested = true;
		}

		/// <summary>Empties the scene and the engine's clocks (a fresh player start).</summary>
		public static void Reset()
		{
			foreach (GameObject root in s_Roots.ToArray()) DestroyNow(root);
			s_Roots.Clear();
			s_Behaviours.Clear();
			s_Invokes.Clear();
			s_Coroutines.Clear();
			s_DestroyQueue.Clear();
			Resources.s_Templates.Clear();
			Time.time = 0f;
			Time.frameCount = 0;
			QuitRequested = false;
			PlayerPrefs.s_Values = null;
			Localization.s_Language = null;
			GooglePlayConnection.Reset();
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (s_Methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			s_Methods[(type, name)] = found;
			return found;
		}

		static void Call(MonoBehaviour target, string method)
		{
			MethodInfo info = FindMethod(target.GetType(), method);
			if (info != null && info.GetParameters().Length == 0) Run(() => info.Invoke(target, null));
		}

		static void Run(Action action)
		{
			try { action(); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static bool Send(GameObject go, string methodName, object value)
		{
			bool received = false;
			foreach (MonoBehaviour b in go.m_Components.OfType<MonoBehaviour>().ToArray())
			{
				MethodInfo info = FindMethod(b.GetType(), methodName);
				if (info == null) continue;
				received = true;
				object[] args = info.GetParameters().Length == 0 ? null : new[] { value };
				Run(() => info.Invoke(b, args));
			}
			return received;
		}

		internal static void Walk(GameObject go, bool includeInactive, Action<GameObject> visit)
		{
			if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) return;
			visit(go);
			foreach (Transform child in go.transform.m_Children.ToArray()) Walk(child.gameObject, includeInactive, visit);
		}

		/// <summary>Calls Awake/OnEnable/OnDisable as the object's activation changed.</summary>
		internal static void Refresh(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray()) RefreshComponent(c);
			foreach (Transform child in go.transform.m_Children.ToArray()) Refresh(child.gameObject);
		}

		internal static void RefreshComponent(Component c)
		{
			if (!(c is MonoBehaviour b) || b.m_Destroyed) return;
			bool active = b.gameObject.activeInHierarchy;
			if (active && !b.m_Awoken)
			{
				b.m_Awoken = true;
				Call(b, "Awake");
			}
			bool shouldBeEnabled = active && b.enabled && !b.m_Destroyed;
			if (shouldBeEnabled && !b.m_EnableCalled)
			{
				b.m_EnableCalled = true;
				Call(b, "OnEnable");
			}
			else if (!shouldBeEnabled && b.m_EnableCalled)
			{
				b.m_EnableCalled = false;
				Call(b, "OnDisable");
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
				go.m_Destroyed = true;
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				s_Roots.Remove(go);
			}
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.gameObject.m_Components.Remove(c);
			}
			else obj.m_Destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour b)
			{
				if (b.m_EnableCalled) { b.m_EnableCalled = false; Call(b, "OnDisable"); }
				if (b.m_Awoken) Call(b, "OnDestroy");
				s_Behaviours.Remove(b);
				s_Coroutines.RemoveAll(r => r.m_Owner == b);
				s_Invokes.RemoveAll(i => i.m_Target == b);
			}
			c.m_Destroyed = true;
		}

		/// <summary>A fresh copy: a registered prefab is built anew by its factory; other objects are copied by type.</summary>
		internal static GameObject Clone(GameObject source, Transform parent)
		{
			GameObject copy = new GameObject(source.name);
			copy.m_IsPrefab = true;
			if (source.m_Factory != null) source.m_Factory(copy);
			else CopyInto(source, copy);
			copy.transform.localPosition = source.transform.localPosition;
			if (parent != null) copy.transform.SetParent(parent, false);
			copy.m_IsPrefab = false;
			Refresh(copy);
			return copy;
		}

		static void CopyInto(GameObject source, GameObject copy)
		{
			copy.m_ActiveSelf = source.m_ActiveSelf;
			foreach (Component c in source.m_Components.Skip(1))
			{
				Component added = copy.AddComponent(c.GetType());
				for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.FieldType.IsValueType || f.FieldType == typeof(string)) f.SetValue(added, f.GetValue(c));
			}
			foreach (Transform child in source.transform.m_Children)
			{
				GameObject childCopy = new GameObject(child.name);
				childCopy.transform.SetParent(copy.transform, false);
				childCopy.transform.localPosition = child.localPosition;
				CopyInto(child.gameObject, childCopy);
			}
		}

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine };
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		static void Step(Coroutine c)
		{
			if (c.m_LastFrame == Time.frameCount) return;
			c.m_LastFrame = Time.frameCount;
			bool more = false;
			if (c.m_Owner && c.m_Owner.gameObject.activeInHierarchy) Run(() => more = c.m_Routine.MoveNext());
			if (!more) s_Coroutines.Remove(c);
		}


	}
}

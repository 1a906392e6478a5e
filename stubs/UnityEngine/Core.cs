// Stand-in for the Unity 4 engine (headless): objects, game objects, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
		internal bool destroyed;
		string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		public static bool operator ==(Object x, Object y) {
			if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) {
				return !Alive(x) && !Alive(y);
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public override bool Equals(object o) { return o is Object && this == (Object)o; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		internal static List<Component> AllComponents() {
			var all = new List<Component>();
			foreach (var go in sceneObjects.ToArray()) {
				if (!go.destroyed) {
					all.AddRange(go.components);
				}
			}
			return all;
		}

		public static Object[] FindObjectsOfType(Type type) {
			var found = new List<Object>();
			foreach (var go in sceneObjects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) {
					continue;
				}
				if (type.IsAssignableFrom(typeof(GameObject))) {
					found.Add(go);
				}
				foreach (var c in go.components) {
					if (type.IsInstanceOfType(c)) {
						found.Add(c);
					}
				}
			}
			var result = (Object[])Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) {
				result[i] = found[i];
			}
			return result;
		}

		public static Object FindObjectOfType(Type type) {
			var all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object {
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object Instantiate(Object original) {
			if (original is Component) {
				var source = (Component)original;
				var copy = (GameObject)Instantiate(source.gameObject);
				return copy.components[source.gameObject.components.IndexOf(source)];
			}
			if (original is GameObject) {
				var map = new Dictionary<Object, Object>();
				var clone = CloneHierarchy((GameObject)original, null, map);
				clone.name = original.name + "(Clone)";
				foreach (var pair in map) {
					if (pair.Key is Component) {
						CopyFields((Component)pair.Key, (Component)pair.Value, map);
					}
				}
				clone.transform.SetParentRaw(null);
				GameObject.Activate(clone);
				return clone;
			}
			var other = (Object)original.MemberwiseClone();
			other.destroyed = false;
			return other;
		}

		static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map) {
			var go = new GameObject(source.name);
			go.tag = source.tag;
			go.placeholder = source.placeholder;
			go.activeSelf = source.activeSelf;
			map[source] = go;
			map[source.transform] = go.transform;
			go.transform.CopyLocal(source.transform);
			if (parent != null) {
				go.transform.SetParentRaw(parent);
			}
			foreach (var c in source.components) {
				if (c is Transform) {
					continue;
				}
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.gameObject = go;
				go.components.Add(copy);
				map[c] = copy;
				copy.OnAdded();
				if (copy is MonoBehaviour) {
					Engine.behaviours.Add((MonoBehaviour)copy);
				}
			}
			foreach (Transform child in source.transform.children.ToArray()) {
				CloneHierarchy(child.gameObject, go.transform, map);
			}
			return go;
		}

		// Copies what Unity would serialize: every field that is not readonly, but not the engine's own bookkeeping.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			// Private fields without SerializeField, and fields of types Unity cannot serialize,
			// are copied here as well, whereas Unity's Instantiate leaves those at their defaults
			// in the clone.
			for (var t = from.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly) {
						continue;
					}
					object value = f.GetValue(from);
					Object mapped;
					if (value is Object && map.TryGetValue((Object)value, out mapped)) {
						value = mapped;
					} else if (value is Object[] && f.DeclaringType.Namespace != "UnityEngine") {
						var array = (Object[])((Object[])value).Clone();
						for (int i = 0; i < array.Length; i++) {
							if (!ReferenceEquals(array[i], null) && map.TryGetValue(array[i], out mapped)) {
								array[i] = mapped;
							}
						}
						value = array;
					}
					f.SetValue(to, value);
				}
			}
		}

		public static void Destroy(Object obj) {
			if (Alive(obj)) {
				Engine.pendingDestroys.Add(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target) {
			var go = target is Component ? ((Component)target).gameObject : target as GameObject;
			if (go != null) {
				go.transform.root.gameObject.keepOnLoad = true;
			}
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal string tag = "Untagged";
		internal bool placeholder;
		internal bool isAsset;
		internal bool keepOnLoad;
		bool active = true;

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name) {
			this.name = name;
			isAsset = Engine.buildingAsset;
			components.Add(new Transform { gameObject = this });
			if (!isAsset) {
				sceneObjects.Add(this);
			}
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return active; } internal set { active = value; } }
		public bool activeInHierarchy { get { return IsActiveInHierarchy; } }
		internal bool IsActiveInHierarchy {
			get {
				if (destroyed || isAsset) {
					return false;
				}
				for (var t = transform; t != null; t = t.parent) {
					if (!t.gameObject.active) {
						return false;
					}
				}
				return true;
			}
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		// Renderer is abstract to the engine: only a concrete renderer (MeshRenderer, ...) can be added.
		public T AddComponent<T>() where T : Component {
			if (typeof(T) == typeof(Renderer)) {
				Debug.LogError("Cannot add component of type 'Renderer' because it is abstract. Add component of a derived class instead.");
				return null;
			}
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			c.OnAdded();
			var mb = c as MonoBehaviour;
			if (mb != null && !isAsset) {
				Engine.behaviours.Add(mb);
				if (Engine.sceneLoading) {
					Engine.loadedDuringScene.Add(mb);
				} else if (IsActiveInHierarchy) {
					mb.DoAwake();
					if (mb.enabled) {
						mb.DoEnable();
					}
				}
			}
			return c;
		}

		internal Component GetComponent(Type type) {
			foreach (var c in components) {
				if (type.IsInstanceOfType(c)) {
					return c;
				}
			}
			// On a placeholder object a missing concrete component is made blank and returned,
			// where Unity would return null.
			if (placeholder && !type.IsAbstract) {
				var blank = AddComponent(type);
				if (blank is MonoBehaviour && !isAsset && !Engine.sceneLoading) {
					((MonoBehaviour)blank).DoAwake();
				}
				return blank;
			}
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public void SetActive(bool value) {
			if (value == active) {
				return;
			}
			bool wasActive = IsActiveInHierarchy;
			var before = wasActive ? Behaviours(this) : null;
			active = value;
			bool nowActive = IsActiveInHierarchy;
			if (!wasActive && nowActive) {
				Activate(this);
			} else if (wasActive && !nowActive) {
				foreach (var mb in before) {
					mb.StopAllCoroutines();
					if (mb.enabled && mb.awakeDone) {
						mb.Invoke("OnDisable");
					}
				}
			}
		}

		internal static void Activate(GameObject root) {
			if (!root.IsActiveInHierarchy) {
				return;
			}
			var list = Behaviours(root);
			foreach (var mb in list) {
				mb.DoAwake();
			}
			foreach (var mb in list) {
				if (mb.enabled && mb.gameObject.IsActiveInHierarchy) {
					mb.DoEnable();
				}
			}
		}

		// The active behaviours of an object and its active descendants.
		internal static List<MonoBehaviour> Behaviours(GameObject root) {
			var list = new List<MonoBehaviour>();
			Collect(root.transform, list);
			return list;
		}

		static void Collect(Transform t, List<MonoBehaviour> list) {
			if (!t.gameObject.active) {
				return;
			}
			foreach (var c in t.gameObject.components) {
				if (c is MonoBehaviour) {
					list.Add((MonoBehaviour)c);
				}
			}
			foreach (var child in t.children.ToArray()) {
				Collect(child, list);
			}
		}

		internal void SendEngineMessage(string method, object arg) {
			foreach (var c in components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed) {
					mb.Invoke(method, arg);
				}
			}
		}

		public static GameObject Find(string name) {
			foreach (var go in sceneObjects.ToArray()) {
				// The name is matched whole, so a name with slashes is not read as a hierarchy
				// path as it is in Unity.
				if (go.name == name && go.IsActiveInHierarchy) {
					return go;
				}
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined just gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindWithTag(string tag) {
			foreach (var go in sceneObjects.ToArray()) {
				if (go.tag == tag && go.IsActiveInHierarchy) {
					return go;
				}
			}
			return null;
		}

		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		internal virtual void OnAdded() {
		}

		internal virtual void OnRemoved() {
		}

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public bool CompareTag(string tag) { return gameObject.tag == tag; }

		public T GetComponentInChildren<T>() where T : Component {
			var all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component {
			var list = new List<T>();
			Collect(transform, includeInactive, list);
			return list.ToArray();
		}

		static void Collect<T>(Transform t, bool includeInactive, List<T> list) where T : Component {
			if (!includeInactive && !t.gameObject.activeSelf) {
				return;
			}
			list.AddRange(t.gameObject.components.OfType<T>());
			foreach (var child in t.children.ToArray()) {
				Collect(child, includeInactive, list);
			}
		}

		public Animation animation { get { return gameObject.animation; } }
		public Camera camera { get { return gameObject.camera; } }
		public GUITexture guiTexture { get { return gameObject.guiTexture; } }
		public ParticleSystem particleSystem { get { return gameObject.particleSystem; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public Rigidbody rigidbody { get { return gameObject.GetComponent<Rigidbody>(); } }
	}

	public class Behaviour : Component {
		bool isEnabled = true;

		public bool enabled {
			get { return isEnabled; }
			set {
				if (value == isEnabled) {
					return;
				}
				isEnabled = value;
				var mb = this as MonoBehaviour;
				if (mb != null && mb.awakeDone && gameObject.IsActiveInHierarchy) {
					if (value) {
						mb.DoEnable();
					} else {
						mb.Invoke("OnDisable");
					}
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal bool awakeDone;
		internal bool startDone;

		internal static MethodInfo FindMethod(Type type, string name) {
			Dictionary<string, MethodInfo> methods;
			if (!messageCache.TryGetValue(type, out methods)) {
				methods = new Dictionary<string, MethodInfo>();
				messageCache[type] = methods;
			}
			MethodInfo m;
			if (!methods.TryGetValue(name, out m)) {
				for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType) {
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
						.OrderBy(x => x.GetParameters().Length).FirstOrDefault();
				}
				methods[name] = m;
			}
			return m;
		}

		internal bool Has(string message) { return FindMethod(GetType(), message) != null; }

		internal void Invoke(string message, object arg = null) {
			var m = FindMethod(GetType(), message);
			if (m == null) {
				return;
			}
			try {
				var result = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (result is IEnumerator) {
					StartCoroutine((IEnumerator)result);
				}
			} catch (TargetInvocationException e) {
				Engine.ReportException(e.InnerException);
			}
		}

		internal void DoAwake() {
			if (!awakeDone) {
				awakeDone = true;
				Invoke("Awake");
			}
		}

		internal void DoEnable() {
			Invoke("OnEnable");
		}

		internal void DoStart() {
			startDone = true;
			Invoke("Start");
		}

		/// <summary>
		/// The routine starts even on an inactive object, where Unity refuses it with an error.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			var co = new Coroutine(this, routine, null);
			coroutines.Add(co);
			co.Advance();
			return co;
		}

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value) {
			var m = FindMethod(GetType(), methodName);
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
			var co = new Coroutine(this, routine, methodName);
			coroutines.Add(co);
			co.Advance();
			return co;
		}

		public void StopCoroutine(string methodName) {
			foreach (var co in coroutines.ToArray()) {
				if (co.methodName == methodName) {
					co.Stop();
				}
			}
		}

		public void StopCoroutine(IEnumerator routine) {
			foreach (var co in coroutines.ToArray()) {
				if (co.root == routine) {
					co.Stop();
				}
			}
		}

		public void StopAllCoroutines() {
			foreach (var co in coroutines.ToArray()) {
				co.Stop();
			}
		}
	}
}

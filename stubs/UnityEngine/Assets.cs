// Stand-in for the Unity 4 engine (headless): assets as blank placeholders or small data files, prefs, logging,
// and the components that only keep state here (animation, audio, particles, renderers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
	public sealed class Resources {
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, null); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		/// <summary>
		/// Always empty, unlike Unity, which returns every asset of type T under the path.
		/// </summary>
		public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }

		/// <summary>
		/// Nothing is freed and the operation is done at once, unlike Unity, which unloads the
		/// assets no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }

		static Type TypeForFolder(string path) {
			if (path.StartsWith("Prefabs/")) {
				return typeof(GameObject);
			}
			if (path.StartsWith("Sounds/")) {
				return typeof(AudioClip);
			}
			if (path.StartsWith("Materials/")) {
				return typeof(Material);
			}
			return path.StartsWith("Fonts/") ? typeof(Font) : typeof(Texture2D);
		}

		/// <summary>
		/// A missing file still yields an asset, unlike Unity, which gives null: a blank instance
		/// of the type or a placeholder GameObject, cached under type and path.
		/// </summary>
		internal static Object Load(string path, Type type) {
			path = path.TrimEnd('/');
			type = type == null || type == typeof(Object) ? TypeForFolder(path) : type;
			if (type == typeof(Texture)) {
				type = typeof(Texture2D);
			}
			string key = type.Name + ":" + path;
			Object asset;
			if (cache.TryGetValue(key, out asset)) {
				return asset;
			}
			string file = Path.Combine(Host.ResourcesPath, path + ".json");
			bool wasBuilding = Engine.buildingAsset;
			Engine.buildingAsset = true;
			try {
				if (type == typeof(GameObject) && File.Exists(file)) {
					using (var doc = JsonDocument.Parse(File.ReadAllText(file))) {
						asset = BuildPrefab(doc.RootElement, null);
					}
				} else if (type == typeof(GameObject)) {
					asset = new GameObject(path.Substring(path.LastIndexOf('/') + 1)) { placeholder = true };
				} else {
					asset = (Object)Activator.CreateInstance(type, true);
					asset.name = path;
					if (asset is Texture && File.Exists(file)) {
						using (var doc = JsonDocument.Parse(File.ReadAllText(file))) {
							((Texture)asset).w = doc.RootElement.GetProperty("width").GetInt32();
							((Texture)asset).h = doc.RootElement.GetProperty("height").GetInt32();
						}
					}
				}
			} finally {
				Engine.buildingAsset = wasBuilding;
			}
			cache[key] = asset;
			return asset;
		}

		// A prefab's data: name, tag, active, position, localScale, eulerAngles, components [{type, member: value}], children.
		static GameObject BuildPrefab(JsonElement data, Transform parent) {
			var go = new GameObject(data.GetProperty("name").GetString()) { placeholder = true };
			go.transform.SetParentRaw(parent);
			JsonElement value;
			if (data.TryGetProperty("tag", out value)) {
				go.tag = value.GetString();
			}
			if (data.TryGetProperty("active", out value)) {
				go.activeSelf = value.GetBoolean();
			}
			if (data.TryGetProperty("position", out value)) {
				go.transform.localPosition = (Vector3)Convert(value, typeof(Vector3));
			}
			if (data.TryGetProperty("localScale", out value)) {
				go.transform.localScale = (Vector3)Convert(value, typeof(Vector3));
			}
			if (data.TryGetProperty("eulerAngles", out value)) {
				go.transform.localEulerAngles = (Vector3)Convert(value, typeof(Vector3));
			}
			if (data.TryGetProperty("components", out value)) {
				foreach (var entry in value.EnumerateArray()) {
					string typeName = entry.GetProperty("type").GetString();
					var type = Type.GetType("UnityEngine." + typeName) ?? typeof(Resources).Assembly.GetTypes().First(t => t.Name == typeName);
					var c = go.AddComponent(type);
					foreach (var member in entry.EnumerateObject()) {
						if (member.Name != "type") {
							SetMember(c, member.Name, member.Value);
						}
					}
				}
			}
			if (data.TryGetProperty("children", out value)) {
				foreach (var child in value.EnumerateArray()) {
					BuildPrefab(child, go.transform);
				}
			}
			return go;
		}

		static void SetMember(Component c, string name, JsonElement value) {
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			for (var t = c.GetType(); t != null; t = t.BaseType) {
				var property = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
				if (property != null && property.CanWrite) {
					property.SetValue(c, Convert(value, property.PropertyType));
					return;
				}
				var field = t.GetField(name, flags | BindingFlags.DeclaredOnly);
				if (field != null) {
					field.SetValue(c, Convert(value, field.FieldType));
					return;
				}
			}
			throw new ArgumentException("no member " + name + " on " + c.GetType().Name);
		}

		static object Convert(JsonElement value, Type type) {
			if (type == typeof(string)) {
				return value.GetString();
			}
			if (type == typeof(bool)) {
				return value.GetBoolean();
			}
			if (type == typeof(int)) {
				return value.GetInt32();
			}
			if (type == typeof(float)) {
				return value.GetSingle();
			}
			if (type.IsEnum) {
				return Enum.Parse(type, value.GetString());
			}
			if (typeof(Object).IsAssignableFrom(type)) {
				return Load(value.GetString(), type);
			}
			if (type.IsArray) {
				var items = value.EnumerateArray().Select(v => Convert(v, type.GetElementType())).ToArray();
				var array = Array.CreateInstance(type.GetElementType(), items.Length);
				Array.Copy(items, array, items.Length);
				return array;
			}
			var f = value.EnumerateArray().Select(v => v.GetSingle()).ToArray();
			if (type == typeof(Vector2)) {
				return new Vector2(f[0], f[1]);
			}
			if (type == typeof(Vector3)) {
				return new Vector3(f[0], f[1], f[2]);
			}
			if (type == typeof(Rect)) {
				return new Rect(f[0], f[1], f[2], f[3]);
			}
			if (type == typeof(Color)) {
				return new Color(f[0], f[1], f[2], f[3]);
			}
			throw new ArgumentException("cannot read " + type.Name);
		}
	}

	public sealed class PlayerPrefs {
		static readonly Dictionary<string, int> values = new Dictionary<string, int>();
		static string File { get { return Path.Combine(Host.DataPath, "playerprefs.txt"); } }

		internal static void Load() {
			values.Clear();
			if (System.IO.File.Exists(File)) {
				foreach (var line in System.IO.File.ReadAllLines(File)) {
					int eq = line.LastIndexOf('=');
					values[line.Substring(0, eq)] = int.Parse(line.Substring(eq + 1), CultureInfo.InvariantCulture);
				}
			}
		}

		static PlayerPrefs() { Load(); }

		public static int GetInt(string key, int defaultValue) {
			int value;
			return values.TryGetValue(key, out value) ? value : defaultValue;
		}

		/// <summary>
		/// Each SetInt rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// Save or quitting writes them.
		/// </summary>
		public static void SetInt(string key, int value) {
			values[key] = value;
			Directory.CreateDirectory(Host.DataPath);
			System.IO.File.WriteAllLines(File, values.Select(p => p.Key + "=" + p.Value.ToString(CultureInfo.InvariantCulture)));
		}
	}

	public sealed class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
	}

	/// <summary>
	/// Fixed sizes in megabytes, whatever the machine, where Unity reports the device's own memory.
	/// </summary>
	public sealed class SystemInfo {
		public static int graphicsMemorySize { get { return 512; } }
		public static int systemMemorySize { get { return 2048; } }
	}

	public class TrackedReference {
	}

	public sealed class AnimationState : TrackedReference {
		internal float startTime;
		/// <summary>
		/// Every clip lasts one second here; in Unity the length is the clip's own.
		/// </summary>
		public float length { get { return 1f; } }
		public float speed { get; set; } = 1f;
		public float time { get { return (Time.time - startTime) * speed; } }
		internal bool Finished { get { return speed != 0f && time >= length; } }
	}

	// Every clip name exists and lasts one second; queued clips follow the one playing.
	public sealed class Animation : Behaviour {
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		readonly Queue<string> queued = new Queue<string>();
		string playing;

		public AnimationState this[string name] {
			get {
				AnimationState state;
				if (!states.TryGetValue(name, out state)) {
					states[name] = state = new AnimationState();
				}
				return state;
			}
		}

		void Advance() {
			while (playing != null && this[playing].Finished) {
				float end = this[playing].startTime + this[playing].length / this[playing].speed;
				playing = queued.Count > 0 ? queued.Dequeue() : null;
				if (playing != null) {
					this[playing].startTime = end;
				}
			}
		}

		/// <summary>
		/// Plays the clip named Default, while Unity's Play() plays the component's default clip.
		/// </summary>
		public bool Play() { return Play("Default"); }

		public bool Play(string animation) {
			queued.Clear();
			playing = animation;
			this[animation].startTime = Time.time;
			return true;
		}

		public void CrossFade(string animation) { Play(animation); }
		/// <summary>
		/// fadeLength is ignored: the clip replaces the playing one at once and drops the queue,
		/// where Unity blends over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public AnimationState CrossFadeQueued(string animation) { return CrossFadeQueued(animation, 0.3f); }

		public AnimationState CrossFadeQueued(string animation, float fadeLength) {
			Advance();
			if (playing == null) {
				Play(animation);
			} else {
				queued.Enqueue(animation);
			}
			return this[animation];
		}

		public bool IsPlaying(string name) {
			Advance();
			return playing == name;
		}

		public void Stop() {
			playing = null;
			queued.Clear();
		}
	}

	public sealed class AudioClip : Object {
		/// <summary>
		/// Every sound is one second long here, unlike Unity, where it is the clip's real duration.
		/// </summary>
		public float length { get { return 1f; } }
	}

	public sealed class AudioSource : Behaviour {
		float startedAt;
		bool playing;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; }
		public float pitch { get; set; } = 1f;
		public float time { get; set; }
		public float volume { get; set; } = 1f;

		public bool isPlaying {
			get { return playing && clip != null && (loop || Time.realtimeSinceStartup - startedAt < clip.length); }
		}

		public void Play() {
			playing = true;
			startedAt = Time.realtimeSinceStartup;
		}

		public void Pause() { playing = false; }
		public void Stop() { playing = false; }
	}

	// Stand-in behaviour: particles that Emit sends fly from the system in a straight line along its forward (world space)
	// at startSpeed for startLifetime; one that meets an active solid collider dies, and the system's object gets
	// OnParticleCollision(that collider's object), as Unity's world collision with collision messages does. Nothing else
	// (no shape, gravity, bounce; Play only keeps state).
	public sealed class ParticleSystem : Component {
		bool playing;
		readonly List<Vector3> positions = new List<Vector3>();
		readonly List<Vector3> velocities = new List<Vector3>();
		readonly List<float> ages = new List<float>();

		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float startLifetime { get; set; } = 5f;
		public bool isPlaying { get { return playing; } }
		public void Play() { playing = true; }
		public void Stop() { playing = false; }
		/// <summary>
		/// The particles are not moved, unlike Unity, whose Simulate fast-forwards the system by t
		/// seconds; here it only marks it playing.
		/// </summary>
		public void Simulate(float t) { playing = true; }

		public void Clear() {
			positions.Clear();
			velocities.Clear();
			ages.Clear();
		}

		public void Emit(int count) {
			for (int i = 0; i < count; i++) {
				positions.Add(transform.position);
				velocities.Add(transform.forward * startSpeed);
				ages.Add(0f);
			}
			Mover.Track(this);
		}

		// One fixed step of every particle; false when none is left.
		bool Step(float dt) {
			if (destroyed || gameObject.destroyed) {
				return false;
			}
			float r = startSize * 0.5f;
			List<Physics.Entry> colliders = null;
			for (int i = positions.Count - 1; i >= 0; i--) {
				if (i >= positions.Count) {
					continue;	// a collision message cleared the system
				}
				ages[i] += dt;
				positions[i] = positions[i] + velocities[i] * dt;
				if (ages[i] >= startLifetime) {
					Remove(i);
					continue;
				}
				colliders = colliders ?? Physics.Colliders();
				Vector3 p = positions[i];
				foreach (var e in colliders) {
					if (!e.collider.isTrigger && p.x >= e.box.min.x - r && p.x <= e.box.max.x + r && p.y >= e.box.min.y - r
						&& p.y <= e.box.max.y + r && p.z >= e.box.min.z - r && p.z <= e.box.max.z + r) {
						Remove(i);
						gameObject.SendEngineMessage("OnParticleCollision", e.collider.gameObject);
						break;
					}
				}
			}
			return positions.Count > 0;
		}

		void Remove(int i) {
			positions.RemoveAt(i);
			velocities.RemoveAt(i);
			ages.RemoveAt(i);
		}

		// Moves the particles of every system that has some, each fixed step.
		sealed class Mover : MonoBehaviour {
			static Mover instance;
			readonly List<ParticleSystem> systems = new List<ParticleSystem>();

			internal static void Track(ParticleSystem system) {
				if (instance == null) {
					instance = new GameObject("Particles").AddComponent<Mover>();
				}
				if (!instance.systems.Contains(system)) {
					instance.systems.Add(system);
				}
			}

			void FixedUpdate() {
				foreach (var system in systems.ToArray()) {
					if (!system.Step(Time.fixedDeltaTime)) {
						systems.Remove(system);
					}
				}
			}
		}
	}

	public class Renderer : Component {
		Material material;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return material ?? (material = new Material()); } set { material = value; } }
	}

	public sealed class MeshRenderer : Renderer {
	}

	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh { get; set; }
	}

	public sealed class Mesh : Object {
	}

	public class Material : Object {
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		public Color color { get; set; } = Color.white;
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public void SetFloat(int nameID, float value) { floats[nameID] = value; }
		/// <summary>
		/// Ignored, so mainTextureOffset stays as it was even for the main texture, unlike Unity,
		/// which moves that property's texture offset.
		/// </summary>
		public void SetTextureOffset(string propertyName, Vector2 offset) { }
	}

	public sealed class Shader : Object {
		public static int PropertyToID(string name) {
			int id = 17;
			foreach (char ch in name) {
				id = id * 31 + ch;
			}
			return id;
		}
	}

	public class Texture : Object {
		internal int w = 64, h = 64;
		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	public enum TextureFormat {
		ARGB32 = 5
	}

	public sealed class Texture2D : Texture {
		internal Texture2D() {
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			w = width;
			h = height;
			name = "Texture2D " + width + "x" + height;
		}

		/// <summary>
		/// No pixels are kept: SetPixel and Apply do nothing, where Unity stores the colour and
		/// uploads it on Apply.
		/// </summary>
		public void SetPixel(int x, int y, Color color) { }
		public void Apply() { }
	}

	public sealed class Font : Object {
	}

	public class PropertyAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : PropertyAttribute {
		/// <summary>
		/// min and max are dropped, while Unity's RangeAttribute keeps them for the inspector
		/// slider.
		/// </summary>
		public RangeAttribute(float min, float max) { }
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction<T0>(T0 arg0);
}

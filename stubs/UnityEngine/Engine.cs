// Stand-in for the Unity 4 engine (headless): the frame loop, scenes, time and the application.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	internal static class Engine {
		internal const float FixedStep = 0.02f;
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> pendingDestroys = new List<Object>();
		internal static readonly List<MonoBehaviour> loadedDuringScene = new List<MonoBehaviour>();
		internal static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		internal static readonly List<AsyncOperation> pendingLoadOps = new List<AsyncOperation>();
		internal static bool buildingAsset;
		internal static bool sceneLoading;
		internal static int frameCount;
		internal static int pendingLoad = -1;
		static float fixedAccumulator;

		internal static void ReportException(Exception e) {
			Host.Errors.Add(e);
			Console.Error.WriteLine("Exception: " + e);
		}

		static bool Runs(MonoBehaviour mb) {
			return !mb.destroyed && mb.enabled && mb.awakeDone && mb.gameObject.IsActiveInHierarchy;
		}

		internal static void Call(string message) {
			foreach (var mb in behaviours.ToArray()) {
				if (mb.startDone && Runs(mb) && mb.Has(message)) {
					mb.Invoke(message);
				}
			}
		}

		static void Resume(Func<Coroutine, bool> ready) {
			foreach (var mb in behaviours.ToArray()) {
				foreach (var co in mb.coroutines.ToArray()) {
					if (!co.done && !mb.destroyed && ready(co)) {
						co.Advance();
					}
				}
			}
		}

		internal static void Frame() {
			frameCount++;
			Input.BeginFrame();
			foreach (var mb in behaviours.ToArray()) {
				if (!mb.startDone && Runs(mb)) {
					mb.DoStart();
				}
			}
			// Game time advances by a fixed 0.02 seconds times timeScale each frame, unlike Unity,
			// where deltaTime is the measured length of the frame.
			float scaled = FixedStep * Time.timeScale;
			fixedAccumulator += scaled;
			while (Time.timeScale > 0f && fixedAccumulator >= FixedStep * 0.999f) {
				fixedAccumulator -= FixedStep;
				Call("FixedUpdate");
				Physics.Simulate(FixedStep);
				Resume(co => co.wait == Coroutine.Wait.FixedUpdate);
			}
			Time.deltaTime = scaled;
			Time.time += scaled;
			// realtimeSinceStartup grows by 0.02 per frame in this stub, not by wall-clock time as
			// in Unity.
			Time.realtimeSinceStartup += FixedStep;
			Call("Update");
			Resume(co => co.resumeFrame <= frameCount && (co.wait == Coroutine.Wait.Frame
				|| (co.wait == Coroutine.Wait.Time && Time.time >= co.resumeTime)
				|| (co.wait == Coroutine.Wait.Until && co.until())));
			Call("LateUpdate");
			GUI.DoFrame(() => Call("OnGUI"));
			Resume(co => co.wait == Coroutine.Wait.EndOfFrame);
			DestroyPending();
			if (pendingLoad >= 0) {
				LoadScene(pendingLoad);
			}
		}

		internal static void DestroyPending() {
			while (pendingDestroys.Count > 0) {
				var list = pendingDestroys.ToArray();
				pendingDestroys.Clear();
				foreach (var obj in list) {
					if (obj.destroyed) {
						continue;
					}
					if (obj is GameObject) {
						DestroyNow((GameObject)obj);
					} else if (obj is Component) {
						DestroyComponent((Component)obj);
					} else {
						obj.destroyed = true;
					}
				}
			}
		}

		static void DestroyComponent(Component c) {
			var mb = c as MonoBehaviour;
			if (mb != null) {
				if (Runs(mb)) {
					mb.Invoke("OnDisable");
				}
				if (mb.awakeDone) {
					mb.Invoke("OnDestroy");
				}
				mb.StopAllCoroutines();
				behaviours.Remove(mb);
			}
			c.OnRemoved();
			c.gameObject.components.Remove(c);
			c.destroyed = true;
		}

		internal static void DestroyNow(GameObject go) {
			foreach (var c in go.transform.GetComponentsInChildren<Component>(true)) {
				var mb = c as MonoBehaviour;
				if (mb != null && Runs(mb)) {
					mb.Invoke("OnDisable");
				}
			}
			foreach (var c in go.transform.GetComponentsInChildren<Component>(true)) {
				var mb = c as MonoBehaviour;
				if (mb != null) {
					if (mb.awakeDone) {
						mb.Invoke("OnDestroy");
					}
					mb.StopAllCoroutines();
					behaviours.Remove(mb);
				}
				c.OnRemoved();
				c.destroyed = true;
				if (c is Transform) {
					c.gameObject.destroyed = true;
					Object.sceneObjects.Remove(c.gameObject);
				}
			}
			go.transform.SetParentRaw(null);
		}

		internal static void LoadScene(int index) {
			pendingLoad = -1;
			foreach (var go in Object.sceneObjects.ToArray()) {
				if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) {
					DestroyNow(go);
				}
			}
			sceneLoading = true;
			try {
				scenes[index].Value();
			} finally {
				sceneLoading = false;
			}
			var loaded = loadedDuringScene.ToArray();
			loadedDuringScene.Clear();
			foreach (var mb in loaded) {
				if (!mb.destroyed && mb.gameObject.IsActiveInHierarchy) {
					mb.DoAwake();
					if (mb.enabled) {
						mb.DoEnable();
					}
				}
			}
			foreach (var op in pendingLoadOps) {
				op.isDone = true;
			}
			pendingLoadOps.Clear();
			foreach (var mb in behaviours.ToArray()) {
				if (Runs(mb)) {
					mb.Invoke("OnLevelWasLoaded", index);
				}
			}
		}

		internal static void Quit() {
			foreach (var mb in behaviours.ToArray()) {
				if (!mb.destroyed) {
					mb.Invoke("OnApplicationQuit");
				}
			}
			DestroyPending();
			foreach (var go in Object.sceneObjects.ToArray()) {
				if (!go.destroyed && go.transform.parent == null) {
					DestroyNow(go);
				}
			}
			Host.Running = false;
		}

		internal static void Clear() {
			pendingDestroys.Clear();
			foreach (var go in Object.sceneObjects.ToArray()) {
				if (!go.destroyed && go.transform.parent == null) {
					DestroyNow(go);
				}
			}
			Object.sceneObjects.Clear();
			behaviours.Clear();
			loadedDuringScene.Clear();
			pendingLoadOps.Clear();
			pendingLoad = -1;
			frameCount = 0;
			fixedAccumulator = 0f;
			Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0f;
			Time.timeScale = 1f;
			Resources.cache.Clear();
			PlayerPrefs.Load();
			Physics.Reset();
			Host.ResetGui();
		}
	}

	public static partial class Host {
		public static readonly List<Exception> Errors = new List<Exception>();
		public static bool Running = true;
		public static string DataPath = Environment.GetEnvironmentVariable("TAKO_DATA_PATH")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TakoRunner");
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static void RegisterScene(int index, string name, Action build) {
			Engine.scenes[index] = new KeyValuePair<string, Action>(name, build);
		}

		public static void LoadLevel(int index) { Engine.LoadScene(index); }

		public static void Step() {
			if (Running) {
				Engine.Frame();
			}
		}

		public static void Run(float seconds) {
			for (int i = (int)Math.Round(seconds / Engine.FixedStep); i > 0 && Running; i--) {
				Step();
			}
		}

		// A fresh engine: every object gone (OnDestroy runs), time at zero, prefs read again from DataPath.
		public static void Reset() {
			Engine.Clear();
			Errors.Clear();
			Running = true;
		}
	}

	public sealed class Time {
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		/// <summary>
		/// fixedDeltaTime is read-only in this stub and always 0.02, while Unity lets scripts set
		/// it.
		/// </summary>
		public static float fixedDeltaTime { get { return Engine.FixedStep; } }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public sealed class Application {
		public static string persistentDataPath {
			get {
				Directory.CreateDirectory(Host.DataPath);
				return Host.DataPath;
			}
		}

		public static AsyncOperation LoadLevelAsync(int index) {
			var op = new AsyncOperation();
			Engine.pendingLoadOps.Add(op);
			Engine.pendingLoad = index;
			return op;
		}

		public static void LoadLevel(string name) {
			// An unknown scene name makes First throw InvalidOperationException here, while Unity
			// only logs an error and loads nothing.
			Engine.pendingLoad = Engine.scenes.First(s => s.Value.Key == name).Key;
		}

		/// <summary>
		/// OpenURL only logs the address in this stub, while Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		public static void Quit() { Engine.Quit(); }
	}
}

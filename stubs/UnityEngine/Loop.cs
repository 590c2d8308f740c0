// Stand-in for the Unity engine: the frame loop, time, input, the application, the log and scene loading.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	static class Loop {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static bool inFrame, inFixedStep;
		internal static int frame;
		static float fixedTimeLeft;
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal static void Frame() {
			inFrame = true;
			frame++;
			Time.time += Time.deltaTime;
			behaviours.RemoveAll(b => b.destroyed);
			for (int i = 0; i < behaviours.Count; i++) {
				// Awake here waits for the next RunFrame and is skipped while the behaviour is
				// disabled; Unity calls Awake on instantiation, even for a disabled script on an
				// active object.
				if (!behaviours[i].awoken && Send(behaviours[i], "Awake")) { behaviours[i].awoken = true; }
			}
			for (int i = 0; i < behaviours.Count; i++) {
				if (!behaviours[i].started && behaviours[i].awoken && Send(behaviours[i], "Start")) { behaviours[i].started = true; }
			}
			FixedSteps();
			SendAll("Update");
			foreach (var c in coroutines.ToList()) {
				if (c.owner.destroyed || (c.frame < frame && Time.time >= c.resumeAt && !c.Step())) { coroutines.Remove(c); }
			}
			SendAll("LateUpdate");
			All<AudioSource>().ForEach(s => s.Advance());
			inFrame = false;
			if (SceneManager.pending >= 0) { SceneManager.Load(); }
			Input.EndFrame();
		}

		static void FixedSteps() {
			fixedTimeLeft += Time.deltaTime;
			inFixedStep = true;
			while (Time.fixedDeltaTime > 0 && fixedTimeLeft >= Time.fixedDeltaTime) {
				fixedTimeLeft -= Time.fixedDeltaTime;
				SendAll("FixedUpdate");
				Physics.Step();
			}
			inFixedStep = false;
		}

		static void SendAll(string message) {
			foreach (var b in behaviours.ToList()) {
				if (b.started) { Send(b, message); }
			}
		}

		internal static void SendTo(GameObject g, string message, object arg) {
			foreach (var b in g.components.OfType<MonoBehaviour>().ToList()) { Send(b, message, arg); }
		}

		static bool Send(MonoBehaviour b, string message, object arg = null) {
			if (b.destroyed || !b.enabled || !b.gameObject.activeSelf) { return false; }
			var key = (b.GetType(), message);
			if (!methods.TryGetValue(key, out var m)) {
				methods[key] = m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			}
			m?.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
			return true;
		}

		internal static List<T> All<T>() => objects.SelectMany(g => g.components).OfType<T>().ToList();
	}

	public static class Time {
		public static float time { get; internal set; }
		/// <summary>
		/// A fixed 1/60 second per frame; Unity measures how long each frame really took.
		/// </summary>
		public static float unscaledDeltaTime => 1 / 60f;
		public static float deltaTime => Loop.inFixedStep ? fixedDeltaTime : unscaledDeltaTime * timeScale;
		public static float timeScale { get; set; } = 1;
		public static float fixedDeltaTime { get; set; } = 0.02f;
	}

	public enum KeyCode { Escape = 27 }

	public static class Input {
		public static Vector3 mousePosition;
		static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
		static KeyCode? keyDown;

		public static bool GetMouseButtonDown(int button) => down[button];
		public static bool GetMouseButton(int button) => held[button];
		public static bool GetMouseButtonUp(int button) => up[button];
		public static bool GetKeyDown(KeyCode key) => keyDown == key;

		public static void SetMouseButton(int button, bool pressed) {
			down[button] = pressed && !held[button];
			up[button] = !pressed && held[button];
			held[button] = pressed;
		}

		public static void PressKey(KeyCode key) { keyDown = key; }

		internal static void EndFrame() {
			Array.Clear(down);
			Array.Clear(up);
			keyDown = null;
		}
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor {
		public static CursorLockMode lockState;
	}

	public static class Application {
		public static bool isMobilePlatform;

		public static void RunFrame() { Loop.Frame(); }
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		/// <summary>
		/// Prints to standard output exactly like Log; Unity marks it as a warning.
		/// </summary>
		public static void LogWarning(object message) { Console.WriteLine(message); }
	}
}

namespace UnityEngine.SceneManagement {
	public struct Scene {
		public int buildIndex;
	}

	public static class SceneManager {
		public static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static int active;
		internal static int pending = -1;

		public static void LoadScene(int sceneBuildIndex) {
			pending = sceneBuildIndex;
			// Outside a frame the scene is built at once; Unity's LoadScene completes on a later
			// frame.
			if (!Loop.inFrame) { Load(); }
		}

		public static Scene GetActiveScene() => new Scene { buildIndex = active };

		internal static void Load() {
			Loop.objects.ToList().ForEach(Object.Destroy);
			Loop.coroutines.Clear();
			active = pending;
			pending = -1;
			scenes[active]();
		}
	}
}

// Stand-in for the Unity 4 engine (headless): input (one injected finger, back key, tilt), screen, on-screen keyboard, and the host's gui part.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Escape = 27 }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }
	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	/// <summary>
	/// This Touch exposes only phase and position, while Unity's Touch also exposes fingerId,
	/// deltaPosition, deltaTime and tapCount.
	/// </summary>
	public struct Touch {
		internal int fingerId;
		internal TouchPhase touchPhase;
		internal Vector2 touchPosition;
		internal Vector2 deltaPosition;

		public TouchPhase phase { get { return touchPhase; } }
		public Vector2 position { get { return touchPosition; } }
	}

	public sealed class Input {
		Input() { }

		enum Kind { Down, Move, Up }

		struct Injection {
			public Kind kind;
			public Vector2 pos;
		}

		static readonly Queue<Injection> queue = new Queue<Injection>();
		static bool hasTouch;
		static Touch touch;
		static int pendingEscapes;
		static bool escapeDown;
		static Vector3 mousePos;
		static Vector3 accel = new Vector3(0f, 0f, -1f);

		public static int touchCount { get { return hasTouch ? 1 : 0; } }
		/// <summary>
		/// At most one touch exists at a time here, injected through Host, while Unity reports
		/// every finger on the screen.
		/// </summary>
		public static Touch[] touches { get { return hasTouch ? new Touch[] { touch } : new Touch[0]; } }
		public static Vector3 mousePosition { get { return mousePos; } }
		public static Vector3 acceleration { get { return accel; } }

		/// <summary>
		/// Only the Escape key is ever reported down in this stub, while Unity reports every key.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) {
			return key == KeyCode.Escape && escapeDown;
		}

		public static bool GetMouseButton(int button) {
			return button == 0 && hasTouch && touch.touchPhase != TouchPhase.Ended && touch.touchPhase != TouchPhase.Canceled;
		}

		public static bool GetMouseButtonDown(int button) {
			return button == 0 && TouchBeganThisFrame;
		}

		internal static bool TouchBeganThisFrame { get { return hasTouch && touch.touchPhase == TouchPhase.Began; } }
		internal static bool TouchEndedThisFrame { get { return hasTouch && (touch.touchPhase == TouchPhase.Ended || touch.touchPhase == TouchPhase.Canceled); } }
		internal static Vector2 GuiMousePosition { get { return new Vector2(mousePos.x, Screen.height - mousePos.y); } }

		internal static void Inject(int kind, Vector2 pos) {
			queue.Enqueue(new Injection { kind = (Kind)kind, pos = pos });
		}

		internal static void PressEscape() {
			pendingEscapes++;
		}

		internal static void SetAcceleration(Vector3 a) {
			accel = a;
		}

		// Core calls this first thing each frame: one step of the finger's life per frame.
		internal static void BeginFrame() {
			escapeDown = pendingEscapes > 0;
			if (escapeDown) {
				pendingEscapes--;
			}
			if (TouchEndedThisFrame) {
				hasTouch = false;
			}
			while (!hasTouch && queue.Count > 0 && queue.Peek().kind != Kind.Down) {
				queue.Dequeue();	// a move or up without a finger down
			}
			if (!hasTouch) {
				if (queue.Count > 0) {
					Injection d = queue.Dequeue();
					touch = new Touch { fingerId = 0, touchPhase = TouchPhase.Began, touchPosition = d.pos, deltaPosition = new Vector2(0f, 0f) };
					hasTouch = true;
				}
			} else if (queue.Count > 0 && queue.Peek().kind == Kind.Move) {
				Vector2 p = touch.touchPosition;
				while (queue.Count > 0 && queue.Peek().kind == Kind.Move) {
					p = queue.Dequeue().pos;
				}
				Step(p, TouchPhase.Moved);
			} else if (queue.Count > 0 && queue.Peek().kind == Kind.Up) {
				Step(queue.Dequeue().pos, TouchPhase.Ended);
			} else if (queue.Count > 0) {
				Step(touch.touchPosition, TouchPhase.Ended);	// a new finger down while one is held: lift the old one first
			} else {
				Step(touch.touchPosition, TouchPhase.Stationary);
			}
			if (hasTouch) {
				mousePos = new Vector3(touch.touchPosition.x, touch.touchPosition.y, 0f);
			}
		}

		static void Step(Vector2 p, TouchPhase phase) {
			Vector2 d = new Vector2(p.x - touch.touchPosition.x, p.y - touch.touchPosition.y);
			if (phase == TouchPhase.Moved && d.x == 0f && d.y == 0f) {
				phase = TouchPhase.Stationary;
			}
			touch.deltaPosition = d;
			touch.touchPosition = p;
			touch.touchPhase = phase;
		}

		internal static void ResetState() {
			queue.Clear();
			hasTouch = false;
			touch = new Touch();
			pendingEscapes = 0;
			escapeDown = false;
			mousePos = new Vector3(0f, 0f, 0f);
			accel = new Vector3(0f, 0f, -1f);
		}
	}

	public sealed class Screen {
		Screen() { }

		/// <summary>
		/// The screen is fixed at 480 by 800 pixels unless internal code changes it, while Unity
		/// reports the device's real resolution.
		/// </summary>
		internal static int Width = 480;
		internal static int Height = 800;
		static int sleep = -2;

		public static int width { get { return Width; } }
		public static int height { get { return Height; } }
		/// <summary>
		/// orientation is always Portrait and has no setter here, while Unity reports the device
		/// orientation and lets scripts set it.
		/// </summary>
		public static ScreenOrientation orientation { get { return ScreenOrientation.Portrait; } }
		public static int sleepTimeout { internal get { return sleep; } set { sleep = value; } }

		internal static void ResetState() {
			Width = 480;
			Height = 800;
			sleep = -2;
		}
	}

	public sealed class SleepTimeout {
		SleepTimeout() { }
		public const int NeverSleep = -1;
	}

	public sealed class TouchScreenKeyboard {
		internal static TouchScreenKeyboard Current;

		string keyboardText;
		bool isActive;
		bool isDone;
		bool canceled;

		TouchScreenKeyboard(string text) {
			keyboardText = text ?? "";
			isActive = true;
		}

		/// <summary>
		/// No keyboard is shown here and all option arguments are ignored; the text changes only
		/// through Host.KeyboardText.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "") {
			if (Current != null && !Current.isDone) {
				Current.Close(true);
			}
			Current = new TouchScreenKeyboard(text);
			return Current;
		}

		public string text { get { return keyboardText; } }
		public bool done { get { return isDone; } }
		public bool wasCanceled { get { return canceled; } }
		public bool active {
			get { return isActive; }
			set {
				if (!value && isActive && !isDone) {
					Close(true);
				}
				isActive = value;
			}
		}

		internal void SetText(string t) {
			keyboardText = t ?? "";
		}

		internal void Close(bool cancel) {
			isDone = true;
			canceled = cancel;
			isActive = false;
			if (Current == this) {
				Current = null;
			}
		}
	}

	public static partial class Host {
		// Positions in Unity screen coordinates: pixels, origin bottom-left.
		public static void TouchDown(Vector2 pos) {
			Input.Inject(0, pos);
		}

		public static void TouchMove(Vector2 pos) {
			Input.Inject(1, pos);
		}

		public static void TouchUp(Vector2 pos) {
			Input.Inject(2, pos);
		}

		public static void PressEscape() {
			Input.PressEscape();
		}

		public static Vector3 Acceleration {
			set { Input.SetAcceleration(value); }
		}

		public static string KeyboardText {
			set {
				if (TouchScreenKeyboard.Current != null) {
					TouchScreenKeyboard.Current.SetText(value);
				}
			}
		}

		public static void KeyboardDone() {
			if (TouchScreenKeyboard.Current != null) {
				TouchScreenKeyboard.Current.Close(false);
			}
		}

		public static IEnumerable<string> DrawList { get { return GUI.DrawList; } }

		// Core's Reset() calls this.
		internal static void ResetGui() {
			Input.ResetState();
			GUI.ResetState();
			Screen.ResetState();
			TouchScreenKeyboard.Current = null;
		}
	}
}

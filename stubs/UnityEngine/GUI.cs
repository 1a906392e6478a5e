// Stand-in for the Unity 4 engine (headless): immediate-mode GUI (GUI, GUIStyle, Event) and the legacy GUIElements (GUITexture, GUIText).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum TextAlignment { Left, Center, Right }
	public enum TextClipping { Overflow, Clip }
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

	public sealed class Event {
		public static Event current { get; internal set; }
		public EventType type { get; internal set; }
		internal Vector2 mousePosition;	// IMGUI screen coordinates: origin top-left

		internal Event(EventType type, Vector2 mousePosition) {
			this.type = type;
			this.mousePosition = mousePosition;
		}

		internal void Use() {
			type = EventType.Used;
		}
	}

	public sealed class GUIStyleState {
		public Color textColor { get; set; } = Color.black;

		internal GUIStyleState Clone() {
			return new GUIStyleState { textColor = textColor };
		}
	}

	/// <summary>
	/// GUIContent here carries only text and has only the empty constructor, while Unity's also
	/// holds an image and a tooltip and has constructors taking them.
	/// </summary>
	public sealed class GUIContent {
		public GUIContent() { }
		public string text { internal get; set; } = "";
	}

	public sealed class GUIStyle {
		static readonly GUIStyle noneStyle = new GUIStyle();
		public static GUIStyle none { get { return noneStyle; } }

		public GUIStyle() {
			normal = new GUIStyleState();
		}

		public GUIStyle(GUIStyle other) {
			if (other == null) {
				normal = new GUIStyleState();
				return;
			}
			normal = other.normal.Clone();
			font = other.font;
			fontSize = other.fontSize;
			alignment = other.alignment;
			clipping = other.clipping;
			wordWrap = other.wordWrap;
			stretchWidth = other.stretchWidth;
			stretchHeight = other.stretchHeight;
			margin = other.margin;
			padding = other.padding;
			overflow = other.overflow;
		}

		public GUIStyleState normal { get; internal set; }
		public Font font { internal get; set; }
		public int fontSize { get; set; }
		public TextAnchor alignment { internal get; set; }
		public TextClipping clipping { internal get; set; }
		public bool wordWrap { internal get; set; }
		public bool stretchWidth { internal get; set; } = true;
		public bool stretchHeight { internal get; set; }
		public RectOffset margin { internal get; set; }
		public RectOffset padding { internal get; set; }
		public RectOffset overflow { internal get; set; }

		internal const int DefaultFontSize = 16;

		/// <summary>
		/// The width is estimated as half the font size per character, ignoring font, padding and
		/// wordWrap, where Unity measures the real glyphs; for example 10 characters at the default
		/// size 16 give 80 for both values.
		/// </summary>
		public void CalcMinMaxWidth(GUIContent content, out float minWidth, out float maxWidth) {
			string t = content == null ? null : content.text;
			int size = fontSize > 0 ? fontSize : DefaultFontSize;
			minWidth = maxWidth = size * 0.5f * (t == null ? 0 : t.Length);
		}
	}

	public class GUI {
		GUI() { }

		struct Group {
			public Vector2 offset;	// in GUI space (before the matrix)
			public Rect clip;		// in screen space (top-left origin)
		}

		static Color guiColor = Color.white;
		static bool guiEnabled = true;
		static Matrix4x4 guiMatrix = Matrix4x4.identity;
		static readonly List<Group> groups = new List<Group>();
		static int controlCount;
		static int hotControl = -1;
		static List<string> drawList = new List<string>();

		public static Color color { get { return guiColor; } set { guiColor = value; } }
		public static bool enabled { get { return guiEnabled; } set { guiEnabled = value; } }
		public static Matrix4x4 matrix { get { return guiMatrix; } set { guiMatrix = value; } }

		internal static IEnumerable<string> DrawList { get { return drawList.AsReadOnly(); } }

		/// <summary>
		/// Only MouseDown, Repaint and MouseUp events reach OnGUI in this stub, while Unity also
		/// sends a Layout event before each event, along with key, drag and scroll events.
		/// </summary>
		internal static void DoFrame(Action callAllOnGUI) {
			drawList = new List<string>();
			Vector2 mouse = Input.GuiMousePosition;
			if (Input.TouchBeganThisFrame) {
				RunEvent(EventType.MouseDown, mouse, callAllOnGUI);
			}
			RunEvent(EventType.Repaint, mouse, callAllOnGUI);
			if (Input.TouchEndedThisFrame) {
				RunEvent(EventType.MouseUp, mouse, callAllOnGUI);
				hotControl = -1;
			}
			Event.current = null;
		}

		static void RunEvent(EventType type, Vector2 mouse, Action callAllOnGUI) {
			Event.current = new Event(type, mouse);
			guiMatrix = Matrix4x4.identity;
			guiColor = Color.white;
			guiEnabled = true;
			groups.Clear();
			controlCount = 0;
			if (callAllOnGUI != null) {
				callAllOnGUI();
			}
		}

		internal static void ResetState() {
			guiColor = Color.white;
			guiEnabled = true;
			guiMatrix = Matrix4x4.identity;
			groups.Clear();
			controlCount = 0;
			hotControl = -1;
			drawList = new List<string>();
			Event.current = null;
		}

		public static void BeginGroup(Rect position) {
			Group parent = CurrentGroup();
			Group g = new Group();
			g.offset = new Vector2(parent.offset.x + position.x, parent.offset.y + position.y);
			g.clip = Intersect(parent.clip, ToScreen(position));
			groups.Add(g);
		}

		public static void EndGroup() {
			if (groups.Count > 0) {
				groups.RemoveAt(groups.Count - 1);
			}
		}

		/// <summary>
		/// Nothing is rendered in this stub: each visible texture, label and button adds a line of
		/// text to the draw list, where Unity would draw pixels.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image) {
			if (!IsRepaint() || image == null || guiColor.a == 0f) {
				return;
			}
			Draw("texture " + (string.IsNullOrEmpty(image.name) ? "(unnamed)" : image.name), position);
		}

		/// <summary>
		/// The style argument is ignored here, so its font, size, alignment and colour do not
		/// change the recorded entry, while Unity renders the label with the style.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style) {
			if (!IsRepaint() || string.IsNullOrEmpty(text) || guiColor.a == 0f) {
				return;
			}
			Draw("label " + Quote(text), position);
		}

		/// <summary>
		/// The style is ignored here as well, unlike Unity, which draws the button with it.
		/// </summary>
		public static bool Button(Rect position, string text, GUIStyle style) {
			int id = controlCount++;
			Event e = Event.current;
			if (e == null) {
				return false;
			}
			switch (e.type) {
			case EventType.MouseDown:
				if (guiEnabled && Hit(position, e.mousePosition)) {
					hotControl = id;
					e.Use();
				}
				return false;
			case EventType.MouseUp:
				if (hotControl != id) {
					return false;
				}
				hotControl = -1;
				e.Use();
				return guiEnabled && Hit(position, e.mousePosition);
			case EventType.Repaint:
				Draw("button " + Quote(text), position, guiEnabled ? null : " disabled");
				return false;
			}
			return false;
		}

		static bool IsRepaint() {
			return Event.current != null && Event.current.type == EventType.Repaint;
		}

		static Group CurrentGroup() {
			if (groups.Count > 0) {
				return groups[groups.Count - 1];
			}
			Group g = new Group();
			g.offset = new Vector2(0f, 0f);
			g.clip = new Rect(float.MinValue / 4f, float.MinValue / 4f, float.MaxValue / 2f, float.MaxValue / 2f);
			return g;
		}

		// GUI rect (inside the current groups, under the current matrix) to a screen rect (origin top-left)
		internal static Rect ToScreen(Rect r) {
			Group g = CurrentGroup();
			float x0 = r.x + g.offset.x, y0 = r.y + g.offset.y;
			Vector3 a = guiMatrix.MultiplyPoint(new Vector3(x0, y0, 0f));
			Vector3 b = guiMatrix.MultiplyPoint(new Vector3(x0 + r.width, y0 + r.height, 0f));
			float xMin = Math.Min(a.x, b.x), yMin = Math.Min(a.y, b.y);
			return new Rect(xMin, yMin, Math.Max(a.x, b.x) - xMin, Math.Max(a.y, b.y) - yMin);
		}

		static bool Hit(Rect position, Vector2 p) {
			Rect s = ToScreen(position);
			return Contains(s, p) && Contains(CurrentGroup().clip, p);
		}

		static bool Contains(Rect r, Vector2 p) {
			return p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;
		}

		static Rect Intersect(Rect a, Rect b) {
			float x0 = Math.Max(a.x, b.x), y0 = Math.Max(a.y, b.y);
			float x1 = Math.Min(a.x + a.width, b.x + b.width), y1 = Math.Min(a.y + a.height, b.y + b.height);
			return new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
		}

		static void Draw(string what, Rect position, string suffix = null) {
			Rect s = ToScreen(position);
			Rect c = Intersect(s, CurrentGroup().clip);
			if ((c.width <= 0f || c.height <= 0f) && (s.width > 0f && s.height > 0f)) {
				return;	// entirely clipped away by a group
			}
			drawList.Add(what + " " + Format(s) + suffix);
		}

		internal static string Format(Rect r) {
			CultureInfo ci = CultureInfo.InvariantCulture;
			return "[" + r.x.ToString("0.#", ci) + "," + r.y.ToString("0.#", ci) + "," + r.width.ToString("0.#", ci) + "," + r.height.ToString("0.#", ci) + "]";
		}

		internal static string Quote(string s) {
			StringBuilder b = new StringBuilder("\"");
			foreach (char ch in s ?? "") {
				if (ch == '\n') {
					b.Append("\\n");
				} else if (ch == '"' || ch == '\\') {
					b.Append('\\').Append(ch);
				} else if (ch != '\r') {
					b.Append(ch);
				}
			}
			return b.Append('"').ToString();
		}
	}

	public class GUIElement : Behaviour {
		// Screen rect in pixels, origin bottom-left (Unity screen coordinates)
		internal virtual Rect PixelRect { get { return new Rect(0f, 0f, 0f, 0f); } }

		// The same rect with the origin at the top-left (as the IMGUI draw list and the start's commands)
		internal Rect ScreenRect {
			get {
				Rect r = PixelRect;
				return new Rect(r.x, Screen.height - r.y - r.height, r.width, r.height);
			}
		}

		public bool HitTest(Vector3 screenPosition) {
			if (!enabled || gameObject == null || !gameObject.activeInHierarchy) {
				return false;
			}
			Rect r = PixelRect;
			return screenPosition.x >= r.x && screenPosition.x < r.x + r.width && screenPosition.y >= r.y && screenPosition.y < r.y + r.height;
		}
	}

	public sealed class GUITexture : GUIElement {
		public Texture texture { get; set; }
		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset { get; set; }

		internal override Rect PixelRect {
			get {
				Vector3 p = transform.position;
				Vector3 s = transform.localScale;
				float w = Screen.width, h = Screen.height;
				Rect i = pixelInset;
				float sw = s.x * w, sh = s.y * h;
				return new Rect(p.x * w - sw * 0.5f + i.x, p.y * h - sh * 0.5f + i.y, sw + i.width, sh + i.height);
			}
		}
	}

	public sealed class GUIText : GUIElement {
		public string text { get; set; } = "";
		public int fontSize { get; set; }
		public Font font { internal get; set; }
		public Color color { internal get; set; } = Color.white;
		public TextAlignment alignment { internal get; set; }
		public TextAnchor anchor { internal get; set; }
		public Vector2 pixelOffset { get; set; }
		public bool richText { internal get; set; } = true;

		internal override Rect PixelRect {
			get {
				string t = text ?? "";
				string[] lines = t.Split('\n');
				int longest = 0;
				foreach (string l in lines) {
					longest = Math.Max(longest, l.TrimEnd('\r').Length);
				}
				float size = fontSize > 0 ? fontSize : GUIStyle.DefaultFontSize;
				float tw = size * 0.5f * longest;
				float th = t.Length == 0 ? 0f : size * lines.Length;
				Vector3 p = transform.position;
				Vector2 o = pixelOffset;
				float ax = p.x * Screen.width + o.x, ay = p.y * Screen.height + o.y;
				int col = (int)anchor % 3, row = (int)anchor / 3;	// row 0 upper, 1 middle, 2 lower
				float x = ax - tw * 0.5f * col;
				float y = row == 0 ? ay - th : row == 1 ? ay - th * 0.5f : ay;
				return new Rect(x, y, tw, th);
			}
		}
	}
}

// The start: it plays the Unity player's part for the headless engine stand-in. It builds the game's two scenes
// (the objects the Unity scenes held), loads scene 0 and runs frames, reading one typed command a line.
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program {
	const float FingerMove = 150f;

	public static void Main(string[] args) {
		RegisterScenes();
		Host.LoadLevel(0);
		string line;
		while (Host.Running && (line = System.Console.ReadLine()) != null) {
			Execute(line, System.Console.Out);
		}
		if (Host.Running) {
			Application.Quit();
		}
	}

	public static void RegisterScenes() {
		Host.RegisterScene(0, "Loader", BuildLoader);
		Host.RegisterScene(1, "Game", BuildGame);
	}

	static GameObject Make(string name, string tag = "Untagged", bool placeholder = false) {
		return new GameObject(name) { tag = tag, placeholder = placeholder };
	}

	static void BuildLoader() {
		var loader = Make("Story Loader");
		loader.transform.localScale = Vector3.zero;
		loader.AddComponent<GUITexture>().texture = Resources.Load<Texture>("Textures/Splash");
		loader.AddComponent<StoryLoader>();
	}

	static void BuildGame() {
		Make("Game Story").AddComponent<GameStory>();
		Make("Touch Manager").AddComponent<TouchManager>();
		Make("UI Manager").AddComponent<UIManager>();
		var uiParticle = Make("UI Particle");
		uiParticle.AddComponent<ParticleSystem>();
		uiParticle.AddComponent<UIParticle>();
		Make("Google Analytics").AddComponent<GoogleAnalyticsV3>();

		var mainCamera = Make("Main Camera", "MainCamera", true);
		mainCamera.AddComponent<Camera>();
		mainCamera.AddComponent<CameraController>();
		mainCamera.AddComponent<CameraJJD>().enabled = false;
		Make("Preview Camera", "PreviewCamera").AddComponent<Camera>();
		Make("Preview Tako", "PreviewTako", true).AddComponent<PreviewTako>();
		Make("Preview Dragon", "PreviewDragon", true).AddComponent<PreviewDragon>();

		Make("Object Manager");
		Make("Coin Manager");
		Make("Particle Manager");
		Make("CoinParticleFX").AddComponent<ParticleSystem>();
		Make("Skybox", "Untagged", true).AddComponent<PseudoSkybox>();
		// CameraController.Start reads GameManager.Runner, so GameManager wakes with the scene (its Awake makes the menu),
		// last: the menu hides the preview tako, which must have woken first.
		Make("Game Manager").AddComponent<GameManager>();
	}

	// Screen pixels from the top left, as a player sees them; the engine's touches start at the bottom left.
	static Vector2 Touch(float x, float y) { return new Vector2(x, Screen.height - y); }

	public static void Execute(string line, TextWriter output) {
		var words = line.Trim().Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) {
			return;
		}
		switch (words[0]) {
		case "tap":
			Press(Touch(Number(words[1]), Number(words[2])), Vector2.zero, 0f);
			break;
		case "swipe":
			Vector2 direction = words[1] == "left" ? new Vector2(-1, 0) : words[1] == "right" ? new Vector2(1, 0)
				: words[1] == "up" ? new Vector2(0, 1) : new Vector2(0, -1);
			Press(Touch(Screen.width / 2, Screen.height / 2), new Vector2(direction.x * FingerMove, direction.y * FingerMove), 0f);
			break;
		case "hold":
			Press(Touch(Number(words[1]), Number(words[2])), Vector2.zero, Number(words[3]));
			break;
		case "tilt":
			Host.Acceleration = new Vector3(Number(words[1]), 0f, -1f);
			Host.Step();
			break;
		case "back":
			Host.PressEscape();
			Host.Step();
			break;
		case "type":
			Host.KeyboardText = line.Trim().Substring(4).TrimStart();
			Host.Step();	// a frame with the text typed and the keyboard still open: the game reads it until Done
			Host.KeyboardDone();
			Host.Step();
			break;
		case "wait":
			Host.Run(Number(words[1]));
			break;
		case "screen":
			PrintScreen(output);
			break;
		case "quit":
			Application.Quit();
			break;
		default:
			output.WriteLine("unknown command: " + words[0]);
			break;
		}
	}

	static float Number(string word) { return float.Parse(word, System.Globalization.CultureInfo.InvariantCulture); }

	static void Press(Vector2 at, Vector2 move, float seconds) {
		var end = new Vector2(at.x + move.x, at.y + move.y);
		Host.TouchDown(at);
		Host.Step();
		if (end.x != at.x || end.y != at.y) {
			Host.TouchMove(end);
			Host.Step();
		}
		Host.Run(seconds);
		Host.TouchUp(end);
		Host.Run(0.1f);
	}

	static string Box(Rect r) { return string.Format("[{0:0},{1:0},{2:0},{3:0}]", r.x, r.y, r.width, r.height); }

	// What a player would see this frame: the IMGUI draw list, the legacy GUI elements and, for the 3D view,
	// the colliders up to 60 units ahead of the main camera.
	static void PrintScreen(TextWriter output) {
		foreach (var draw in Host.DrawList) {
			output.WriteLine(draw);
		}
		foreach (GUITexture t in Object.FindObjectsOfType(typeof(GUITexture))) {
			if (t.enabled && t.texture != null) {
				output.WriteLine("guitexture " + t.name + " " + t.texture.name + " " + Box(t.ScreenRect));
			}
		}
		foreach (GUIText t in Object.FindObjectsOfType(typeof(GUIText))) {
			if (t.enabled && !string.IsNullOrEmpty(t.text)) {
				output.WriteLine("guitext \"" + t.text.Replace("\n", "\\n") + "\" " + Box(t.ScreenRect));
			}
		}
		var camera = Camera.main;
		if (camera == null) {
			return;
		}
		Vector3 eye = camera.transform.position, forward = camera.transform.forward;
		var ahead = Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>()
			.Where(c => c.enabled)
			.Select(c => new { c, d = Vector3.Dot(c.transform.position - eye, forward) })
			.Where(x => x.d >= 0f && x.d <= 60f)
			.OrderBy(x => x.d);
		foreach (var x in ahead) {
			output.WriteLine("object " + x.c.name + " " + x.c.gameObject.tag + " " + x.c.transform.position);
		}
	}
}

/*
 * Drives the game through Program.Execute with the commands a player would use, such as tap,
 * swipe, type, wait and screen. It reads back the text that `screen` prints, parsing object
 * positions and HUD numbers out of it. The constructor sends standard error into a log, so tests
 * can check what the game wrote there, and Dispose puts the old writer back. The helpers build on
 * one another: Steer picks lanes using Objects and Lane, RunIntoObstacle waits for the Save Me
 * button, and SkipToResult walks past the popups to the result screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The start as a player drives it: the scenes, typed commands, and what `screen` shows.
public class StartTests : GameTest {
	/// <summary>
	/// Steer moves toward objects named in Pickups. It never counts anything in Pickups or Harmless
	/// as an obstacle, so every other object name blocks a lane.
	/// </summary>
	static readonly string[] Pickups = { "Magnet", "CoinX2", "Barrier", "DoubleJump", "Diamond", "Chest", "Egg" };
	static readonly string[] Harmless = { "Runner", "Ground", "Coin", "Dragon" };
	/// <summary>
	/// Collects everything written to standard error during a test. The checks on opened links, ads
	/// and name input read from it.
	/// </summary>
	readonly StringWriter log = new StringWriter();
	readonly TextWriter stderr = Console.Error;

	public StartTests() {
		// The error writer is swapped before the first scene loads, so messages printed while
		// loading are caught too.
		Console.SetError(log);
		UnityEngine.Random.seed = 1;	// the map is laid at random: a failing run can be played again
		Program.RegisterScenes();
		Host.LoadLevel(0);
	}

	public override void Dispose() {
		// Puts back the writer saved at construction, so later tests don't write into this test's
		// log.
		Console.SetError(stderr);
		base.Dispose();
	}

	// Runs commands; returns what the `screen` among them printed.
	static string Do(params string[] commands) {
		var output = new StringWriter();
		foreach (string command in commands) {
			// Commands run in order, and each one sees the frames that earlier waits in the same
			// call moved on.
			Program.Execute(command, output);
		}
		return output.ToString();
	}

	static string Screen() { return Do("screen"); }

	/// <summary>
	/// Gives the first scene 1.2 seconds before the first look at the screen.
	/// </summary>
	static string Boot() { return Do("wait 1.2", "screen"); }

	/// <summary>
	/// Looks every half second of game time until the text shows or about `seconds` have passed,
	/// then asserts it is there. The default of 30 allows at most 60 waits, and the screen that
	/// matched is returned for further checks.
	/// </summary>
	static string WaitFor(string text, float seconds = 30f) {
		string screen = Screen();
		for (float t = 0f; !screen.Contains(text) && t < seconds; t += 0.5f) {
			screen = Do("wait 0.5", "screen");
		}
		Assert.Contains(text, screen);
		return screen;
	}

	static (string name, Vector3 at)[] Objects(string screen) {
		// Each line of the form `object Name word (x, y, z)` becomes a name and a position. The
		// word after the name is skipped, and lines of any other form are ignored.
		return Regex.Matches(screen, @"^object (\S+) \S+ \((\S+), (\S+), (\S+)\)", RegexOptions.Multiline).Cast<Match>()
			.Select(m => (m.Groups[1].Value, new Vector3(Number(m.Groups[2].Value), Number(m.Groups[3].Value), Number(m.Groups[4].Value))))
			.ToArray();
	}

	/// <summary>
	/// First throws when no object of that name is on screen, which fails the test at that point.
	/// </summary>
	static Vector3 At(string screen, string name) { return Objects(screen).First(o => o.name == name).at; }

	/// <summary>
	/// The invariant culture keeps the dot as the decimal sign whatever the machine's locale.
	/// </summary>
	static float Number(string s) { return float.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }

	/// <summary>
	/// Parses the first capture group of the first match. A missing match gives an empty string,
	/// and int.Parse then throws.
	/// </summary>
	static int Hud(string screen, string pattern) { return int.Parse(Regex.Match(screen, pattern).Groups[1].Value); }

	static int Distance(string screen) { return Hud(screen, "guitext \"(\\d+) m\""); }

	/// <summary>
	/// The coin count is the bare number label whose box has 100 as its second value. That tells it
	/// apart from other bare numbers on the HUD.
	/// </summary>
	static int Coins(string screen) { return Hud(screen, "guitext \"(\\d+)\" \\[\\d+,100,"); }

	/// <summary>
	/// Lanes are 4 units apart, centred on x 0: x -4 gives lane -1, 0 gives 0 and 4 gives 1. A
	/// runner caught between lanes at x 2.1 rounds to lane 1.
	/// </summary>
	static int Lane(float x) { return (int)Math.Round(x / 4f); }

	// Plays as a player would until `done`: out of the lane of an obstacle just ahead, else toward the next pickup.
	static string Steer(Func<string, bool> done, float seconds) {
		string screen = Screen();
		// t grows by 0.1 on every pass, whether the pass waits or swipes, so `seconds` limits the
		// number of passes rather than measuring game time exactly.
		for (float t = 0f; !done(screen) && t < seconds; t += 0.1f) {
			var objects = Objects(screen);
			Vector3 runner = objects.First(o => o.name == "Runner").at;
			int lane = Lane(runner.x), target = lane;
			// An obstacle blocks a lane when it sits in that lane anywhere from 2 units behind the
			// runner to `ahead` units in front.
			Func<int, float, bool> blocked = (l, ahead) => objects.Any(o => !Harmless.Contains(o.name) && !Pickups.Contains(o.name)
				&& Lane(o.at.x) == l && o.at.z > runner.z - 2f && o.at.z < runner.z + ahead);
			if (blocked(lane, 14f)) {
				// Tries the left lane first, then the right, and keeps only lanes -1 to 1. If both
				// are blocked the runner stays. For example, at lane 1 lane 2 is dropped, so lane
				// 0 is taken if it is clear.
				target = new[] { lane - 1, lane + 1 }.Where(l => l >= -1 && l <= 1).FirstOrDefault(l => !blocked(l, 14f), lane);
			} else {
				// With nothing ahead, the first pickup 2 to 30 units in front is sought. The
				// runner moves one lane toward it per pass, and only into a lane with no obstacle
				// within 20 units.
				var pickup = objects.FirstOrDefault(o => Pickups.Contains(o.name) && o.at.z > runner.z + 2f && o.at.z < runner.z + 30f);
				// A default tuple has a null name, which marks that no pickup was found.
				int toward = pickup.name == null ? lane : lane + Math.Sign(Lane(pickup.at.x) - lane);
				if (!blocked(toward, 20f)) {
					target = toward;
				}
			}
			// A swipe moves one lane, so the next pass looks again before moving any further.
			screen = Do(target == lane ? "wait 0.1" : target < lane ? "swipe left" : "swipe right", "screen");
		}
		return screen;
	}

	// The run goes on until the runner hits something; then the Save Me popup is up.
	static string RunIntoObstacle() { return WaitFor("guitexture SaveMeButton"); }

	// Skip Save Me, give the leaderboard name if asked, close the popups of completed missions, and wait for the result
	// (its Next button enabled on two looks in a row: the next popup follows a closed one within a frame).
	static string SkipToResult() {
		string screen = Do("tap 240 482", "wait 1", "screen");
		// ready counts looks in a row that show an enabled Next button and drops to 0 on any other
		// look. The 40 passes limit the loop.
		for (int i = 0, ready = 0; i < 40; i++) {
			ready = screen.Contains("btx_next") && !screen.Contains(" disabled") ? ready + 1 : 0;
			if (ready == 2) {
				break;
			}
			// The name prompt gets a `type` with nothing after it, a popup with btb_close is
			// closed by tapping it, and anything else just waits.
			screen = Do(screen.Contains("Input your name:") ? "type" : screen.Contains("btb_close") ? "tap 433 277" : "wait 0.5", "screen");
		}
		return screen;
	}

	[Fact]
	public void MainMenuButtonsDoTheirJobs() {
		Boot();
		// Each menu button is checked by a label that only its popup shows. Back must then remove
		// the large popup before the next button is tried.
		string screen = Do("tap 144 744", "wait 0.5", "screen");
		Assert.Contains("label \"Daily Mission: collect \"", screen);
		Assert.DoesNotContain("bg_popup_large", Do("back", "wait 0.3", "screen"));

		Assert.Contains("label \"Ice Rod Lv.1\"", Do("tap 240 744", "wait 0.5", "screen"));
		Assert.DoesNotContain("bg_popup_large", Do("back", "wait 0.3", "screen"));

		Assert.Contains("label \"Coin Magnet Lv. 1\"", Do("tap 336 744", "wait 0.5", "screen"));
		Assert.DoesNotContain("bg_popup_large", Do("back", "wait 0.3", "screen"));

		Assert.Contains("label \"5,000\"", Do("tap 292 30", "wait 0.5", "screen"));
		screen = Do("tap 402 142", "wait 0.3", "screen");
		Assert.Contains("label \"Purchase Failed!\"", screen);
		// The refused purchase must leave the coin count at 0.
		Assert.Equal(0, PersonalManager.Instance.GetCoinsCount());
		Assert.DoesNotContain("bg_popup", Do("tap 433 277", "back", "wait 0.3", "screen"));
		Assert.Contains("label \"2,500\"", Do("tap 450 30", "wait 0.5", "screen"));
		Assert.DoesNotContain("bg_popup_large", Do("back", "wait 0.3", "screen"));

		// Both switches tapped at x 46 must afterwards show the turn-off icon, at y 624 and y 540.
		screen = Do("tap 46 744", "wait 1", "tap 46 660", "tap 46 576", "screen");
		Assert.Contains("guitexture Overlay Textures/NewUI/Buttons/btb_turnoff [10,624,72,72]", screen);
		Assert.Contains("guitexture Overlay Textures/NewUI/Buttons/btb_turnoff [10,540,72,72]", screen);

		// The taps at x 434 must leave three OpenURL lines in the error log and a name label on
		// screen.
		screen = Do("tap 434 744", "wait 1", "tap 434 660", "tap 434 576", "tap 434 492", "tap 434 408", "wait 0.5", "screen");
		Assert.Contains("OpenURL: http://studio.example", log.ToString());
		Assert.Contains("OpenURL: https://twitter.com/samplestudio", log.ToString());
		Assert.Contains("OpenURL: https://www.facebook.com/samplestudio", log.ToString());
		Assert.Contains("label \"Alden Morrow\"", screen);
		screen = Do("back", "wait 0.3", "screen");
		Assert.DoesNotContain("bg_popup_large", screen);
		Assert.Contains("guitexture MainMenuPlay(Clone)", screen);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void RunFromPlayThroughSaveMeChestAndResultToPlayAgain() {
		PersonalManager.Instance.FinishTutorial();	// a returning player: the run starts without the tutorial course
		Boot();
		string screen = Do("tap 240 605", "wait 0.3", "screen");
		Assert.True(At(screen, "Dragon").y > 1f, "the dragon flies up out of the chest");
		screen = Do("wait 1.5", "screen");
		Vector3 runner = At(screen, "Runner"), dragon = At(screen, "Dragon");
		Assert.True(runner.z > 30f && dragon.z > runner.z + 20f, "the tako runs after the dragon");
		int distance = Distance(screen), coins = Coins(screen);

		Assert.Equal(-4f, At(Do("swipe left", "wait 0.3", "screen"), "Runner").x);
		Assert.Equal(-4f, At(Do("swipe left", "wait 0.3", "screen"), "Runner").x);	// the bank past the outer lane bumps it back
		Assert.Equal(0f, At(Do("swipe right", "wait 0.3", "screen"), "Runner").x);
		Assert.Equal(-4f, At(Do("swipe left", "wait 0.3", "screen"), "Runner").x);
		Assert.True(At(Do("swipe up", "screen"), "Runner").y > 1f, "swipe up jumps");
		Do("wait 1", "swipe down");
		Assert.True(GameManager.Runner.IsSlide(), "swipe down slides");

		// Steers until a power-up shows on the HUD, as a bar0 texture or the magnet or coinx2
		// icon, for at most 30 passes of Steer's clock.
		screen = Steer(s => s.Contains("guitexture bar0 ") || s.Contains("guitexture Item Textures/NewUI/magnet")
			|| s.Contains("guitexture Item Textures/NewUI/coinx2"), 30f);
		Assert.Matches("guitexture (bar0|Item Textures/NewUI/(magnet|coinx2)) ", screen);
		Assert.True(Distance(screen) > distance && Coins(screen) > coins, "distance and coins rise on the HUD");

		screen = RunIntoObstacle();
		// Save Me is paid with one of the 5 diamonds shown, which leaves 4 once it is used.
		Assert.Contains("guitext \"You have 5\"", screen);
		screen = Do("tap 240 340", "wait 0.5", "screen");
		Assert.DoesNotContain("SaveMeButton", screen);
		Assert.Contains("guitexture PauseButton(Clone)", screen);
		Assert.Equal(4, PersonalManager.Instance.GetDiamondsCount());

		GameManager.Runner.ObtainChest();	// what ChestScript does when the runner touches a chest
		Assert.Contains("guitext \"You have 4\"", RunIntoObstacle());
		Assert.Contains("guitexture PopupTapToOpen(Clone) ", Do("tap 240 482", "wait 1", "screen"));
		screen = Do("tap 240 400", "wait 1.5", "screen");
		// The chest gives either a number of coins or one crystal. The four numbers of the label's
		// box, x, y, width and height, must fit within 480 by 800.
		Match reward = Regex.Match(screen, "guitext \"(\\d+ Coins|You get 1 crystals)[^\"]*\" \\[(\\d+),(\\d+),(\\d+),(\\d+)\\]");
		Assert.True(reward.Success, screen);
		int[] box = Enumerable.Range(2, 4).Select(g => int.Parse(reward.Groups[g].Value)).ToArray();
		Assert.True(box[0] + box[2] <= 480 && box[1] + box[3] <= 800, "the reward text is inside the screen");
		Do("tap 240 400", "wait 1");

		screen = SkipToResult();
		Assert.Contains("Input name from keyboard", log.ToString());
		Assert.DoesNotContain("Submit score for", log.ToString());	// an empty name posts nothing
		Assert.Contains("label \"Run for 200 m in one run\"", screen);
		// The first tap at 314 767 leads to the screen with the continue button, and the second
		// one starts a new run.
		screen = Do("tap 314 767", "wait 0.5", "screen");
		Assert.Contains("texture Textures/NewUI/Buttons/btx_play_continue", screen);
		screen = Do("tap 314 767", "wait 1.5", "screen");
		Assert.DoesNotContain("bg_popup_large", screen);
		Assert.Contains("guitexture PauseButton(Clone)", screen);
		Assert.True(Distance(screen) < 50, "a new run starts");
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void FbConnectOnFirstResultShowsFriendsBoardOfPlayerWithNoScore() {
		PersonalManager.Instance.FinishTutorial();
		Boot();
		Do("tap 240 605");
		RunIntoObstacle();
		SkipToResult();
		// On the first result, the button at 314 767 leads to a connect button. After connecting,
		// both that button and the Loading text must be gone.
		Assert.Contains("btx_connect", Do("tap 314 767", "wait 0.5", "screen"));
		string screen = Do("tap 197 597", "wait 4", "screen");
		Assert.True(FB.IsLoggedIn);
		Assert.DoesNotContain("btx_connect", screen);
		Assert.DoesNotContain("Loading", screen);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void PauseResumeAndHome() {
		PersonalManager.Instance.FinishTutorial();
		Boot();
		// The pause is shown by the distance staying the same across a second of waiting.
		string screen = Do("tap 240 605", "wait 2", "tap 42 42", "screen");
		Assert.Contains("texture Textures/NewUI/banner_paused", screen);
		int distance = Distance(screen);
		Assert.Equal(distance, Distance(Do("wait 1", "screen")));

		screen = Do("tap 314 762", "wait 0.5", "screen");
		Assert.DoesNotContain("banner_paused", screen);
		Assert.True(Distance(screen) > distance, "the run goes on");

		// Going home from the pause screen returns to the main menu, and an interstitial ad is
		// logged on the way.
		screen = Do("tap 42 42", "wait 0.5", "tap 52 760", "wait 1", "screen");
		Assert.Contains("guitexture MainMenuPlay(Clone)", screen);
		Assert.DoesNotContain("PauseButton", screen);
		Assert.Contains("InterstitialAd", log.ToString());
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void QuitSavesProfileAndNextStartShowsIt() {
		PersonalManager.Instance.FinishTutorial();
		string screen = Boot();
		foreach (string button in new[] { "Play", "Mission", "Costume", "Shop", "Settings", "Info", "BuyCoin", "BuyDiamond" }) {
			Assert.Contains("guitexture MainMenu" + button + "(Clone)", screen);
		}
		// At the start, the three HUD numbers at y 16 read 0, 0 and 5. Carriage returns are
		// stripped before matching so line endings don't matter.
		string menu = "guitext \"0\" [128,16,13,25]\nguitext \"0\" [255,16,13,25]\nguitext \"5\" [413,16,13,25]";
		Assert.Contains(menu, screen.Replace("\r", ""));

		Do("tap 240 605");
		RunIntoObstacle();
		SkipToResult();
		screen = Do("tap 314 767", "wait 0.5", "tap 52 767", "wait 1", "screen").Replace("\r", "");
		Assert.Contains("InterstitialAd", log.ToString());
		// The three numbers are read again after a run: the first must be the best score, and one
		// of them the coin count.
		menu = Regex.Match(screen, "(guitext \"[^\"]*\" \\[\\d+,16,\\d+,25\\]\n){3}").Value;
		Assert.NotEqual(0, PersonalManager.Instance.GetBestScore());
		Assert.StartsWith("guitext \"" + PersonalManager.Instance.GetBestScore() + "\"", menu);
		Assert.Contains("guitext \"" + PersonalManager.Instance.GetCoinsCount() + "\"", menu);
		Assert.Empty(Host.Errors);

		// quit followed by Restart must bring back the same three menu numbers, so they have to
		// come from the saved profile.
		Do("quit");
		Restart();
		Program.RegisterScenes();
		Host.LoadLevel(0);
		Assert.Contains(menu, Boot().Replace("\r", ""));
		Assert.Empty(Host.Errors);
	}
}

using System.Linq;
using GameEnum;
using UnityEngine;
using Xunit;

// The special parts of a run that MapManager lays: the tutorial, the mini games and the worlds' hazards.
public class MiniGameTests : GameTest {
	static RunnerController Runner { get { return GameManager.Runner; } }
	static GameManager Game { get { return Singleton<GameManager>.Instance; } }
	static MapManager Map { get { return Singleton<MapManager>.Instance; } }

	// The start: loader, menu, Play; the tutorial only on a fresh profile.
	static void StartRun(bool tutorial = false) {
		if (!tutorial) {
			PersonalManager.Instance.FinishTutorial();
		}
		Random.seed = 5;		// the same map every time
		Program.RegisterScenes();
		Host.LoadLevel(0);
		Run("wait 3");
		Run("tap 240 605");
		Assert.True(RunUntil(() => Runner.GetSpeed() > 0f, 5f));
		Run("wait 0.5");
	}

	static GameObject[] Active(params string[] names) {
		return Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>().Select(c => c.gameObject)
			.Where(go => names.Contains(go.name)).Distinct().ToArray();
	}

	// As a player would: jumps roots and bushes, slides under branches, changes lane before walls, trees, buffaloes
	// (and mini games' triggers).
	static void Dodge() {
		Vector3 r = Runner.RunnerPosition;
		int lane = Mathf.RoundToInt(r.x / 4f);
		System.Func<int, float, string[], bool> ahead = (l, range, names) => Active(names).Any(o =>
			Mathf.RoundToInt(o.transform.position.x / 4f) == l && o.transform.position.z - r.z > -2f && o.transform.position.z - r.z < range);
		string[] block = { "Wall", "Tree", "YakRun", "PhoneBooth", "YakRide", "TakoJump", "Flap", "JJD" };
		if (ahead(lane, 16f, block)) {
			int free = new[] { lane - 1, lane + 1 }.Where(l => l >= -1 && l <= 1).FirstOrDefault(l => !ahead(l, 18f, block));
			Run(free > lane ? "swipe right" : "swipe left");
		} else if (r.y < 0.5f && ahead(lane, 7.5f, new[] { "Root", "Bush" })) {
			Run("swipe up");
		} else if (ahead(lane, 7f, new[] { "BranchL", "BranchR", "Gate" })) {
			Run("swipe down");
		}
	}

	// The close button of a mini game's or a world's info popup (it pauses the run).
	static void CloseInfo() {
		Run("tap 433 277");
	}

	// A barrier whenever the last one broke (BarrierScript's call), so that no obstacle ends a long run.
	static void KeepBarrier() {
		if (!Runner.UsingBarrier) {
			Runner.SetPowerUp(PowerUp.BARRIER);
		}
	}

	[Fact]
	public void TutorialCourseIsJumpedAndRebuiltFromCheckpointAfterDeath() {
		StartRun(tutorial: true);
		Assert.True(Game.IsTutorial());
		Assert.Equal(3, Active("Root").Count(r => r.transform.position.z == 128f));

		// Jump the three roots, then run into the walls of the lane lesson
		int jumps = 0;
		RunUntil(() => {
			float z = Runner.RunnerPosition.z;
			if (Active("Root").Any(r => r.transform.position.z - z > 0f && r.transform.position.z - z < 7f) && !Runner.IsJump()) {
				Run("swipe up");
				jumps++;
			}
			return Runner.IsStop();
		}, 20f);
		Assert.Equal(3, jumps);
		Assert.True(RunUntil(() => !Runner.IsStop(), 3f));
		Host.Step();

		Assert.True(Game.IsTutorial());
		Assert.InRange(Runner.RunnerPosition.z, 240f, 242f);
		Assert.Empty(Active("Root"));
		Assert.Equal(2, Active("Wall").Count(w => w.transform.position.z == 280f));

		// On through the lane and slide lessons to the cast lesson, which shows the double-tap hint
		Assert.True(RunUntil(() => { Dodge(); return Runner.RunnerPosition.z > 485f; }, 30f));
		Assert.Contains("guitexture TutorialDoubleTap(Clone) UI/Tutorial/DoubleTap ", Run("screen"));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void TakoJumpPlatformsLeadByTiltToThePrizeAtTheTop() {
		StartRun();
		Runner.EnterTakoJump(GameWorld.Normal);		// TakoJumpTrigger's call
		Run("wait 2.5");
		Assert.Equal(GameState.TAKO_JUMP, Game.GetMode());
		Run("tap 100 533");		// "Don't show this again"
		CloseInfo();
		Assert.Empty(Active("Scenery"));
		var platforms = Active("Platform").Select(p => p.transform.position).OrderBy(p => p.y).ToArray();
		Assert.Equal(10, platforms.Length);

		// Tilt onto the next platform up once above it
		float tilt = 0f, floor = 0f;
		bool back = RunUntil(() => {
			Vector3 r = Runner.RunnerPosition;
			floor = platforms.Where(p => Mathf.Abs(p.y - r.y) < 0.3f && Mathf.Abs(p.z - r.z) < 3.3f).Select(p => p.y).DefaultIfEmpty(floor).Max();
			int i = System.Array.FindIndex(platforms, p => p.y > floor + 1f);
			float want = i >= 0 && r.y > platforms[i].y + 0.5f && Mathf.Abs(platforms[i].z - r.z) > 1f
				? Mathf.Sign(platforms[i].z - r.z) * 0.6f : 0f;
			if (want != tilt) {
				Run("tilt " + want.ToString(System.Globalization.CultureInfo.InvariantCulture));
				tilt = want;
			}
			return Game.GetMode() == GameState.NORMAL;
		}, 30f);

		Assert.True(back);
		Assert.True(Runner.HasChest() || Runner.GetDiamond() == 1);
		Assert.Empty(Active("Platform"));
		Assert.NotEmpty(Active("Scenery"));

		// The next tako jump starts without its info popup, the countdown on screen
		Runner.EnterTakoJump(GameWorld.Normal);
		Run("wait 2.5");
		Assert.Equal(GameState.TAKO_JUMP, Game.GetMode());
		Assert.False(Game.IsPaused());
		Assert.Contains("guitexture Timer Board ", Run("screen"));
		Assert.Empty(Host.Errors);
	}

	// Swipes up when one of the named obstacles is close ahead of the runner (or its yak).
	static void JumpOver(string name) {
		float z = Runner.RunnerPosition.z;
		if (!Runner.IsJump() && Active(name).Any(o => o.transform.position.z - z > 0f && o.transform.position.z - z < 8f)) {
			Run("swipe up");
		}
	}

	[Fact]
	public void YakRideEndsAtYakRideEndAndResumesAfterRevive() {
		StartRun();
		var trigger = new GameObject("Yak Ride Trigger").transform;
		trigger.position = new Vector3(0f, 0f, Runner.RunnerPosition.z);
		Runner.EnterYakRide(trigger);		// YakRideTrigger's call
		Run("wait 0.5");
		CloseInfo();
		Assert.Equal(GameState.YAK_RIDE, Game.GetMode());
		Assert.NotEmpty(Active("Fence"));

		// Into the first fence, then saved: the runner mounts again where it fell
		Assert.True(RunUntil(() => Game.GetMode() == GameState.GAME_OVER, 10f));
		Run("wait 1");
		Run("tap 240 340");		// Save Me
		Assert.True(RunUntil(() => Game.GetMode() == GameState.YAK_RIDE, 5f));
		Assert.True(Runner.ResumeLastYakRide);
		Run("wait 0.5");
		CloseInfo();

		Assert.True(RunUntil(() => {
			JumpOver("Fence");
			return Game.GetMode() != GameState.YAK_RIDE;
		}, 15f));
		Assert.Equal(GameState.NORMAL, Game.GetMode());
		Assert.False(Runner.IsYakRide);
		Assert.False(Runner.ResumeLastYakRide);
		Assert.Empty(Active("Yak"));
		Assert.Empty(Active("YakRideEnd"));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void SuperTakoFliesOverCoinsAndChipsAndCatchesTheDragon() {
		PersonalManager.Instance.UnlockDragon(DragonType.DRAGON_EGG0);		// a Dregg, unlocked and chosen in the costume screen
		PersonalManager.Instance.SetDragonType(DragonType.DRAGON_EGG0);
		StartRun();
		var booth = new GameObject("Phone Booth");
		booth.AddComponent<Animation>();
		float liftOff = Runner.RunnerPosition.z;
		booth.transform.position = new Vector3(0f, 0f, liftOff);
		Runner.Fly(booth.transform);		// PhoneBoothBehaviour's call
		Assert.True(RunUntil(() => Game.GetMode() == GameState.FLY, 5f));
		Assert.True(Active("SuperEmblem").Length >= 3);
		Assert.Contains(Active("Coin"), c => c.transform.position.y == RunnerController.FLY_POSY);
		Run("wait 0.3");
		CloseInfo();

		Assert.True(RunUntil(() => Game.Dragon.IsCaught, 6f));
		Assert.Empty(Active("SuperEmblem"));
		Assert.True(RunUntil(() => Game.GetMode() == GameState.NORMAL && !Runner.IsFly, 10f));
		Assert.True(Runner.GetCoin() >= 50);
		// input comes back a second after the landing: the stretch up to there and a little on holds no obstacle
		Run("wait 1.2");
		float inputBack = Runner.RunnerPosition.z;
		Assert.DoesNotContain(Active("Bush", "Root", "Wall", "Tree", "YakRun"), o => o.transform.position.z > liftOff && o.transform.position.z < inputBack + 10f);
		Assert.False(Runner.IsStop());
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void FlappyColumnsAreFlownThroughByTapsAndClearedAfterTheFall() {
		StartRun();
		Runner.EnterFlap(GameWorld.Normal);		// FlapTrigger's call
		Assert.True(RunUntil(() => Game.GetMode() == GameState.FLAP, 3f));

		CloseInfo();
		Assert.True(RunUntil(() => Runner.Flapping, 3f));

		// Tap to keep to the middle of the gap of the next column, for three columns
		float start = Runner.RunnerPosition.z;
		RunUntil(() => {
			Vector3 r = Runner.RunnerPosition;
			var next = Active("FlapGround").GroupBy(b => b.transform.position.z).Where(c => c.Key < r.z + 1f).OrderBy(c => -c.Key).FirstOrDefault();
			if (next == null) {
				return true;
			}
			float h = (FlappyManager.FLAP_MAX_Y - FlappyManager.FLAP_MIN_Y) / FlappyManager.FLAP_GROUND_COUNT;
			var edges = next.Select(b => b.transform.position.y).Concat(new[] { FlappyManager.FLAP_MIN_Y - h, FlappyManager.FLAP_MAX_Y }).OrderBy(y => y).ToArray();
			int i = Enumerable.Range(0, edges.Length - 1).First(k => edges[k + 1] - edges[k] > h + 0.1f);
			if (r.y + 0.4f < (edges[i] + h + edges[i + 1]) / 2f - 1f) {
				Run("tap 240 600");
			}
			return start - r.z > 3 * FlappyManager.FLAPMAP_DISTANCE;
		}, 15f);
		Assert.True(Runner.Flapping);
		Assert.True(Runner.GetCoin() >= 30);

		Assert.True(RunUntil(() => Game.GetMode() == GameState.NORMAL, 5f));
		Assert.Empty(Active("FlapGround"));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void CupidHeartsAreShotByTapsUntilTheNextWorld() {
		StartRun();
		Map.NextWorld = GameWorld.Valentine;		// as GameManager.NextWorld
		Assert.True(RunUntil(() => {
			Dodge();
			KeepBarrier();
			if (Game.IsPaused()) {
				Run("wait 0.1");
				CloseInfo();
			}
			return Active("CupidHeart").Length > 0;
		}, 20f));
		Assert.Equal(GameWorld.Valentine, Map.World);

		// A tap on a heart ahead shoots it
		Run("wait 0.5");
		var heart = Active("CupidHeart").OrderBy(h => h.transform.position.z).First(h => h.transform.position.z > Runner.RunnerPosition.z + 10f);
		Vector3 p = Camera.main.WorldToScreenPoint(heart.transform.position);
		int coins = Runner.GetCoin();
		Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", p.x, Screen.height - p.y));
		Run("wait 0.5");
		Assert.Equal(1, Runner.ArrowHitCount);
		Assert.Equal(coins + 10, Runner.GetCoin());

		Assert.True(RunUntil(() => Map.World != GameWorld.Valentine && !Runner.GetComponent<Cupid>().enabled && Runner.RunnerPosition.y < 0.5f, 30f));
		Assert.True(RunUntil(() => Game.GetMode() == GameState.NORMAL && Runner.GetSpeed() > 0.5f, 5f));
		Assert.Empty(Host.Errors);
	}

	// A double tap casts (the season turns) when the runner may: again until it has.
	static void Cast(SeasonType to) {
		Assert.True(RunUntil(() => {
			if (Singleton<SeasonManager>.Instance.CurrentSeason != to) {
				Run("tap 240 600");
				Run("tap 240 600");
			}
			return Singleton<SeasonManager>.Instance.CurrentSeason == to;
		}, 3f));
	}

	[Fact]
	public void CandyMeltsUnderFireBreathUntilCastOrStall() {
		StartRun();
		Map.NextWorld = GameWorld.Candy;
		Assert.True(RunUntil(() => {
			Dodge();
			KeepBarrier();
			return Game.IsPaused();		// the Candy world's popup
		}, 20f));
		Run("wait 0.1");
		CloseInfo();
		var seasons = Singleton<SeasonManager>.Instance;
		seasons.StartBurn();		// the summer's wildfire now instead of in 15 s (as the tutorial's cast lesson)

		// The fire breath melts the candy: slower; a cast puts the fire out and the speed comes back
		float speed = Runner.GetSpeed();
		Assert.True(RunUntil(() => { Dodge(); KeepBarrier(); return Runner.GetSpeed() < speed - 0.1f; }, 15f));
		Assert.True(DragonController.UsingFireBreath);
		Cast(SeasonType.WINTER);
		Assert.True(RunUntil(() => { Dodge(); KeepBarrier(); return Runner.GetSpeed() >= speed; }, 5f));

		// Summer again: the candy melts to a stall
		Assert.True(RunUntil(() => { Dodge(); KeepBarrier(); return Runner.GetMana() >= Runner.GetManaMaximum(); }, 20f));
		Cast(SeasonType.SUMMER);
		seasons.StartBurn();
		Assert.True(RunUntil(() => { Dodge(); KeepBarrier(); return Game.GetMode() == GameState.GAME_OVER; }, 25f));
		Assert.Equal(GameOverType.FALL_CANDY, Runner.GetGameOverType());
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void RuinsFireballEndsTheRunUnlessABarrierTakesIt() {
		StartRun();
		Map.NextWorld = GameWorld.Ruins;
		Assert.True(RunUntil(() => {
			Dodge();
			return Game.IsPaused();		// the Ruins world's popup
		}, 20f));
		Run("wait 0.1");
		CloseInfo();
		Singleton<SeasonManager>.Instance.StartBurn();		// the summer's wildfire now instead of in 15 s

		Assert.True(RunUntil(() => { Dodge(); return Runner.IsStop(); }, 40f));
		Assert.Equal(GameOverType.BURNT, Runner.GetGameOverType());

		// Saved, with a barrier: the next fireball breaks it and the run goes on
		Assert.True(RunUntil(() => Game.GetMode() == GameState.GAME_OVER, 3f));
		Run("wait 1");
		Run("tap 240 340");		// Save Me
		Assert.True(RunUntil(() => Runner.GetSpeed() > 0f, 5f));
		Runner.SetPowerUp(PowerUp.BARRIER);		// BarrierScript's call
		var barrierBroken = Runner.transform.Find("BarrierVanishFX").particleSystem;
		Singleton<SeasonManager>.Instance.StartBurn();
		Assert.True(RunUntil(() => { Dodge(); return barrierBroken.isPlaying || Runner.IsStop(); }, 40f));
		Assert.False(Runner.IsStop());
		Assert.Empty(Host.Errors);
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameEnum;
using OwnPlugin.GoogleSDK;
using UnityEngine;
using Xunit;

// The classes the first commit lacked (MapManager, BurnableBehaviour, PushBehaviour, AdManager) and the enum names
// mended for it, through the scenes and a run of the game.
public class MissingClassTests : GameTest {
	/// <summary>
	/// The reflected members read below (runnerWorld, missionScreen, GiveReward) are private
	/// instance members, so lookups need both flags.
	/// </summary>
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

	static void LoadMenu() {
		Program.RegisterScenes();
		Host.LoadLevel(0);
		Host.Run(3f);
	}

	// A run as the Play button starts it, past the tutorial.
	static RunnerController StartRun() {
		PersonalManager.Instance.FinishTutorial();
		LoadMenu();
		// Taps Play. The run does not start on that frame, so this steps up to 200 frames until
		// the runner moves.
		Program.Execute("tap 240 605", TextWriter.Null);
		RunnerController runner = GameManager.Runner;
		for (int i = 0; i < 200 && runner.IsStop(); i++) {
			Host.Step();
		}
		Assert.False(runner.IsStop());
		return runner;
	}

	// Steps the run with a barrier up at every step, as if the runner picked one up each time, so no obstacle ends it.
	static void StepShielded(RunnerController runner) {
		runner.SetPowerUp(PowerUp.BARRIER);
		Host.Step();
	}

	static GameObject GroundUnder(RunnerController runner) {
		Vector3 p = runner.RunnerPosition;
		RaycastHit hit;
		// The ray starts at y 0.5, not at the runner's height, so a jump still finds ground. With
		// reach 1 it counts only ground between y 0.5 and -0.5 below the runner.
		Assert.True(Physics.Raycast(new Ray(new Vector3(p.x, 0.5f, p.z), Vector3.down), out hit, 1f), "no ground at " + p);
		Assert.Equal("Ground", hit.collider.gameObject.tag);
		return hit.collider.gameObject;
	}

	[Fact]
	public void MapKeepsGroundUnderTheRunnerAndClearsTheStretchItPassedAndARunnerPastItFallsToTheEnd() {
		RunnerController runner = StartRun();
		// At most 2000 steps to reach z 600. The barrier is set again every step, so only a lack
		// of ground could stop the run.
		for (int i = 0; i < 2000 && runner.RunnerPosition.z < 600f; i++) {
			StepShielded(runner);
			GroundUnder(runner);
		}
		Assert.False(runner.IsStop());
		Assert.True(runner.RunnerPosition.z >= 600f);

		RaycastHit hit;
		// Everything from z -20 to 200 units behind the runner must be gone. The rays drop from y
		// 10 with reach 11, down to y -1, at x -4, 0 and 4.
		for (float z = -20f; z < runner.RunnerPosition.z - 200f; z++) {
			for (float x = -4f; x <= 4f; x += 4f) {
				Assert.False(Physics.Raycast(new Ray(new Vector3(x, 10f, z), Vector3.down), out hit, 11f), "left at z " + z + ": " + hit.collider);
			}
		}

		// With no more laid (the map stops, as for the JJD mini game) the runner runs off the ground and the fall ends the run
		Singleton<MapManager>.Instance.enabled = false;
		for (int i = 0; i < 1000 && !runner.IsStop(); i++) {
			StepShielded(runner);
		}
		Assert.Equal(GameOverType.FALL_DOWN, runner.GetGameOverType());
		// The game-over mode follows the fall within 2 seconds.
		Assert.True(RunUntil(() => Singleton<GameManager>.Instance.GetMode() == GameState.GAME_OVER, 2f));
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void WorldChangeIsRaisedAndTheRunnerLandsOnGroundOfTheNewWorld() {
		RunnerController runner = StartRun();
		var changes = new List<GameWorld>();
		// A second raise would fail here, because its previous world would no longer be Normal.
		// The Assert.Single further down checks this too.
		MapManager.WorldChangedEvent onChanged = (prev, next) => { Assert.Equal(GameWorld.Normal, prev); changes.Add(next); };
		MapManager.OnWorldChanged += onChanged;
		try {
			Singleton<GameManager>.Instance.NextWorld();
			MapManager map = Singleton<MapManager>.Instance;
			for (int i = 0; i < 100 && changes.Count == 0; i++) {
				Host.Step();
			}
			GameWorld next = Assert.Single(changes);
			Assert.Equal(next, map.World);
			Assert.True(map.WorldChanged);
			// Right after the change the runner still stands on ground of the old world.
			Assert.Equal(GameWorld.Normal, GroundUnder(runner).GetComponent<WorldObject>().world);

			// WorldChanged stays true until the runner is over the new world's ground. One more
			// step then lands it there.
			for (int i = 0; i < 1000 && map.WorldChanged; i++) {
				StepShielded(runner);
			}
			StepShielded(runner);
			Assert.False(runner.IsStop());
			Assert.Equal(next, GroundUnder(runner).GetComponent<WorldObject>().world);
			// GameManager's private runnerWorld must follow the runner into the new world.
			Assert.Equal(next, typeof(GameManager).GetField("runnerWorld", Private).GetValue(Singleton<GameManager>.Instance));
			Assert.Single(changes);
		} finally {
			// The event is static, so the handler is removed or later tests would run it.
			MapManager.OnWorldChanged -= onChanged;
		}
		Assert.Empty(Host.Errors);
	}

	static BurnableBehaviour[] Burnables() {
		return (BurnableBehaviour[])UnityEngine.Object.FindObjectsOfType(typeof(BurnableBehaviour));
	}

	static int FiresPlaying() {
		int n = 0;
		// Counts only the particle systems under "Particle Manager" that are playing.
		foreach (ParticleSystem fx in GameObject.Find("Particle Manager").transform.GetComponentsInChildren<ParticleSystem>()) {
			if (fx.isPlaying) n++;
		}
		return n;
	}

	[Fact]
	public void DragonLightsBurnablesWhileBurntAndResetPutsThemOut() {
		RunnerController runner = StartRun();
		BurnableBehaviour.Burn(true);	// as SeasonManager does when the summer burn starts
		Assert.True(BurnableBehaviour.IsBurnt);

		// Burning starts on some burnable only after the run has gone on for a while, so this
		// steps up to 1500 frames.
		for (int i = 0; i < 1500 && Array.Find(Burnables(), b => b.IsBurnStarted) == null; i++) {
			StepShielded(runner);
		}
		Assert.NotNull(Array.Find(Burnables(), b => b.IsBurnStarted));
		Assert.True(FiresPlaying() > 0);

		BurnableBehaviour.Reset();	// as GameManager does on a new run or a revive
		Assert.False(BurnableBehaviour.IsBurnt);
		Assert.Null(Array.Find(Burnables(), b => b.IsBurnStarted));
		Assert.Equal(0, FiresPlaying());
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void BarrierPushesTheObstacleAsideAndANewMapRestoresIt() {
		RunnerController runner = StartRun();
		runner.SetPowerUp(PowerUp.BARRIER);	// as BarrierScript does on pickup
		PushBehaviour pushed = null;
		for (int i = 0; i < 1500 && pushed == null && !runner.IsStop(); i++) {
			Host.Step();
			// A pushed obstacle has its collider turned off. Only those whose grandparent is a
			// scene root are taken.
			pushed = Array.Find((PushBehaviour[])UnityEngine.Object.FindObjectsOfType(typeof(PushBehaviour)),
				p => p.transform.parent.parent.parent == null && !p.gameObject.collider.enabled);
		}
		Assert.NotNull(pushed);
		Assert.False(runner.IsStop());
		Vector3 hitAt = pushed.transform.position;
		// Within 0.3 s it must have moved more than 2 units on x from where it was hit.
		Host.Run(0.3f);
		Assert.True(Mathf.Abs(pushed.transform.position.x - hitAt.x) > 2f, "not flung aside");

		Singleton<MapManager>.Instance.Reset();	// as GameManager.StartGame does
		Assert.True(pushed.gameObject.collider.enabled);
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void MenuShowsAnInterstitialOnEveryReturnAndResumesWhenItCloses() {
		// Only the load at menu start gets no fill. Fill is turned back on so that later requests
		// load.
		GoogleMobileAds.Api.InterstitialAd.NoFillForTest(true);	// the first request, at the start, fails to load
		LoadMenu();
		GoogleMobileAds.Api.InterstitialAd.NoFillForTest(false);
		var menu = Singleton<GameMainMenu>.Instance;
		var log = new StringWriter();
		TextWriter stderr = Console.Error;
		Console.SetError(log);
		try {
			// The menu comes back at once, and nothing prints "shown and closed" to stderr.
			Singleton<GameManager>.Instance.ShowMainMenu();	// no ad to show: the menu is back at once
			Host.Run(1f);
			Assert.True(menu.enabled);
			Assert.DoesNotContain("shown and closed", log.ToString());
			// Each later return shows one ad. AdShown is false again once it has closed and the
			// menu runs.
			for (int shown = 1; shown <= 2; shown++) {
				Singleton<GameManager>.Instance.ShowMainMenu();	// back to the menu after a run
				Host.Run(1f);
				Assert.False(AdManager.AdShown);
				Assert.True(menu.enabled);
				// Split count minus one is the number of times the line appears; 2 times gives 3
				// pieces.
				Assert.Equal(shown, log.ToString().Split("shown and closed").Length - 1);
			}
		} finally {
			Console.SetError(stderr);
		}
		Assert.Empty(Host.Errors);
	}

	[Fact]
	public void MissionRewardUnlocksTheDragonTheMissionTableNames() {
		LoadMenu();
		Program.Execute("tap 144 744", TextWriter.Null);	// the Mission button
		object screen = typeof(GUIManager).GetField("missionScreen", Private).GetValue(Singleton<GUIManager>.Instance);
		MethodInfo giveReward = screen.GetType().GetMethod("GiveReward", Private);
		PersonalManager pm = PersonalManager.Instance;
		pm.AddSuperTako(151);	// as after runs: past the targets of the Super Tako dragon missions

		// The count starts at 1, because dragon 0 is never the first locked dragon. Mission slot 3
		// must reward the dragon being unlocked next.
		for (int dragon = 1; dragon < PersonalManager.NDRAGONS; dragon++) {
			Assert.Equal(dragon, pm.FirstLockedDragon());
			GameMission mission = GameManager.GetMission(3);
			// The private GiveReward is called with the mission's own reward type and count.
			giveReward.Invoke(screen, new object[] { mission.rewardType, mission.rewardCount });
			Assert.True(pm.IsDragonUnlocked((DragonType)dragon), mission.rewardType + " does not unlock " + (DragonType)dragon);
			GameManager.NextDragonMission();
		}
		// After the last dragon mission, slot 3 is empty.
		Assert.Null(GameManager.GetMission(3));
		Assert.False(pm.IsLevelMissionCompleted(2));
		Assert.Empty(Host.Errors);
	}
}

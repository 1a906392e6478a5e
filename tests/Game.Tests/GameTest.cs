using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts a fresh engine with its own data folder, as a fresh install of the game would.
public abstract class GameTest : IDisposable {
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "tako-tests", Guid.NewGuid().ToString("N"));

	protected GameTest() {
		Host.DataPath = dataPath;
		Restart();
		UnityEngine.Random.seed = 1;	// maps are laid at random: each test plays the same one every time
	}

	// What a restart of the app loses: every object and every static the game keeps in memory.
	protected static void Restart() {
		Host.Reset();
		typeof(PersonalManager).GetField("mInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		OnePF.OpenIAB.ResetForTest();
		FB.ResetForTest();
		GoogleMobileAds.Api.InterstitialAd.NoFillForTest(false);
	}

	// A typed command of the start; what it printed.
	protected static string Run(string command) {
		var output = new StringWriter();
		Program.Execute(command, output);
		return output.ToString();
	}

	// Runs frames until the condition holds (false if it does not within the seconds).
	protected static bool RunUntil(Func<bool> condition, float seconds) {
		for (int i = 0; i < seconds / 0.02f; i++) {
			if (condition()) {
				return true;
			}
			Host.Step();
		}
		return condition();
	}

	public virtual void Dispose() {
		Host.Reset();
		if (Directory.Exists(dataPath)) {
			Directory.Delete(dataPath, true);
		}
	}
}

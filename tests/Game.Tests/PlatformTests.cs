/*
 * Checks the parts of the game that reach outside it. The profile and sound settings are written,
 * then read back after Restart. Store purchases are credited through a new IAPManager and GameIAP
 * pair for each session. Facebook calls report their outcome through FacebookManager.IsSuccess,
 * and injected touches come back through the tap and swipe callbacks of TouchManager. Each test
 * builds the state it needs itself.
 */
using System.Collections.Generic;
using System.IO;
using OwnPlugin.IAP;
using UnityEngine;
using Xunit;

// The parts of the game that talk to the device and its services: the saved profile, the store, Facebook, sound settings, touches.
public class PlatformTests : GameTest {
	[Fact]
	public void ProfileIsSavedAndLoadedAgain() {
		var profile = PersonalManager.Instance;
		profile.AddCoin(120);
		profile.AddResultData(4321, 0);
		profile.Save();
		// The profile has to reach own.dat under dataPath, because the values checked after
		// Restart can only come back from there.
		Assert.True(File.Exists(Path.Combine(dataPath, "own.dat")));

		Restart();
		// NotSame shows that the coin and score values below were read into a new PersonalManager
		// rather than kept on the old one.
		Assert.NotSame(profile, PersonalManager.Instance);
		Assert.Equal(120, PersonalManager.Instance.GetCoinsCount());
		Assert.Equal(4321, PersonalManager.Instance.GetBestScore());
	}

	[Fact]
	public void RefusedPurchaseLeavesCoinsAndHeldPurchaseIsCreditedOnce() {
		var store = new IAPManager();
		// In every session of this test, a GameIAP is created on the IAPManager before its
		// listings are requested.
		var iap = new GameIAP(store);
		store.RequestProductListings();
		Assert.True(store.Success);
		int coins = PersonalManager.Instance.GetCoinsCount();

		// With no held purchase the request fails: Success turns false and the coin count keeps
		// its starting value.
		store.PurchaseProduct(iap.GetProductID(GameIAP.Consumable.COIN1));
		Assert.False(store.Success);
		Assert.Equal(coins, PersonalManager.Instance.GetCoinsCount());

		// A held getcoin1 purchase is waiting when the next session lists products, and listing
		// alone credits 5000 coins. The purchase is gone from the store afterwards.
		OnePF.OpenIAB.HoldPurchaseForTest("getcoin1");
		var next = new IAPManager();
		new GameIAP(next);
		next.RequestProductListings();
		Assert.Equal(coins + 5000, PersonalManager.Instance.GetCoinsCount());
		Assert.False(next.HasPurchase("getcoin1"));

		// A third session shows the credit is not repeated, because the count stays at coins +
		// 5000.
		var again = new IAPManager();
		new GameIAP(again);
		again.RequestProductListings();
		Assert.Equal(coins + 5000, PersonalManager.Instance.GetCoinsCount());
	}

	[Fact]
	public void FriendsLeaderboardListsPostedScore() {
		// Each step is followed by a check of IsSuccess, so a failing step is reported where it
		// happens.
		FacebookManager.Init("app");
		FacebookManager.Login("user_friends,publish_actions");
		Assert.True(FacebookManager.IsSuccess);
		FacebookManager.SubmitScore(777);
		Assert.True(FacebookManager.IsSuccess);

		FacebookManager.RequestLeaderboard();
		Assert.True(FacebookManager.IsSuccess);
		// 777 is the only score this test posts, so the player ranks first and holds the first
		// entry.
		Assert.Equal(777, FacebookManager.MyScore);
		Assert.Equal(1, FacebookManager.Leaderboard.MyRank);
		Assert.Equal(777, FacebookManager.Leaderboard.Scores[0].Score);
	}

	[Fact]
	public void DeclinedPermissionFailsThePermissionCheck() {
		FacebookManager.Init("app");
		FB.DeclineForTest("publish_actions");	// the player unticks it in the login dialog
		FacebookManager.Login("user_friends,publish_actions");
		Assert.True(FacebookManager.IsSuccess);
		// Asking for user_friends alone passes, and adding the declined permission makes the same
		// check fail.
		FacebookManager.CheckPermissions("user_friends");
		Assert.True(FacebookManager.IsSuccess);
		FacebookManager.CheckPermissions("user_friends,publish_actions");
		Assert.False(FacebookManager.IsSuccess);
	}

	[Fact]
	public void SoundMuteSurvivesRestart() {
		var sound = Singleton<SoundManager>.Instance;
		// Only the effect sound is muted. Checking that background music stays on shows the two
		// settings are kept apart, both before and after Restart.
		sound.MuteSFX(true);
		Assert.True(sound.isSFXMute());
		Assert.False(sound.isBGMMute());

		Restart();
		sound = Singleton<SoundManager>.Instance;
		Assert.True(sound.isSFXMute());
		Assert.False(sound.isBGMMute());
	}

	[Fact]
	public void InjectedTouchesReachTapAndSwipeEvents() {
		// ToString is called only so that the TouchManager singleton exists before any touch is
		// injected.
		Singleton<TouchManager>.Instance.ToString();
		var taps = new List<Vector2>();
		var swipes = new List<SwipeEvent>();
		// OnTap and OnSwipe are static, so they are cleared in finally to keep them from catching
		// touches in later tests.
		TouchManager.OnTap = p => taps.Add(p);
		TouchManager.OnSwipe = e => swipes.Add(e);
		try {
			Host.TouchDown(new Vector2(100, 200));
			// A step between down and up makes the touch last a frame. Down and up at the same
			// point must count as a tap and produce no swipe.
			Host.Step();
			Host.TouchUp(new Vector2(100, 200));
			Host.Run(0.1f);
			Assert.Equal(new[] { new Vector2(100, 200) }, taps);
			Assert.Empty(swipes);

			Host.TouchDown(new Vector2(240, 400));
			Host.Step();
			// A move of 160 pixels to the right between down and up must make a swipe, not a
			// second tap, with a positive dPos.x.
			Host.TouchMove(new Vector2(400, 400));
			Host.Step();
			Host.TouchUp(new Vector2(400, 400));
			Host.Run(0.1f);
			Assert.Single(taps);
			Assert.Single(swipes);
			Assert.True(swipes[0].dPos.x > 0);
		} finally {
			TouchManager.OnTap = null;
			TouchManager.OnSwipe = null;
		}
	}
}

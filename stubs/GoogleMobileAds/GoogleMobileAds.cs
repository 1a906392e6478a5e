// Stand-in for the Google Mobile Ads Unity plugin: AdRequest, AdSize and an InterstitialAd that loads at once (or fails to, while a test
// says there is no fill) and closes as soon as it is shown.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api {
	public class AdRequest { }

	public class AdSize {
		internal AdSize() { }
	}

	public class AdFailedToLoadEventArgs : EventArgs { }

	public class InterstitialAd {
		static bool noFill;
		readonly string adUnitId;
		bool loaded, destroyed;

		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdClosed;

		internal static void NoFillForTest(bool on) { noFill = on; }

		public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

		public void LoadAd(AdRequest request) {
			if (destroyed) return;
			if (noFill) {
				if (AdFailedToLoad != null) AdFailedToLoad(this, new AdFailedToLoadEventArgs());
				return;
			}
			loaded = true;
			if (AdLoaded != null) AdLoaded(this, EventArgs.Empty);
		}

		public bool IsLoaded() { return loaded; }

		public void Show() {
			if (!loaded) return;
			loaded = false;
			Debug.Log("InterstitialAd " + adUnitId + ": shown and closed");
			if (AdClosed != null) AdClosed(this, EventArgs.Empty);
		}

		public void Destroy() { destroyed = true; loaded = false; }
	}
}

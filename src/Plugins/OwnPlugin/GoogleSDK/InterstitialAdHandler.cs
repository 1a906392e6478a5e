/*
 * Keeps one interstitial ad on hand through Google Mobile Ads. A request replaces the previous ad
 * and sets loadingAd until a loaded or failed event clears it. Closing a shown ad requests the
 * next one.
 */
using System;
using GoogleMobileAds.Api;

namespace OwnPlugin.GoogleSDK
{
	public class InterstitialAdHandler : IAdHandler
	{
		private const string AD_UNIT_ID = "YOUR_INTERSTITIAL_AD_UNIT_ID";

		private InterstitialAd interstitial;
		private bool loadingAd;
		private bool adShown;

		public bool LoadingAd { get { return loadingAd; } }
		public bool AdShown { get { return adShown; } }

		public bool IsLoaded()
		{
			return interstitial != null && interstitial.IsLoaded();
		}

		public void RequestInterstitial()
		{
			// Each request builds a fresh InterstitialAd, so the old one is destroyed before it is
			// replaced.
			if (interstitial != null) {
				interstitial.Destroy();
			}
			interstitial = new InterstitialAd(AD_UNIT_ID);
			interstitial.AdLoaded += OnAdLoaded;
			interstitial.AdFailedToLoad += OnAdFailedToLoad;
			interstitial.AdClosed += OnAdClosed;

			loadingAd = true;
			interstitial.LoadAd(new AdRequest());
		}

		public void ShowAd()
		{
			if (IsLoaded()) {
				adShown = true;
				interstitial.Show();
			} else if (!loadingAd) {
				RequestInterstitial();	// the last request failed: one for the next return to the menu
			}
		}

		private void OnAdLoaded(object sender, EventArgs args)
		{
			loadingAd = false;
		}

		/// <summary>
		/// A failed load only clears loadingAd, so the next ShowAd call starts a new request.
		/// </summary>
		private void OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
		{
			loadingAd = false;
		}

		private void OnAdClosed(object sender, EventArgs args)
		{
			adShown = false;
			RequestInterstitial();	// the game requests once (GameMainMenu.Awake) and shows one on every return to the menu
		}
	}
}

/*
 * Static front for the game's interstitial ads: every property and call forwards to one
 * InterstitialAdHandler created with the class.
 */
namespace OwnPlugin.GoogleSDK
{
	public static class AdManager
	{
		private static IAdHandler handler = new InterstitialAdHandler();

		public static bool LoadingAd { get { return handler.LoadingAd; } }
		public static bool AdShown { get { return handler.AdShown; } }

		public static void RequestInterstitial()
		{
			handler.RequestInterstitial();
		}

		public static void ShowAd()
		{
			handler.ShowAd();
		}
	}
}

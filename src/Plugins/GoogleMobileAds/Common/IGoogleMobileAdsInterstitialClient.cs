/*
 * Interstitial ad client contract; IsLoaded lets callers check that an ad is ready before calling
 * ShowInterstitial.
 */
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    interface IGoogleMobileAdsInterstitialClient
    {
        void CreateInterstitialAd(string adUnitId);

        void LoadAd(AdRequest request);

        bool IsLoaded();

        void ShowInterstitial();

        void DestroyInterstitial();
    }
}

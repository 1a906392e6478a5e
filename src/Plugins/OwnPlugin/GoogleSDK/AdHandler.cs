/*
 * Interstitial ad handler that exposes loading and shown flags, a loaded check, and request and
 * show calls.
 */
using UnityEngine;

namespace OwnPlugin.GoogleSDK
{
	public interface IAdHandler
	{
		bool LoadingAd { get; }
		bool AdShown { get;}
		bool IsLoaded();
		void RequestInterstitial();
		void ShowAd();
	}
}

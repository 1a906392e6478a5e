// Stand-in for the Google Analytics V3 Unity plugin: session start and events, one log line each.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour {
	public void StartSession() {
		Debug.Log("GoogleAnalyticsV3: session started");
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) {
		Debug.Log(string.Format("GoogleAnalyticsV3: event category={0} action={1} label={2} value={3}", eventCategory, eventAction, eventLabel, value));
	}
}

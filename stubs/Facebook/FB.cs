// Stand-in for the Facebook Unity SDK: FB (init, login, Graph API answers for permissions and scores kept in this process), FBResult, delegates, HttpMethod.
// The login dialog grants every permission asked for, but those a test has the player decline.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Facebook;

namespace Facebook {
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate(FBResult result);
	public enum HttpMethod { GET, POST, DELETE }
}

public class FBResult {
	internal FBResult(string text, string error) { Text = text; Error = error; }
	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FB {
	const string appId = "000000000000000";
	internal const string PlayerId = "100000000000001";
	internal const string PlayerName = "Player";
	static bool initialized, loggedIn;
	static readonly List<string> granted = new List<string>();
	static readonly List<string> refused = new List<string>(), declined = new List<string>();
	static long? score;

	public static string AppId { get { return appId; } }
	public static bool IsLoggedIn { get { return loggedIn; } }
	public static string UserId { get { return loggedIn ? PlayerId : ""; } }

	/// <summary>
	/// Ready at once: onInitComplete runs before Init returns, and onHideUnity and authResponse are
	/// ignored, while the SDK calls onHideUnity when its own UI hides or shows the game.
	/// </summary>
	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null) {
		initialized = true;
		if (onInitComplete != null) onInitComplete();
	}

	public static void Login(string scope = "", FacebookDelegate callback = null) {
		if (!initialized) { Answer(callback, null, "FB.Login() called before FB.Init()"); return; }
		foreach (var p in new[] { "public_profile" }.Concat((scope ?? "").Split(',')).Select(s => s.Trim()))
			if (refused.Contains(p)) { if (!declined.Contains(p)) declined.Add(p); }
			else if (p.Length > 0 && !granted.Contains(p)) granted.Add(p);
		loggedIn = true;
		Answer(callback, Json(new Dictionary<string, object> { { "is_logged_in", true }, { "user_id", PlayerId }, { "granted_scopes", string.Join(",", granted) } }), null);
	}

	/// <summary>
	/// No request leaves the process, unlike the SDK, which sends the query to the Graph API and
	/// calls back later: only the permission and score paths below are answered, from state kept
	/// here, before API returns.
	/// </summary>
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null) {
		if (!initialized) { Answer(callback, null, "FB.API() called before FB.Init()"); return; }
		if (!loggedIn) { Answer(callback, null, "An active access token must be used to query information about the current user."); return; }
		string path = (query ?? "").Split('?')[0].Trim('/');
		if (path == "me/permissions" && method == HttpMethod.GET) {
			Answer(callback, Data(granted.Select(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "granted" } })
				.Concat(declined.Select(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "declined" } }))), null);
		} else if ((path == "me/scores" || path == appId + "/scores") && method == HttpMethod.GET) {
			Answer(callback, Data(score.HasValue ? new object[] { ScoreEntry(score.Value) } : new object[0]), null);
		} else if (path == "me/scores" && method == HttpMethod.POST) {
			string s; long value;
			if (!granted.Contains("publish_actions")) Answer(callback, null, "(#200) Requires extended permission: publish_actions");
			else if (formData == null || !formData.TryGetValue("score", out s) || !long.TryParse(s, out value)) Answer(callback, null, "(#100) param score must be an integer");
			else { score = value; Answer(callback, Json(new Dictionary<string, object> { { "success", true } }), null); }
		} else {
			Answer(callback, null, "Unsupported " + method + " request: " + query);
		}
	}

	// The player unticks this permission in the login dialog.
	internal static void DeclineForTest(string permission) {
		refused.Add(permission);
	}

	internal static void ResetForTest() {
		initialized = loggedIn = false;
		granted.Clear();
		refused.Clear();
		declined.Clear();
		score = null;
	}

	static Dictionary<string, object> ScoreEntry(long value) {
		return new Dictionary<string, object> {
			{ "user", new Dictionary<string, object> { { "id", PlayerId }, { "name", PlayerName } } },
			{ "score", value },
			{ "application", new Dictionary<string, object> { { "id", appId } } } };
	}

	static string Data(IEnumerable<object> entries) { return Json(new Dictionary<string, object> { { "data", entries.ToList() } }); }
	static string Json(object o) { return JsonSerializer.Serialize(o); }
	static void Answer(FacebookDelegate callback, string text, string error) { if (callback != null) callback(new FBResult(text, error)); }
}

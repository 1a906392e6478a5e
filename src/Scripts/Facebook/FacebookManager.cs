/*
 * Static wrapper over the Facebook SDK that reports each asynchronous login or Graph call through
 * two shared flags. Each request starts with StartRequest, which sets IsRequesting true and
 * IsSuccess false. Its callback then sets IsSuccess before clearing IsRequesting, so callers poll
 * these properties, and overlapping requests share the one pair. Graph responses are parsed with
 * MiniJSON. CreateLeaderboard ranks the app's scores and finds the user's own, while UpdateScore
 * and SubmitScore keep MyScore current.
 */
using Facebook.MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

public class FacebookManager
{
	static Facebook.InitDelegate m_init;
	static Facebook.FacebookDelegate m_login;
	static Facebook.FacebookDelegate m_permission;
	static Facebook.FacebookDelegate m_submitScore;
	static Facebook.FacebookDelegate m_requestScore;

    public static bool IsLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}

	public static bool IsRequesting
	{
		get; private set;
	}

	public static bool IsSuccess
	{
		get; private set;
	}

	static string UserId
	{
		get { return FB.UserId; }
	}

	static string AppId
	{
		get { return FB.AppId; }
	}

	public static int ProfilePictureWidth
	{
		get; set;
	}

	public static int ProfilePictureHeight
	{
		get; set;
	}

	public static long MyScore
	{
		get; private set;
	}

	public static FBLeaderboard Leaderboard
	{
		get; private set;
	}

	/// <summary>
	/// Resets the leaderboard picture size to 50 by 50, so custom sizes must be set after this
	/// call; the completion callback only logs and touches no request flag.
	/// </summary>
	public static void Init(string appId) {
		ProfilePictureWidth = 50;
		ProfilePictureHeight = 50;
		FB.Init(delegate() {
			Debug.Log("FB Init completed: Is user logged in? " + FB.IsLoggedIn);
		},null,null);
	}

	static void StartRequest() {
		IsRequesting = true;
		IsSuccess = false;
	}

	public static void Login(string permissions = "", bool force = false) {
		StartRequest();
		IsRequesting = true;

		FB.Login(permissions, delegate(FBResult result) {
			IsSuccess = string.IsNullOrEmpty(result.Error);
			IsRequesting = false;
		});

	}

	public static void CheckPermissions(string permissions) {
		StartRequest();

		string query = "me/permissions";
		Debug.Log("FBManager: Check permissions...");

		FB.API(query, Facebook.HttpMethod.GET, delegate(FBResult res) {
			IsSuccess = string.IsNullOrEmpty(res.Error);
			if(IsSuccess) {
				var result = (IDictionary<string, object>)Json.Deserialize(res.Text);
				// Replaces the no-error result with whether every requested permission is granted.
				IsSuccess = CheckPermissions(permissions, result);
			}
			IsRequesting = false;
		});
	}

	/// <summary>
	/// Starts from the number of requested names and counts down once per requested name equal to a
	/// granted entry; it succeeds at zero. Names match exactly, with no trimming. Example: "a,b"
	/// starts at 2; a granted and b declined leaves 1, so the result is false.
	/// </summary>
	static bool CheckPermissions(string permissions, IDictionary<string, object> result) {
		var data = (IList<object>)result["data"];
		Debug.Log("Permission Count: " + data.Count);
		string[] arrParam = permissions.Split(',');
		int nCount = arrParam.Length;
		for(int i=0; i<data.Count; ++i) {
			var entry = (IDictionary<string, object>)data[i];
			string permission = entry["permission"].ToString();
			Debug.Log("Permission Granted: " + permission);
			for(int j=0; j<arrParam.Length; ++j) 
			{
				if(permission.Equals(arrParam[j]) && "granted".Equals(entry["status"]))
				  --nCount;
			}
		}

		// A granted permission listed twice in the response can drive the count below zero, and
		// that still counts as all granted.
		if(nCount < 0)
			nCount = 0;

		return nCount == 0;
	}

	public static void PostToFeed(string link = "", 
								string name = "", 
								string caption = "", 
								string picture = "",
								string message = "")
	{
		StartRequest();
		FB.API("me/feed", Facebook.HttpMethod.POST, delegate(FBResult result) {
			IsSuccess = string.IsNullOrEmpty(result.Error);
			IsRequesting = false;
		},  new Dictionary<string, string> {
			{ "message", message},
			{ "link", link },
			{ "name", name},
			{ "caption", caption },
			{ "picture", picture }
		});
	}

	public static void RequestLeaderboard() {
		StartRequest();

		string query = string.Format("{0}/scores", AppId);
		FB.API(query, Facebook.HttpMethod.GET, delegate(FBResult res) {
			IsSuccess = string.IsNullOrEmpty(res.Error);
			if(IsSuccess) {
				var result = (IDictionary<string, object>)Json.Deserialize(res.Text);
				CreateLeaderboard(result);
				IsSuccess = Leaderboard != null;
			}
			IsRequesting = false;
		});

	}

	/// <summary>
	/// Ranks follow the order of the data array, starting at 1. Only the first entry with the
	/// user's id sets myRank and MyScore; if none matches, myRank stays 0 and MyScore keeps its old
	/// value.
	/// </summary>
	static void CreateLeaderboard(IDictionary<string, object> result) {
		var data = (IList<object>)result["data"];
		var listUsers =  new List<FBLeaderboard.User>();
	
		string userId = UserId;
		int myRank = 0;
		int rank = 0;
		foreach(IDictionary<string, object> entry in data) {
			var user = (IDictionary<string, object>)entry["user"];
			long score = long.Parse(entry["score"].ToString());

			listUsers.Add(new FBLeaderboard.User(	++rank, 
				          user["name"].ToString(),
				          score,
				          string.Format("https://graph.facebook.com/{0}/picture?type=square&width={1}&height={2}", 
				          user["id"], ProfilePictureWidth, ProfilePictureHeight)));			

			if(myRank == 0 &&  user["id"].ToString().Equals(userId)) {
				// Mine
				myRank = rank;
				MyScore = score;
			}

		}

		Leaderboard = new FBLeaderboard(myRank, listUsers);
	}

	public static void RequestScore() {
		StartRequest();

		string query = "me/scores";
		FB.API(query, Facebook.HttpMethod.GET, delegate(FBResult res) {
			if(string.IsNullOrEmpty(res.Error)) {
				var result = (IDictionary<string, object>)Json.Deserialize(res.Text);
				// When an error string is present, IsSuccess keeps the false set by StartRequest,
				// because only this branch assigns it.
				IsSuccess = UpdateScore(result);
			}
			IsRequesting = false;
		});

	}

	/// <summary>
	/// Reads the first entry of data as the user's score, or 0 when the list is empty, and always
	/// returns true.
	/// </summary>
	private static bool UpdateScore(IDictionary<string, object> result) {
		var data = (IList<object>)result["data"];
		if(data.Count > 0) {
			var entry = (IDictionary<string, object>)data[0];
			MyScore = long.Parse(entry["score"].ToString());
		} else {
			MyScore = 0;
		}
		return true;
	}

	public static void SubmitScore(long score) {
		StartRequest();

		string query = "me/scores";
		FB.API(query, Facebook.HttpMethod.POST, delegate(FBResult res) {
			IsSuccess = string.IsNullOrEmpty(res.Error);
			if(IsSuccess) {
				// Stores the submitted value locally only after the server accepted the post,
				// using the captured argument.
				MyScore = score;
			}
			IsRequesting = false;
		}, new Dictionary<string, string> {
			{ "score", score.ToString() }
		});

	}
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The global leaderboard: the result screen of a new best score asks for a name, posts the score to the
// score server stand-in (stubs/ScoreServer, built with the tests) and its global tab shows the server's board.
public class ScoreServerTests : GameTest {
	static readonly HttpClient http = new HttpClient();
	readonly Process server;
	readonly string url;

	public ScoreServerTests() {
		// Port 0 lets the OS pick a free port, which is read back and passed to the server.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		// the server project's output mirrors this one's: stubs/ScoreServer/bin/<configuration>/<framework>/
		string dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "Game.Tests"), Path.Combine("stubs", "ScoreServer")), "ScoreServer.dll");
		Assert.True(File.Exists(dll), dll);
		server = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" " + port) { RedirectStandardOutput = true, UseShellExecute = false });
		// Reading the first line blocks until the server is listening, before any request.
		server.StandardOutput.ReadLine();	// "ScoreServer listening on ..."
		url = "http://127.0.0.1:" + port + "/";
		// The game's WWW requests go to this local server.
		WWW.hostOverride = "127.0.0.1:" + port;
	}

	public override void Dispose() {
		WWW.hostOverride = null;
		// Kill(true) ends the whole process tree.
		server.Kill(true);
		server.Dispose();
		base.Dispose();
	}

	string Post(string page, string form) {
		var answer = http.PostAsync(url + page, new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
		return answer.Content.ReadAsStringAsync().Result;
	}

	// Web requests run beside the frames: runs frames, 10 ms apart, until the condition holds or 10 s have passed.
	static bool Until(Func<bool> done) {
		var clock = Stopwatch.StartNew();
		while (!done() && clock.ElapsedMilliseconds < 10000) {
			Host.Step();
			Thread.Sleep(10);
		}
		return done();
	}

	static bool OnScreen(string what) {
		var screen = new StringWriter();
		Program.Execute("screen", screen);
		return screen.ToString().Contains(what);
	}

	// The run goes on until the runner hits something; then Skip on the Save Me popup
	static void RunToCrashAndSkip() {
		for (int i = 0; i < 120 && !OnScreen("SkipSaveMe"); i++) {
			Program.Execute("wait 1", TextWriter.Null);
		}
		Program.Execute("tap 240 482", TextWriter.Null);
	}

	// Past the score count and the missions (their popups close with back) to the leaderboard tabs
	static void ToLeaderboardTabs() {
		Program.Execute("wait 8", TextWriter.Null);
		for (int i = 0; i < 10 && !OnScreen("tab_global"); i++) {
			Program.Execute("back", TextWriter.Null);
			Program.Execute("wait 1", TextWriter.Null);
		}
	}

	[Fact]
	public void NewBestScoreAsksNameAndGlobalTabListsIt() {
		// Two seed scores, so the new score ranks between them: 90000 above, 1 below.
		Post("submitscore.php", "id=YOUR_APP_ID&name=Alice&score=90000");
		Post("submitscore.php", "id=YOUR_APP_ID&name=Bob&score=1");
		PersonalManager.Instance.FinishTutorial();	// a returning player: a death on the first run's tutorial course restarts it, no Save Me
		Program.RegisterScenes();
		Host.LoadLevel(0);
		Program.Execute("wait 3", TextWriter.Null);
		Program.Execute("tap 240 605", TextWriter.Null);	// Play
		RunToCrashAndSkip();
		// Waits at most 50 × 0.1 s = 5 s for the keyboard.
		for (int i = 0; i < 50 && TouchScreenKeyboard.Current == null; i++) {
			Program.Execute("wait 0.1", TextWriter.Null);
		}
		Assert.NotNull(TouchScreenKeyboard.Current);	// the name is asked for
		Program.Execute("type Ren", TextWriter.Null);
		string score = PersonalManager.Instance.GetBestScore().ToString();
		// The board is "name,score" entries joined by "#", highest first. The post happens on a
		// web request, so this polls.
		Assert.True(Until(() => Post("getscoreboard.php", "id=YOUR_APP_ID&type=all") == "Alice,90000#Ren," + score + "#Bob,1"));
		Assert.Equal("Ren", PersonalManager.Instance.LeaderboardName);

		ToLeaderboardTabs();
		Program.Execute("tap 270 310", TextWriter.Null);	// the global tab
		// The label text lies between "label " (6 chars) and " [", with its quotes.
		Func<string[]> labels = () => Host.DrawList.Where(d => d.StartsWith("label ")).Select(d => d.Substring(6, d.IndexOf(" [") - 6)).ToArray();
		Assert.True(Until(() => labels().Contains("\"Ren\"")), string.Join("\n", Host.DrawList));
		// Each row gives three labels (rank, name, score), so nine labels cover the three rows.
		Assert.Equal(new[] { "1st", "Alice", GUIManager.FormatNumber(90000), "2nd", "Ren", GUIManager.FormatNumber(long.Parse(score)), "3rd", "Bob", "1" },
			labels().SkipWhile(l => l != "\"1st\"").Take(9).Select(l => l.Trim('"')));

		// Play again to a new best (coins count in the score): the global tab, still on top, shows the new score
		Program.Execute("tap 314 767", TextWriter.Null);
		Program.Execute("wait 3", TextWriter.Null);
		// 5000 extra coins make this run's score beat the previous best.
		GameManager.Runner.AddCoin(5000);
		RunToCrashAndSkip();
		ToLeaderboardTabs();
		string best = GUIManager.FormatNumber(PersonalManager.Instance.GetBestScore());
		Assert.NotEqual(GUIManager.FormatNumber(long.Parse(score)), best);
		// The tab stays on global after Play again.
		Assert.True(Until(() => labels().SkipWhile(l => l != "\"1st\"").Contains("\"" + best + "\"")), string.Join("\n", Host.DrawList));
		Assert.Empty(Host.Errors);
	}
}

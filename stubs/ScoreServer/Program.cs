// Stand-in for the game's score server (submitscore.php, getscoreboard.php, checkin.php) over plain HttpListener.
// Usage: ScoreServer PORT [FILE]. Serves on 127.0.0.1:PORT; keeps the best score per name and app id in memory (and in FILE if given).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

static class ScoreServer {
	const int BoardSize = 10, MaxName = 25;
	static readonly Dictionary<(string id, string name), long> best = new Dictionary<(string, string), long>();
	static string file;

	static int Main(string[] args) {
		if (args.Length < 1 || !int.TryParse(args[0], out int port) || port <= 0 || port > 65535) {
			Console.Error.WriteLine("usage: ScoreServer PORT [FILE]");
			return 2;
		}
		if (args.Length > 1) {
			file = args[1];
			if (File.Exists(file))
				foreach (var line in File.ReadAllLines(file)) {
					var f = line.Split('\t');
					if (f.Length == 3 && long.TryParse(f[2], out long s)) best[(f[0], f[1])] = s;
				}
		}
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("ScoreServer listening on http://127.0.0.1:" + port + "/");
		while (true) {
			var ctx = listener.GetContext();
			try { Handle(ctx); } catch (Exception e) { Console.Error.WriteLine(e.Message); }
			finally { try { ctx.Response.Close(); } catch { } }
		}
	}

	static void Handle(HttpListenerContext ctx) {
		var req = ctx.Request;
		string body;
		using (var r = new StreamReader(req.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
		var form = HttpUtility.ParseQueryString(body);
		var query = HttpUtility.ParseQueryString(req.Url.Query);
		foreach (string k in query) if (k != null && form[k] == null) form[k] = query[k];
		string page = req.Url.AbsolutePath.TrimEnd('/');
		page = page.Substring(page.LastIndexOf('/') + 1).ToLowerInvariant();
		string id = Clean(form["id"]);
		switch (page) {
		case "submitscore.php": {
			string name = Clean(form["name"]);
			if (name.Length > MaxName) name = name.Substring(0, MaxName);
			if (name.Length == 0 || !long.TryParse(form["score"], out long score) || score < 0) { Reply(ctx, 400, "bad name or score"); return; }
			lock (best) {
				if (!best.TryGetValue((id, name), out long old) || score > old) {
					best[(id, name)] = score;
					if (file != null) File.WriteAllLines(file, best.Select(e => e.Key.id + "\t" + e.Key.name + "\t" + e.Value));
				}
			}
			Reply(ctx, 200, "OK");
			return;
		}
		case "getscoreboard.php": {
			// type ("all" in the game) is accepted but there is only one board per app id
			string board;
			lock (best) board = string.Join("#", best.Where(e => e.Key.id == id).OrderByDescending(e => e.Value).ThenBy(e => e.Key.name, StringComparer.Ordinal)
				.Take(BoardSize).Select(e => e.Key.name + "," + e.Value));
			Reply(ctx, 200, board);
			return;
		}
		case "checkin.php":
			Reply(ctx, 200, "OK");
			return;
		default:
			Reply(ctx, 404, "not found");
			return;
		}
	}

	// the board format uses ',' and '#' as separators, so they may not appear in ids and names
	static string Clean(string s) {
		if (s == null) return string.Empty;
		var sb = new StringBuilder();
		foreach (char c in s) sb.Append(c == ',' || c == '#' || char.IsControl(c) ? ' ' : c);
		return sb.ToString().Trim();
	}

	static void Reply(HttpListenerContext ctx, int status, string text) {
		var bytes = Encoding.UTF8.GetBytes(text);
		ctx.Response.StatusCode = status;
		ctx.Response.ContentType = "text/plain; charset=utf-8";
		ctx.Response.ContentLength64 = bytes.Length;
		ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
	}
}

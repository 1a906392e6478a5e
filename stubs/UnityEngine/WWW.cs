// Stand-in for the Unity 4 engine (headless): WWW over real HTTP.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
	public sealed class WWWForm {
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public WWWForm() { }

		public void AddField(string fieldName, string value) {
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
		}
	}

	// The request runs on a task; isDone turns true when it finished (coroutines yielding a WWW wait for that).
	// TAKO_WWW_HOST=host:port (read once) sends every request to http://host:port + the URL's path and query;
	// tests set hostOverride directly, as the setting is read before their server has a port.
	public sealed class WWW : IDisposable {
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		internal static string hostOverride = Environment.GetEnvironmentVariable("TAKO_WWW_HOST");

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		string err;
		byte[] bytes;
		string mediaType;
		string textCache;
		Texture2D tex;

		public WWW(string url) { Start(url, null); }

		public WWW(string url, WWWForm form) { Start(url, form); }

		public bool isDone { get { return done; } }

		public string error { get { return done ? err : null; } }

		public string text {
			get {
				if (!done || bytes == null) return string.Empty;
				return textCache ?? (textCache = Encoding.UTF8.GetString(bytes));
			}
		}

		// made on the main thread on first use: a plain 64x64 texture when the answer is an image
		public Texture2D texture {
			get {
				if (tex == null && done && bytes != null && IsImage()) tex = new Texture2D(64, 64, TextureFormat.ARGB32, false);
				return tex;
			}
		}

		public void Dispose() {
			if (!done) cancel.Cancel();
		}

		internal static Uri Target(string url) {
			var uri = new Uri(url, UriKind.Absolute);
			if (string.IsNullOrEmpty(hostOverride)) return uri;
			return new Uri("http://" + hostOverride + uri.PathAndQuery);
		}

		void Start(string url, WWWForm form) {
			Uri target;
			try { target = Target(url); } catch (Exception e) { Finish(e.Message, null, null); return; }
			var fields = form != null ? form.fields.ToArray() : null;
			Task.Run(async () => {
				try {
					using (var req = new HttpRequestMessage(fields != null ? HttpMethod.Post : HttpMethod.Get, target)) {
						if (fields != null) req.Content = new FormUrlEncodedContent(fields);
						using (var resp = await client.SendAsync(req, cancel.Token)) {
							var body = await resp.Content.ReadAsByteArrayAsync(cancel.Token);
							var type = resp.Content.Headers.ContentType?.MediaType;
							string e = resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase;
							Finish(e, body, type);
						}
					}
				} catch (OperationCanceledException) when (cancel.IsCancellationRequested) {
					Finish("Aborted", null, null);
				} catch (Exception e) {
					Finish(e.Message, null, null);
				}
			});
		}

		void Finish(string e, byte[] body, string type) {
			err = e;
			bytes = body;
			mediaType = type;
			done = true;
		}

		bool IsImage() {
			if (mediaType != null && mediaType.StartsWith("image/", StringComparison.OrdinalIgnoreCase)) return true;
			var b = bytes;
			if (b.Length >= 4 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return true;
			if (b.Length >= 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF) return true;
			return b.Length >= 3 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F';
		}
	}
}

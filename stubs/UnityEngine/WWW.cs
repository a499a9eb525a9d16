// Stand-in for the Unity engine: WWW and WWWForm (real HTTP through HttpClient; file:// reads the file).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		byte[] result;
		string failure;
		Texture2D loadedTexture;
		AssetBundle loadedBundle;

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null)
		{
		}

		public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, ToDictionary(headers))
		{
		}

		// With post data the request is a POST; the headers are added to it.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			// The priority is only stored here, while Unity uses it as the priority of its loading
			// thread.
			threadPriority = ThreadPriority.Normal;
			// The reply is in before the constructor returns, so the frame loop (which runs at game time,
			// not wall time) never outpaces the server.
			Task.Run(() => Fetch(postData, headers)).Wait();
		}

		static Dictionary<string, string> ToDictionary(Hashtable headers)
		{
			if (headers == null)
				return null;
			Dictionary<string, string> d = new Dictionary<string, string>();
			foreach (DictionaryEntry h in headers)
				d[h.Key.ToString()] = h.Value != null ? h.Value.ToString() : "";
			return d;
		}

		/// <summary>
		/// The version is ignored and nothing is cached, unlike Unity, which caches bundles by
		/// version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public string url { get; private set; }

		public ThreadPriority threadPriority { get; set; }

		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

		public bool isDone { get { return done; } }

		/// <summary>
		/// This gives only 0 or 1, unlike Unity's fraction downloaded so far; the constructor waits
		/// for the fetch, so it reads 1.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }

		public string error { get { return done ? failure : null; } }

		public byte[] bytes { get { return done && result != null ? result : new byte[0]; } }

		public string text
		{
			get
			{
				if (!done || result == null)
					return "";
				int skip = result.Length >= 3 && result[0] == 0xEF && result[1] == 0xBB && result[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(result, skip, result.Length - skip);
			}
		}

		public Texture2D texture
		{
			get
			{
				// The texture is made once and kept for later reads, unlike Unity, which makes a
				// new Texture2D on each read.
				if (loadedTexture == null && done)
				{
					loadedTexture = new Texture2D(2, 2);
					loadedTexture.name = Path.GetFileNameWithoutExtension(FileName);
					if (result != null)
						loadedTexture.LoadImage(result);
				}
				return loadedTexture;
			}
		}

		public AudioClip audioClip
		{
			get
			{
				if (!done || failure != null)
					return null;
				// The clip holds a name but none of the downloaded audio, unlike Unity.
				AudioClip clip = new AudioClip();
				clip.name = Path.GetFileNameWithoutExtension(FileName);
				return clip;
			}
		}

		// A placeholder bundle named after the downloaded file, holding its bytes.
		public AssetBundle assetBundle
		{
			get
			{
				if (loadedBundle == null && done && failure == null)
				{
					loadedBundle = new AssetBundle();
					loadedBundle.name = FileName;
					loadedBundle.bytes = result;
				}
				return loadedBundle;
			}
		}

		string FileName
		{
			get
			{
				string path = url.Split('?', '#')[0];
				return path.Substring(path.LastIndexOf('/') + 1);
			}
		}

		public void Dispose()
		{
			cancel.Cancel();
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri = new Uri(url);
				if (uri.IsFile)
				{
					if (File.Exists(uri.LocalPath))
						result = await File.ReadAllBytesAsync(uri.LocalPath, cancel.Token);
					else
						failure = "Couldn't open file " + uri.LocalPath;
					return;
				}
				HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> h in headers)
					{
						string name = h.Key, value = h.Value;
						if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
						{
							request.Content.Headers.Remove(name);
							request.Content.Headers.TryAddWithoutValidation(name, value);
						}
					}
				}
				using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
				{
					result = await response.Content.ReadAsByteArrayAsync(cancel.Token);
					Dictionary<string, string> received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
						received[h.Key] = string.Join(", ", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
						received[h.Key] = string.Join(", ", h.Value);
					responseHeaders = received;
					if ((int)response.StatusCode >= 400)
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
			finally
			{
				done = true;
			}
		}
	}

	public class WWWForm
	{
		readonly List<string> fields = new List<string>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value ?? ""));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(string.Join("&", fields)); }
		}
	}
}

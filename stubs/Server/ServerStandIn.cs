// Stand-in for the game's accounts/config server: start and stop on 127.0.0.1, routing, and the hooks tests use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public sealed class ServerStandIn : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly object gate = new object();
	readonly StandInAccounts accounts;
	readonly StandInConfig config;

	public int Port { get; private set; }
	public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
	// The values for the settings migs-server-url and gcs-server-url.
	public string MigsUrl { get { return BaseUrl + "/mobile/migs"; } }
	public string GcsUrl { get { return BaseUrl + "/mobile/gcs/v1/"; } }

	ServerStandIn(int port, string resourcesDir)
	{
		accounts = new StandInAccounts(resourcesDir);
		config = new StandInConfig(resourcesDir);
		Port = port;
	}

	// Listens on 127.0.0.1 at the port (0 = any free one); data from resourcesDir (default: Resources beside the program, or src/Resources).
	public static ServerStandIn Start(int port, string resourcesDir = null)
	{
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		ServerStandIn server = new ServerStandIn(port, resourcesDir ?? FindResources());
		server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.listener.Start();
		Task.Run(server.Serve);
		return server;
	}

	public void Stop()
	{
		if (listener.IsListening)
		{
			listener.Stop();
		}
		listener.Close();
	}

	public void Dispose()
	{
		Stop();
	}

	static string FindResources()
	{
		string dir = AppContext.BaseDirectory;
		if (Directory.Exists(Path.Combine(dir, "Resources")))
		{
			return Path.Combine(dir, "Resources");
		}
		for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
		{
			string src = Path.Combine(d.FullName, "src", "Resources");
			if (Directory.Exists(src))
			{
				return src;
			}
		}
		return Path.Combine(dir, "Resources");
	}

	async Task Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = await listener.GetContextAsync();
			}
			catch (Exception)
			{
				return;
			}
			try
			{
				Answer(context);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[server] " + e);
				try { context.Response.Abort(); } catch (Exception) { }
			}
		}
	}

	readonly StandInCloudFolder cloud = new StandInCloudFolder();

	void Answer(HttpListenerContext context)
	{
		if (cloud.Answer(context) || StandInBundles.Answer(context))
		{
			return;
		}
		string body;
		using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
		{
			body = reader.ReadToEnd();
		}
		Dictionary<string, string> form = ParseForm(body);
		string path = context.Request.Url.AbsolutePath;
		int v1 = path.LastIndexOf("/v1/", StringComparison.Ordinal);
		string endpoint = v1 < 0 ? path.TrimStart('/') : path.Substring(v1 + 4);

		StandInReply reply;
		lock (gate)
		{
			if (endpoint.StartsWith("lastupdated/") || endpoint.StartsWith("getconfig/"))
			{
				reply = config.Answer(endpoint);
			}
			else
			{
				string data;
				JsonObject request = form.TryGetValue("data", out data) ? JsonNode.Parse(data) as JsonObject : null;
				reply = accounts.Answer(endpoint, request ?? new JsonObject(), context.Request.Headers["If-None-Match"]);
			}
		}

		byte[] bytes = Encoding.UTF8.GetBytes(reply.Body.ToJsonString());
		context.Response.StatusCode = reply.Status;
		context.Response.ContentType = "application/json";
		if (reply.ETag != null)
		{
			context.Response.Headers["ETag"] = reply.ETag;
		}
		context.Response.ContentLength64 = bytes.Length;
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	static Dictionary<string, string> ParseForm(string body)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		foreach (string pair in body.Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0)
			{
				form[Decode(pair.Substring(0, eq))] = Decode(pair.Substring(eq + 1));
			}
		}
		return form;
	}

	static string Decode(string s)
	{
		return Uri.UnescapeDataString(s.Replace('+', ' '));
	}

	// Test hooks. An account is found or made for the device id, the same one find-or-create gives.

	public string SupportEmail
	{
		get { lock (gate) { return accounts.SupportEmail; } }
		set { lock (gate) { accounts.SupportEmail = value; } }
	}

	// The config's last-modified time the server reports (the config file's time by default).
	public DateTime ConfigLastModified
	{
		get { lock (gate) { return config.LastModified; } }
		set { lock (gate) { config.LastModified = value; } }
	}

	public string AccountId(string deviceId)
	{
		lock (gate) { return accounts.ForDevice(deviceId).Id; }
	}

	// Returns the gift's id.
	public int AddGift(string deviceId, string internalId)
	{
		lock (gate) { return accounts.AddGift(accounts.ForDevice(deviceId), internalId); }
	}

	// A friend's profile fields, e.g. fbId, progress, lastPlayedTimeUTC, <level>_score.
	public void AddFriend(string deviceId, IDictionary<string, object> fields)
	{
		lock (gate) { accounts.ForDevice(deviceId).Friends.Add(ToJson(fields)); }
	}

	public void AddNews(IDictionary<string, object> item)
	{
		lock (gate) { accounts.News.Add(ToJson(item)); }
	}

	public void SetRewardBalance(string deviceId, int balance)
	{
		lock (gate) { accounts.ForDevice(deviceId).Rewards = balance; }
	}

	// The game's profile as the server holds it (JSON), or null before the game saved one.
	public string GetProfile(string deviceId, string gameId = "MS1")
	{
		lock (gate)
		{
			JsonObject profile;
			return accounts.ForDevice(deviceId).Games.TryGetValue(gameId, out profile) ? profile.ToJsonString() : null;
		}
	}

	static JsonObject ToJson(IDictionary<string, object> fields)
	{
		JsonObject obj = new JsonObject();
		foreach (KeyValuePair<string, object> pair in fields)
		{
			obj[pair.Key] = JsonSerializer.SerializeToNode(pair.Value);
		}
		return obj;
	}
}

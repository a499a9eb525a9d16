// Stand-in for the cloud storage behind the level editor's BoxManager: sign-in code and tokens, folder listing, file download, upload and update, over a folder of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

sealed class StandInCloudFolder
{
	// The setting box-server-url is this server's base URL plus "/box".
	const string Prefix = "/box/";
	readonly object gate = new object();
	readonly string root = Path.Combine(Path.GetTempPath(), "cloud-folder-" + Guid.NewGuid().ToString("N"));
	readonly HashSet<string> codes = new HashSet<string>();
	readonly HashSet<string> accessTokens = new HashSet<string>();
	readonly HashSet<string> refreshTokens = new HashSet<string>();
	// Item id -> path below the root; id 0 is the root folder.
	readonly List<string> items = new List<string> { "" };

	public StandInCloudFolder()
	{
		Directory.CreateDirectory(root);
		// The folder is a new temp directory deleted when the process exits, so unlike real cloud
		// storage nothing is kept between runs and each run starts with an empty root.
		AppDomain.CurrentDomain.ProcessExit += delegate { try { Directory.Delete(root, true); } catch (IOException) { } };
	}

	// Answers a request under /box/; false for any other path.
	public bool Answer(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		string path = request.Url.AbsolutePath;
		if (!path.StartsWith(Prefix))
		{
			return false;
		}
		path = path.Substring(Prefix.Length - 1);
		byte[] body;
		using (MemoryStream buffer = new MemoryStream())
		{
			request.InputStream.CopyTo(buffer);
			body = buffer.ToArray();
		}
		HttpListenerResponse response = context.Response;
		byte[] reply;
		lock (gate)
		{
			reply = Route(request, path, body, response);
		}
		response.ContentLength64 = reply.Length;
		response.OutputStream.Write(reply, 0, reply.Length);
		response.Close();
		return true;
	}

	byte[] Route(HttpListenerRequest request, string path, byte[] body, HttpListenerResponse response)
	{
		response.ContentType = "application/json";
		if (path == "/api/oauth2/authorize")
		{
			// The user's consent page: it signs in at once and sends the browser back with a code.
			string code = Guid.NewGuid().ToString("N");
			codes.Add(code);
			response.StatusCode = 302;
			// Any state parameter the client sent is not passed back, though OAuth 2.0 has the
			// server return it unchanged along with the code.
			response.RedirectLocation = request.QueryString["redirect_uri"] + "?code=" + code;
			return new byte[0];
		}
		if (path == "/api/oauth2/token" && request.HttpMethod == "POST")
		{
			return Token(Form(Encoding.UTF8.GetString(body)), response);
		}
		string auth = request.Headers["Authorization"];
		if (auth == null || !auth.StartsWith("Bearer ") || !accessTokens.Contains(auth.Substring(7)))
		{
			return Error(response, 401, "unauthorized");
		}
		string[] parts = path.Trim('/').Split('/');
		long id;
		if (request.HttpMethod == "GET" && parts.Length == 3 && parts[0] == "2.0" && parts[1] == "folders" && long.TryParse(parts[2], out id))
		{
			string dir = PathOf(id);
			if (dir == null || !Directory.Exists(Full(dir)))
			{
				return Error(response, 404, "not_found");
			}
			return Json(Listing(id, dir));
		}
		if (request.HttpMethod == "GET" && parts.Length == 4 && parts[1] == "files" && parts[3] == "content" && long.TryParse(parts[2], out id))
		{
			string file = PathOf(id);
			if (file == null || !File.Exists(Full(file)))
			{
				return Error(response, 404, "not_found");
			}
			response.ContentType = "application/octet-stream";
			return File.ReadAllBytes(Full(file));
		}
		if (request.HttpMethod == "POST" && path == "/api/2.0/files/content")
		{
			Dictionary<string, string> names;
			Dictionary<string, byte[]> fields = Multipart(request.ContentType, body, out names);
			long parent;
			string dir = fields.ContainsKey("parent_id") && long.TryParse(Encoding.UTF8.GetString(fields["parent_id"]), out parent) ? PathOf(parent) : null;
			if (dir == null || !Directory.Exists(Full(dir)) || !names.ContainsKey("filename"))
			{
				return Error(response, 400, "bad_request");
			}
			string file = Path.Combine(dir, Path.GetFileName(names["filename"]));
			if (File.Exists(Full(file)) || Directory.Exists(Full(file)))
			{
				return Error(response, 409, "item_name_in_use");
			}
			File.WriteAllBytes(Full(file), fields["filename"]);
			return Uploaded(file, response);
		}
		if (request.HttpMethod == "POST" && parts.Length == 5 && parts[0] == "api" && parts[2] == "files" && parts[4] == "content" && long.TryParse(parts[3], out id))
		{
			Dictionary<string, string> names;
			Dictionary<string, byte[]> fields = Multipart(request.ContentType, body, out names);
			string file = PathOf(id);
			if (file == null || !File.Exists(Full(file)))
			{
				return Error(response, 404, "not_found");
			}
			if (!fields.ContainsKey("filename"))
			{
				return Error(response, 400, "bad_request");
			}
			File.WriteAllBytes(Full(file), fields["filename"]);
			return Uploaded(file, response);
		}
		return Error(response, 404, "not_found");
	}

	byte[] Token(Dictionary<string, string> form, HttpListenerResponse response)
	{
		string grant;
		form.TryGetValue("grant_type", out grant);
		HashSet<string> valid = grant == "authorization_code" ? codes : grant == "refresh_token" ? refreshTokens : null;
		string given;
		form.TryGetValue(grant == "authorization_code" ? "code" : "refresh_token", out given);
		// A code or refresh token is good for one exchange.
		if (valid == null || given == null || !valid.Remove(given))
		{
			return Error(response, 400, "invalid_grant");
		}
		string access = Guid.NewGuid().ToString("N");
		string refresh = Guid.NewGuid().ToString("N");
		accessTokens.Add(access);
		refreshTokens.Add(refresh);
		JsonObject reply = new JsonObject();
		reply["access_token"] = access;
		reply["refresh_token"] = refresh;
		// Access tokens are never removed, so they stay good for the whole run despite expires_in,
		// unlike Box access tokens, which lapse after an hour.
		reply["expires_in"] = 3600;
		reply["token_type"] = "bearer";
		return Json(reply);
	}

	JsonObject Listing(long id, string dir)
	{
		JsonArray entries = new JsonArray();
		List<string> children = new List<string>(Directory.GetDirectories(Full(dir)));
		children.Sort(StringComparer.Ordinal);
		List<string> files = new List<string>(Directory.GetFiles(Full(dir)));
		files.Sort(StringComparer.Ordinal);
		children.AddRange(files);
		foreach (string child in children)
		{
			entries.Add(Item(Path.Combine(dir, Path.GetFileName(child))));
		}
		JsonObject folder = Item(dir);
		folder["parent"] = id == 0 ? null : Item(Path.GetDirectoryName(dir));
		JsonObject collection = new JsonObject();
		// All children come back in one collection with no limit or offset, while Box caps a
		// folder's item_collection at 100 entries.
		collection["total_count"] = entries.Count;
		collection["entries"] = entries;
		folder["item_collection"] = collection;
		return folder;
	}

	byte[] Uploaded(string file, HttpListenerResponse response)
	{
		response.StatusCode = 201;
		response.StatusDescription = "Created";
		JsonObject reply = new JsonObject();
		reply["total_count"] = 1;
		reply["entries"] = new JsonArray(Item(file));
		return Json(reply);
	}

	// Ids are strings in the replies, as the client parses them.
	JsonObject Item(string path)
	{
		JsonObject item = new JsonObject();
		item["type"] = Directory.Exists(Full(path)) ? "folder" : "file";
		item["id"] = IdOf(path).ToString();
		item["name"] = path == "" ? "All Files" : Path.GetFileName(path);
		return item;
	}

	long IdOf(string path)
	{
		// An id is the path's position in items, handed out the first time the path is listed or
		// uploaded, so an item has no id before then, unlike Box ids, which exist from creation.
		int id = items.IndexOf(path);
		if (id < 0)
		{
			items.Add(path);
			id = items.Count - 1;
		}
		return id;
	}

	string PathOf(long id)
	{
		return id >= 0 && id < items.Count ? items[(int)id] : null;
	}

	string Full(string path)
	{
		return Path.Combine(root, path);
	}

	static byte[] Json(JsonObject reply)
	{
		return Encoding.UTF8.GetBytes(reply.ToJsonString());
	}

	static byte[] Error(HttpListenerResponse response, int status, string code)
	{
		response.StatusCode = status;
		JsonObject reply = new JsonObject();
		reply["type"] = "error";
		reply["status"] = status;
		reply["code"] = code;
		return Json(reply);
	}

	static Dictionary<string, string> Form(string body)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		foreach (string pair in body.Split('&'))
		{
			int eq = pair.IndexOf('=');
			if (eq > 0)
			{
				form[Uri.UnescapeDataString(pair.Substring(0, eq).Replace('+', ' '))] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
			}
		}
		return form;
	}

	// The parts of a multipart/form-data body by field name; names holds each file part's file name.
	static Dictionary<string, byte[]> Multipart(string contentType, byte[] body, out Dictionary<string, string> names)
	{
		Dictionary<string, byte[]> fields = new Dictionary<string, byte[]>();
		names = new Dictionary<string, string>();
		int at = contentType == null ? -1 : contentType.IndexOf("boundary=");
		if (at < 0)
		{
			return fields;
		}
		// Latin-1 keeps one char per byte, so file bytes come back unchanged.
		string text = Encoding.Latin1.GetString(body);
		string boundary = "--" + contentType.Substring(at + 9).Trim('"');
		foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None))
		{
			int headerEnd = part.IndexOf("\r\n\r\n");
			if (headerEnd < 0)
			{
				continue;
			}
			string headers = part.Substring(0, headerEnd);
			string data = part.Substring(headerEnd + 4);
			if (data.EndsWith("\r\n"))
			{
				data = data.Substring(0, data.Length - 2);
			}
			string name = HeaderValue(headers, "name");
			if (name == null)
			{
				continue;
			}
			fields[name] = Encoding.Latin1.GetBytes(data);
			string fileName = HeaderValue(headers, "filename");
			if (fileName != null)
			{
				names[name] = Encoding.UTF8.GetString(Encoding.Latin1.GetBytes(fileName));
			}
		}
		return fields;
	}

	static string HeaderValue(string headers, string key)
	{
		string marker = " " + key + "=\"";
		int at = headers.IndexOf(marker);
		if (at < 0)
		{
			return null;
		}
		at += marker.Length;
		return headers.Substring(at, headers.IndexOf('"', at) - at);
	}
}

// Stand-in for the game's asset-bundle servers (AMPS and the alternate bundle URL): a placeholder bundle for each name asked.
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

public static class StandInBundles
{
	// Names answered 404 as if missing from the server (a test hook).
	public static readonly HashSet<string> Missing = new HashSet<string>();

	// Every bundle name asked for, in order.
	public static readonly List<string> Asked = new List<string>();

	// GET <amps>/amps/api/downloadasset/<app>/<name>/<name>_android_1.assetbundle or <alt>/<name>_android_1.assetbundle.
	static readonly Regex path = new Regex(@"^(/amps/api/downloadasset/[^/]+/[^/]*|/bundles)/(?<name>[^/]*)_android_\d+\.assetbundle$");

	public static bool Answer(HttpListenerContext context)
	{
		Match match = path.Match(context.Request.Url.AbsolutePath);
		if (context.Request.HttpMethod != "GET" || !match.Success)
		{
			return false;
		}
		string name = match.Groups["name"].Value;
		bool missing;
		lock (Missing)
		{
			Asked.Add(name);
			missing = Missing.Contains(name);
		}
		byte[] bytes = Encoding.UTF8.GetBytes(missing ? "not found" : "placeholder bundle " + name);
		context.Response.StatusCode = missing ? 404 : 200;
		context.Response.ContentType = "application/octet-stream";
		context.Response.ContentLength64 = bytes.Length;
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
		return true;
	}
}

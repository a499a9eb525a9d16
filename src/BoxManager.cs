/*
 * Wraps the Box OAuth2 and REST endpoints for a Unity app. login opens the browser authorization
 * page. The code it yields is exchanged, by loginWithCode or lazily by the auth_token getter, for
 * access and refresh tokens held in fields and PlayerPrefs. Folder listings, file downloads and
 * multipart uploads all send the access token as a Bearer header, and a 401 reply empties the
 * token so isLoggedIn turns false. Folder listings are cached per folder id until cleared.
 */
using System.Net;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using MiniJSON;
using UploadHelper;

public class BoxManager
{
	#region vars
	/// <summary>
	/// A code stored under this key is exchanged once by the auth_token getter and then deleted, so
	/// it is never reused.
	/// </summary>
	private const string BOX_AUTH_CODE_KEY = "box_auth_code";
	private const string BOX_AUTH_TOKEN_KEY = "box_auth_token";
	private const string BOX_AUTH_TOKEN_REFRESH_KEY = "box_auth_refresh_token";

	/// <summary>
	/// These are static readonly, so _url runs once at type initialization. The box-server-url
	/// setting must be present before BoxManager is first touched, and later changes to it have no
	/// effect.
	/// </summary>
	private static readonly string LOGIN_FORMAT = _url("https://cytera.box.com/api/oauth2/authorize?response_type=code&client_id={0}&redirect_uri={1}");
	private static readonly string GET_TOKEN_URL = _url("https://cytera.box.com/api/oauth2/token");
	private static readonly string REFRESH_TOKEN_URL = _url("https://cytera.box.com/api/oauth2/token");

	private static readonly string FOLDER_CONTENT_FORMAT 	= _url("https://api.box.com/2.0/folders/{0}");
	private static readonly string FILE_CONTENT_FORMAT	= _url("https://api.box.com/2.0/files/{0}/content");
	private static readonly string FILE_UPLOAD_FORMAT 	= _url("https://upload.box.com/api/2.0/files/content");
	private static readonly string FILE_UPDATE_FORMAT 	= _url("https://upload.box.com/api/2.0/files/{0}/content");

	private string _clientID = string.Empty;
	private string _clientSECRET = string.Empty;
	private string _clientREDIRECT = string.Empty;
	private string _auth_token = string.Empty;
	private string _auth_refresh_token = string.Empty;

	/// <summary>
	/// Cache entry for one folder listing: the parent folder's id and name, plus the
	/// display-name-to-id map built by getBoxFolderContent.
	/// </summary>
	private class DirectoryInfo
	{
		public long parent_index;
		public string parent_path;
		public Dictionary<string, long> contents;

		public DirectoryInfo(){
			parent_path = string.Empty;
			contents = new Dictionary<string, long>();
		}
	}
	/// <summary>
	/// Keyed by folder id. An entry is added only after a response parsed successfully and stays
	/// until clearFolderCache or clearFolderCacheForFolder removes it.
	/// </summary>
	Dictionary<long, DirectoryInfo> _cachedFolders = new Dictionary<long, DirectoryInfo>();
	#endregion

	#region singleton
	public BoxManager () {}
	static BoxManager _Instance = null;
	/// <summary>
	/// Created lazily on first access. The constructor is public as well, so other instances with
	/// their own tokens and cache can exist beside this one.
	/// </summary>
	public static BoxManager Instance{
		get{
			if(_Instance == null)
				_Instance = new BoxManager();
			return _Instance;
		}
	}
	#endregion

	#region login logic
	/// <summary>
	/// Returns at once if a token is already available; the isLoggedIn check may itself exchange a
	/// stored code first. Otherwise it stores the client credentials for the later token requests
	/// and opens the authorization page in the system browser.
	/// </summary>
	public void login(string client_id, string client_secret, string redirect_uri){
		if(isLoggedIn)
			return;

		_clientID = client_id;
		_clientSECRET = client_secret;
		_clientREDIRECT = redirect_uri;
		string url = string.Format(LOGIN_FORMAT, client_id, redirect_uri);
		UnityEngine.Debug
				   .Log("opening link: "+url);
		UnityEngine.Application
				   .OpenURL(url);
	}

	/// <summary>
	/// Any WebException during the exchange is only logged, so callers should check isLoggedIn
	/// afterwards.
	/// </summary>
	public void loginWithCode(string code){
		_getAuthToken(code);
	}

	/// <summary>
	/// Returns false at once when PlayerPrefs holds no refresh token. On success both new tokens
	/// replace the fields and the stored values, and the method returns true.
	/// </summary>
	public bool refreshAuthCode(string client_id, string client_secret){
		_clientID = client_id;
		_clientSECRET = client_secret;
		string refresh_token = string.Empty;

		if(UnityEngine.PlayerPrefs.HasKey(BOX_AUTH_TOKEN_REFRESH_KEY)){
			refresh_token = UnityEngine.PlayerPrefs
										.GetString(BOX_AUTH_TOKEN_REFRESH_KEY);

			using (var wb = new WebClient())
			{
				// make the request to get JSON
				try{
					UnityEngine.Debug
							   .Log("refreshAuthCode() --> sending request");
					var data = new NameValueCollection();
					data.Add("grant_type", "refresh_token");
					data.Add("refresh_token", refresh_token);
					data.Add("client_id", _clientID);
					data.Add("client_secret", _clientSECRET);
					var response = wb.UploadValues(REFRESH_TOKEN_URL, "POST", data);
					var responseString = Encoding.UTF8.GetString(response);

					IDictionary dict = Json.Deserialize(responseString) as IDictionary;

					UnityEngine.Debug
							   .Log("dict: "+dict);
					_auth_token = dict["access_token"] as string;
					_auth_refresh_token = dict["refresh_token"] as string;

					UnityEngine.Debug
							   .Log("got token : "+!string.IsNullOrEmpty(_auth_token)
					 				+"\t\t got refresh token : "+!string.IsNullOrEmpty(_auth_refresh_token));

					UnityEngine.PlayerPrefs
							   .SetString(BOX_AUTH_TOKEN_KEY,
							   			  _auth_token);
					UnityEngine.PlayerPrefs
							   .SetString(BOX_AUTH_TOKEN_REFRESH_KEY,
							   			  _auth_refresh_token);

					UnityEngine.Debug
							   .Log("refreshAuthCode response received, length: "+responseString.Length);
					return true;
				}catch(WebException ex){
					UnityEngine.Debug
							   .LogError(ex.Message);
					UnityEngine.Debug
							   .LogError(ex.Response != null ? ex.Response.ToString() : "no response");
					// With the refresh token removed, later calls return false without a request
					// until a new code exchange stores one.
					UnityEngine.PlayerPrefs
							   .DeleteKey(BOX_AUTH_TOKEN_REFRESH_KEY);
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Reading this may make a network call. If the field is null or empty and a stored code
	/// exists, the getter exchanges that code synchronously before returning the field, which may
	/// still be empty if the exchange failed.
	/// </summary>
	public string auth_token{
		get{
			UnityEngine.Debug
					   .Log("auth_token:get, current value set: "+!string.IsNullOrEmpty(_auth_token));
			if(_auth_token == null || _auth_token.Length < 1){
				if(UnityEngine.PlayerPrefs
							  .HasKey(BOX_AUTH_CODE_KEY)){
					_getAuthToken(UnityEngine.PlayerPrefs.GetString(BOX_AUTH_CODE_KEY));
					UnityEngine.PlayerPrefs
							   .DeleteKey(BOX_AUTH_CODE_KEY);
				}
			}
			UnityEngine.Debug
					   .Log("auth_token:get, return value set: "+!string.IsNullOrEmpty(_auth_token));
			return _auth_token;
		}
	}

	/// <summary>
	/// Reads auth_token, so this check can trigger the stored-code exchange described on that
	/// getter.
	/// </summary>
	public bool isLoggedIn{
		get{ return auth_token != null && auth_token.Length > 0; }
	}

	/// <summary>
	/// Only the access token is cleared. The stored refresh token is kept, so refreshAuthCode can
	/// still obtain new tokens.
	/// </summary>
	public void logOut(){
		_auth_token = null;
		UnityEngine.PlayerPrefs
				   .DeleteKey(BOX_AUTH_TOKEN_KEY);
	}
	#endregion

	#region folder / file access
	/// <summary>
	/// Cache hits are returned, with their parent id and name, before the login check. On a miss,
	/// null is returned only when not logged in. A failed request returns an empty map and caches
	/// nothing, so the next call retries.
	/// </summary>
	public Dictionary<string,long> getBoxFolderContent(long folderID, out long parentFolderID, out string parentFolderName){
		parentFolderID = 0;
		parentFolderName = "./";
		if(_cachedFolders.ContainsKey(folderID)){
			DirectoryInfo dirInfo = _cachedFolders[folderID];
			parentFolderID = dirInfo.parent_index;
			parentFolderName = dirInfo.parent_path;
			return dirInfo.contents;
		}

		Dictionary<string,long> files = new Dictionary<string, long>();

		UnityEngine.Debug
				   .Log("getFolderContent("+folderID+")");

		if(!isLoggedIn)
			return null;

		IDictionary dict = null;
		using (var wc = new WebClient())
		{
			_addAuthHeader(wc);

			// make the request to get JSON
			try{
				UnityEngine.Debug
						   .Log("getFolderContent("+folderID+") --> sending request");
				var response = wc.DownloadString(string.Format(FOLDER_CONTENT_FORMAT, folderID));
				UnityEngine.Debug
						   .Log("box folder contents response: "+response);
				dict = Json.Deserialize(response) as IDictionary;
			}catch(WebException ex){
				UnityEngine.Debug
						   .LogError(ex.Message);
				UnityEngine.Debug
						   .LogError(ex.Response != null ? ex.Response.ToString() : "no response");
				if(ex.Status == WebExceptionStatus.ProtocolError){
					HttpWebResponse resp = (HttpWebResponse)ex.Response;
					if(resp.StatusCode == HttpStatusCode.Unauthorized){
						// Emptying the token makes isLoggedIn false, so later calls skip the
						// request unless a stored code can be exchanged.
						_auth_token = string.Empty;
					}
				}
			}
		}

		if(dict != null){
			IDictionary parentFolder = dict["parent"] as IDictionary;
			if(parentFolder != null){
				parentFolderID = long.Parse(parentFolder["id"] as string);
				parentFolderName = parentFolder["name"] as string;
			}

			IDictionary content = dict["item_collection"] as IDictionary;
			if(content != null){
				IList entries = content["entries"] as IList;
				if(entries != null){
					for(int i=0; i<entries.Count; ++i){
						IDictionary entry = entries[i] as IDictionary;
						string type = entry["type"] as string;
						string name = entry["name"] as string;
						long id = long.Parse(entry["id"] as string);
						// Folders get a leading slash so they can be told apart from files with
						// the same name.
						if(type == "folder"){
							name = "/"+name;
						}
						string nextName = name;
						int count = 1;
						// Duplicate names get a counter suffix. For three entries named a.txt, the
						// keys become a.txt, a.txt(1) and a.txt(2), because each clash tries the
						// next count.
						while(files.ContainsKey(nextName)){
							nextName = name + string
											.Format("({0})", count++);
						}
						files.Add(nextName, id);
					}
				}
			}

			DirectoryInfo newDir = new DirectoryInfo();
			newDir.parent_index = parentFolderID;
			newDir.parent_path = parentFolderName;
			newDir.contents = files;
			_cachedFolders.Add(folderID, newDir);
		}

		return files;
	}

	/// <summary>
	/// Returns the response body as a string, or an empty string on any WebException. A 401 also
	/// empties the token.
	/// </summary>
	public string getFileContents(long fileID){
		using (var wc = new WebClient())
		{
			_addAuthHeader(wc);

			// make the request to get JSON
			try{
				UnityEngine.Debug
						   .Log("getFilecontents("+fileID+") --> sending request");
				var response = wc.DownloadString(string.Format(FILE_CONTENT_FORMAT, fileID));
				UnityEngine.Debug
						   .Log("box file contents response: "+response);
				return response;
			}catch(WebException ex){
				UnityEngine.Debug
						   .LogError(ex.Message);
				UnityEngine.Debug
						   .LogError(ex.Response != null ? ex.Response.ToString() : "no response");
				if(ex.Status == WebExceptionStatus.ProtocolError){
					HttpWebResponse resp = (HttpWebResponse)ex.Response;
					if(resp.StatusCode == HttpStatusCode.Unauthorized){
						_auth_token = string.Empty;
					}
				}
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// Creates a new file under containingFolderID, which is sent as the parent_id form field. The
	/// opened file stream is disposed by HttpUploadHelper.Upload, and any exception it throws
	/// reaches the caller. The result is the HTTP status description.
	/// </summary>
	public string uploadFile(string filepath, string filename, long containingFolderID = 0){
		UploadFile[] uploadFiles = new UploadFile[]{
			new UploadFile(System.IO.File
								   .OpenRead(filepath), "filename", filename, "application/octet-stream")
		};

		var data = new NameValueCollection();
		data["parent_id"] = containingFolderID.ToString();

		var req = WebRequest.Create(FILE_UPLOAD_FORMAT) as HttpWebRequest;
		req.Headers.Add("Authorization", string.Format("Bearer {0}", auth_token));

		using (var responseData = UploadHelper.HttpUploadHelper.Upload(req, uploadFiles, data))
		{
			UnityEngine.Debug
					   .Log("uploadFile("+filepath+","+filename+") response:"+responseData.StatusDescription);

			return responseData.StatusDescription;
		}
	}

	/// <summary>
	/// Sends new content for the existing file fileID. No form fields are sent; filename only
	/// appears in the part's Content-Disposition header.
	/// </summary>
	public string updateFile(string filepath, string filename, long fileID = 0){
		UploadFile[] uploadFiles = new UploadFile[]{
			new UploadFile(System.IO.File
								   .OpenRead(filepath), "filename", filename, "application/octet-stream")
		};

		var data = new NameValueCollection();

		var req = WebRequest.Create(string.Format(FILE_UPDATE_FORMAT, fileID)) as HttpWebRequest;
		req.Headers.Add("Authorization", string.Format("Bearer {0}", auth_token));

		using (var responseData = UploadHelper.HttpUploadHelper.Upload(req, uploadFiles, data))
		{
			UnityEngine.Debug
					   .Log("updateFile("+filepath+","+filename+") response:"+responseData.StatusDescription);

			return responseData.StatusDescription;
		}
	}

	public void clearFolderCache(){
		_cachedFolders.Clear();
	}

	public void clearFolderCacheForFolder(long id){
		if(_cachedFolders.ContainsKey(id))
			_cachedFolders.Remove(id);
	}
	#endregion

	#region private helpers
	// The setting box-server-url, when set, takes the place of the cloud hosts; the path stays.
	private static string _url(string url){
		string server = Settings.GetString("box-server-url", "");
		return server == "" ? url : server + url.Substring(url.IndexOf('/', 8));
	}

	/// <summary>
	/// Posts an authorization_code grant using the stored client credentials. On success both
	/// tokens go into the fields and PlayerPrefs. A WebException is only logged, which leaves the
	/// fields unchanged.
	/// </summary>
	private void _getAuthToken(string code){
		using (var wb = new WebClient())
		{
			// make the request to get JSON
			try{
				var data = new NameValueCollection();
				data.Add("grant_type", "authorization_code");
				data.Add("code", code);
				data.Add("client_id", _clientID);
				data.Add("client_secret", _clientSECRET);
				var response = wb.UploadValues(GET_TOKEN_URL, "POST", data);
				var responseString = Encoding.UTF8.GetString(response);

				IDictionary dict = Json.Deserialize(responseString) as IDictionary;

				UnityEngine.Debug
						   .Log("dict: "+dict);
				_auth_token = dict["access_token"] as string;
				_auth_refresh_token = dict["refresh_token"] as string;

				UnityEngine.Debug
						   .Log("got token : "+!string.IsNullOrEmpty(_auth_token)
				 				+"\t\t got refresh token : "+!string.IsNullOrEmpty(_auth_refresh_token));

				UnityEngine.PlayerPrefs
						   .SetString(BOX_AUTH_TOKEN_KEY,
						   			  _auth_token);
				UnityEngine.PlayerPrefs
						   .SetString(BOX_AUTH_TOKEN_REFRESH_KEY,
						   			  _auth_refresh_token);

				UnityEngine.Debug
						   .Log("_getAuthToken response received, length: "+responseString.Length);
			}catch(WebException ex){
				UnityEngine.Debug
						   .LogError(ex.Message);
			}
		}
	}

	/// <summary>
	/// Adds the Bearer header only when the client lacks an Authorization header, so a client is
	/// never given two. The token comes from the auth_token getter, which may exchange a stored
	/// code first.
	/// </summary>
	private void _addAuthHeader(WebClient c){
		string[] keys = c.Headers.AllKeys;
		var found = false;
		foreach(var key in keys){
			if(key == "Authorization"){
				found = true;
				break;
			}
		}

		if(!found){
			UnityEngine.Debug
					   .Log("added client header.");
			c.Headers.Add("Authorization", string.Format("Bearer {0}", auth_token));
		}

		UnityEngine.Debug
				   .Log("WebClient headers:");
		UnityEngine.Debug
				   .Log(string.Join(", ", c.Headers.AllKeys));
	}
	#endregion
}

/*
 * Wraps a platform Facebook layer in a callback-based front end. Each public method checks
 * connectionState and, for some operations, a busy flag, stores the caller's delegate in a single
 * handler field, and calls an abstract underscore method that a subclass implements. Replies come
 * back as strings to the protected _XxxHandler methods, which split off an integer result code
 * before "::", parse any JSON remainder with LitJson, clear the busy flag and invoke the stored
 * delegate. A successful login, reported through _LogInHandler, must come first; until then
 * requests answer IsNotConnected at once. Graph requests instead carry an incrementing index in
 * their user data, so several can be pending together.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using System.ComponentModel;
using System.Reflection;


/// <summary>
/// A subclass implements every abstract underscore method and passes each platform reply string, in
/// "code::payload" form, to the matching protected handler below.
/// </summary>
public abstract class FacebookSELLARIA : MonoBehaviour
{
  /// <summary>
  /// Different types of Facebook login.
  /// </summary>
  public enum LoginResult {Success, RequestAlreadyInProgress, AlreadyConnected, Fail, TimeOut}
  /// <summary>
  /// The handlers cast the integer the platform sends straight into this enum (LoginResult is used
  /// the same way), so members map by position and reordering them changes what a reply means.
  /// </summary>
  public enum RequestResult {Success, RequestAlreadyInProgress, IsNotConnected, Fail, TimeOut, ParseError}
  public enum PermissionType {Read, Write}
  
  /// <summary>
  /// LogIn and AskPermissions send each member's ToString() to the platform, so the member spelling
  /// is the permission string on the wire.
  /// </summary>
  public enum Permissions
  {
    user_about_me, user_activities, user_birthday, user_notes, user_checkins, user_education_history, 
    user_events, user_groups, user_hometown, user_interests, user_likes, user_location, user_online_presence, user_photos,
    user_photo_video_tags, user_relationships, user_relationship_details, user_religion_politics, user_status, user_videos,
    user_website, user_work_history, friends_about_me, friends_activities, friends_birthday, friends_checkins,
    friends_education_history, friends_events, friends_groups, friends_hometown, friends_interests, friends_likes, friends_location,
    friends_notes, friends_online_presence, friends_photos, friends_photo_video_tags, friends_relationships, friends_relationship_details,
    friends_religion_politics, friends_status, friends_videos, friends_website, friends_work_history, ads_management, create_event,
    create_note, email, export_stream, manage_friendlists, manage_groups, manage_pages, offline_access, publish_actions, photo_upload,
    publish_checkins, publish_stream, read_friendlists, read_insights, read_mailbox, read_stream, rsvp_event,
    share_item, status_update, xmpp_login, read_requests, sms, video_upload
  }
  
  /// <summary>
  /// GetDescription reads these Description values, so the lowercase text rather than the member
  /// name goes out as the "type" parameter.
  /// </summary>
  public enum PictureSize
  {
    [Description("square")]
    Square,
    [Description("small")]
    Small,
    [Description("normal")]
    Normal,
    [Description("large")]
    Large
  }
    #region consts
    /// <summary>
    /// Separates the request index from the caller's user data in GraphRequest, and
    /// _GetGraphRequestHandler splits on it. If user data itself contains "**", only the text
    /// before its first "**" comes back to the caller.
    /// </summary>
    protected const string kGraphRequestUserDataSeparator = "**";
    /// <summary>
    /// GetPicture appends this after each user id in its user data, and ExtractPictureFromResponse
    /// splits on it to recover the id and the JSON.
    /// </summary>
    protected const string kUserDataSeparator = "||";

    // Request dictionnary properties
    protected const string kRequestPropertiesMessage = "message";
    /// <summary>
    /// Filled by the private SendRequestTo with friend ids joined by commas.
    /// </summary>
    protected const string kRequestPropertiesTo = "to";
    /// <summary>
    /// Used both as an outgoing request key and to read the "data" node of JSON replies in the
    /// Extract methods.
    /// </summary>
    protected const string kRequestPropertiesData = "data";
    protected const string kRequestPropertiesTitle = "title";

    // Graph Request dictionnary properties
    protected const string kGraphPropertiesRedirect = "redirect";
    /// <summary>
    /// These three keys and redirect are only used by the GetPicture overloads.
    /// </summary>
    protected const string kGraphPropertiesType = "type";
    protected const string kGraphPropertiesWidth = "width";
    protected const string kGraphPropertiesHeight = "height";

    #endregion consts

  /// <summary>
  /// Read only when Instance first creates the singleton, so setting it afterwards does not change
  /// which subclass is used.
  /// </summary>
  public static bool ForceUseEditor = false;
  
  // Batching limitation -> refer to facebook api
  protected const int kBatchRequestMaximumAmount = 25;

  #region delegates
  /// <summary>
  /// Each delegate receives a RequestResult or LoginResult. Its payload is null or empty unless the
  /// result is Success, or ParseError in some handlers.
  /// </summary>
  public delegate void DelegateLogInResult(LoginResult result);
  public delegate void DelegateResult(RequestResult result);
  public delegate void DelegateMyInfoResult(RequestResult result, UserInfo userInfo);
  public delegate void DelegateUserInfoResult(RequestResult result, List<UserInfo> userInfos);
  public delegate void DelegateMessagesResult(RequestResult result, List<Message> messages);
  public delegate void DelegatePictureResult(RequestResult result, UserPictureData pictureData);
  public delegate void DelegateGraphResult(RequestResult result, string jsonData);
  #endregion delegates
  
  #region defaultdelegates
  /// <summary>
  /// No-op defaults let the handlers invoke these fields without null checks, even if a reply
  /// arrives before any public call has stored a callback.
  /// </summary>
  protected DelegateLogInResult LogInHandler = delegate(LoginResult _){};
  protected DelegateResult AskPermissionsHandler = delegate(RequestResult _) {};
  protected DelegateMyInfoResult GetMyInfoHandler = delegate(RequestResult _, UserInfo __) {};
  protected DelegateResult SendRequestHandler = delegate(RequestResult _) {};
  protected DelegateUserInfoResult GetFriendsHandler = delegate(RequestResult _, List<UserInfo> __) {};
  protected DelegateMessagesResult GetMessageHandler = delegate(RequestResult _, List<Message> __) {};
  protected DelegateResult RemoveMessageHandler = delegate(RequestResult _) {};
  protected DelegateResult PostScoreHandler = delegate(RequestResult _) {};
  protected DelegateMyInfoResult GetScoreHandler = delegate(RequestResult _, UserInfo __) {};
  protected DelegatePictureResult GetPictureHandler = delegate(RequestResult _, UserPictureData __) {};
	#endregion defaultdelegates

  /// <summary>
  /// Holds one callback per outstanding graph request, keyed by the index embedded in its user
  /// data. GraphRequest adds an entry and _GetGraphRequestHandler removes it after invoking it.
  /// </summary>
  protected Dictionary<int, DelegateGraphResult> pendingGraphRequest = new Dictionary<int, DelegateGraphResult>();
	
  /// <summary>
  /// LogIn moves NotConnected to Connecting, _LogInHandler moves it to Connected or back to
  /// NotConnected, and LogOut returns it to NotConnected.
  /// </summary>
  protected enum ConnectionState {NotConnected, Connecting, Connected};
	
	/// <summary>
	/// Every public request method branches on this field before doing anything else.
	/// </summary>
	protected ConnectionState connectionState = ConnectionState.NotConnected;

  /// <summary>
  /// Each busy flag is set when its public method dispatches and cleared at the start of the
  /// matching handler. While it is set, another call gets RequestAlreadyInProgress instead of
  /// replacing the stored callback.
  /// </summary>
  protected bool getFriendsRequested = false;
  protected bool getMessagesRequested = false;
  
  protected bool sendRequestRequested = false;
  
  protected bool postScoreRequested = false;
  
  protected bool getMyInfoRequested = false;
  
  // The index of the request - used to map the result back to the delegate in the protocol
  protected int requestIndex = 0;
	
	
	/// <summary>
	/// Lazily created by Instance and shared process-wide.
	/// </summary>
	private static FacebookSELLARIA instance;
  /// <summary>
  /// Static and created once by the first Awake with the runtime subclass name. Static helpers such
  /// as GetMessageString use it, so they depend on some instance having woken first.
  /// </summary>
  private static Notify notify = null;
  
  /// <summary>
  /// Replaced only when _GetMyInfoHandler parses a successful reply.
  /// </summary>
  protected UserInfo me;
	
	/// <summary>
	/// Set to the login reply payload on success and refreshed from GetAccessToken after
	/// permissions are granted.
	/// </summary>
	protected string sessionToken;

  public bool IsConnected { get { return connectionState == ConnectionState.Connected; } }
  public bool IsConnecting { get { return connectionState == ConnectionState.Connecting; } }
  
  public string SessionToken { get { return sessionToken; } }
  public UserInfo Me { get { return me; } }
  
  /// <summary>
  /// Forwards to the subclass and does not consult connectionState.
  /// </summary>
  public bool IsTokenValid()
  {
    return _IsTokenValid ();
  }
  
  protected abstract bool _IsTokenValid();
  
	/// <summary>
	/// Subclasses that override Awake should call this base version, or notify may stay null for
	/// the static helpers and handlers.
	/// </summary>
	protected virtual void Awake()
  {
    if (notify == null)
    {
      notify = new Notify(GetType().Name);
    }
  }
  
  
  
  #region login
	
	/// <summary>
	/// Logs in with no extra permissions and read type.
	/// </summary>
	public void LogIn(DelegateLogInResult callback = null)
  {
		LogIn(new Permissions[] {}, PermissionType.Read, callback);
	}
	
	/// <summary>
	/// The callback is stored only in the NotConnected case. In the other two states it is answered
	/// immediately and nothing is sent.
	/// </summary>
	public void LogIn(Permissions[] permissions, PermissionType permissionsType, DelegateLogInResult callback = null)
  {
    if (callback == null)
    {
      callback = delegate(LoginResult result){};
    }
		
		switch (connectionState)
    {
			case ConnectionState.NotConnected:
				LogInHandler = callback;
				connectionState = ConnectionState.Connecting;
        // Permission members are turned into their names, e.g. email becomes "email".
        string[] permissionsString = new string[permissions.Length];
        for (int i = 0; i < permissions.Length; i++)
        {
          permissionsString[i] = permissions[i].ToString();
        }
        // The state is already Connecting when this runs, so a subclass that replies synchronously
        // through _LogInHandler still ends in the right state.
        _LogIn(permissionsString, permissionsType);
				break;
			case ConnectionState.Connecting:
				callback(LoginResult.RequestAlreadyInProgress);
				break;
			case ConnectionState.Connected:
				callback(LoginResult.AlreadyConnected);
				break;
		}
	}
  
  protected abstract void _LogIn(string[] permissions, PermissionType permissionType);
	
	/// <summary>
	/// Answers synchronously, unlike the other requests. It returns Success for both Connecting and
	/// Connected, and IsNotConnected otherwise.
	/// </summary>
	public RequestResult LogOut()
  {
		RequestResult result = RequestResult.IsNotConnected;
		switch (connectionState)
    {
			case ConnectionState.Connecting:
			case ConnectionState.Connected:
				// The state is reset before _LogOut runs, so any request made from inside the
				// subclass's logout path already sees NotConnected.
				connectionState = ConnectionState.NotConnected;
				result = RequestResult.Success;
				_LogOut();
				break;
			case ConnectionState.NotConnected:
				result = RequestResult.IsNotConnected;
				break;
		}
		return result;
	}
  
  protected abstract void _LogOut();
  #endregion login

  
  #region needRights
  /// <summary>
  /// Has no busy flag, so a second call while one is pending replaces AskPermissionsHandler, and
  /// only the newest callback receives the reply.
  /// </summary>
  public void AskPermissions(Permissions[] permissions, PermissionType permissionType, DelegateResult callback = null)
  {
    if (callback == null)
    {
      callback = delegate(RequestResult result){};
    }
    
		switch (connectionState)
    {
      case ConnectionState.Connected:
        string[] permissionsString = new string[permissions.Length];
        for (int i = 0; i < permissions.Length; i++)
        {
          permissionsString[i] = permissions[i].ToString();
        }
        AskPermissionsHandler = callback;
        _AskPermissions(permissionsString, permissionType);
        break;
      case ConnectionState.NotConnected:
      case ConnectionState.Connecting:
        callback(RequestResult.IsNotConnected);
        break;
    }
  }
  
  protected abstract void _AskPermissions(string[] permissions, PermissionType permissionType);
  #endregion needRights



  #region myInfo

  /// <summary>
  /// Guarded by getMyInfoRequested. On success the handler also caches the result in Me.
  /// </summary>
  public void GetMyInfo(DelegateMyInfoResult callback = null)
  {
    if (callback == null)
    {
      callback = delegate(RequestResult result, UserInfo usersInfos){};
    }
    
		switch (connectionState)
    {
      case ConnectionState.Connected:
        if (getMyInfoRequested == true)
        {
          callback(RequestResult.RequestAlreadyInProgress, null);
        }
        else
        {
          GetMyInfoHandler = callback;
          getMyInfoRequested = true;
          _GetMyInfo();
        }
        break;
      case ConnectionState.NotConnected:
      case ConnectionState.Connecting:
        callback(RequestResult.IsNotConnected, null);
        break;
    }
  }
  
  protected abstract void _GetMyInfo();
  #endregion myInfo
  

  #region send

  /// <summary>
  /// The public SendRequest overloads only differ in which of message, data and title they put into
  /// the dictionary before the shared protected overload.
  /// </summary>
  public void SendRequest(string message, DelegateResult callback = null)
  {
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add(kRequestPropertiesMessage, message);
    SendRequest(parameters, callback);
  }

  public void SendRequest(string message, string data, DelegateResult callback = null)
  {
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add(kRequestPropertiesMessage, message);
    parameters.Add(kRequestPropertiesData, data);
    SendRequest(parameters, callback);
  }

  public void SendRequest(string message, string data, string title, DelegateResult callback = null)
  {
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add(kRequestPropertiesMessage, message);
    parameters.Add(kRequestPropertiesData, data);
    parameters.Add(kRequestPropertiesTitle, title);
    SendRequest(parameters, callback);
  }

  /// <summary>
  /// Shared path for every SendRequest and SendRequestTo overload. Parameters reach the subclass as
  /// a flat key/value array.
  /// </summary>
  protected void SendRequest(Dictionary<string, string> parameters, DelegateResult callback = null)
  {
    if(callback == null)
    {
      callback = delegate(RequestResult result){};
    }
    
		switch (connectionState)
    {
      case ConnectionState.Connected:
        if (sendRequestRequested == true)
        {
          callback(RequestResult.RequestAlreadyInProgress);
        }
        else
        {
          SendRequestHandler = callback;
          // BuildArrayFromDictionary flattens the parameters, e.g. {message:"hi", to:"1,2"}
          // becomes ["message","hi","to","1,2"].
          _SendRequest(BuildArrayFromDictionary(parameters));
        }
        break;
      case ConnectionState.NotConnected:
      case ConnectionState.Connecting:
        callback(RequestResult.IsNotConnected);
        break;
    }
  }
  
  protected abstract void _SendRequest(string[] additionnalParameters);
  
  /// <summary>
  /// The single-friend overloads wrap the id in a one-element array and fall through to the array
  /// overloads.
  /// </summary>
  public void SendRequestTo(string friendId, string message, DelegateResult callback = null)
  {
    SendRequestTo(new string[] { friendId }, message, callback);
  }

  public void SendRequestTo(string friendId, string message, string data, DelegateResult callback = null)
  {
    SendRequestTo(new string[] { friendId }, message, data, callback);
  }

  public void SendRequestTo(string friendId, string message, string data, string title, DelegateResult callback = null)
  {
    SendRequestTo(new string[] { friendId }, message, data, title, callback);
  }

  public void SendRequestTo(string[] friendsIds, string message, DelegateResult callback = null)
  {
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add(kRequestPropertiesMessage, message);
    SendRequestTo(friendsIds, parameters, callback);
  }

  public void SendRequestTo(string[] friendsIds, string message, string data, DelegateResult callback = null)
  {
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add(kRequestPropertiesMessage, message);
    parameters.Add(kRequestPropertiesData, data);
    SendRequestTo(friendsIds, parameters, callback);
  }

  public void SendRequestTo(string[] friendsIds, string message, string data, string title, DelegateResult callback = null)
  {
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add(kRequestPropertiesMessage, message);
    parameters.Add(kRequestPropertiesData, data);
    parameters.Add(kRequestPropertiesTitle, title);
    SendRequestTo(friendsIds, parameters, callback);
  }

  /// <summary>
  /// Adds the recipients under "to", e.g. {"11","22"} becomes "11,22". An empty array gives an
  /// empty string.
  /// </summary>
  private void SendRequestTo(string[] friendsIds, Dictionary<string, string> parameters, DelegateResult callback = null)
  {
    parameters.Add(kRequestPropertiesTo, String.Join(",", friendsIds));
    SendRequest(parameters, callback);
  }

  #endregion send
  

  #region getFriends

  /// <summary>
  /// Guarded by getFriendsRequested. The callback gets an empty list, not null, on a failed or
  /// unparsable reply, but null when rejected up front.
  /// </summary>
  public void GetFriends(DelegateUserInfoResult callback = null)
  {
    if (callback == null)
    {
      callback = delegate(RequestResult result, List<UserInfo> friendsInfos){};
    }
    
		switch (connectionState)
    {
      case ConnectionState.Connected:
        if (getFriendsRequested == true)
        {
          callback(RequestResult.RequestAlreadyInProgress, null);
        }
        else
        {
          getFriendsRequested = true;
          GetFriendsHandler = callback;
          _GetFriends();
        }
        break;
      case ConnectionState.NotConnected:
      case ConnectionState.Connecting:
        callback(RequestResult.IsNotConnected, null);
        break;
    }
  }
  
  protected abstract void _GetFriends();
  #endregion getFriends
  
  #region getMessages
  /// <summary>
  /// Guarded by getMessagesRequested, and follows the same list and null conventions as GetFriends.
  /// </summary>
  public void GetMessages(DelegateMessagesResult callback = null)
  {
    if (callback == null)
    {
      callback = delegate(RequestResult result, List<Message> messages){};
    }
    
		switch (connectionState)
    {
      case ConnectionState.Connected:
        if (getMessagesRequested == true)
        {
          callback(RequestResult.RequestAlreadyInProgress, null);
        }
        else
        {
          getMessagesRequested = true;
          GetMessageHandler = callback;
          _GetMessages();
        }
        break;
      case ConnectionState.NotConnected:
      case ConnectionState.Connecting:
        callback(RequestResult.IsNotConnected, null);
        break;
    }
  }
  
  protected abstract void _GetMessages();
  #endregion getMessages
  
  #region removeMessages
  /// <summary>
  /// Has no busy flag, so overlapping calls share whichever callback was stored last.
  /// </summary>
  public void RemoveMessage(string messageId, DelegateResult callback = null)
  {
    if (callback == null)
    {
      callback = delegate(RequestResult _){};
    }
    
		switch (connectionState)
    {
      case ConnectionState.Connected:
        RemoveMessageHandler = callback;
        _RemoveMessage(messageId);
        break;
      case ConnectionState.NotConnected:
      case ConnectionState.Connecting:
        callback(RequestResult.IsNotConnected);
        break;
    }
  }
  
  protected abstract void _RemoveMessage(string messageId);
  #endregion removeMessages
  
  #region score
  /// <summary>
  /// Stores the callback unconditionally, so a second call before the reply replaces the first
  /// callback.
  /// </summary>
  public void PostScore(int value, DelegateResult callback = null)
  {
    if (callback == null)
    {
      callback = delegate(RequestResult _){};
    }
    
		switch (connectionState)
    {
      case ConnectionState.Connected:
        postScoreRequested = true;
        PostScoreHandler = callback;
        _PostScore(value);
        break;
      case ConnectionState.NotConnected:
      case ConnectionState.Connecting:
        callback(RequestResult.IsNotConnected);
        break;
    }
  }
  
  protected abstract void _PostScore(int value);

  /// <summary>
  /// A single id becomes a one-element batch.
  /// </summary>
  public void GetScore(string userId, DelegateMyInfoResult callback = null)
  {
    GetScore(new string[] {userId}, callback);
  }

  /// <summary>
  /// Ids are sent in slices of at most kBatchRequestMaximumAmount. For example, 60 ids become
  /// _GetScore calls of 25, 25 and 10. Every reply goes to the one stored GetScoreHandler. With an
  /// empty array the loop never runs and the callback is never invoked.
  /// </summary>
  public void GetScore(string[] usersIds, DelegateMyInfoResult callback = null)
  {
    if (callback == null)
    {
      callback = delegate(RequestResult _, UserInfo userInfo){};
    }
    
    switch (connectionState)
    {
      case ConnectionState.Connected:
        GetScoreHandler = callback;
        int count = 0;
        while(count < usersIds.Length)
        {
          int remains = usersIds.Length - count;
          // This is the smaller of the remaining count and the batch limit, e.g. 10 remaining
          // gives 10, and 40 gives 25.
          int batchSize = remains <= kBatchRequestMaximumAmount ? remains : kBatchRequestMaximumAmount;
          string[] usersIdsSlice = new string[batchSize];
          for(int i = 0; i < batchSize; i++)
          {
            usersIdsSlice[i] = usersIds[count + i];
          }
          _GetScore(usersIdsSlice);
          count += batchSize;
        }
        break;
      case ConnectionState.NotConnected:
      case ConnectionState.Connecting:
        callback(RequestResult.IsNotConnected, null);
        break;
    }
  }

  protected abstract void _GetScore(string[] usersId);

  #endregion score
  
  #region getpicture

  /// <summary>
  /// The overloads build a parameter dictionary holding either a named size type or an explicit
  /// width and height, or nothing. The private overload then adds redirect and sends the batches.
  /// </summary>
  public void GetPicture(string userId, DelegatePictureResult callback = null)
  {
    GetPicture(new string[] { userId }, callback);
  }

  public void GetPicture(string userId, PictureSize size, DelegatePictureResult callback = null)
  {
    string[] usersIds = new string[] { userId };
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    // e.g. PictureSize.Large is sent as type=large.
    parameters.Add(kGraphPropertiesType, FacebookSELLARIA.GetDescription(size));
    GetPicture(usersIds, parameters, callback);
  }

  public void GetPicture(string userId, int width, int height, DelegatePictureResult callback = null)
  {
    string[] usersIds = new string[] { userId };
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    // Width and height are sent as decimal strings, e.g. 128 becomes "128".
    parameters.Add(kGraphPropertiesWidth, width.ToString());
    parameters.Add(kGraphPropertiesHeight, height.ToString());
    GetPicture(usersIds, parameters, callback);
  }

  public void GetPicture(string[] usersIds, DelegatePictureResult callback = null)
  {
    GetPicture(usersIds, new Dictionary<string, string>(), callback);
  }

  public void GetPicture(string[] usersIds, PictureSize size, DelegatePictureResult callback = null)
  {
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add(kGraphPropertiesType, FacebookSELLARIA.GetDescription(size));
    GetPicture(usersIds, parameters, callback);
  }

  public void GetPicture(string[] usersIds, int width, int height, DelegatePictureResult callback = null)
  {
    Dictionary<string, string> parameters = new Dictionary<string, string>();
    parameters.Add(kGraphPropertiesWidth, width.ToString());
    parameters.Add(kGraphPropertiesHeight, height.ToString());
    GetPicture(usersIds, parameters, callback);
  }

  /// <summary>
  /// Each call receives a fresh dictionary from its public overload, so adding redirect here cannot
  /// collide with an existing key.
  /// </summary>
  private void GetPicture(string[] usersIds, Dictionary<string, string> parameters, DelegatePictureResult callback = null)
  {
    if (callback == null)
    {
      callback = delegate (RequestResult _, UserPictureData pictureData) { };
    }

    switch (connectionState)
    {
      case ConnectionState.Connected:
        GetPictureHandler = callback;
        // With redirect=false the Graph API returns JSON containing the picture URL, which
        // ExtractPictureFromResponse reads from data.url.
        parameters.Add(kGraphPropertiesRedirect, "false");
        // Serialized once and shared by every batch, since only the id list varies between
        // batches.
        string[] serializedParameters = BuildArrayFromDictionary(parameters);
        int count = 0;
        while (count < usersIds.Length)
        {
          int remains = usersIds.Length - count;
          int batchSize = remains <= kBatchRequestMaximumAmount ? remains : kBatchRequestMaximumAmount;
          string[] userDatas = new string[batchSize];
          string[] usersIdsSubset = new string[batchSize];
          for (int i = 0; i < batchSize; i++)
          {
            // Per-user data such as "42||" lets each reply be matched back to its user id.
            userDatas[i] = usersIds[count + i] + kUserDataSeparator;
            usersIdsSubset[i] = usersIds[count + i];
          }
          _GetPicture(usersIdsSubset, serializedParameters, userDatas);
          count += batchSize;
        }
        break;
      case ConnectionState.NotConnected:
      case ConnectionState.Connecting:
        callback(RequestResult.IsNotConnected, null);
        break;
    }
  }

  protected abstract void _GetPicture(string[] usersIds, string[] parameters, string[] userDatas);

  #endregion getpicture

  #region graphRequest

  /// <summary>
  /// These overloads pass null parameters, which BuildArrayFromDictionary turns into an empty
  /// array.
  /// </summary>
  public void GraphRequest(string graphPath, string httpMethod, DelegateGraphResult callback = null)
  {
    GraphRequest(graphPath, null, httpMethod, null, callback);
  }

  public void GraphRequest(string graphPath, string httpMethod, string userData, DelegateGraphResult callback = null)
  {
    GraphRequest(graphPath, null, httpMethod, userData, callback);
  }

  /// <summary>
  /// The callback is answered with IsNotConnected and an empty string when not connected. Otherwise
  /// it is kept until the reply carrying its index arrives.
  /// </summary>
  public void GraphRequest(string graphPath, Dictionary<string, string> parameters, string httpMethod, 
    string userData, DelegateGraphResult callback = null)
  {
    if (callback == null)
    {
      callback = delegate (RequestResult _, string __) { };
    }

    switch (connectionState)
    {
      case ConnectionState.Connected:
        // The index is incremented before use, so the first request is 1 and -1 never matches a
        // stored entry. For example, index 3 with userData "abc" sends "3**abc", and a null
        // userData sends "3**".
        requestIndex++;
        pendingGraphRequest.Add(requestIndex, callback);
        _GraphRequest(graphPath, BuildArrayFromDictionary(parameters), httpMethod, requestIndex + kGraphRequestUserDataSeparator + (userData ?? string.Empty));
        break;
      case ConnectionState.NotConnected:
      case ConnectionState.Connecting:
        callback(RequestResult.IsNotConnected, string.Empty);
        break;
    }
  }

  protected abstract void _GraphRequest(string graphPath, string[] parameters, string httpMethod, string userData);

  #endregion graphRequest
  
  #region tools
	/// <summary>
	/// Returns an empty array for null. Otherwise it returns key, value, key, value in the
	/// dictionary's enumeration order, so the length is always twice the count.
	/// </summary>
	protected string[] BuildArrayFromDictionary(Dictionary<string, string> parameters)
  {
		if (parameters == null)
		{
			return new string[] {};
		}

    string[] arrayParameters = new string[parameters.Count * 2];
    int j = 0;
    foreach (var item in parameters)
    {
      arrayParameters[j] = item.Key;
      arrayParameters[j + 1] = item.Value;
      j += 2;
    }
    return arrayParameters;
  }
	
  /// <summary>
  /// Get facebook access token. (Ask facebook for proper authorisation)
  /// </summary>
  /// <returns>The access token.</returns>
	public string GetAccessToken()
  {
    // Returns null unless Connected. _AskPermissionsHandler relies on this when caching the
    // session token.
    if (!IsConnected)
    {
      return null;
    }
    
		return _GetAccessToken();
	}
  
  protected abstract string _GetAccessToken();


  /// <summary>
  /// Splits a reply such as "0::abc" into LoginResult.Success and "abc". Any text after a second
  /// "::" is dropped. A reply without "::" or a non-integer code throws, and the handlers do not
  /// catch that.
  /// </summary>
  protected static LoginResult ExtractLoginResultFromResponse(ref string message)
  {
    string[] strAfterSeparator = message.Split(new string[] {"::"}, StringSplitOptions.None);
    LoginResult result = (LoginResult)int.Parse(strAfterSeparator[0]);
    message = strAfterSeparator[1];
    return result;
  }

  /// <summary>
  /// Same "code::payload" split as the login version, but the code is cast to RequestResult, e.g.
  /// "5::..." gives ParseError.
  /// </summary>
  protected static RequestResult ExtractRequestResultFromResponse(ref string message)
  {
    string[] strAfterSeparator = message.Split(new string[] {"::"}, StringSplitOptions.None);
    RequestResult result =  (RequestResult)int.Parse(strAfterSeparator[0]);
    message = strAfterSeparator[1];
    return result;
  }
  
  /// <summary>
  /// id and name must be present, and a missing key or wrong type throws to the caller's catch. Any
  /// failure reading score is swallowed and leaves points at 0.
  /// </summary>
  protected static UserInfo ExtractUserInfoFromResponse(JsonData data)
  {
    string id = (string)data["id"];
    string name = (string)data["name"];
    int score = 0;
    try
    {
      score = (int)data["score"];
    }
    catch
    {}
    return new UserInfo(id, name, score);
  }

  protected static UserInfo ExtractUserInfoFromResponse(string message)
  {
    JsonData data = JsonMapper.ToObject(message);
    return ExtractUserInfoFromResponse(data);
  }

  /// <summary>
  /// Expects "userId||json", e.g. "42||{\"data\":{\"url\":...}}", which yields id "42" and that
  /// url. A missing separator or url throws.
  /// </summary>
  protected static UserPictureData ExtractPictureFromResponse(string message)
  {
    string[] strBeforeAfterSeparator = message.Split(new string[] { kUserDataSeparator }, StringSplitOptions.None);
    string userId = strBeforeAfterSeparator[0];
    string jsonString = strBeforeAfterSeparator[1];
    JsonData data = JsonMapper.ToObject(jsonString);
    string path = (string)data[kRequestPropertiesData]["url"];
    return new UserPictureData(userId, path);
  }

  /// <summary>
  /// Reads the first entry of the "data" array and returns null when that array is empty.
  /// </summary>
  protected static UserInfo ExtractScoreFromResponse(string message)
  {
    UserInfo result = null;
    JsonData data = JsonMapper.ToObject(message);
    JsonData users = data[kRequestPropertiesData];
    if (users.Count > 0)
    {
      result = ExtractUserInfoFromResponse(users[0]);
    }
    return result;
  }

  /// <summary>
  /// Each entry needs message, from.name, from.id, id and created_time, and any missing one throws
  /// out of the whole parse. Only the per-message data field is optional and stays null when
  /// absent.
  /// </summary>
  public static List<Message> ExtractMessagesFromResponse(string message)
  {
    List<Message> messages = new List<Message>();
    JsonData messagesData = JsonMapper.ToObject(message);
    JsonData data = messagesData[kRequestPropertiesData];
    int count = data.Count;
    for (int i = 0; i < count; ++i)
    {
      string jsonDataMessage = null;
      string jsonDataFromName = null;
      string jsonDataFromId = null;
      string jsonDataMessageId = null;
      string jsonDataAdditionnalData = null;
      string jsonDataCreatedTime = null;
        jsonDataMessage = (string)data[i][kRequestPropertiesMessage];
        jsonDataFromName = (string)data[i]["from"]["name"];
        jsonDataFromId = (string)data[i]["from"]["id"];
        jsonDataMessageId = (string)data[i]["id"];
        jsonDataCreatedTime = (string)data[i]["created_time"];
      try
      {
        jsonDataAdditionnalData = (string)data[i][kRequestPropertiesData];
      }
      catch
      {}
      messages.Add(new Message(jsonDataMessage, jsonDataFromName, jsonDataFromId, jsonDataMessageId, jsonDataAdditionnalData, jsonDataCreatedTime));
    }
    return messages;
  }

  /// <summary>
  /// Serialized with LitJson's JsonMapper.
  /// </summary>
  public static string SerializeMessages(List<Message> messageList)
  {
    return JsonMapper.ToJson(messageList);
  }
  
  /// <summary>
  /// Every element of the "data" array goes through ExtractUserInfoFromResponse, so one malformed
  /// friend fails the whole list.
  /// </summary>
  protected static List<UserInfo> ExtractFriendsFromResponse(string message)
  {
    List<UserInfo> userInfos = new List<UserInfo>();
    JsonData friendList = JsonMapper.ToObject(message);
    JsonData friends = friendList[kRequestPropertiesData];
    int count = friends.Count;
    for (int i = 0; i < count; ++i)
    {
      userInfos.Add(ExtractUserInfoFromResponse(friends[i]));
    }
    return userInfos;
  }

  /// <summary>
  /// Creates a GameObject named "__Social" on first access and attaches the editor or Android
  /// subclass based on ForceUseEditor. If that object is destroyed, Unity's null comparison makes
  /// the next access create a new one.
  /// </summary>
  public static FacebookSELLARIA Instance
  {
      get
      {
        if (instance == null)
        {
          var go = new GameObject();
          go.name = "__Social";
          if (ForceUseEditor == true)
          {
            instance = go.AddComponent<SELLARIAFacebookForEditor>();
          }
          else
          {
            instance = go.AddComponent<SELLARIAFacebookForAndroid>();
          }
        }
        return instance;
      }
  }

  /// <summary>
  /// Looks up the text for the type through TextManager and replaces every "!$@" in it with the
  /// username. Unhandled types are reported through notify and return an empty string.
  /// </summary>
  public static string GetMessageString(MessageTypes mt, string username)
  {
    switch(mt)
    {
      case MessageTypes.REQUEST_ENERGY:
        string sRequestEnergy = TextManager.Instance.getString(string.Empty, "ASK_CARROT");
        sRequestEnergy = sRequestEnergy.Replace("!$@", username);
        return sRequestEnergy;
      case MessageTypes.REQUEST_TICKET:
        string sRequestTicket = TextManager.Instance.getString(string.Empty, "ASK_APPLE");
        sRequestTicket = sRequestTicket.Replace("!$@", username);
        return sRequestTicket;
      case MessageTypes.SEND_ENERGY:
        string sSendEnergy = TextManager.Instance.getString(string.Empty, "SENT_YOU_CARROT");
        sSendEnergy = sSendEnergy.Replace("!$@", username);
        return sSendEnergy;
      case MessageTypes.SEND_TICKET:
        string sSendTicket = TextManager.Instance.getString(string.Empty, "SENT_YOU_APPLE");
        sSendTicket = sSendTicket.Replace("!$@", username);
        return sSendTicket;
    }
    notify.Warning("Unknown message type = " + mt.ToString());
    return string.Empty;
  }

  /// <summary>
  /// Stores the message type's name as the message data and leaves createdTime null.
  /// </summary>
  public static Message CreateMessage(MessageTypes mt, string uname, string fbid, string id)
  {
    return new Message(GetMessageString(mt, uname), uname, fbid, id, mt.ToString());
  }

  /// <summary>
  /// Returns the member's DescriptionAttribute text when present and falls back to the enum name,
  /// e.g. a member without the attribute returns its own name.
  /// </summary>
  private static string GetDescription(Enum enumerationValue)
  {
    MemberInfo[] memberInfo = enumerationValue.GetType().GetMember(enumerationValue.ToString());
    if (memberInfo != null && memberInfo.Length > 0)
    {
      object[] attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
      if (attributes != null && attributes.Length > 0)
      {
        return ((DescriptionAttribute)attributes[0]).Description;
      }
    }
    return enumerationValue.ToString();
  }
  #endregion tools



  #region socialHandlers
  /// <summary>
  /// Unlike most handlers, this one touches no busy flag, since AskPermissions does not use one.
  /// </summary>
  protected void _AskPermissionsHandler(string status)
  {
    RequestResult result = ExtractRequestResultFromResponse(ref status);
    
    // Cache session token on success.
    if(result == RequestResult.Success)
    {
      sessionToken = GetAccessToken();
    }

    AskPermissionsHandler(result);
  }
  
  /// <summary>
  /// The flag is cleared before parsing, so it is reset even if the result code is a failure.
  /// </summary>
  protected void _PostScoreHandler(string status)
  {
    postScoreRequested = false;
    RequestResult result = ExtractRequestResultFromResponse(ref status);
    PostScoreHandler(result);
  }
  
  /// <summary>
  /// Parsing is attempted only on Success. A parse failure turns the result into ParseError, and
  /// the callback still runs with null picture data.
  /// </summary>
  protected void _GetPictureHandler(string status)
  {
    RequestResult result = ExtractRequestResultFromResponse(ref status);
    UserPictureData pictureData = null;
    try
    {
      if (result == RequestResult.Success)
      {
        pictureData = ExtractPictureFromResponse(status);
      }
    }
    catch
    {
      notify.Warning("Mandatory elements from the JSON is missing, while parsing Picture message [" + status + " ]");
      result = RequestResult.ParseError;
    }
    GetPictureHandler(result, pictureData);
  }
  
  /// <summary>
  /// The callback receives null for a non-success reply, a parse failure, or an empty data array.
  /// </summary>
  protected void _GetScoreHandler(string status)
  {
    RequestResult result = ExtractRequestResultFromResponse(ref status);
    UserInfo score = null;
    try
    { 
      if (result == RequestResult.Success)
      {
        score = ExtractScoreFromResponse(status);
      }
    }
    catch
    {
      notify.Warning("Mandatory elements from the JSON is missing, while parsing Friend data for score [" + status + " ]");
      result = RequestResult.ParseError;
    }
    GetScoreHandler(result, score);
  }

  /// <summary>
  /// Reports through notify and skips the callback when the handler field is null.
  /// </summary>
  protected void _RemovedMessageHandler(string status)
  {
    RequestResult result = ExtractRequestResultFromResponse(ref status);
    if (RemoveMessageHandler == null)
    {
      notify.Error("RemoveMessageHandler is null");
      return;
    }
    RemoveMessageHandler(result);
  }

  /// <summary>
  /// The flag is cleared before any parsing, so a failed reply still allows a new GetMessages call.
  /// The callback always gets a list, empty unless parsing succeeded.
  /// </summary>
  protected void _GetMessageHandler(string status)
  {
    getMessagesRequested = false;
    RequestResult result = ExtractRequestResultFromResponse(ref status);
    List<Message> messages = new List<Message>();
    try
    {
      if (result == RequestResult.Success)
      {
        messages = ExtractMessagesFromResponse(status);
      }
    }
    catch
    {
      notify.Warning("Mandatory elements from the JSON is missing, while parsing Facebook Message [" + status + " ]");
      result = RequestResult.ParseError;
    }
    GetMessageHandler(result, messages);
  }
    
  /// <summary>
  /// Clears the flag before notifying the caller.
  /// </summary>
  protected void _SendRequestHandler(string status)
  {
    sendRequestRequested = false;
    RequestResult result = ExtractRequestResultFromResponse(ref status);
    SendRequestHandler(result);
  }
  
  /// <summary>
  /// Success sets Connected and stores the payload as the session token. Any other result returns
  /// to NotConnected. The outcome is mirrored in PlayerPrefs under "FacebookIsLoggedIn" as 1 or 0.
  /// </summary>
  protected void _LogInHandler(string status)
  {
    LoginResult result = ExtractLoginResultFromResponse(ref status);

    if (result == LoginResult.Success)
    {
      connectionState = ConnectionState.Connected;
      sessionToken = status;
      PlayerPrefs.SetInt("FacebookIsLoggedIn", 1);
    }
    else
    {
      connectionState = ConnectionState.NotConnected;
      PlayerPrefs.SetInt("FacebookIsLoggedIn", 0);
    }
    
    LogInHandler(result);
  }
  
  /// <summary>
  /// The flag is cleared after the result code is extracted, so a malformed code leaves
  /// getMyInfoRequested set.
  /// </summary>
  protected void _GetMyInfoHandler(string status)
  {
    RequestResult result = ExtractRequestResultFromResponse(ref status);
    getMyInfoRequested = false;
    
    UserInfo userInfo = null;
    try
    {
      if (result == RequestResult.Success)
      {
        userInfo = ExtractUserInfoFromResponse(status);
        me = userInfo;
      }
    }
    catch
    {
      notify.Warning("Mandatory elements from the JSON is missing, while parsing me info data[" + status + " ]");
      result = RequestResult.ParseError;
    }
    GetMyInfoHandler(result, userInfo);
  }
  
	
  /// <summary>
  /// Clears its flag first, like the messages handler, and returns an empty list unless parsing
  /// succeeds.
  /// </summary>
  protected void _GetFriendsHandler(string status)
  {
    getFriendsRequested = false;
    RequestResult result = ExtractRequestResultFromResponse(ref status);
    
    List<UserInfo> friendsInfo = new List<UserInfo>();
    try 
    { 
      if (result == RequestResult.Success)
      {
        friendsInfo = ExtractFriendsFromResponse(status);
      }
    }
    catch
    {
      notify.Warning("Mandatory elements from the JSON is missing, while parsing Friend data [" + status + " ]");
      result = RequestResult.ParseError;
    }
    GetFriendsHandler(result, friendsInfo);
  }
  
  /// <summary>
  /// The payload after the result code is "index**userData". The local requestIndex hides the
  /// field, and if parsing fails it stays -1, which matches no pending entry, so no callback runs.
  /// </summary>
  protected void _GetGraphRequestHandler(string status)
  {
    RequestResult result = ExtractRequestResultFromResponse(ref status);
    string userData = null;
    int requestIndex = -1;
    try
    {
      string[] answerParts = status.Split(new string[] { kGraphRequestUserDataSeparator }, StringSplitOptions.None);
      requestIndex = int.Parse(answerParts[0]);
      userData = answerParts[1];
    }
    catch
    {
      notify.Error("Error during parsing graph request result [ " + status + "]");
      result = RequestResult.ParseError;
    }
    // The callback is invoked before its entry is removed. Replies with an unknown index are
    // ignored.
    if(pendingGraphRequest.ContainsKey(requestIndex))
    {
      pendingGraphRequest[requestIndex](result, userData);
      pendingGraphRequest.Remove(requestIndex);
    }
  }
  #endregion socialHandlers


  /* ******************************************** */
  /*                 CLASSES                      */
  /* ******************************************** */

  public class UserInfo
  {
    /// <summary>
    /// Filled from JSON id, name and score by ExtractUserInfoFromResponse, with points defaulting
    /// to 0.
    /// </summary>
    public string id;
    public string name;
    public int points;

    public UserInfo(string id, string name) : this(id, name, 0)
    { }

    public UserInfo(string id, string name, int points)
    {
      this.id = id;
      this.name = name;
      this.points = points;
    }

    public string picturePath;
  }

  /// <summary>
  /// Pairs the user id recovered from the "||" user data with the picture URL from the reply.
  /// </summary>
  public class UserPictureData
  {
    public string UserId;
    public string PicturePath;
    public UserPictureData(string userId, string picturePath)
    {
      UserId = userId;
      PicturePath = picturePath;
    }
  }
  
  /// <summary>
  /// Fields are set only through the constructors and exposed read-only.
  /// </summary>
  public class Message
  {
    protected string _messageBody;
    protected string _fromName;
    protected string _fromId;
    protected string _messageId;
    protected string _data;
    protected string _createdTime;

    /// <summary>
    /// Leaves every field null.
    /// </summary>
    public Message()
    {}

    public Message(string messageBody, string fromName, string fromId,
      string messageId, string data, string createdTime = null)
    {
      _messageBody = messageBody;
      _fromName = fromName;
      _fromId = fromId;
      _messageId = messageId;
      _data = data;
      _createdTime = createdTime;
    }

    public string FromId
    {
      get { return _fromId; }
    }

    public string FromName
    {
      get { return _fromName; }
    }

    public string MessageBody
    {
      get { return _messageBody; }
    }

    public string MessageId
    {
      get { return _messageId; }
    }

    public string Data
    {
      get { return _data; }
    }

    public string CreatedTime
    {
      get { return _createdTime; }
    }
    
        /// <summary>
        /// Keys match the public property names, with one entry per field.
        /// </summary>
        public Dictionary<string, object> SaveToDict()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("Data", _data); 
            dict.Add("FromId", _fromId);
            dict.Add("FromName", _fromName);
            dict.Add("MessageBody", _messageBody);
            dict.Add("MessageId", _messageId);
            dict.Add("CreatedTime", _createdTime);
            return dict;
        }
    
    /// <summary>
    /// Concatenates every field into one line for logging. Null fields appear as empty text.
    /// </summary>
    public string ToDebugString()
    {
      return "Message:{" +
        " Data:" + _data +
        ",FromID:" + _fromId +
        "FromName:" + FromName +
        ",MessageBody:" + _messageBody +
        ",MessageID:" + _messageId +
        ",CreateTime:" + _createdTime + "}";
    }
  }
}

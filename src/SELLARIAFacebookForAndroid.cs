/*
 * Connects the shared Facebook front end to a Java bridge object on Android. The constructor
 * fetches Unity's current activity and the bridge's static instance, and every override then
 * forwards one call to that bridge. Each asynchronous call passes this object's name and the name
 * of a handler method, so the reply can be routed back to that handler. Access-token reads are the
 * exception: they return the Java string directly. Login state is read only from a PlayerPrefs
 * flag.
 */
using UnityEngine;

class SELLARIAFacebookForAndroid : FacebookSELLARIA
{
	/// <summary>
	/// Unity's current Android activity, passed to the bridge calls that need an activity context:
	/// login, sending a request and asking for permissions.
	/// </summary>
	private AndroidJavaObject currentActivity;
    private AndroidJavaObject bridge;
    /// <summary>
    /// Both lookups run at construction, so creating this class works only where Unity's Android
    /// player class and the bridge class are loaded.
    /// </summary>
    public SELLARIAFacebookForAndroid() :
        base()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaClass classJava = new AndroidJavaClass("com.sellaria.facebook.FacebookBridgeForUnity");
        bridge = classJava.GetStatic<AndroidJavaObject>("instance");
    }

#region Notify
	/// <summary>
	/// Static, so all instances share it; it is created once, named after the type of the first
	/// instance to wake.
	/// </summary>
	static Notify notify = null;
    protected override void Awake()
    {
		if (notify == null)
		{
			notify = new Notify(GetType().Name);
		}
        base.Awake();
    }
#endregion

    /// <summary>
    /// The bool tells the bridge true for read permissions and false for any other permission type.
    /// </summary>
    protected override void _LogIn(string[] permissions, PermissionType permissionType)
    {
        bridge.Call("logIn", 
            currentActivity, 
            gameObject.name, 
            "_LogInHandler",
            permissionType == PermissionType.Read,
            permissions
            );
    }

    protected override void _LogOut()
    {
        // The flag is cleared before the bridge call, so _IsTokenValid reports false immediately,
        // whatever the logout outcome.
        PlayerPrefs.SetInt("FacebookIsLoggedIn", 0);
        bridge.Call("logOut");
    }

    protected override void _SendRequest(string[] additionnalParameters)
    {
        bridge.Call("sendRequest", 
            currentActivity, 
            gameObject.name, 
            "_SendRequestHandler", 
            additionnalParameters
            );
    }

    protected override void _GetFriends()
    {
        bridge.Call("getFriends", 
            gameObject.name, 
            "_GetFriendsHandler"
            );
    }

    protected override void _GetMyInfo()
    {
        bridge.Call("graphRequest", gameObject.name, "_GetMyInfoHandler", "/me", "GET");
    }

    protected override void _GetMessages()
    {
        bridge.Call("getMessages", 
            gameObject.name, 
            "_GetMessageHandler"
            );
    }

    protected override void _RemoveMessage(string messageId)
    {
        bridge.Call("deleteMessage", 
            gameObject.name, 
            "_RemovedMessageHandler", 
            messageId
            );
    }

    protected override void _GetScore(string[] users)
    {
        bridge.Call("getScore", 
            gameObject.name, 
            "_GetScoreHandler", 
            users
            );
    }
    protected override void _PostScore(int value)
    {
        bridge.Call("postScore", 
            gameObject.name, 
            "_PostScoreHandler", 
            value
            );
    }

    /// <summary>
    /// The bridge receives userDatas before parameters, in the reverse of this method's argument
    /// order.
    /// </summary>
    protected override void _GetPicture(string[] users, string[] parameters, string[] userDatas)
    {
        bridge.Call("getPicture",
            gameObject.name,
            "_GetPictureHandler",
            users,
            userDatas,
            parameters
            );
    }

    protected override void _AskPermissions(string[] permissions, PermissionType permissionType)
    {
        bridge.Call("addPermissions",
            currentActivity,
            gameObject.name,
            "_AskPermissionsHandler",
            permissionType == PermissionType.Read,
            permissions
            );
    }

    /// <summary>
    /// The bridge receives httpMethod before parameters, and userData last.
    /// </summary>
    protected override void _GraphRequest(string graphPath, string[] parameters, string httpMethod, string userData)
    {
        bridge.Call("graphRequest",
            gameObject.name,
            "_GetGraphRequestHandler",
            graphPath,
            httpMethod,
            parameters,
            userData
            );
    }
    /// <summary>
    /// This call is synchronous and returns the Java string directly, rather than answering through
    /// a handler.
    /// </summary>
    protected override string _GetAccessToken()
    {
        return bridge.Call<string>("getAccessToken");
    }
    protected override bool _IsTokenValid()
    {
        // A missing key gives false, as does any stored value other than 1.
        return PlayerPrefs.HasKey("FacebookIsLoggedIn") && PlayerPrefs.GetInt("FacebookIsLoggedIn") == 1;
    }
}

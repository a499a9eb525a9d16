/*
 * Simulates the Facebook front end inside the editor, without any network. Request methods record
 * a start time and a target time, and Update polls both each frame. It reports a timeout when the
 * elapsed time exceeds a limit. It reports success with fixed data once the target time has
 * passed. Graph requests are answered only for one friend-list query, after a one-second Invoke
 * delay. ForceLoginState lets a caller set the connection state directly.
 */
using UnityEngine;

class SELLARIAFacebookForEditor : FacebookSELLARIA
{

#region Notify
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
    /// Upper bound in seconds on the random delay; for example, a login started at time 10 gets a
    /// target between 10 and 14.
    /// </summary>
    protected const float logInTimeRange = 4.0f;
    protected const float sendRequestTimeRange = 4.0f;
    protected const float getMessageTimeRange = 4.0f;
    protected const float getFriendsTimeRange = 4.0f;
	
    /// <summary>
    /// Every limit is float.MaxValue, so no elapsed time can exceed it and the timeout branches in
    /// Update do not fire.
    /// </summary>
    protected const float logInTimeLimit = float.MaxValue;
    protected const float sendRequestTimeLimit = float.MaxValue;
    protected const float sendRequestToTimeLimit = float.MaxValue;
    protected const float getMessageTimeLimit = float.MaxValue;
    protected const float postScoreTimeLimit = float.MaxValue;
    protected const float getFriendsTimeLimit = float.MaxValue;
    protected const float getMyInfoTimeLimit = float.MaxValue;
	
    protected float logInTargetTime;
    protected float sendRequestTargetTime;
    protected float getMessageTargetTime;
    protected float getFriendsTargetTime;
    /// <summary>
    /// Compared directly against Time.time and never reset by _GetMyInfo, so a request made after
    /// the first two seconds of play resolves on the next Update.
    /// </summary>
    protected float getMyInfoTargetTime = 2.0f;
	
    protected float logInStartTime;
    protected float sendRequestStartTime;
    protected float getMessageStartTime;
    protected float getFriendsStartTime;
    protected float postScoreStartTime;
    protected float getMyInfoStartTime;
    
     /// <summary>
     /// Timeout checks run before success checks; a request whose flag a timeout clears cannot also
     /// report success in the same frame.
     /// </summary>
     public void Update()
    {
        if (connectionState == ConnectionState.Connecting && 
            Time.time - logInStartTime > logInTimeLimit)
        {
            connectionState = ConnectionState.NotConnected;
            LogInHandler(LoginResult.TimeOut);
        }
        if (sendRequestRequested && 
            Time.time - sendRequestStartTime > sendRequestTimeLimit)
        {
            sendRequestRequested = false;
            SendRequestHandler(RequestResult.TimeOut);
        }
        if (getMessagesRequested && Time.time - getMessageStartTime > getMessageTimeLimit)
        {
            getMessagesRequested = false;
            GetMessageHandler(RequestResult.TimeOut, null);
        }
        if (getFriendsRequested && Time.time - getFriendsStartTime > getFriendsTimeLimit)
        {
            getFriendsRequested = false;
            GetFriendsHandler(RequestResult.TimeOut, null);
        }
        if (postScoreRequested && Time.time - postScoreStartTime > postScoreTimeLimit)
        {
            postScoreRequested = false;
            PostScoreHandler(RequestResult.TimeOut);
        }
        if (getMyInfoRequested && Time.time - getMyInfoStartTime > getMyInfoTimeLimit)
        {
            getMyInfoRequested = false;
            GetMyInfoHandler(RequestResult.TimeOut, null);
        }
		
        // Success fires on the first frame after the target time; a target of 12.5 fires once
        // Time.time reaches, say, 12.52.
        if (IsConnecting && Time.time - logInTargetTime > 0.0f)
        {
            connectionState = ConnectionState.Connected;
            LogInHandler(LoginResult.Success);
        }
        if (sendRequestRequested && Time.time - sendRequestTargetTime > 0.0f)
        {
            sendRequestRequested = false;
            SendRequestHandler(RequestResult.Success);
        }
        if (getMessagesRequested && Time.time - getMessageTargetTime > 0.0f)
        {
            getMessagesRequested = false;
            var values = new System.Collections.Generic.List<Message>();
            GetMessageHandler(RequestResult.Success, values);
        }
        if (getFriendsRequested && Time.time - getFriendsTargetTime > 0.0f)
        {
            getFriendsRequested = false;
            var values = new System.Collections.Generic.List<UserInfo>();
            // Always the same four friends, returned in this order.
            values.Add(new UserInfo("100000000000001x", "Alex"));
            values.Add(new UserInfo("100000000000002", "Robin"));
            values.Add(new UserInfo("100000000000003", "Casey"));
            values.Add(new UserInfo("100000000000004", "Jordan"));
            GetFriendsHandler(RequestResult.Success, values);
        }
        if (getMyInfoRequested && Time.time - getMyInfoTargetTime > 0.0f)
        {
            getMyInfoRequested = false;
            // Fixed profile returned on every successful my-info request.
            var value = new UserInfo("100000000000001", "Alexander", 100);
            GetMyInfoHandler(RequestResult.Success, value);
        }
    }
    /// <summary>
    /// Always false, so the editor never starts with a stored session.
    /// </summary>
    protected override bool _IsTokenValid()
    {
        return false;
    }
    /// <summary>
    /// Only the times are set; permissions and permission type are ignored.
    /// </summary>
    protected override void _LogIn(string[] permissions, PermissionType permissionType)
    {
        logInStartTime = Time.time;
        logInTargetTime = Time.time + Random.Range(0.0f, logInTimeRange);
    }
    protected override void _LogOut()
    {
        connectionState = ConnectionState.NotConnected;
    }
    protected override void _SendRequest(string[] additionnalParameters)
    {
        sendRequestStartTime = Time.time;
        sendRequestTargetTime = Time.time + Random.Range(0.0f, sendRequestTimeRange);
    }
    protected override void _GetFriends()
    {
        getFriendsStartTime = Time.time;
        getFriendsTargetTime = Time.time + Random.Range(0.0f, getFriendsTimeRange);
    }
    protected override void _GetMessages()
    {
        // The only request method here that sets its own pending flag before scheduling.
        getMessagesRequested = true;
        getMessageStartTime = Time.time;
        getMessageTargetTime = Time.time + Random.Range(0.0f, getMessageTimeRange);
    }
    protected override void _RemoveMessage(string messageId)
    {
    }
    protected override void _GetScore(string[] users)
    {
    }
    /// <summary>
    /// Only the start time is recorded, and Update has no success branch for post score, so the
    /// score value is ignored.
    /// </summary>
    protected override void _PostScore(int value)
    {
        postScoreStartTime = Time.time;
    }
    protected override void _GetPicture(string[] users, string[] parameters, string[] userDatas)
    {
    }
    protected override void _AskPermissions(string[] permissions, PermissionType permissionType)
    {

    }
    protected override void _GetMyInfo()
    {
        getMyInfoStartTime = Time.time;
    }



    /// <summary>
    /// Holds the userData between _GraphRequest and the delayed FakeAskFriendList, because Invoke
    /// cannot pass arguments.
    /// </summary>
    string testUserData = string.Empty;
    void FakeAskFriendList()
    {
        // With userData "abc", the handler receives "0::abc**EDITORTEST".
        string parameters = "0::";
        parameters += (testUserData + "**EDITORTEST");
        _GetGraphRequestHandler(parameters);
    }
    protected override void _GraphRequest(string graphPath, string[] parameters, string httpMethod, string userData)
    {
        // Matches one exact query: path "me" and exactly these two parameter strings. Any other
        // graph request gets no reply.
        if (graphPath == "me" && parameters.Length == 2 && parameters[0] == "fields" && parameters[1] == "friends.fields(likes.fields(id),name)")
        {
            testUserData = userData;
            // Invoke locates the method by its name string, so renaming FakeAskFriendList breaks
            // this call without a compile error.
            Invoke("FakeAskFriendList", 1.0f);
        }
        
    }
    protected override string _GetAccessToken()
    {
        return null;
    }

    /// <summary>
    /// Sets the state without calling LogInHandler. It relies on Awake having already created the
    /// static notify used below.
    /// </summary>
    public void ForceLoginState(bool t)
    {
        if (t)
            connectionState = ConnectionState.Connected;
        else
            connectionState = ConnectionState.NotConnected;
        notify.Warning("FB connect stateforce to " + connectionState);
    }
}

#define SHOW_WARNING
#define SHOW_ERROR
#define SHOW_INFO

/// class for a downloading process
/// basically sends out WWW request's return value to caller

using UnityEngine;

/// <summary>
/// Wwws the process.
/// </summary>
public class WWWProcess
{
    private static Notify notify;

    private bool mFromCache;

    private WWW mWWW;                       ///WWW for download
    private string mURL = string.Empty;     ///url to download
    private string mExtension = string.Empty;
    private WWWEventHandler mEventDelegate; ///message/callback to invoke once download is done
    private float mTimeSent;                ///time the download is started
    private bool mDisableCache;             ///disable caching or not
    //------------------------------------------------------------------------------
    /**
     *	Constructor
     */
    public WWWProcess()
    {

    }

    static WWWProcess()
    {
        notify = new Notify(typeof(WWWProcess).Name);
    }

    #region property
    public bool pFromCache
    {
        get { return mFromCache; }
    }

    public WWW pWWW
    {
        get { return mWWW; }
    }

    /// <summary>
    /// Gets the URL.
    /// </summary>
    /// <value>The URL.</value>
    public string pURL { get { return (mWWW != null) ? mURL : null; } }

    /// <summary>
    /// Gets a value indicating whether this <see cref="WWWProcess"/> is done.
    /// </summary>
    /// <value><c>true</c> if is done; otherwise, <c>false</c>.</value>
    public bool pIsDone { get { return (mWWW != null) ? mWWW.isDone : false; } }

    /// <summary>
    /// Gets the progress.
    /// </summary>
    /// <value>The progress.</value>
    public float pProgress { get { return (mWWW != null) ? mWWW.progress : 0f; } }

    /// <summary>
    /// Gets the error.
    /// </summary>
    /// <value>The error.</value>
    public string pError { get { return (mWWW != null) ? mWWW.error : null; } }

    /// <summary>
    /// Gets the data.
    /// </summary>
    /// <value>The data.</value>
    public string pData { get { return (mWWW != null) ? mWWW.text : null; } }

    /// <summary>
    /// Gets the bytes.
    /// </summary>
    /// <value>The bytes.</value>
    public byte[] pBytes { get { return mWWW != null ? mWWW.bytes : null; } }

    /// <summary>
    /// Gets the texture.
    /// </summary>
    /// <value>The texture.</value>
    public Texture pTexture { get { return (mWWW != null) ? mWWW.texture : null; } }

    /// <summary>
    /// Gets the audio clip.
    /// </summary>
    /// <value>The audio clip.</value>
    public AudioClip pAudioClip { get { return (mWWW != null) ? mWWW.audioClip : null; } }

    /// <summary>
    /// Gets the asset bundle.
    /// </summary>
    /// <value>The asset bundle.</value>
    public AssetBundle pAssetBundle { get { return (mWWW != null) ? mWWW.assetBundle : null; } }
    #endregion property

    /// <summary>
    /// Download the specified url with the specified callback.
    /// </summary>
    /// <param name="inURL">In UR.</param>
    /// <param name="inCallback">In callback.</param>
    /// <param name="inSendProgressEvents">If set to <c>true</c> in send progress events.</param>
    public void Download(string inURL, WWWEventHandler inCallback, bool inSendProgressEvents, bool inDownLoadOnly)
    {
        // Cleared first so pURL, pIsDone and the other getters report no request until
        // StartDownload assigns a new one.
        mWWW = null;

        mURL = inURL;
        mEventDelegate = inCallback;
        mTimeSent = Time.realtimeSinceStartup;

        int lastIndexOfPeriod = mURL.LastIndexOf('.') + 1;
        mExtension = mURL.Substring(lastIndexOfPeriod).ToLower();

        StartDownload(inDownLoadOnly);
    }

    /// <summary>
    /// Gets the version.
    /// hardcoded for now, maybe top get from server later!
    /// </summary>
    /// <returns>The version.</returns>
    /// <param name="url">URL or path.</param>
    private int GetVersion(string url)
    {
        return 2;
    }

    private void StartDownload(bool inDownLoadOnly)
    {
        // When testing in the the player we have to do this all the time.
        if (!Application.isEditor)
        {
            int version = GetVersion(mURL);

            // When downloading asset bundles, use Unity's built-in caching.
            if (!mDisableCache && mExtension == "unity3d")
            {
                // The engine cache is keyed by URL and version. Changing GetVersion forces a fresh
                // download of cached bundles.
                mWWW = WWW.LoadFromCacheOrDownload(mURL, version);

                // Download-only requests run at low thread priority.
                if (inDownLoadOnly)
                {
                    mWWW.threadPriority = ThreadPriority.Low;
                }

                // This marks that the cache path was used. It does not tell whether the bytes came
                // from disk or from the network.
                mFromCache = true;
            }
            else
            {
                mWWW = new WWW(mURL);
            }

        }
        else
        {
            mWWW = new WWW(mURL);

        }
    }

    /// <summary>
    /// Returns true when finished or when there is no request, and false while pending. Once done,
    /// every call fires the callback again, so callers should stop polling on true.
    /// </summary>
    public bool Update()
    {
        bool complete = true;

        if (mWWW != null)
        {
            // The error is checked too, so a failed request is reported even if isDone is not yet
            // set.
            if (mWWW.isDone || mWWW.error != null)
            {
                if (mEventDelegate != null)
                {
                    if (mWWW.error != null)
                    {
                        // Exceptions from the callback are logged and not rethrown, so Update
                        // still returns true and polling ends.
                        try
                        {
                            notify.Info("*****" + "WWWAsync " + mWWW.url + " processing error: " + mWWW.error);

                            if (mEventDelegate != null)
                            {
                                mEventDelegate(UtAsyncEvent.ERROR, this);
                            }
                        }
                        catch (System.Exception E)
                        {
                            notify.Error("System exception caught: " + E.ToString());
                        }
                    }
                    else
                    {
                        try
                        {
                            mEventDelegate(UtAsyncEvent.COMPLETE, this);
                        }
                        catch (System.Exception E)
                        {
                            notify.Error("System exception caught: " + E.ToString());
                        }
                    }
                }

                return true;

            }

            return false;
        }

        // With no request there is nothing to wait for, so it counts as complete.
        return complete;
    }
}

#define SHOW_WARNING
#define SHOW_ERROR
#define SHOW_INFO

/**
 * @file        DownloadManager.cs
 * @note        For all resource downloading related classes. Resource
 *              downloading might need to use coroutine or actually downloading
 *              file from remote server, so it might not flash once it is done
 *              This manager defines all the necessary variables and methods
 *              for resource downloading
 */

using UnityEngine;

//This is base class for all  download manager
//Every download manager should extend this class, and override a few methods
//Functions written here all applied to default actions
//and should be able to extend and genralize later

//PlayerPrefs is used to store number of times download has been canceled by user
//The reason is because we want to lower the drop off rate
//uti resource downloading will restart the application, content will be lost
//the value is read in awake, so hopefully the value stored will persists
//if the user close the app, and restart app, we wont know if a asset bundle
//is downloaded or in the case of HD data, if it has been downloaded or not
//Is this the best way to do it? don't know but it is better than not doing it at all
public class DownloadManager : MonoBehaviour {

    protected static string platformLowerCase = "android";
    protected static string deviceModel = "android";
    protected static string ampsServer = string.Empty;
    protected static string ampsAppId = string.Empty;
    protected static string altBundleUrl = string.Empty;

    protected string loadingResName = string.Empty; //the resource name that is currently loding

    private static Notify notify;
    public DownLoadState state; //current download state
    public float progress;   //progress returns from download resource holds return value of loader.progress

    protected ResourceManager.Resource loader; //downloader for res data file

    protected int maxNumCancel = 5;  //maximum number you can cancel
    protected int numCanceled;  //you can only hit cancel max of 5 times, then you are forced to download it

    public float udateInterval = 0.5f;
    private float mTimer;  //this is not updating frequency

    protected string versionPrefKey = string.Empty; //if the key change due to new app release, then we will know to download somthing new
    private int mdownloadVersionNumber = -2; // this value is downloaded from server and used to compared to current version

    private DownloadEventHandler eventHandler;
    private UIResLoader loaderUI;

#region public properties
    public bool HDDownloadCalled;

    public int downloadVersionNumber
    {
        get
        {
            // -2 means the stored value has not been read yet. A missing pref gives -1, so with no
            // stored version IsLatestVersion(0) is false.
            if (mdownloadVersionNumber == -2)
            {
                mdownloadVersionNumber = PlayerPrefs.GetInt(versionPrefKey, -1);
            }

            return mdownloadVersionNumber;
        }
        set
        {
            mdownloadVersionNumber = value;
            PlayerPrefs.SetInt(versionPrefKey, mdownloadVersionNumber);
        }
    }

#endregion property/#endregion members

    //MARK: MAIN METHODS
    public bool IsLatestVersion(int vno)
    {
        return downloadVersionNumber >= vno;
    }

    public int RetrieveCurrentVersion()
    {
        //currently is does nothing yet
        //and just returns 0
        return 0;
    }

    protected void InitAmps()
    {
        // These are static, so the settings are read once by the first manager to wake and shared
        // by all later ones.
        if (ampsServer == string.Empty)
        {
            ampsServer = Settings.GetString("amps-server", "http://amps.example");
            ampsAppId = Settings.GetString("amps-app-id", "YOUR_AMPS_APP_ID");
            altBundleUrl = Settings.GetString("alt-bundle-url", "https://bundles.example/shared");
        }
    }

    protected static string GetUndottedVersionString()
    {
        return "1";
    }

    //MARK: UTILITY METHODS
    public static string GetFullAssetBundleName(string assetBundleName)
    {
        // Example: "pack" on android gives "pack_android_1.assetbundle".
        return assetBundleName + "_" + platformLowerCase + "_" + GetUndottedVersionString() + ".assetbundle";
    }
    public static string GetFullAssetBundleURL(string assetBundleName)
    {
        string url;
        if (Settings.GetBool("use-amps-server", true))
        {
            // Example: server "S", app "A", name "pack" gives
            // "S/amps/api/downloadasset/A/pack/pack_android_1.assetbundle?deviceModel=android".
            url = string.Format("{0}/amps/api/downloadasset/{1}/{2}/{3}?deviceModel={4}", ampsServer, ampsAppId, assetBundleName,
                                GetFullAssetBundleName(assetBundleName), deviceModel);
        }
        else
        {
            url = string.Format("{0}/{1}", altBundleUrl, GetFullAssetBundleName(assetBundleName));
        }

        return url;
    }

    //utility functions
    public bool MaxCancelReached()
    {
        // The count is loaded from PlayerPrefs in Awake, so cancels from earlier sessions also
        // count toward the limit.
        return (numCanceled >= maxNumCancel);
    }

    public virtual bool CheckAndLoad(string fname)
    {
        //does nothing, should be implemented by concrete implementation
        return true;
    }

    //indicate if resource needed or not to run the game
    //this method is usually for checking resources downloaded need to run the game
    //after resource is frozen downloaded and run the game
    public virtual bool NeedResource()
    {
        return false;
    }

    //MARK: INTERNAL METHODS
    public virtual void OnDownloadSucccess(object inObject)
    {
        DownloadDone(true);
    }

    public virtual void OnDownloadFailed(string reason)
    {
        DownloadDone(false);
    }

    public void ResourceCallback(string inURL, UtAsyncEvent inEvent, object inObject)
    {
        if (state != DownLoadState.Downloading)
        {
            return;
        }

        if (inEvent == UtAsyncEvent.COMPLETE)
        {
            OnDownloadSucccess(inObject);
        }
        else if (inEvent == UtAsyncEvent.ERROR)
        {
            OnDownloadFailed("N/A");
        }
    }

    public virtual void StartDownload(UIResLoader ui, DownloadEventHandler handler, string resname)
    {
        // A second request while one runs is refused and its handler gets false. The running
        // download keeps its own handler and resource name.
        if (state == DownLoadState.Downloading)
        {
            //Canceled but download is still not complete? false alarm??
            //cannot download!!
            notify.Warning("Font down load in pogress [" + loadingResName + "] Cannot start font downloading");
            if (handler != null)
            {
                handler(false);
            }

            return;
        }

        // Set before the load starts, so a callback that fires straight away moves the state on
        // from Downloading instead of being overwritten.
        state = DownLoadState.Downloading;

        ResetUpdateTimer();

        loaderUI = ui;
        loadingResName = resname;
        eventHandler = handler;

        loader = ResourceManager.Load(GetResBundleURL(resname), new RsResourceEventHandler(ResourceCallback), RsResourceType.NONE);
    }

    public virtual string GetResBundleURL(string resname)
    {
        // The base URL ignores resname, so every resource maps to the same URL. DownloadDone
        // unloads with this same value.
        return platformLowerCase + "-" + deviceModel;
    }

    ///download all the common resource needed for lesson view
    virtual protected void Awake()
    {
        //Notify GameObject so that the script is aware of its name
        if (notify == null)
        {
            notify = new Notify(GetType().Name);
        }

        InitAmps();

        ResetStatus();

        // Read after ResetStatus so that the persisted cancel count survives the reset of
        // per-download fields.
        numCanceled = PlayerPrefs.GetInt("DownloadUICancelCtr", 0);
    }

    public void OnDownloadCancel()
    {
        //reset status, reset species name, reset timer, reset progress with new state
        if (state == DownLoadState.Downloading)
        {
            ResourceManager.Unload(GetResBundleURL(loadingResName));
        }
        eventHandler = null;
        ResetStatus();
        state = DownLoadState.NotStarted;

        //increase number of times canceled
        ++numCanceled;
        // Saved at once so the count survives the app being killed before a normal save.
        PlayerPrefs.SetInt("DownloadUICancelCtr", numCanceled);
        PlayerPrefs.Save();
    }

    public virtual bool IsDownloading()
    {
        return (state == DownLoadState.Downloading);
    }

    public virtual void ResetStatus()
    {
        loader = null;
        progress = 0;
        loadingResName = string.Empty;
        StopTimer();
    }

    public virtual void DownloadDone(bool success)
    {
        if(success)
            state = DownLoadState.Success;
        else
        {
            state = DownLoadState.Failed;
            // This must run before ResetStatus, which clears loadingResName.
            ResourceManager.Unload(GetResBundleURL(loadingResName));
        }

        // The handler runs before ResetStatus, so it still sees the last progress and the final
        // Success or Failed state.
        if(eventHandler != null)
            eventHandler(success);

        // Stopping the timer here ends the periodic progress messages. The state stays Success or
        // Failed.
        ResetStatus();
    }

    //download progress default, this should be override if something needs to be done manually
    public virtual float GetTotalDownloadProgress()
    {
        if(loader != null)
        {
            // The value is cached in progress so other code can read the last value without
            // polling.
            progress = loader.GetProgress();
        }
        else
        {
            progress = 0f;
        }
        return progress;
    }

    public void ResetUpdateTimer()
    {
        // Starts a countdown for Update. With 0.5 the UI gets about two progress messages a
        // second.
        mTimer = udateInterval;
    }

    public void StopTimer()
    {
        // Zero disables the countdown, because Update only ticks while mTimer is above zero.
        mTimer = 0;
    }

    private void SendOutUpdateMessages()
    {
        // A destroyed loader UI object also tests false here, so no message is sent to it.
        if (loaderUI)
        {
            //Send out messages
            loaderUI.OnProgressUpdate(GetTotalDownloadProgress());
        }
    }

    //this call should be controlled outside control via StartDownlaod
    //update will be responsible for sending out updates frequently
    virtual protected void Update()
    {
        if(mTimer > 0)
        {
            mTimer -= Time.deltaTime;
            if (mTimer <= 0)
            {
                SendOutUpdateMessages();
                ResetUpdateTimer();
            }
        }
    }
}

/*
 * Loader screen for font resources. ShowForDownlod binds the screen to DownloadManagerFont, stores
 * the completion handler and resource name, and picks which buttons to show. OnBtnOK then starts
 * the font download, which reports back through OnDownloadDone. Awake must run first so that the
 * shared notify and Instance exist.
 */
#define SHOW_ERROR
#define SHOW_WARNING
#define SHOW_INFO

using System.Collections.Generic;

/// <summary>
/// This UI will be displayed when the game does not have essential resources to run.  Resources that fall within this category are:
/// - Font
/// </summary>
public class UIControlLoaderFont : UIResLoader
{	
	public static UIControlLoaderFont Instance = null;
	
	/// <summary>
	/// Static, so the first instance to wake creates it and later instances reuse it.
	/// </summary>
	private static Notify notify;
	
	public override void LoadUI(Dictionary<string, string> propertyList){
        base.LoadUI(propertyList);
    }

    protected override void Awake()
    {
	  	if(notify==null){
        	notify = new Notify(this.GetType().Name);
        }
        base.Awake();
		Instance = this;
    }
	
	public override void ShowForDownlod(string resname, DownloadEventHandler completeHandler, bool forcedownload, bool noDownloadOKPrompt)
	{
		// Reassigned on every call; OnBtnOK casts this field back to DownloadManagerFont, so
		// ShowForDownlod has to run before OnBtnOK.
		downloadMgr = DownloadManagerFont.Instance;
		mCompleteHandler = completeHandler;
		resName = resname;						
		// While a download is already running, only close is offered and the manager's update
		// timer is reset; no second download is started.
		if (downloadMgr.IsDownloading()) { 
			NGUITools.SetActive(closeButton, true);
			NGUITools.SetActive(okButton, false);
			NGUITools.SetActive(failedButton, false);
			downloadMgr.ResetUpdateTimer();
		} else {					
			// The download starts without waiting for OK only when both flags are true.
			if (forcedownload && noDownloadOKPrompt) {
				NGUITools.SetActive(closeButton, true);
				NGUITools.SetActive(okButton, false);
				NGUITools.SetActive(failedButton, false);		
				OnBtnOK();
			} else {		
				NGUITools.SetActive(closeButton, true);
				NGUITools.SetActive(okButton, true);
				NGUITools.SetActive(failedButton, false);						
			}
		}
	}
	
	public override void OnBtnOK()
	{
		NGUITools.SetActive(okButton, false);
		NGUITools.SetActive(progressBar.gameObject, true);		
		DownloadManagerFont dmf = (DownloadManagerFont) downloadMgr;
		dmf.DownloadCurrentFont(this, OnDownloadDone);		
	}
}

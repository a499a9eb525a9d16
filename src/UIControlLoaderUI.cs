/*
 * Startup screen that offers the high-resolution resource download. On enable it turns off the
 * title scene, prepares the download prompt for "highresresources" and plays an iris reveal. OK
 * starts the download through DownloadManagerUI. On success the screen is concealed with an iris,
 * and OnIrisFinished sends a player with no progress into the first cinematic and everyone else to
 * the map. On failure the failed panel is shown and the progress bar is hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIControlLoaderUI : UIResLoader
{
	public static UIControlLoaderUI Instance;
	
	public GameObject skipButton;
	
	private static Notify notify = null;
	 protected override void Awake ()
    {
    	if(notify==null){
        	notify = new Notify(this.GetType().Name);
        }
        base.Awake ();
		Instance = this;
    }

    public override void LoadUI (Dictionary<string, string> propertyList)
    {
        base.LoadUI (propertyList);
        // These fill the base-class button fields that ShowForDownlod and OnBtnOK switch on and
        // off, so LoadUI must run before EnableUI.
        okButton = FindElementObject ("PanelHDAssetHD", true);
        closeButton = FindElementObject ("PanelDlgCloseBtn", true);
        failedButton = FindElementObject ("PanelDownloadFailed", true);
        progressBar = (UIProgressBar)FindElement ("PanelProgress", true);
        skipButton = FindElementObject ("PanelHDAssetST", true);
    }
	
	public override void EnableUI (Dictionary<string, string> propertyList)
	{
		base.EnableUI (propertyList);		
		World3DManager.Instance.disableScene(World3DManager.SceneType.Title, false);
		// The handler is null and both flags are false, so the screen handles completion itself in
		// OnDownloadDone. Unless a download is already running, it waits for OK.
		ShowForDownlod("highresresources", null, false, false);
		StackRabbitIris.GoIris(IrisEffect.IrisDirection.Reveal, null,"OnIrisFinished");
	}
	
	public override void OnDownloadDone (bool success)
	{
		if (success) {
			DismissUI();
		} else {
			NGUITools.SetActive(failedButton, true);
			NGUITools.SetActive(progressBar.gameObject, false);		
		}
	}
	
	public override void ShowForDownlod(string resname, DownloadEventHandler completeHandler, bool forcedownload, bool noDownloadOKPrompt)
	{
		downloadMgr = DownloadManagerUI.Instance;
		if(downloadMgr == null){
			notify.Error("downloadMgr is null");
		}
		mCompleteHandler = completeHandler;
		resName = resname;						
		if (downloadMgr.IsDownloading()) { 
			NGUITools.SetActive(closeButton, true);
			NGUITools.SetActive(okButton, false);
			NGUITools.SetActive(failedButton, false);
			downloadMgr.ResetUpdateTimer();
		} else {					
			if (forcedownload && noDownloadOKPrompt) {
				NGUITools.SetActive(closeButton, true);
				NGUITools.SetActive(okButton, false);
				NGUITools.SetActive(failedButton, false);
				OnBtnOK();
			} else {		
				// The close panel is switched on here and then off again below; the later call
				// wins, so close ends up hidden in this state.
				NGUITools.SetActive(closeButton, true);
				NGUITools.SetActive(okButton, true);
				NGUITools.SetActive(failedButton, false);		
				NGUITools.SetActive(progressBar.gameObject, false);
				NGUITools.SetActive(failedButton.gameObject, false);
				NGUITools.SetActive(closeButton.gameObject, false);
			}
		}
	}
	
	/// <summary>
	/// Empty override: nothing runs when this screen comes back to the top of the stack.
	/// </summary>
	public override void OnPoppedToTop(ScreenType prevTopType)
	{
		
	}
	
	public void DismissUI()
	{
		StackRabbitIris.GoIris(IrisEffect.IrisDirection.Conceal, this.gameObject,"OnIrisFinished");
	}
	public void OnIrisFinished()
	{
		// A progress of 0 counts as a new player. Level "3_block_1_color" is set and loaded, the
		// map location is reset to (0,0), and the cinematic screen opens with index "1". Any other
		// value goes straight to the map.
		int progress = GameData.Instance.PlayerInfo.Progress.GetProgress();
        if(progress == 0) 
		{
			DataHolder d = DataHolder.getSingleton();
			d.setLevel("3_block_1_color");
			LevelReader.Instance.loadLevelFromFile("3_block_1_color", false);
			GameData.Instance.CurrentPlayingLevelLocation = new MapLocation(0,0);
			Dictionary<string,string> propertyList = new Dictionary<string,string>();
        	propertyList["cinematicIndex"] = "1";
        	UIManagerMS.Instance.GoToScreen( ScreenType.ST_Cinematic,false,propertyList,"MainPlay"  );
		}else{
 			UIManagerMS.Instance.GoToScreen( ScreenType.ST_Map,false,null,"MainPlay" );
		}
	}
	
	public override void OnBtnOK()
	{
		// Clicks are ignored while the manager reports Downloading. Otherwise the skip button is
		// hidden, the progress bar is shown and the download of resName starts.
		if (downloadMgr.state != DownLoadState.Downloading) {
			NGUITools.SetActive(skipButton.gameObject, false);
			NGUITools.SetActive(progressBar.gameObject, true);		
			downloadMgr.StartDownload(this, OnDownloadDone, resName);
		}
	}
}

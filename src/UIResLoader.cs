/*
 * Download prompt screen. ShowForDownlod loads its elements, then shows progress for a download
 * already running, starts the download at once, or waits for the OK button. OnBtnOK starts
 * DownloadManager with OnDownloadDone as the callback. Success, closing and the failed button all
 * unload the screen, hide it and pass true to the stored completion handler, while a reported
 * failure only shows the failed panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIResLoader : UIControlBase
{
    private static Notify notify = null;

    public GameObject okButton;
    public GameObject failedButton;
    public GameObject closeButton;
    public UIProgressBar progressBar;
    public DownloadManager downloadMgr;
    protected string resName = string.Empty;
    protected GameObject msgObject;
    public DownloadEventHandler mCompleteHandler;

    protected override void Awake()
    {
        if (notify == null)
        {
            notify = new Notify(this.GetType().Name);
        }

        base.Awake();
    }

    public void SetProgressbar(UIProgressBar pb)
    {
        progressBar = pb;
    }

    public override void LoadUI(Dictionary<string, string> propertyList = null)
    {
        base.LoadUI(propertyList);
        // Bind variables to UI elements.
        okButton = FindElementObject("PanelDlgOKBtn", true);
        closeButton = FindElementObject("PanelDlgCloseBtn", true);
        failedButton = FindElementObject("PanelDownloadFailed", true);
        // The cast throws if the PanelProgress element is not a UIProgressBar.
        progressBar = (UIProgressBar)FindElement("PanelProgress", true);
    }

    // Update the progress bar's value
    public void OnProgressUpdate(float p)
    {
        if (progressBar)
        {
            progressBar.SetProgress(p);
        }
    }

    public virtual void ShowForDownlod( string resname ,DownloadEventHandler completeHandler,  bool forcedownload, bool noDownloadOKPrompt )
    {
        mCompleteHandler = completeHandler;  
        resName = resname;       

        // A download already in progress is joined: progress is shown and the manager's update
        // timer is reset, with no new download started.
        if (downloadMgr.IsDownloading ())
        {
			LoadUI(null);
            NGUITools.SetActive(closeButton, true);
            NGUITools.SetActive(okButton, false);
            NGUITools.SetActive(failedButton, false);
            NGUITools.SetActive(progressBar.gameObject, true);
            downloadMgr.ResetUpdateTimer ();
        }
        else
        {
            LoadUI(null);
            // The OK prompt is skipped and the download starts at once only when both flags are
            // set.
            if (forcedownload && noDownloadOKPrompt)
            {
                NGUITools.SetActive(closeButton, true);
                NGUITools.SetActive(okButton, false);
                NGUITools.SetActive(failedButton, false);
                NGUITools.SetActive(progressBar.gameObject, true);

                OnBtnOK ();
            }
            else
            {
                NGUITools.SetActive(closeButton, true);
                NGUITools.SetActive(okButton, true);
                NGUITools.SetActive(failedButton, false);
                NGUITools.SetActive(progressBar.gameObject, false);
            }
        }
        
    }

    public virtual void OnDownloadDone(bool success)
    {
        if (success)
        {
            UnloadUI();
            NGUITools.SetActive(this.gameObject , false);
            // The handler stored by ShowForDownlod is called only after the screen is unloaded and
            // hidden.
            mCompleteHandler(success);
        }else
        {
            NGUITools.SetActive(failedButton, true);
            NGUITools.SetActive(progressBar.gameObject, false);
        }
    }

    public void OnEscapeButtonClickedModel()
    {
        // Once escapeHandled is set, later calls return without closing.
        if (UIManagerMS.escapeHandled)
            return;

        UIManagerMS.escapeHandled = true;
        OnBtnClose();
    }

    public override bool OnBtnClose()
    {
        if (!base.OnBtnClose())
        {
            return false;
        }
        // Marking the transition makes the base refuse further close requests while this one
        // finishes.
        isInTransition = true;
        downloadMgr.OnDownloadCancel();
        downloadMgr.StopTimer();
        // A cancel is reported to the completion handler as success.
        OnDownloadDone(true);
        return true;
    }

    public void OnBtnDLFailed()
    {
        // The failed button also passes true to the completion handler.
        OnDownloadDone(true);
    }

    public virtual void OnBtnOK()
    {
        NGUITools.SetActive(okButton, false);
        NGUITools.SetActive(progressBar.gameObject, true);
        downloadMgr.StartDownload(this, new DownloadEventHandler(OnDownloadDone), resName);
    }
}

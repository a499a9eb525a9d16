/*
 * Fills one leaderboard row with a rank, a shortened player name and a score, then loads the row's
 * photo into its sprite. Init must run first, because UpdatePhoto, OnClicked and the photo handler
 * read itemData. A photo comes from the atlas cache when one exists for the Facebook ID. Otherwise
 * it comes from an async ResourceManager load whose callback builds an atlas and caches the
 * texture. Either way, the owning list is told through OnLoadPhotoDone. Clicking reports the row
 * to uiControl and swaps the gift button for the checked one.
 */
#define SHOW_WARNING
using System;
using UnityEngine;

public class UILeaderboardItem : MonoBehaviour
{
    public LeaderboardProfileData itemData;
    public bool isPhotoLoaded;
    public UISysFontLabel playerName;
    public UISprite photoSprite;
    public Renderer photoMesh;
    public GameObject giftButton;
    public GameObject checkedButton;
    public UILabel rank;
    public UILabel score;
    public UIControlLeaderboard uiControl;

    private static Notify notify = null;

    private void Awake()
    {
        if (notify == null)
        {
            notify = new Notify(base.GetType().Name);
        }
    }

    public void Init(LeaderboardProfileData indata, int inrank)
    {
        this.itemData = indata;
        this.rank.text = inrank.ToString();

        string name = string.Empty;

        if (indata.IsPlayer)
        {
            name = FBBHVRManager.myInfo.name;
        }
        else
        {
            name = FBBHVRManager.GetFriendName(indata.FacebookID);
        }

        // A name of two or more space-separated words keeps only the first, e.g. "Anna Maria
        // Lopez" becomes "Anna"; a one-word name stays whole.
        string[] nameAry = name.Split(' ');
        if (nameAry.Length >= 2)
        {
            name = nameAry[0];
        }

        int limitName = 8;
        if (TextManager.Instance.IsDoubleByte())
        {
            limitName = 5;
        }

        // The name is then cut to 8 characters, or 5 for double-byte text: "Christopher" becomes
        // "Christop".
        if (name.Length > limitName)
        {
            name = name.Substring(0, limitName);
        }

        this.playerName.Text = name;
        if (this.playerName.transform.parent != null)
        {
            UITextResizer component = this.playerName.transform.parent.GetComponent<UITextResizer>();
            if (component != null)
            {
                component.AdjustTextSize();
            }
        }
        this.score.text = indata.CurrentLevelScore.ToString();

        // The player's own row hides both buttons; other rows keep whatever state the buttons
        // already have.
        if (indata.IsPlayer)
        {
            this.checkedButton.SetActive(false);
            this.giftButton.SetActive(false);
        }
    }

    public void UpdatePhoto()
    {
        this.LoadPhoto(this.itemData.GetPhotoURL());
    }

    public void OnClicked()
    {
        this.uiControl.OnItemClicked(this.itemData);
        this.giftButton.SetActive(false);
        this.checkedButton.SetActive(true);
    }

    /// <summary>
    /// isPhotoLoaded means the attempt finished, not that it succeeded; ERROR and an invalid photo
    /// set it too, and the list hears OnLoadPhotoDone for each.
    /// </summary>
    public void PhotoEventHandler(string inURL, UtAsyncEvent inEvent, object inObject)
    {
        if (inEvent == UtAsyncEvent.COMPLETE)
        {
            this.isPhotoLoaded = true;
            if (inObject != null)
            {
                Texture photoTexture = (Texture) inObject;
                if (!FBBHVRManager.IsValidFBPhoto(photoTexture))
                {
                    notify.Warning(inURL + "[[ bad FB photo]]]");
                    this.uiControl.list.OnLoadPhotoDone();
                    // Returns right after notifying, so the call at the end does not notify the
                    // list a second time.
                    return;
                }
                else
                {
                    // Named by FacebookID, the same key LoadPhoto passes to GetAtlasCheckCache.
                    photoTexture.name = this.itemData.FacebookID;

                    UIAtlas atlas = UIAtlasPool.Instance.GetAtlas(photoTexture);
                    if (atlas != null)
                    {
                        this.photoSprite.atlas = atlas;
                    }
                    else
                    {
                        notify.Warning("Photo Atlas creation failed");
                    }
                    UIAtlasPool.SavePhotoToCache(photoTexture);
                }
            }
            else
            {
                notify.Warning("Photo load failed obj is null " + inURL);
            }
        }
        else if (inEvent == UtAsyncEvent.ERROR)
        {
            this.isPhotoLoaded = true;
            notify.Warning("Photo load failed " + inURL);
        }

        if (this.isPhotoLoaded)
        {
            this.uiControl.list.OnLoadPhotoDone();
        }
    }

    public void LoadPhoto(string photoURL)
    {
        // An empty URL goes straight to the ERROR path, so the flag is set and the list is
        // notified at once.
        if (photoURL == string.Empty)
        {
            this.PhotoEventHandler(photoURL, UtAsyncEvent.ERROR, null);
        }
        else
        {
            UIAtlas atlasCheckCache = UIAtlasPool.Instance.GetAtlasCheckCache(this.itemData.FacebookID);
            // A cached atlas is used without loading, and the list is notified synchronously.
            if (atlasCheckCache != null)
            {
                this.photoSprite.atlas = atlasCheckCache;
                this.isPhotoLoaded = true;
                this.uiControl.list.OnLoadPhotoDone();
            }
            else
            {
                ResourceManager.Load(photoURL, new RsResourceEventHandler(this.PhotoEventHandler), RsResourceType.IMAGE);
            }
        }
    }
}

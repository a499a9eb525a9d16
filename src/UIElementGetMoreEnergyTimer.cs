/*
 * Shows the countdown to the next energy life, or a full label when lives are at the maximum.
 * Enable and OnLivesUpdated read nextEnergyTime again from player data. Update redraws the m:ss
 * text only when the seconds value changes, and calls for the live reward again once that time has
 * passed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIElementGetMoreEnergyTimer: UIElementBase
{
    public UILabel textUI;

    public DMUILocalize fullLabel;

    private DateTime nextEnergyTime;

    int prevSec = -1;

    private static Notify notify = null;

    protected override void Awake()
    {
        if (notify == null) notify = new Notify(GetType().Name);
        base.Awake();
    }

    public override void Enable(Dictionary<string,string> propertyList)
    {
        GameData.Instance.PlayerInfo.UpdateLiveReward();
        nextEnergyTime = GameData.Instance.PlayerInfo.GetNextRewardTime();
        OnLivesUpdated((uint)GameData.Instance.PlayerInfo.Lives);
    }

    public void OnLivesUpdated(uint nl)
    {
        nextEnergyTime = GameData.Instance.PlayerInfo.GetNextRewardTime();
        // The swap between the full label and the timer happens only when fullLabel is assigned.
        if (fullLabel != null)
        {
            if (GameData.Instance.PlayerInfo.MaxLivesReached()) 
            { 
                fullLabel.gameObject.SetActive(true);
                textUI.gameObject.SetActive(false);
            }
            else 
            {
                fullLabel.gameObject.SetActive(false);
                textUI.gameObject.SetActive(true);
            }
        }
    }
	
	void Update()
	{
        if (!GameData.Instance.PlayerInfo.MaxLivesReached())
		{
			if(nextEnergyTime > DateTime.Now)
			{
				TimeSpan t = nextEnergyTime - DateTime.Now;
				int s = t.Seconds;
				// Only the Minutes and Seconds parts are shown, e.g. 2 min 5 s left gives "2:05";
				// any hours part is dropped.
				if(s != prevSec)
				{
					prevSec = s;
					if(s < 10)
					{
						textUI.text = t.Minutes.ToString() + ":0" + s.ToString();
					}
					else
					{
						textUI.text = t.Minutes.ToString() + ":" + s.ToString();
					}
				}
			}
			else
			{
				// When the due time has passed, UpdateLiveReward runs and the next due time is
				// read again.
				GameData.Instance.PlayerInfo.UpdateLiveReward();
                nextEnergyTime = GameData.Instance.PlayerInfo.GetNextRewardTime();
			}
		}
	}	
}

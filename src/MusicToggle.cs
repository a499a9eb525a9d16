/*
 * Shows whether music is on by swapping an icon to match MusicManager.Instance.MusicEnabled.
 * Enable and OnToggleMusic refresh the icon. If the manager is missing or not yet initialized, the
 * refresh is queued and Update retries it each frame until the manager is ready.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicToggle : UIElementBase {
	public string enabledIconName = string.Empty;
	public string disabledIconName = string.Empty;

	public UISprite icon;
	public UITemplatedButton buttonTemplate;

	/// <summary>
	/// Set when updateIcon could not read the setting; Update clears it just before retrying.
	/// </summary>
	private bool queuedRequest = false;
	
	public override void Enable (Dictionary<string, string> propertyList)
	{
		base.Enable (propertyList);
		updateIcon();
	}
	
	public void OnToggleMusic()
	{
		if(MusicManager.Instance != null)
		{
			MusicManager.Instance.MusicEnabled = !MusicManager.Instance.MusicEnabled;
			updateIcon();
		}
	}
	
	private void updateIcon()
	{
		if(MusicManager.Instance != null)
		{
			if(!MusicManager.Instance.isInitialized())
			{
				queuedRequest = true;
				return;
			}
			
			if(MusicManager.Instance.MusicEnabled)
			{
				setIcon(enabledIconName);
			}
			else
			{
				setIcon(disabledIconName);
			}
		}
		else
		{
			queuedRequest = true;
			return;
		}
	}
	
	/// <summary>
	/// The sprite wins when both are assigned. With neither assigned, nothing changes.
	/// </summary>
	private void setIcon(string name)
	{
		if(this.icon != null)
		{
			this.icon.spriteName = name;
		}
		else if(this.buttonTemplate != null)
		{
			this.buttonTemplate.setIconButtonTo(name);
		}
	}
	
	void Update()
	{
		if(queuedRequest)
		{
			if(MusicManager.Instance != null && MusicManager.Instance.isInitialized())
			{
				queuedRequest = false;
				updateIcon();
			}
		}
	}
}

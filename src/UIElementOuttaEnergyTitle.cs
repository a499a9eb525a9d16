/*
 * Sets the title's localization key from the titleText property on Init; without that property the
 * title is left unchanged.
 */
using System.Collections.Generic;

using UnityEngine;

 
public class UIElementOuttaEnergyTitle : UIElementBase
{
    public DMUILocalize titleLabel;
	
	#region NOTIFY
    /// <summary>
    /// Created once by the first Awake and shared by all instances.
    /// </summary>
    static private Notify notify = null;
    protected override void Awake()
    {
        if (notify == null)
            notify = new Notify(GetType().Name);

        base.Awake();
    }
    #endregion

    public override void Init(Dictionary<string, string> propertyList)
    {
        if (propertyList != null)
        {
            if (propertyList.ContainsKey("titleText"))
            {
                titleLabel.setKey(propertyList["titleText"], true);
            }
        }
    }
}

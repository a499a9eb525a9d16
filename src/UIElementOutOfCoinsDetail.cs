/*
 * Builds the localized out-of-coins text from Init's properties, filling in a coin count and a
 * localized item name.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIElementOutOfCoinsDetail : UIElementBase
{
    public UISysFontLabel detailLabel;

    private int coinsNum;

    public string detailTextDevonKey = string.Empty;

    private string nameOfItemToBuy = string.Empty;

    #region text

    public override void Init( Dictionary<string, string> propertyList )
    {
        // initialize variables from UIIdentifierList
        if ( propertyList != null )
        {
            if ( propertyList.ContainsKey( "coinsNum" ) )
            {
                // int.Parse throws on a non-numeric value, and a missing key leaves the count at
                // 0.
                coinsNum = int.Parse( propertyList[ "coinsNum" ] );
            }

            if ( propertyList.ContainsKey( "nameOfItemToBuy" ) )
            {
                nameOfItemToBuy = TextManager.Instance.getString( controller.GetUIIdentifier(), propertyList[ "nameOfItemToBuy" ] );
            }
        }
        // The count and the item name go in as the first and second format arguments, so the text
        // at detailTextDevonKey must use them in that order.
        detailLabel.Text = TextManager.Instance.getStringWithParams(controller.GetUIIdentifier(), detailTextDevonKey, new object[]{ coinsNum, nameOfItemToBuy });
    }

    #endregion
}

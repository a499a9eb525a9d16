/*
 * A letter UI element whose Init ignores the property list and does not call the base Init.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIElementLetter : UIElementBase
{
    protected override void Awake()
    {
        base.Awake();        
    }   
    
    
	public override void Init(Dictionary<string,string> propertyList)
	{			
	}

}

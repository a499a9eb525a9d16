using System.Collections.Generic;
using UnityEngine;

// Base of every UI element on a screen: registered by its screen's UIControlBase.LoadUI, which sets
// Controller, then calls Init once; EnableUI calls Enable on every show.
public class UIElementBase : MonoBehaviour
{
	protected UIControlBase controller;

	public UIControlBase Controller
	{
		get { return controller; }
		set { controller = value; }
	}

	protected virtual void Awake()
	{
	}

	public virtual void Init(Dictionary<string, string> propertyList)
	{
	}

	public virtual void Enable(Dictionary<string, string> propertyList)
	{
	}

	public virtual void OnPoppedToTop(ScreenType prevTopType)
	{
	}

	public virtual void OnStacked(ScreenType newTopType)
	{
	}

	// The element's name, local position and local scale; subclasses add their own keys.
	public virtual Dictionary<string, string> WriteAttributesToDictionary()
	{
		Dictionary<string, string> attributes = new Dictionary<string, string>();
		attributes.Add("name", name);
		attributes.Add("localPosition", StringUtils.formatVector3(transform.localPosition));
		attributes.Add("localScale", StringUtils.formatVector3(transform.localScale));
		return attributes;
	}

	public virtual void ReadAttributesFromDictionary(Dictionary<string, string> attributes)
	{
		name = attributes["name"];
		transform.localPosition = StringUtils.stringToVector3(attributes["localPosition"]);
		transform.localScale = StringUtils.stringToVector3(attributes["localScale"]);
	}
}

/*
 * Generic modal prompt with optional OK, Yes, No and Close buttons and a localized message, set up
 * from keys in the property list passed to EnableUI. EnableUI clears every callback, so callers
 * must assign the on*Callback fields after showing the prompt. A button press normally starts the
 * out transition and remembers the matching callback, and OnTransitioinOutEnd pops the screen
 * before running it. With sendCallbackOnPress the callback runs immediately and the prompt stays
 * open.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIControlPrompt : UIControlBase {
	/// <summary>
	/// The field is static, so the first prompt to wake creates the logger for every prompt.
	/// </summary>
	private static Notify notify = null;
	public UIElementText yesButton;
	public UIElementText noButton;
	public UIElementText okButton;
	public UIElementBase closeButton;
	public UIElementText messageText;
	public UIPromptButtonCallback onOkCallback;
	public UIPromptButtonCallback onYesCallback;
	public UIPromptButtonCallback onNoCallback;
	public UIPromptButtonCallback onCloseCallback;
	/// <summary>
	/// Holds the callback picked by the last button press until the out transition ends.
	/// </summary>
	UIPromptButtonCallback currentDelegateMethod;
	bool sendCallbackOnPress;
	
	public override void LoadUI (Dictionary<string, string> propertyList) {
		base.LoadUI(propertyList);
		yesButton = (UIElementText)FindElement("PanelPromptYes");
		noButton = (UIElementText)FindElement("PanelPromptNo");
		okButton = (UIElementText)FindElement("PanelPromptOk");
		closeButton = FindElement("PanelDlgCloseBtn");
		messageText = (UIElementText)FindElement("PanelPromptMessage");
	}

	public override void EnableUI(Dictionary<string, string> propertyList) {
		base.EnableUI (propertyList);
		sendCallbackOnPress = false;
		onOkCallback = onYesCallback = onNoCallback = onCloseCallback = null;
		// Every button starts hidden, and only the show* keys that are present turn buttons on.
		// Only the presence of a key matters, never its value.
		InitButtons(false, false, false, false);
		if (propertyList != null) {
			if (propertyList.ContainsKey("showOK")) {
				NGUITools.SetActive(okButton.gameObject, true);
			}
			if (propertyList.ContainsKey("showYes")) {
				NGUITools.SetActive(yesButton.gameObject, true);
			}
			if (propertyList.ContainsKey("showNo")) {
				NGUITools.SetActive(noButton.gameObject, true);
			}
			if (propertyList.ContainsKey("showClose")) {
				NGUITools.SetActive(closeButton.gameObject, true);
			}
			if (propertyList.ContainsKey("messageKey")) {
				messageText.SetTextByKey(propertyList["messageKey"]);
			}
			if (propertyList.ContainsKey("sendCallbackOnPress")) {
				sendCallbackOnPress = true;
			}
		}
		isInTransition = true;
		playScreenTransition(true, "OnTransitionEnd");
	}

	public void InitButtons(bool close, bool yes, bool no, bool ok) {
		if (closeButton != null) {
			NGUITools.SetActive(closeButton.gameObject, close);
		}
		if (yesButton != null) {
			NGUITools.SetActive(yesButton.gameObject, yes);
		}
		if (noButton != null) {
			NGUITools.SetActive(noButton.gameObject, no);
		}
		if (okButton != null) {
			NGUITools.SetActive(okButton.gameObject, ok);
		}
	}
	
	public void SetMessage(string str) {
		messageText.SetText(str);
	}

	public void SetMessageLocalized(string str) {
		messageText.SetTextByKey(str);
	}
	
	public override bool OnBtnClose() {
		if (!base.OnBtnClose()) {
			return false;
		}
		isInTransition = true;
		playScreenTransition(false, "OnTransitioinOutEnd");
		currentDelegateMethod = onCloseCallback;
		return true;
	}
	
	public void OnBtnOK() {
		// base.OnBtnClose is the shared input gate here, not this class's override, so this path
		// neither plays the close transition nor picks onCloseCallback.
		if (!base.OnBtnClose()) {
			return;
		}
		// If the callback is null, tryCallbackOnPress returns false and the prompt falls back to
		// closing normally.
		if (sendCallbackOnPress && tryCallbackOnPress(onOkCallback)) {
			return;
		}
		isInTransition = true;
		playScreenTransition(false, "OnTransitioinOutEnd");
		currentDelegateMethod = onOkCallback;
	}
	
	public void OnBtnYes() {
		if (!base.OnBtnClose()) {
			return;
		}
		if (sendCallbackOnPress && tryCallbackOnPress(onYesCallback)) {
			return;
		}
		isInTransition = true;
		playScreenTransition(false, "OnTransitioinOutEnd");
		currentDelegateMethod = onYesCallback;
	}
	
	public void OnBtnNo() {
		if (!base.OnBtnClose()) {
			return;
		}
		if (sendCallbackOnPress && tryCallbackOnPress(onNoCallback)) {
			return;
		}
		isInTransition = true;
		playScreenTransition(false, "OnTransitioinOutEnd");
		currentDelegateMethod = onNoCallback;
	}

	protected override void Awake () {
		if (notify == null) {
			notify = new Notify(this.GetType().Name);
		}
		base.Awake();
	}

	//returns false if the callback wasn't defined.
	bool tryCallbackOnPress(UIPromptButtonCallback callback) {
		if(callback != null) {
			callback();
			return true;
		}
		notify.Warning("UIControlPrompt.cs > tryCallbackOnPress(): tried sending callback on press, but no callback was defined!");
		return false;
	}
	
	public void OnTransitionEnd() {
		isInTransition = false;
	}
	
	public void OnTransitioinOutEnd() {
		isInTransition = false;
		// The screen is popped before the callback runs, so the callback can push or pop screens
		// after this prompt has already been removed.
		UIManagerMS.Instance.PopScreen();
		if (currentDelegateMethod != null) {
			currentDelegateMethod();
		}
	}

	public override void OnEscapeButtonClickedHigh () {
		// Escape only acts while this prompt is the top screen and no earlier handler has set
		// escapeHandled. Setting the flag stops lower screens from also reacting.
		if (UIManagerMS.Instance.CurrentScreen == this && !UIManagerMS.escapeHandled) {
			OnBtnClose();
			UIManagerMS.escapeHandled = true;
		}
	}
	
	public override void OnEscapeButtonClickedLow () {
	}
}

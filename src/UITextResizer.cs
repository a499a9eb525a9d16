/*
 * Shrinks a label so its text fits within maxWidth and maxHeight, either by scaling this transform
 * or by lowering the font size. AdjustTextSize starts the UpdateSize coroutine. It waits two
 * frames so the label can report its measured pixel size, then applies the smaller of the two fit
 * ratios.
 */
using UnityEngine;
using System.Collections;

public class UITextResizer : MonoBehaviour{

	public UISysFontLabel textLabel;
	public UILabel textUILabel;

	public float maxWidth = 0;
	public float maxHeight = 0;
	public bool useFontSize = false;


	// Use this for initialization
	private static Notify notify = null;
	void Awake (){

		if(notify == null) {
			notify = new Notify(this.GetType().Name );
		}
		textLabel = GetComponentInChildren<UISysFontLabel>();
		textUILabel = GetComponentInChildren<UILabel>();
	}
	
	public IEnumerator UpdateSize(){
		
		// A limit of zero or less means that dimension is unconstrained; with both unset nothing
		// is done.
		if(maxWidth <=0 && maxHeight <=0) yield break;
		
		// Two frames pass before reading TextWidthPixels and TextHeightPixels.
		int attempts = 2;
		for(int i = 0; i < attempts; i++) {
			yield return null;
		} ;
		
		if(textLabel != null) {
			
			float width  = textLabel.TextWidthPixels;
			float height = textLabel.TextHeightPixels;
			
			// With width 200, maxWidth 100 and no height limit, the ratios are 0.5 and 1, so the
			// smaller value 0.5 is used.
			float widthScale  = (maxWidth  > 0) ? (maxWidth /width) : 1.0f;
			float heightScale = (maxHeight > 0) ? (maxHeight/height): 1.0f;
			float scale = (widthScale > heightScale) ? heightScale : widthScale;
			
			// Only ever shrinks: text that fits has its scale reset to one, even in font-size
			// mode. The int cast truncates the new font size.
			if(scale < 1.0f) {

				if (useFontSize){
					textLabel.FontSize = (int)(textLabel.FontSize * scale);
				}else{
					this.transform.localScale = Vector3.one * scale;
					textLabel.ForceRedraw();
				}

			} else {
				this.transform.localScale = Vector3.one;
			}
		}
	}
	
	public void AdjustTextSize()	{

		StartCoroutine(UpdateSize());
	}
}

/*
 * Loads a texture from an asset bundle in the background and, when it arrives, sets it as the main
 * texture of the logo renderer's material.
 */
#define SHOW_WARNING
using UnityEngine;

public class UIElementTitleLogo : UIElementBase
{
    public Renderer logoMesh;
    private static Notify notify = null;

    protected override void Awake()
    {
        if (notify == null)
        {
            notify = new Notify(base.GetType().Name);
        }
        base.Awake();
    }

    public void LogoEventHandler(string inURL, UtAsyncEvent inEvent, object inObject)
    {
        if (inEvent == UtAsyncEvent.COMPLETE)
        {
            if (inObject != null)
            {
                // Only a COMPLETE event with a non-null object changes the logo; ERROR and null
                // results only warn, and other events are ignored.
                this.logoMesh.material.SetTexture("_MainTex", (Texture) inObject);
            }
            else
            {
                notify.Warning("logo load failed obj is null " + inURL);
            }
        }
        else if (inEvent == UtAsyncEvent.ERROR)
        {
            notify.Warning("logo load failed " + inURL);
        }
    }

    public void LoadLocalizedLogo(string bundle, string logoname)
    {
        ResourceManager.LoadAssetFromBundleAsync(bundle, logoname, LogoEventHandler, typeof(Texture));
    }
}

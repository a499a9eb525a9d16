/*
 * Runs in the editor too. On each Layout event after a screen size change, it rescales
 * uiMeasureGrids to fit inside the UI camera's visible area at the grid's depth.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIMeasureGrids : MonoBehaviour {
    public GameObject uiMeasureGrids;

    private Vector2 currentResolution;
    private Camera uiCamera;

    private static Notify notify = null;
    void Awake()
    {
        if(notify == null)
        {
            notify = new Notify(this.GetType().Name);
        }
    }
    void OnGUI()
    {
        if(Event.current.type == EventType.Layout)
        {
            if(currentResolution.x != Screen.width || currentResolution.y != Screen.height)
            {
                if(uiCamera == null)
                {
                    Camera[] cameras = Camera.allCameras;

                    foreach(Camera camera in cameras)
                    {
                        // The UI camera is one whose culling mask includes layer 9. If several
                        // match, the last one in the list wins.
                        if((camera.cullingMask & (1 << 9)) != 0)
                            uiCamera = camera;
                    }
                }

                Vector3 origin = uiCamera.ScreenToWorldPoint( new Vector3(0, 0, uiMeasureGrids.transform.position.z - uiCamera.transform.position.z));
                Vector3 topRight = uiCamera.ScreenToWorldPoint( new Vector3(Screen.width, Screen.height, uiMeasureGrids.transform.position.z - uiCamera.transform.position.z));
                float width = topRight.x - origin.x;
                float height = topRight.y - origin.y;
                
                Vector3 refWH = uiMeasureGrids.transform.localScale;         

                // Both axes are scaled by the smaller ratio so the grid fits, e.g. a 16x9 view
                // with localScale (4,4,1) gives ratios 4 and 2.25, and so a scale of (9,9,2.25).
                float scaleForWidth = width/refWH.x;
                float scaleForHeight = height/refWH.y;

                if(scaleForWidth > scaleForHeight)
                    uiMeasureGrids.transform.localScale = refWH * scaleForHeight; 
                else
                    uiMeasureGrids.transform.localScale = refWH * scaleForWidth; 

                // Stored so the rescale runs only once per resolution.
                currentResolution.x = Screen.width;
                currentResolution.y = Screen.height;
            }
        }
    }


}

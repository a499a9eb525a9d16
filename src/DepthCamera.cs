/*
 * Renders its camera with a replacement shader into a static RenderTexture. It exposes that
 * texture, a world-to-clip matrix, the shadow strength and the depth bias as global shader values.
 * DoInit, run from Start, sizes the texture, sets the replacement shader and marks the component
 * initialized. Reset then pushes all the globals and binds the render target. LateUpdate resends
 * only the values that changed, but rebinds the texture every frame. When SystemManager reports no
 * depth-camera support, the component disables itself and its Camera.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class DepthCamera : MonoBehaviour
{
	/// <summary>
	/// Static, so all DepthCamera instances share one texture; it is replaced whenever any instance
	/// computes a different size.
	/// </summary>
	static RenderTexture SharedRTT;
	
    bool Initialized = false;

    private int _width;

    private int _height;

	public Shader depthShader;
	
	public float ShadowStrength = 0.5f;
	public float DepthBias = 0.02f;

	public int width = 128;

	public int height = 128;

    public Dictionary<string, float> QualitySettingSizeMultipliers = new Dictionary<string, float>();

    public string globalShaderName = "_CameraDepthTexture";

	Vector3 cachedPosition = Vector3.zero;
	Quaternion cachedRotation = Quaternion.identity;

	float cachedShadowStrength = 0.5f;
	float cachedDepthBias = 0.02f;
	
	private static Notify notify = null;
    private void Awake() 
	{ 
        if( notify == null) 
		{ 
			notify = new Notify(GetType().Name); 
		} 
	} 	
    
    #region monobehaviour methods
	
	private bool _useDepthCamera() {
		return SystemManager.UseDepthCamera();
	}

    private void Start()
    {
        DoInit();
    }

    private void OnEnable()
    {
		if (_useDepthCamera()) {
			_updateRTTs();
			// OnEnable runs before Start, so on the first enable Initialized is still false and
			// Reset does nothing; later re-enables push the globals again.
			Reset();
		} else {
			notify.Warning("DepthCamera.OnEnable System does not support depth camera");
			_disableSelf();
		}
    }

    public void Reset()
    {
        if (Initialized && _useDepthCamera())
        {
            Shader.SetGlobalFloat("_ShadowStrength", this.ShadowStrength);
            Shader.SetGlobalFloat("_DepthBias", this.DepthBias);
            // Applied right to left: worldToCameraMatrix moves world points into camera space,
            // then projectionMatrix moves them into clip space.
            Shader.SetGlobalMatrix("_CameraDepthProjectionMatrix", this.camera.projectionMatrix * this.camera.worldToCameraMatrix);
			
            cachedPosition = this.camera.transform.position;
            cachedRotation = this.camera.transform.rotation;
			cachedShadowStrength = this.ShadowStrength;
			cachedDepthBias = this.DepthBias;

			this.camera.targetTexture = SharedRTT;
        }
    }

    void LateUpdate()
    {
        // The cached copies let the matrix be resent only after the camera moves or turns.
        if (this.camera.transform.position != cachedPosition ||
            this.camera.transform.rotation != cachedRotation)
        {
            cachedPosition = this.camera.transform.position;
            cachedRotation = this.camera.transform.rotation;
            Shader.SetGlobalMatrix("_CameraDepthProjectionMatrix", this.camera.projectionMatrix * this.camera.worldToCameraMatrix);
        }
		
		if(this.ShadowStrength != cachedShadowStrength)
		{
			cachedShadowStrength = this.ShadowStrength;
            Shader.SetGlobalFloat("_ShadowStrength", this.ShadowStrength);
		}
		
		if(this.DepthBias != cachedDepthBias)
		{
			cachedDepthBias = this.DepthBias;
            Shader.SetGlobalFloat("_DepthBias", this.DepthBias);
		}
		
		Shader.SetGlobalTexture("_CameraDepthTexture", SharedRTT);
    }
	
	private void _updateRTTs() {
		if (notify != null) {
		}
		_recalculateSize();
        // Rebuilt only when missing, or when the size computed for the current quality level
        // differs; the 16 is the depth-buffer bit count.
        if (SharedRTT == null || _width != SharedRTT.width || _height != SharedRTT.height)
        {
			SharedRTT = new RenderTexture(_width, _height, 16, RenderTextureFormat.Default);
            SharedRTT.Create();
			if (SharedRTT == null) {
                notify.Warning("There was a problem creating depth texture, disabling depth camera.");
				_disableSelf();
			}
        }
		if (notify != null) {
		}
	}
	
	private void _disableSelf() {
		// Also switches off the Camera on this GameObject so it stops rendering.
		Camera nonDepthCamera = this.gameObject.GetComponent<Camera>();
		if (nonDepthCamera != null) {
			nonDepthCamera.enabled = false;
		}
		this.enabled = false;
	}
	
    #endregion

    #region public methods

    public void DoInit()
    {
		if (_useDepthCamera()) {
			if (notify != null) {
			}
			_updateRTTs();
			// Forces a square aspect, whatever width and height are.
			this.camera.aspect = 1.0f;
	        this.camera.SetReplacementShader(this.depthShader, null);
	        Initialized = true;
	        Reset();
		} else {
			if (notify != null) {
			}
			_disableSelf();
		}		
    }

    public bool hasQualitySizeMultiplier(string n)
    {
        return QualitySettingSizeMultipliers.ContainsKey(n);
    }

    public float qualitySizeMultiplier(string n)
    {
        if (!hasQualitySizeMultiplier(n))
        {
            // -1 signals that no multiplier is stored for that quality name.
            return -1.0f;
        }
        return QualitySettingSizeMultipliers[n];
    }

    public void setQualityMultiplier(string n, float m)
    {
        this.QualitySettingSizeMultipliers[n] = m;
    }

    private void _recalculateSize()
    {
        // Multipliers are keyed by the current quality level's name, and a name with no entry
        // keeps 1.0.
        string curQualityName = QualitySettings.names[QualitySettings.GetQualityLevel()];
        float multiplier = 1.0f;
        if (QualitySettingSizeMultipliers.ContainsKey(curQualityName))
        {
            multiplier = QualitySettingSizeMultipliers[curQualityName];
        }
        // Example: width 128 with multiplier 0.6 gives RoundToInt(76.8) = 77, and the closest
        // power of two is 64; a multiplier of 2 gives 256.
        _width = Mathf.ClosestPowerOfTwo( Mathf.RoundToInt((float)width * multiplier) );
        _height = Mathf.ClosestPowerOfTwo( Mathf.RoundToInt((float)height * multiplier) );
    }

    #endregion
}

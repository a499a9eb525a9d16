/*
 * Base class for achievement handling. Awake disables a component whose IsCurrentPlatform is
 * false, destroys the GameObject of any later duplicate, and otherwise makes the component the
 * persistent static Instance. The base methods only record the Init callback: setting and
 * resetting do nothing, and getting returns 0.
 */
using UnityEngine;

public class AchievementManager : MonoBehaviour
{
    public static bool ForceUseEditor = false;
    
    private static Notify notify = null;
    
    public static bool isReady = false;
    
    public static AchievementManager Instance = null;
    
    /// <summary>
    /// Stored here so that subclasses finishing asynchronously can report back later.
    /// </summary>
    protected AchievementEventHandler initHandler = null;
    
    public virtual bool IsCurrentPlatform()
    {
        return false;
    }
    
    protected virtual void Awake()
    {
		if (notify == null) {
			notify = new Notify(GetType().Name);
		}
		
        if (!IsCurrentPlatform()) {
            enabled = false;
            return;
        }
        
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    
    public virtual void Init(AchievementEventHandler callback)
    {
        initHandler = callback;
    }
    
    public virtual void SetAchievement(string id, float percentage)
    {
    }
    
    public virtual float GetAchievement(string id)
    {
        return 0f;
    }
    
    public virtual void ResetAchievements() {}
}

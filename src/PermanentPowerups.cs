using UnityEngine;


abstract public class PermanentPowerups : MonoBehaviour
{
    protected PermanentPowerupTypes permanentPowerupType = PermanentPowerupTypes.NONE;

    void Update()
    {
    }

    /// <summary>
    /// NONE is -1, so BiggerStack is 0, ExtraLives is 2, and SIZE equals the count, 3.
    /// </summary>
    public enum PermanentPowerupTypes
    {
        NONE = -1,
        BiggerStack,        //larger stack = one more row during levels
        ExtraMoves,         //extra player move = one more move during levels
        ExtraLives,         //extra player life = player has the chance to use a Second Chance

        SIZE
    };
}

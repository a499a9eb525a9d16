/*
 * Lists the on-demand powerup kinds and turns a name back into its kind by testing each enum name
 * in turn.
 */
using UnityEngine;

public class OnDemandPowerupTypes {

    public enum Type
    {
        NONE = -1,
        CropDuster = 0,  
        Fertilizer = 1, 
        Telepathy = 2,
        ClearStack = 3,
        BlackHole = 4,
        BlockPainter = 5,

        SIZE
    };

    static public Type stringToType(string name)
    {
        // SIZE (6) bounds the loop because the values 0 to 5 have no gaps, so NONE is never
        // matched and an unknown name falls through.
        for (int i = 0; i < (int)OnDemandPowerupTypes.Type.SIZE; i++)
        {
            if (((OnDemandPowerupTypes.Type)i).ToString() == name)
            {
                return (OnDemandPowerupTypes.Type)i;
            }
        }
        return Type.NONE;
    }
}

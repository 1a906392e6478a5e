using System;
using UnityEngine;

public class FlappyManager : Singleton<FlappyManager>
{
	internal const float FLAP_START_X           = 0.0f;		// flap begins
	internal const float RIDER_POS_Y            = 70.0f;		// rider position
	internal const float FLAP_START_OFFSET_Z    = -12.0f;	// intro begins on front of rider runner begins
	internal const float FLAPMAP_DISTANCE       = 20.0f;	// distance between one flapmap the other

    internal const float FLAP_MOVE_SPEED        = -0.3f;    // background moving speed
    internal const float FLAP_SPEED             =  1.2f;    // fly speed
    internal const float FLAP_GRAVITY_MOD       = 2.0f;     // gravity power
    internal const float FLAP_GRAVITY_LIMIT     = -0.5f;     // gravity max
    internal const float FLAP_MAX_Y             = 89.0f;     // top limit
    internal const float FLAP_MIN_Y             = 54.0f;     // bottom limit
    internal const float FLAP_FALL_Y            = 50.0f;     // fall down and gameover
    
    public const float FLAP_START_BOTTOM_Y      = 58.0f;      // no flop down fly start position
    public const float FLAP_START_TOP_Y         = 89.0f;      // land on the infinite ground fly start position
    public const int   FLAP_GROUND_COUNT        = 8;     // first ground = top position start 

    public const float RECYCLE_DISTANCE         = 8f;    // destroy and create maps

    /// <summary>
    /// Random.Range with ints excludes the maximum, so n = 8 gives 2 to 6.
    /// </summary>
    public static int RandomGroundCount(int n)
    {
        return UnityEngine.Random.Range(2, n-1);
    }

    /// <summary>
    /// Puts the first checkpoint 2 units beyond the intro offset. zStart 100 gives 100 - 12 - 2 =
    /// 86.
    /// </summary>
    public static float GetFirstCheckpoint(float zStart)
    {
        return zStart + FLAP_START_OFFSET_Z - 2f;
    }
}

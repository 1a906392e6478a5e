/*
 * Marks an object with the world it belongs to; for example, TakoJumpTrigger reads it.
 */
using UnityEngine;

public class WorldObject : MonoBehaviour {

	public GameEnum.GameWorld world;
}

/*
 * Immutable record of one swipe, holding its start point, end point and displacement.
 */
using UnityEngine;

public class SwipeEvent	{
	public readonly Vector2 startPos;
	public readonly Vector2 endPos;
	public readonly Vector2 dPos;

	public SwipeEvent(Vector2 startPos, Vector2 endPos)	{
		this.startPos = startPos;
		this.endPos = endPos;
		dPos = endPos - startPos;
	}
}

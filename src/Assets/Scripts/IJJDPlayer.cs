/*
 * JJD player contract: position, danger and safe signals, and squash and jump actions with
 * matching events.
 */
using UnityEngine;
using System;

public interface IJJDPlayer{
	
	event Action OnSquashed;
	event Action OnJumped;
	event Action OnJumpEnded;
	
	Vector3 Position { get;}
	void OnDanger();
	void OnSafe();
	void Squash();
	void Jump();
	
	
}

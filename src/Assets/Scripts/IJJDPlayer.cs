using UnityEngine;
using System;

public interface IJJDPlayer{
	
	event Action OnDzighed;
	event Action OnJumped;
	event Action OnJumpEnded;
	
	Vector3 Position { get;}
	void OnDanger();
	void OnSafe();
	void Dzigh();
	void Jump();
	
	
}

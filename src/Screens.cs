/*
 * Screen lifecycle contract: Enter, per-frame Draw, Exit, and a back-press handler that returns a
 * bool.
 */
using UnityEngine;
using GameEnum;

internal interface IScreen
{
	void Enter();
	void Draw();
	void Exit();
	bool OnBackPressed();
}

using System.Linq;
using GameEnum;
using UnityEngine;
using Xunit;

// The box-stacking mini game (JJD) that JJDTrigger starts in a run.
public class JJDTests : GameTest {
	[Fact]
	public void BoxesFallAndStackTheTakoClimbsThemUntilSquashedThenTheRunGoesOn() {
		PersonalManager.Instance.FinishTutorial();
		Program.RegisterScenes();
		Host.LoadLevel(0);
		Run("wait 1.2");
		Run("tap 240 605");
		Run("wait 1");
		var game = Singleton<GameManager>.Instance;
		GameManager.Runner.TakeItem();		// JJDTrigger's calls
		GameManager.Runner.EnterJJD();
		Assert.True(RunUntil(() => game.GetMode() == GameState.JJD && game.IsPaused(), 3f));
		Run("tap 433 277");		// close the info popup
		System.Func<JJDBox[]> boxes = () => Object.FindObjectsOfType(typeof(JJDBox)).Cast<JJDBox>().ToArray();
		Assert.True(RunUntil(() => boxes().Length == 12, 5f));

		// Walk under the gap of the falling row (hold beside the tako), it lifts the tako onto the row
		Transform tako = GameManager.Runner.transform;
		float gapZ = boxes().Single(b => b.IsEmpty).transform.position.z;
		for (int i = 0; i < 20 && Mathf.Abs(tako.position.z - gapZ) > 0.5f; i++) {
			float x = Camera.main.WorldToScreenPoint(tako.position).x + (gapZ > tako.position.z ? 100f : -100f);
			Run("hold " + (int)x + " 400 0.05");
		}
		Assert.True(RunUntil(() => tako.position.y > 9.5f, 4f));
		Assert.True(boxes().Count(b => b.rigidbody.isKinematic && Mathf.Abs(b.transform.position.y - 8.2f) < 0.01f) >= 5);

		// Standing still, the next row squashes it and the run goes on
		Assert.True(RunUntil(() => game.GetMode() == GameState.NORMAL, 10f));
		Assert.Empty(boxes());
		Assert.Equal(0f, tako.position.x);
		Assert.Empty(Host.Errors);
	}
}

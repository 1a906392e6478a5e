/*
 * Plays one shared particle system at a screen point; Start must run first, since it stores the
 * transform, particle system and preview camera in the statics Show uses.
 */
using UnityEngine;

public class UIParticle : MonoBehaviour
{
	private static Transform particleTransform;
	private static ParticleSystem uiParticle;
	
	private static Camera previewCamera;

	void Start()
	{
		particleTransform = transform;
		uiParticle = particleSystem;

		previewCamera = Singleton<GUIManager>.Instance.CameraPreview;
	}

	public static void Show(Vector2 screenPos)
	{
		Vector3 pos = previewCamera.ScreenToWorldPoint(
			new Vector3(screenPos.x, screenPos.y, previewCamera.nearClipPlane));
		
		particleTransform.position = pos;

		uiParticle.Simulate(0.0001f);
		uiParticle.Play();
	}
}

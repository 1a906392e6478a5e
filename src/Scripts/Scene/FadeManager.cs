using UnityEngine;
using System.Collections;

/// <summary>
/// Screen overlay fade that persists across scenes. Only one fade runs at a time, and requests made
/// during a fade are ignored.
/// </summary>
public class FadeManager : Singleton<FadeManager>
{
	public delegate void CallBackFunction();

	private GameObject fadeObject;

	// flag, indicating whether fading is in progress.
	private bool isFading = false;

	// color for overlay object.
	private Color overlayColor;

	// current overlay screen rect.
	private Rect screenRect;

	// this object's GUITexture.
	private GUITexture fadeTexture;

	// whether fading is in progress.
	public bool IsFading
	{
		get { return isFading; }
	}

	void Awake() {
		// The object must survive the LoadLevel that a fade itself triggers.
		DontDestroyOnLoad(gameObject);

		// create fade object.		
		fadeObject		  		   = gameObject;						    // set parent object.
			// GUITexture uses viewport coordinates, so 0.5,0.5 is the screen centre. z sets its
			// draw order among GUI elements.
			fadeObject.transform.position 	   = new Vector3(0.5f, 0.5f, 15.0f);	// set this object's parameter default.
			fadeObject.name		   = "Fade Manager";

		fadeTexture 			   = fadeObject.AddComponent<GUITexture>();
			fadeTexture.texture    = (Texture)Resources.Load("Textures/UI/fadeTex"); 

			isFading               = false;
			overlayColor           = Color.black;
	}

	void StartFade(bool fadeIn, Color fadeColor, float duration, string nextScene, CallBackFunction func) {
		// Fade sets isFading before its first yield, so the flag is already true when
		// StartCoroutine returns.
		if(isFading == false) {
			overlayColor = fadeColor;
			// start coroutine to fading.
			StartCoroutine( Fade(fadeIn, duration, nextScene, func) );
		}
	}

	public void StartFade(bool fadeIn, Color fadeColor, float duration) {
		StartFade(fadeIn, fadeColor, duration, null, null);
	}
	
	public void StartFade(bool fadeIn, Color fadeColor, float duration, string nextScene) {
		StartFade(fadeIn, fadeColor, duration, nextScene, null);
	}
		
	public void StartFade(bool fadeIn, Color fadeColor, float duration, CallBackFunction func) {
		StartFade(fadeIn, fadeColor, duration, null, func);
	}
	
	/// <summary>
	/// Stopping midway leaves the overlay at its current alpha and skips both the scene load and
	/// the callback.
	/// </summary>
	internal void StopFade() {
		StopAllCoroutines();
		isFading = false;
	}

	IEnumerator Fade(bool fadeIn, float duration, string nextScene, CallBackFunction func) {
		if(fadeTexture.enabled == false)
			fadeTexture.enabled = true;

		// now isFading flag on.
		isFading = true;

		// set appropriate alpha value.
		overlayColor.a 	   = (fadeIn == true) ? 0 : 1;		

		// elapsed time.
		float elapsedTime = 0.0f;

		// Fade-in takes the overlay from clear to opaque, covering the screen; fade-out clears it.
		while(elapsedTime < duration) {
			elapsedTime += Time.deltaTime;

			// if fade in, from 0.0 to 1.0. if fade out from 1.0 to 0.0.
			overlayColor.a = (fadeIn == true) ?
							  Mathf.Lerp(0.0f, 1.0f, elapsedTime/duration) :
							  Mathf.Lerp(1.0f, 0.0f, elapsedTime/duration);

			// set alpha value.
			fadeTexture.color = overlayColor;

			yield return null;
		}

		// a duration of zero never enters the loop: the end value is set here.
		overlayColor.a = (fadeIn == true) ? 1 : 0;
		fadeTexture.color = overlayColor;

		// now isFading flag off.
		isFading = false;

		// if fade out, disable texture.
		if(fadeIn == false) {
			// Only a finished fade-out hides the texture; after a fade-in it stays covering the
			// screen.
			fadeTexture.enabled = false;
		}


		// if nextScene str have a something, load scene.
		if(nextScene != null) {
			// A scene name takes precedence, and the callback is not called when one is given.
			Application.LoadLevel(nextScene);
		} else {
			// if not, call function.
			if(func != null)
			   func();
		}
	}
}

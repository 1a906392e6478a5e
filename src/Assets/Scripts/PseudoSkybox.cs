/*
 * Keeps a three-face sky box moving with the main camera along z and swaps its face textures for
 * each game world. Awake takes the shared materials of the child faces Top, Front and Bottom and
 * preloads only the Normal world's textures. SetSkybox loads any other world on first use and
 * caches it in arrays indexed by the world's int value. Because shared materials are changed,
 * every renderer using them changes too.
 */
using UnityEngine;

using GameEnum;

public class PseudoSkybox : Singleton<PseudoSkybox> {
	
	Texture[] skyTopTextures;
	Texture[] skyMidTextures;
	Texture[] skyBottomTextures;
	
	Transform cameraTransform;
	Transform boxTransform;
	float zOffset;
	Material skyTopMat;
	Material skyMidMat;
	Material skyBottomMat;
	void Awake(){
		instance = this;
		boxTransform = transform;
		
		skyTopMat = boxTransform.Find("Top").renderer.sharedMaterial;
		skyMidMat = boxTransform.Find("Front").renderer.sharedMaterial;
		skyBottomMat = boxTransform.Find("Bottom").renderer.sharedMaterial;
		// The length equals the number of worlds, so every cast GameWorld value is a valid index.
		skyTopTextures = new Texture[System.Enum.GetValues(typeof(GameWorld)).Length];
		skyMidTextures = new Texture[skyTopTextures.Length];
		skyBottomTextures = new Texture[skyTopTextures.Length];
		//Setup only normal for default
		int i = (int)GameWorld.Normal;
		string str = GameWorld.Normal.ToString();
		skyTopTextures[i] = LoadSkyboxTexture("SkyTop"+str);
		skyMidTextures[i] = LoadSkyboxTexture("SkyMid"+str);
		skyBottomTextures[i] = LoadSkyboxTexture("SkyBottom"+str);
	}
	
	Texture LoadSkyboxTexture(string name){
		return Resources.Load<Texture>("Textures/Skybox/"+name);	
	}
	
	void Start () {
		cameraTransform = Camera.main.transform;
		zOffset = boxTransform.position.z - cameraTransform.position.z;
	}

	void Update () {
		Vector3 p = boxTransform.position;
		// Only z follows the camera, at the gap measured in Start; x and y stay where they were
		// placed.
		p.z = cameraTransform.position.z + zOffset;
		boxTransform.position = p;
	}
	public void SetSkybox(GameWorld world){
		int i = (int)world;
		// A null top texture marks a world that has not been loaded yet; all three faces are
		// loaded together.
		if(skyTopTextures[i] == null){
			string str = world.ToString();
			skyTopTextures[i] = LoadSkyboxTexture("SkyTop"+str);
			skyMidTextures[i] = LoadSkyboxTexture("SkyMid"+str);
			skyBottomTextures[i] = LoadSkyboxTexture("SkyBottom"+str);
		}
		skyTopMat.mainTexture = skyTopTextures[i];
		skyMidMat.mainTexture = skyMidTextures[i];
		skyBottomMat.mainTexture = skyBottomTextures[i];

	}
}

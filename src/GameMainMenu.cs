using UnityEngine;
using System.Collections;
using GameEnum;

public class GameMainMenu : Singleton<GameMainMenu>
{
    private const float HIDE_CAGE_DISTANCE = 6.0f;

    private GameObject tako;
    private Transform takoTransform;
    private Animation takoAnimation;
    private RunnerController takoController;
    
    private GameObject dragon;
    private Transform dragonTransform;
    private Animation dragonAnimation;
    private DragonController dragonController;
    
    private Transform headTransform;
    private Transform accTransform;
    private Transform birthdayAccTransform;
    private Transform bunnyAccTransform;
    private GameObject dragonModel;
    private GameObject dreggModel;
    private GameObject flamegon;
    private GameObject leafon;
    private GameObject oceon;
    private GameObject thundron;
    private SkinnedMeshRenderer[] dragonRenderers;

    private GameObject dragonChest;
    private Transform dragonChestTransform;
    private Animation chestAnimation;
    
    private GameManager gameManager;
    private MapManager mapManager;
    private SoundManager soundManager;
    private SeasonManager seasonManager;
    private GUIManager guiManager;
    
    internal RunnerController Tako { get { return takoController; } }
    internal DragonController Dragon { get { return dragonController; } }
    
    private bool allowPlay;
    
    private void Awake() {
        DontDestroyOnLoad(gameObject);
        
        tako = (GameObject)Instantiate(Resources.Load("Prefabs/Tako"));
        tako.name = "Runner";
        takoTransform = tako.GetComponent<Transform>();
        takoAnimation = tako.GetComponent<Animation>();
        takoController = tako.GetComponent<RunnerController>();
        takoController.enabled = false;
        
        dragonModel = (GameObject)Instantiate(Resources.Load("Prefabs/Dragon"));
        dragonModel.name = "Dragon";
        dragonModel.SetActive(false);

        dreggModel = (GameObject)Instantiate(Resources.Load("Prefabs/Dregg"));
        dreggModel.name = "Dregg";
        dreggModel.SetActive(false);
        
        dragonRenderers = new SkinnedMeshRenderer[8];
        
        dragon = dragonModel;
        InitDragon();

        dragonChest = (GameObject)Instantiate(Resources.Load("Prefabs/DragonChest"));
        dragonChestTransform = dragonChest.GetComponent<Transform>();
        chestAnimation = dragonChest.GetComponent<Animation>();

        UpdateDragonAcc();
        
        enabled = false;

        #if UNITY_ANDROID && !UNITY_EDITOR
        Debug.Log("Request Interstitial");
        if (!PersonalManager.Instance.IsCoinX2Forever()) {
            OwnPlugin.GoogleSDK.AdManager.RequestInterstitial();
        }
        #endif
    }
    
    internal SkinnedMeshRenderer GetDragonRenderer(DragonType type) {
        return GetDragonRenderer((int)type);
    }
    
    private SkinnedMeshRenderer GetDragonRenderer(int idx) {
        var renderer = dragonRenderers[idx];
        if (renderer == null) {
            string[] dragonNames = {
                "Dragon", "Golegon", "Nagappa", "Buluq",
                "Dregg", "DreggGolegon", "DreggNagappa", "DreggBuluq" };
            var obj = (GameObject)Resources.Load("Prefabs/" + dragonNames[idx]);
            var trans = obj.GetComponent<Transform>();
            renderer = trans.Find(dragonNames[idx]).GetComponent<SkinnedMeshRenderer>();
            dragonRenderers[idx] = renderer;
        }
        
        return renderer;
    }
    
    private void Start() {
        soundManager = Singleton<SoundManager>.Instance;
        gameManager = Singleton<GameManager>.Instance;
        mapManager = Singleton<MapManager>.Instance;
        seasonManager = Singleton<SeasonManager>.Instance;
        guiManager = Singleton<GUIManager>.Instance;
        
        takoController.SetGUITransform(guiManager.GUITransform);
        
        guiManager.enabled = false;
        gameManager.enabled = false;
        mapManager.enabled = true;
        seasonManager.enabled = false;
        
        takoController.UpdatePowerUp();
        
        ShowFirst();
    }
    
    private void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Singleton<GUIManager>.Instance.BackPressedOnMain();
        }
    }
    
    internal void OnPlay() {
        takoController.UpdatePowerUp();
        StartCoroutine(DelayTapAction());
    }
    
    private IEnumerator DelayTapAction() {
        yield return new WaitForEndOfFrame();
        if (enabled && allowPlay) {
            enabled = false;
            StartCoroutine(LoadGame());
        }
    }
    
    private IEnumerator FaceTo(Transform t, Vector3 targetEuler, float duration = 0) {
        Vector3 euler = t.eulerAngles;
        float elapsedTime = 0f;
        while (elapsedTime < duration) {
            elapsedTime += Time.deltaTime;
            t.eulerAngles = Vector3.Lerp(euler, targetEuler, elapsedTime / duration);
            
            yield return null;
        }
        t.eulerAngles = targetEuler;
    }
    
    private IEnumerator LoadGame() {
        takoController.WaitOnMainMenu(false);
        
        guiManager.EnableMainMenu(false);
        guiManager.HideMainMenuGUI();

        soundManager.StopBGM();
        soundManager.SetBGMTime(0);
        soundManager.SetBGMVolume(1.0f);

        gameManager.OnRunnerWorldChanged(Singleton<MapManager>.Instance.World);
        
        StartCoroutine(AnimateDragonEscape());
        takoController.SetTakoFace(RunnerController.FACE_SHOCK);
        takoAnimation.CrossFade("Chest Knockback");
        
        yield return new WaitForSeconds(takoAnimation["Chest Knockback"].length);
        gameManager.UpdateDragon();
        
        gameManager.enabled = true;
        takoController.enabled = true;
        dragonController.enabled = true;
        seasonManager.enabled = true;
        
        takoController.Reset();
        
        guiManager.ShowGameplayGUI();
        gameManager.SetState(GameState.NORMAL);
        Singleton<CameraController>.Instance.LookMainToNormal();
        
        takoController.Play();
        dragonController.Play();

        bool finTutorial = PersonalManager.Instance.IsFinishTutorial();
        if (!finTutorial) {
            gameManager.EnterTutorial();
        }
        else {
            gameManager.OnPlay();
        }
        gameManager.ResetCoinPattern();
        
        yield return null;
        dragonChest.SetActive(false);
    }
    
    private IEnumerator HideCage() {
        while (!enabled && takoTransform.position.z - dragonChestTransform.position.z < HIDE_CAGE_DISTANCE)
            yield return null;
        if (!enabled)
            dragonChest.SetActive(false);
    }
    
    private void ShowFirst() {
        gameManager.enabled = false;
        takoController.enabled = false;
        dragonController.enabled = false;
        seasonManager.enabled = false;
        seasonManager.Reset();
        
        guiManager.ShowMainMenuGUI();
        
        gameManager.StartGame();
        gameManager.SetPaused(false);
        takoController.StopRun();
        
        dragonChest.SetActive(true);
        
        AnimateChest();
        dragonController.CageMode();
        takoController.WaitOnMainMenu(true);
        
        dragonAnimation.Play("Fly");
        Singleton<CameraController>.Instance.LookMainMenu();
    }
    
    private void AnimateChest() {
        StartCoroutine("CAnimateChest");
    }
    
    private IEnumerator CAnimateChest() {
        while (true) {
            var shakeId = Random.Range(1, 3);
            var animCount = Random.Range(1, 4);
            var shakeAnim = "Shake " + shakeId;
            for (var i = 0; i < animCount; ++i) {
                chestAnimation.CrossFadeQueued(shakeAnim, 0.2f);
            }
            yield return new WaitForSeconds(Random.Range(1, 5));
        }
    }
    
    public void SetAllowPlay(bool allow) {
        allowPlay = allow;
    }
    
    public void Show() {
        Singleton<FadeManager>.Instance.StopFade();
        Singleton<FadeManager>.Instance.StartFade(false, Color.black, 1);
        
        gameManager.enabled = false;
        takoController.enabled = false;
        dragonController.enabled = false;
        seasonManager.enabled = false;
        seasonManager.Reset();
        
        gameManager.StartGame();
        gameManager.SetPaused(false);
        
        guiManager.ShowMainMenuGUI();
        
        takoController.StopRun();
        takoController.StopAllCoroutines();
        dragonController.StopAllCoroutines();
        
        dragonChest.SetActive(true);

        AnimateChest();
        dragonController.CageMode();
        takoController.WaitOnMainMenu(true);
        
        dragonAnimation.Play("Fly");
        Singleton<CameraController>.Instance.LookMainMenu();
        
        soundManager.StopBGM();
        soundManager.StopSFX();
        soundManager.SetBGMVolume(0.5f);
        AudioClip bgm = SoundManager.LoadBGM("tako_mainmenu v1.0c");
        soundManager.PlayBGM(bgm);
            
        #if UNITY_ANDROID && !UNITY_EDITOR
        if (!PersonalManager.Instance.IsCoinX2Forever()) {
            StartCoroutine(CShowAd());
        }
        else {
            StartCoroutine(EnableMainMenu());
        }
        #else
        StartCoroutine(EnableMainMenu());
        #endif
        
        Resources.UnloadUnusedAssets();
    }
    
    private IEnumerator CShowAd() {
        guiManager.EnableMainMenu(false);
        enabled = false;
        
        var timer = 2f;
        while (OwnPlugin.GoogleSDK.AdManager.LoadingAd && timer > 0f) {
            yield return null;
            timer -= Time.deltaTime;
        }
        
        OwnPlugin.GoogleSDK.AdManager.ShowAd();
        if (OwnPlugin.GoogleSDK.AdManager.AdShown) {
            while (OwnPlugin.GoogleSDK.AdManager.AdShown) {
                yield return null;
            }
        }
        
        StartCoroutine(EnableMainMenu());
    }
    
    private IEnumerator EnableMainMenu() {
        yield return new WaitForSeconds(0.3f);
        enabled = true;
        guiManager.EnableMainMenu(true);
    }

    private IEnumerator AnimateDragonEscape() {
        StopCoroutine("CAnimateChest");
        chestAnimation.Play("Open Dragon");
        chestAnimation.GetComponent<DragonChest>().PlaySmoke();

        dragonTransform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
        Vector3 dragPos = dragonTransform.position;
        float targetY = 2f;
        dragonAnimation.Play("Fly Up");
        while (dragPos.y < targetY) {
            yield return null;
            dragPos.y += 0.1f;
            dragonTransform.position = dragPos;
        }
        
        dragonAnimation.CrossFade("Fly Forward");
        Vector3 forward = dragonTransform.forward;
        Vector3 scale = dragonTransform.localScale;
        
        float elapsedTime = 0f;
        while (elapsedTime < 1f) {
            yield return null;
            elapsedTime += Time.deltaTime;
            
            dragPos += forward * 0.5f;
            scale.x += 0.05f;
            scale.y += 0.05f;
            scale.z += 0.05f;
            
            dragonTransform.localScale = scale;
            dragonTransform.position = dragPos;
        }
        
        dragonTransform.position = DragonController.PLAY_POS;
        dragonTransform.localScale = DragonController.PLAY_SCALE;
    }

    private void InitDragon() {
        DragonType type = PersonalManager.Instance.GetDragonType();
        
        var normalDragonTypeEnd = 3;
        var dreggTypeEnd = 7;
        
        int typeIdx = (int)type;
        if (typeIdx <= normalDragonTypeEnd) {
            dragon = dragonModel;
            headTransform = dragon.transform.Find("ArmaDragon/Base/Body2/Body1/Neck/Head");
        }
        else if (typeIdx <= dreggTypeEnd) {
            dragon = dreggModel;
            headTransform = dragon.transform.Find("ArmaDregg/Base/Body2/Body1");
        }
        else if (type == DragonType.DRAGON_OP0) {
            if (flamegon == null) {
                flamegon = (GameObject)Instantiate(Resources.Load("Prefabs/Flamegon"));
            }
            dragon = flamegon;
            headTransform = dragon.transform.Find("ArmaFlamegon/Base/Body/Neck/Head");
        }
        else if (type == DragonType.DRAGON_OP1) {
            if (thundron == null) {
                thundron = (GameObject)Instantiate(Resources.Load("Prefabs/Thundron"));
            }
            dragon = thundron;
            headTransform = dragon.transform.Find("ArmaThundron/Base/Body/Neck/Head");
        }
        else if (type == DragonType.DRAGON_OP2) {
            if (leafon == null) {
                leafon = (GameObject)Instantiate(Resources.Load("Prefabs/Leafon"));
            }
            dragon = leafon;
            headTransform = dragon.transform.Find("ArmaLeafon/Base/Body2/Body/Neck/Head");
        }
        else {
            if (oceon == null) {
                oceon = (GameObject)Instantiate(Resources.Load("Prefabs/Oceon"));
            }
            dragon = oceon;
            headTransform = dragon.transform.Find("ArmaOceon/Base/Body3/Body2/Body/Neck/Head");
        }
        
        dragonTransform = dragon.GetComponent<Transform>();
        dragonAnimation = dragon.GetComponent<Animation>();
        dragonController = dragon.GetComponent<DragonController>();
        
        if (typeIdx <= dreggTypeEnd) {
            var renderer = dragonTransform.Find(dragon.name).GetComponent<SkinnedMeshRenderer>();
            var currRenderer = GetDragonRenderer(typeIdx);
            renderer.sharedMesh = currRenderer.sharedMesh;
            renderer.sharedMaterial = currRenderer.sharedMaterial;
        }
        
        dragonController.CageMode();
        dragon.SetActive(true);
    }
    
    internal void UpdateDragon() {
        dragon.SetActive(false);
        InitDragon();
        dragon.SetActive(true);
    }
    
    internal void UpdateDragonAcc() {
        DragonAccType accType = PersonalManager.Instance.GetDragonAccType();
        
        if (accTransform != null) {
            accTransform.parent = null;
            accTransform.gameObject.SetActive(false);
        }
        
        if (accType != DragonAccType.NONE) {
            if (accType == DragonAccType.BIRTHDAY_HAT) {
                if (birthdayAccTransform == null) {
                    GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/Costume/BdayHat"));
                    birthdayAccTransform = obj.transform;
                }
                accTransform = birthdayAccTransform;
            }
            else {
                if (bunnyAccTransform == null) {
                    GameObject obj = (GameObject)Instantiate(Resources.Load("Prefabs/Costume/BunnyBand"));
                    bunnyAccTransform = obj.transform;
                }
                accTransform = bunnyAccTransform;
            }
            
            DragonType type = PersonalManager.Instance.GetDragonType();
            PreviewDragon.AttachAcc(type, accType, headTransform, accTransform);
        }
        
        DragonController.OnDragonAccChanged(accType);
    }
}

/*
 * Runs the game's whole on-screen interface from one MonoBehaviour. The first ShowMainMenuGUI call
 * builds the main menu and the in-run HUD, and the class then switches between them, sending
 * button actions to screens hosted by a single GameGUI component. During a run, Update refreshes
 * distance, coins and meters every frame. OnModeChange, fed by GameManager's mode-change event,
 * shows mini-game popups and starts the chained save-me, reward-chest and result coroutines. Flags
 * such as paused, revived, revival, chestClosed and tapContinue link those coroutines to tap and
 * button handlers, while small slide coroutines move widgets past the screen edges and then
 * restore them.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Globalization;

/// <summary>
/// Acts as a singleton whose instance is set in Awake. The component starts disabled, so Update,
/// and with it UpdateGUI, runs only between ShowGameplayGUI and game over or the return to the main
/// menu.
/// </summary>
internal class GUIManager : Singleton<GUIManager> {
    #region STATIC_VARS
    /// <summary>
    /// Loaded once in Awake and held in a static, so later GUIManager instances reuse the clip
    /// instead of loading it again.
    /// </summary>
    public static AudioClip ButtonClickSFX {
        get;
        private set;
    }
    
    private const string SUBMIT_SCORE_URL = "http://scores.studio.example/submitscore.php";
    /// <summary>
    /// Positions past the screen edges, used as start or end points by the slide coroutines. GUI
    /// positions from 0 to 1 span the visible screen, so 1.35 is above the top, -0.5 below the
    /// bottom, -1 left of it and 1.8 right of it. EXIT_OVER_SCREEN_TOP is also reused as a
    /// world-space distance when the reward chest is placed below the camera and when a reward
    /// rises out of it.
    /// </summary>
    private const float OVER_SCREEN_TOP = 1.35f;
    private const float EXIT_OVER_SCREEN_TOP = 1.5f;
    private const float OVER_SCREEN_BOTTOM = -0.5f;
    private const float OVER_SCREEN_LEFT = -1f;
    private const float OVER_SCREEN_RIGHT = 1.8f;
    private const int CENTER = 1, DEFAULT = 0;
    /// <summary>
    /// Index of the money bag in chestBrownRewards. The same object is stored as
    /// chestRedRewards[1], and it replaces a crystal reward whenever that crystal's staff is
    /// already owned.
    /// </summary>
    private const int MONEY_REWARD_ID = 0;
    /// <summary>
    /// Flat coin amount added by BonusCoin; it is also the lower bound of the middle money-bag
    /// range in DailyChallengeReward.
    /// </summary>
    private const int CLAIM_BONUSCOIN = 500;

    /// <summary>
    /// GetDescString indexes this array with the integer value of GameEnum.StaffType, so the
    /// entries must follow that enum's order.
    /// </summary>
    private static readonly string[] staffDescs = new string[] {
        "A very basic magic rod. Need a lot of cooling down time that makes you want to upgrade it ASAP.",
        "A slight upgrade from Ice Rod Lv. 1 which require less cooling down time.",
        "Takes more time to freeze the coin, which give you more time to stay in snowy area.",
        "The angry buffalo is scared with this rod! It has the same cooling down speed with Ice Rod Lv. 3.",
        "Double every coin that you collected! It has the same cooling down speed with Ice Rod Lv. 3.",
        "More treasure chest!! It has the same cooling down speed with Ice Rod Lv. 3.",
        "Delays the wildfire caused by the dragon and gives 50% distance bonus! Has the same effect as Ice Rod Lv. 4.",
        "13 seconds. That's all it needs to cast the magic again. Takes even more time to freeze the coin.",
        "This rod only requires 9 seconds to be refilled! Takes even more time to freeze the coin.",
        "Collect gold coins since the beginning of the game. Get rich faster!",
        "It's sweet!!\nBut more than that, it will raise\nthe chance to play mini games.\n(read: More Bonus Coins!)"
    };
    
    /// <summary>
    /// Indexed by the integer value of GameEnum.DragonType in GetDescString, in the same order as
    /// dragonNames.
    /// </summary>
    private static readonly string[] dragonDescs = new string[] {
        "Trapped for a long long time inside the treasure chest, this red dragon finally can taste the fresh air.",
        "Born in the mountain and empowered by the strongest stone, Gollegon is strong but a bit slow.",
        "Nagappa skin is covered by a bright green scale that shines like an emerald stone.",
        "Buluqq is a natural enemy of Deffaulgon, it lives in the water but can do a fire breath too!",
        "Trapped inside an Egg, Tomaton can't really see the direction where it flies.",
        "Kejuon loves to stay around Gollegon so it can get extra protections.",
        "Kacang means peanut. Kacangon really loves to eat peanuts.",
        "Bulegon loves to stay in the cool area, even though it makes it harder to hatch completely.",
        "Flamegon are very active, powerful, and have lots of power, but easily become angry and hungry.",
        "Thundron loves high places and flying up and down rapidly to make loud noises.",
        "Leafon is extremely calm, healthy, and almost never get sick. It can easily go to sleep anywhere and anytime.",
        "Deep down under the north ocean, live a calm and peaceful dragon called Oceon."
    };
    
    /// <summary>
    /// Serves both as display names, indexed by DragonType, and as texture file names under
    /// Dragons/ in InitDragonData. Renaming or reordering an entry therefore also changes which
    /// texture each dragon gets.
    /// </summary>
    private static readonly string[] dragonNames = new string[] {
        "Deffaulgon", "Gollegon", "Nagappa", "Buluqq", "Tomaton", "Kejuon",
        "Kacangon", "Bulegon", "Flamegon", "Thundron", "Leafon", "Oceon"
    };

    public Transform GUITransform { get { return managerTransform; } }

    /// <summary>
    /// Found by tag in Awake. The tako preview object is deactivated there, while the dragon
    /// preview is left in the state it was found.
    /// </summary>
    internal Camera CameraPreview { get; private set; }
    internal PreviewTako TakoPreview { get; private set; }
    internal PreviewDragon DragonPreview { get; private set; }

    #region GUI_ANIMATION
    /// <summary>
    /// True while an expand or a collapse coroutine owns the settings panel. The state is -1 when
    /// idle, 0 while collapsing and 1 while expanding.
    /// </summary>
    private bool IsMainSettingsAnim() {
        return mainSettingsAnim >= 0;
    }

    private bool IsMainSettingsCollapse { get { return mainSettingsAnim == 0; } }
    private bool IsMainSettingsExpand { get { return mainSettingsAnim == 1; } }

    /// <summary>
    /// Claims the panel for an animation. The running coroutine polls its IsAnim check every frame
    /// and stops early once another caller sets the state back to -1.
    /// </summary>
    private void SetMainSettingsAnim(bool expand) {
        mainSettingsAnim = expand ? 1 : 0;
    }

    /// <summary>
    /// Setting the state to idle is how CHideMainMenuGUI and OnDisable cut a running panel
    /// animation short, and how each coroutine marks itself finished.
    /// </summary>
    private void StopMainSettingsAnim() {
        mainSettingsAnim = -1;
    }

    /// <summary>
    /// Uses the same three-state scheme as the settings panel, applied to the info panel.
    /// </summary>
    private bool IsMainInfoAnim() {
        return mainInfoAnim >= 0;
    }

    private bool IsMainInfoCollapse { get { return mainInfoAnim == 0; } }
    private bool IsMainInfoExpand { get { return mainInfoAnim == 1; } }

    private void SetMainInfoAnim(bool expand) {
        mainInfoAnim = expand ? 1 : 0;
    }

    private void StopMainInfoAnim() {
        mainInfoAnim = -1;
    }

    #endregion
    #endregion
    #region MEMBER_VARS
    private GameManager gameManager;
    private RunnerController runner;

    private Transform managerTransform;

    /// <summary>
    /// -1 idle, 0 collapse running, 1 expand running, for each of the two panels.
    /// </summary>
    private int mainSettingsAnim = -1;
    private int mainInfoAnim = -1;

    private GameObject logo;
    private GameTextLabel personalHScoreLabel, personalCoinLabel, personalDiamondLabel;

    private MeterBar staffBar;
    private MeterBar[] itemBars;
    private GameTextLabel timerLabel;
    private CoinDistanceBox coinDistanceBox;
    private NGameButton pauseButton, saveMeButton, skipSaveMeButton;

    private bool settings;

    private GameObject coinX2Preview;
    private PopupSaveMe popupSaveMe;

    /// <summary>
    /// Holds the mode from the previous OnModeChange call. It is written last there, so the default
    /// branch can tell which mini game just ended.
    /// </summary>
    private GameEnum.GameState gameMode;
    
    private Texture[] bgmTex, sfxTex;
    private Texture[] staffTextures, powerUpTextures, gameOverTex;

    /// <summary>
    /// Set while the pause menu, an IAP screen opened from save-me, or the inventory screen is up.
    /// It freezes the save-me countdown and stops the slide-in coroutines from giving buttons their
    /// touch back.
    /// </summary>
    private bool paused;

    private GameObject chestBrown, chestRed;
    /// <summary>
    /// Filled once in InitGameplayGUI; the chest sequences show and hide these objects rather than
    /// creating new ones.
    /// </summary>
    private GameObject[] chestRedRewards = null, chestBrownRewards = null;
    private GameObject popupTapToOpen, popupMoneyBagCoins;
    private GUIText moneyBagCoinsText;
    private GameObject popupPart;
    private GUIText partText;
    /// <summary>
    /// Diamonds charged for the next save-me. It starts at 1, rises by one after each paid revive,
    /// and goes back to 1 when the result screen opens or the main menu is shown.
    /// </summary>
    private int diamondRequirement;
    /// <summary>
    /// Taken from Camera.main in Awake and used by the static FlyCoin and FlyEgg to convert world
    /// positions to screen positions.
    /// </summary>
    private static Camera mainCamera;
    private PersonalManager personalManager;
    private Texture[] challengeItemTex;

    private Texture takoJumpTex, flappyTex, jjbTex, superTakoTex, buffaloTex, candyBannerTex, ruinsBannerTex;

    /// <summary>
    /// Added as components on the first ShowMainMenuGUI call; FlyCoin and FlyEgg need that call to
    /// have happened.
    /// </summary>
    private static FlyingCoinManager flyingCoin;
    private static FlyingEggManager flyingEgg;

    private AudioClip rewardChestSFX;

    private InventoryScreen inventoryScreen;
    private Texture[] dragonTextures;
    private Texture cupidTex;
    #endregion
    #region GUI_WIDGETS
    private GameGUI guiScreen;

    private GameObject mainBottomPanel;
    private NGameButton mainPlayButton;
    private NGameButton buyCoinButton, buyDiamondButton;
    private NGameButton missionButton, costumeButton, shopButton;
    private NGameButton mainSettingsButton, mainSFXButton, mainBGMButton;
    private GUITexture mainSettingsPanel;
    private NGameButton mainInfoButton, mainWebButton, mainTwitterButton, mainFacebookButton, mainCreditsButton;
    private GUITexture mainInfoPanel;

    private NGameButton[] mainSettingsButtons;
    private NGameButton[] mainInfoButtons;

    private Texture turnOffTex;

    private static Texture coinTex, diamondTex, diamondRewardTex, dailyRewardTex,
        baseRoundGreenTex, roundBubbleTex;

    private IAPScreen iapScreen;
    private MissionScreen missionScreen;
    private CustomizeScreen customizeScreen;
    private ItemShopScreen itemShopScreen;
    private CreditsScreen creditsScreen;
    private PauseScreen pauseScreen;
    private ResultScreen resultScreen;
    #endregion
    #region VARS_FOR_ACTION
    private int gOverLevel;

    /// <summary>
    /// BGM volume read in Awake. SetLowVolume scales from this stored value rather than the current
    /// volume, so repeated calls to lower it do not compound.
    /// </summary>
    private float normalBgmVol;

    /// <summary>
    /// chestClosed and tapContinue are wait flags that OnTap clears to release a waiting loop.
    /// revival keeps the save-me countdown running, and revived records that the player bought a
    /// revive during this game over.
    /// </summary>
    private bool chestClosed, revived, revival, tapContinue, tutorialMode;
    #endregion
    #region PLAY_GUI

    /// <summary>
    /// Set while a shake is running, so ShakeManaBar never starts a second one on top of it.
    /// </summary>
    private bool shakeManaBar;
    #endregion

    #region GENERIC

    #region FORMAT
    /// <summary>
    /// Read from the current culture once, when the class is first used. The compact formatters
    /// look for this separator in the output of ToString("G"), which also follows the current
    /// culture.
    /// </summary>
    private static string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

    /// <summary>
    /// Parses with the invariant culture, so the input must be plain digits with no group
    /// separators. Values of a million or more lose everything below the million: "2500000" gives
    /// 2, shown as "2 M". Smaller values pass through N0, so "123456" shows with the culture's
    /// group separator, for example "123,456".
    /// </summary>
    public static string FormatNumber(string n) {
        int num = int.Parse(n, CultureInfo.InvariantCulture);
        int mil = 1000000;
        if (num >= mil) {
            int millions = num / mil;
            string numStr = FormatNumber(millions);
            return numStr + " M";
        }
        return FormatNumber(num);
    }

    /// <summary>
    /// N0 rounds to a whole number and inserts the current culture's group separators.
    /// </summary>
    public static string FormatNumber(int n) {
        return n.ToString("N0");
    }

    public static string FormatNumber(long n) {
        return n.ToString("N0");
    }

    /// <summary>
    /// Splits a second count with integer division: 3725 gives 1 hour with 125 left, then 2 minutes
    /// with 5 left, so the result is "1hr 2min 5sec". A negative input ends up entirely in the
    /// seconds part, for example "0hr 0min -5sec".
    /// </summary>
    public static string FormatTime(int seconds) {
        int hr = seconds / 3600;
        seconds -= (hr * 3600);
        int min = seconds / 60;
        seconds -= (min * 60);
        return hr + "hr " + min + "min " + seconds + "sec";
    }

    /// <summary>
    /// The general "G" format has no fixed number of decimals; the compact formatters below cut the
    /// digits after the separator themselves.
    /// </summary>
    public static string FormatNumber(float n) {
        return n.ToString("G");
    }
    public static string FormatNumber(double n) {
        return n.ToString("G");
    }

    /// <summary>
    /// Values below 1000 are shown in metres. From 1000 up the value is divided by 1000 and cut to
    /// one digit after the separator, truncating rather than rounding: 1234 gives "1.234", cut to
    /// "1.2 Km", and 1999 gives "1.9 Km". A whole result such as 2000 has no separator and shows as
    /// "2 Km".
    /// </summary>
    private static string FormatDistance(int n) {
        int kilo = 1000;
        if (n >= kilo) {
            float km = (float)n / kilo;
            string strKm = FormatNumber(km);
            int indx = strKm.LastIndexOf(decimalSeparator);
            // LastIndexOf returns -1 when the text has no separator, so whole numbers skip the
            // cut.
            if (indx > 0) {
                strKm = strKm.Substring(0, indx + 2);
            }
            return strKm + " Km";
        }
        return FormatNumber(n) + " m";
    }

    /// <summary>
    /// Compact form for the menu labels. Below 1000 the full N0 text is used. Thousands are
    /// truncated to a whole number, so 4567 becomes 4.567 and then "4 K". From one million up to
    /// just under 100 million, one decimal is kept, so 12345678 gives "12.3 M". At 100 million and
    /// above only whole millions show, so 250000000 gives "250 M".
    /// </summary>
    public static string FormatNumber2(int n) {
        int mil = 1000000;
        if (n >= mil) {
            string strMil;
            if (n < 100000000) {
                float millions = (float)n / mil;
                strMil = FormatNumber(millions);
                int stripIdx = strMil.LastIndexOf(decimalSeparator);
                if (stripIdx > 0) {
                    strMil = strMil.Substring(0, stripIdx + 2);
                }
            } else {
                int millions = n / mil;
                strMil = FormatNumber(millions);
            }
            return strMil + " M";
        }

        int thousands = 1000;
        if (n >= thousands) {
            float tho = (float)n / thousands;
            string strTho = FormatNumber(tho);
            int stripIdx = strTho.LastIndexOf(decimalSeparator);
            if (stripIdx > 0) {
                strTho = strTho.Substring(0, stripIdx);
            }
            return strTho + " K";
        }

        return FormatNumber(n);
    }

    /// <summary>
    /// Uses the same bands as the int overload, but the division is done in double and thousands
    /// keep one decimal, so 4567 gives "4.5 K". Between 100 million and a billion the whole
    /// millions fit in an int; from a billion up they are kept as a long.
    /// </summary>
    public static string FormatNumber2(long n) {
        int mil = 1000000;
        if (n >= mil) {
            string strMil;
            if (n < 100000000) {
                double millions = (double)n / mil;
                strMil = FormatNumber(millions);
                int stripIdx = strMil.LastIndexOf(decimalSeparator);
                if (stripIdx > 0) {
                    strMil = strMil.Substring(0, stripIdx + 2);
                }
            } else {
                int billion = 1000000000;
                if (n >= billion) {
                    long millions = n / mil;
                    strMil = FormatNumber(millions);
                } else {
                    int millions = (int)(n / mil);
                    strMil = FormatNumber(millions);
                }
            }
            return strMil + " M";
        }

        int thousands = 1000;
        if (n >= thousands) {
            double tho = (double)n / thousands;
            string strTho = FormatNumber(tho);
            int stripIdx = strTho.LastIndexOf(decimalSeparator);
            if (stripIdx > 0) {
                strTho = strTho.Substring(0, stripIdx + 2);
            }
            return strTho + " K";
        }

        return FormatNumber(n);
    }
    #endregion

    /// <summary>
    /// A missing key defaults to 1, so each info popup keeps appearing until the player ticks its
    /// "don't show" box, after which SetPreference stores 0.
    /// </summary>
    private bool IsPreferenceActive(string key) {
        return PlayerPrefs.GetInt(key, 1) != 0;
    }

    private void SetPreference(string key, bool active) {
        PlayerPrefs.SetInt(key, active ? 1 : 0);
    }

    /// <summary>
    /// Shows an info popup over frozen play. Gameplay input and the game are paused, and the
    /// popup's checkbox callback stores the inverse of "don't show" under the key. When the popup
    /// closes, OnPopupInfoClosed undoes the pause, the input change and the lowered volume.
    /// showBlackLayer is applied only here, not in ShowWorldPopup.
    /// </summary>
    private void ShowMiniGameUI(string key, string title, Texture miniGameImg, string info, bool showBlackLayer = true) {
        EnableInputGameplay(false);
        gameManager.SetPaused(true);
        PopupScreen popup = PopupScreen.Instance;
        popup.ShowBlackLayer = showBlackLayer;
        popup.SetMiniGameInfo(title, miniGameImg, info, delegate (bool dontShow) {
            SetPreference(key, !dontShow);
        });
        guiScreen.ShowPopup(OnPopupInfoClosed);
        SetLowVolume(true);
    }

    /// <summary>
    /// Uses the same pause and restore flow as ShowMiniGameUI, but with a banner image. It never
    /// sets ShowBlackLayer, so the popup keeps whatever value it last had.
    /// </summary>
    private void ShowWorldPopup(string key, Texture bannerImg, string title, string info) {
        EnableInputGameplay(false);
        gameManager.SetPaused(true);
        PopupScreen popup = PopupScreen.Instance;
        popup.SetWorldInfo(bannerImg, title, info, delegate (bool dontShow) {
            SetPreference(key, !dontShow);
        });
        guiScreen.ShowPopup(OnPopupInfoClosed);
        SetLowVolume(true);
    }

    /// <summary>
    /// Passed to guiScreen.ShowPopup as the close callback; it reverses the three steps the show
    /// methods take.
    /// </summary>
    private void OnPopupInfoClosed() {
        gameManager.SetPaused(false);
        EnableInputGameplay(true);
        SetLowVolume(false);
    }

    /// <summary>
    /// Tako Jump replaces the mana bar with the countdown timer. The popup texture is loaded the
    /// first time it is needed and cached in its field after that.
    /// </summary>
    private void ShowTakoJumpUI() {
        ShowManaBar(false);
        StartCoroutine(EnterFromLeft(timerLabel));
        if (IsPreferenceActive("TAKO_JUMP_INFO")) {
            if (takoJumpTex == null) {
                takoJumpTex = LoadTextureNew("Mini Game/disp_takojump");
            }
            ShowMiniGameUI("TAKO_JUMP_INFO", "TAKO JUMP", takoJumpTex, "Tilt your phone left and right to move Tako.\nGo to the highest floor and get free item!", false);
        }
    }

    private void ShowFlappyUI() {
        ShowManaBar(false);
        if (IsPreferenceActive("FLAPPY_INFO")) {
            if (flappyTex == null) {
                flappyTex = LoadTextureNew("Mini Game/disp_flappy_cow");
            }

            ShowMiniGameUI("FLAPPY_INFO", "FLAPPY COW", flappyTex, "Tap to flap.\nWhat else? :P", false);
        }
    }

    private void ShowJJDUI() {
        ShowManaBar(false);
        if (IsPreferenceActive("JJB_INFO")) {
            if (jjbTex == null) {
                jjbTex = LoadTextureNew("Mini Game/disp_jjb");
            }

            ShowMiniGameUI("JJB_INFO", "JUMP JUMP BAM!", jjbTex, "Drag your finger accross the screen to move Tako. Don't get hit by the giant box!", false);
        }
    }

    /// <summary>
    /// If the preference is off, the coroutine ends at once. Otherwise it waits until the runner is
    /// moving again before checking IsFly, so the popup appears only if the run is still in fly
    /// mode at that moment.
    /// </summary>
    private IEnumerator CShowFlyUI() {
        if (IsPreferenceActive("SUPER_TAKO_INFO")) {
            while (runner.GetSpeed() == 0f) {
                yield return null;
            }
            if (runner.IsFly) {
                if (superTakoTex == null) {
                    superTakoTex = LoadTextureNew("Mini Game/disp_box_telepon");
                }

                ShowMiniGameUI("SUPER_TAKO_INFO", "SUPER TAKO", superTakoTex, "CATCH THE DRAGON!!\nCollect 3 Super Tako chips and catch the dragon!");
            }
        }
    }

    private void ShowFlyUI() {
        StartCoroutine(CShowFlyUI());
    }

    /// <summary>
    /// The popup, and the pause that comes with it, appear 0.3 seconds after the ride mode begins.
    /// </summary>
    private IEnumerator CShowYakRideUI() {
        if (IsPreferenceActive("BUFFALO_INFO")) {
            yield return new WaitForSeconds(0.3f);

            if (buffaloTex == null) {
                buffaloTex = LoadTextureNew("Mini Game/disp_buffalo");
            }

            ShowMiniGameUI("BUFFALO_INFO", "BUFFALO RIDE", buffaloTex, "Swipe UP to jump!\nYou must survive this mini game, otherwise you'll stop running.");
        }
    }

    private void ShowYakRideUI() {
        ShowManaBar(false);
        StartCoroutine(CShowYakRideUI());
    }

    private void ShowCandyWorldPopup() {
        if (IsPreferenceActive("CANDY_INFO")) {
            if (candyBannerTex == null) {
                candyBannerTex = LoadTextureNew("banner_candy_land");
            }

            ShowWorldPopup("CANDY_INFO", candyBannerTex, "Welcome to Candy Land!", "Don't let the dragon burn the area for too long,\nthe candy will melt and stop you from chasing the dragon!");
        }
    }

    private void ShowRuinsWorldPopup() {
        if (IsPreferenceActive("RUINS_INFO")) {
            if (ruinsBannerTex == null) {
                ruinsBannerTex = LoadTextureNew("banner_the_ruins");
            }

            ShowWorldPopup("RUINS_INFO", ruinsBannerTex, "This is the infamous\nCantatiotura Ruins!", "Be careful! The Dragon will try to shoot you with fireball here.");
        }
    }

    /// <summary>
    /// Only the Candy and Ruins worlds have info popups; any other world passes through the switch
    /// with nothing shown.
    /// </summary>
    public void OnRunnerWorldChanged(GameEnum.GameWorld world) {
        switch (world) {
        case GameEnum.GameWorld.Candy:
            ShowCandyWorldPopup();
            break;
        case GameEnum.GameWorld.Ruins:
            ShowRuinsWorldPopup();
            break;
        }
    }

    /// <summary>
    /// Registered as a listener in Start. While the component is disabled, on the main menu or
    /// after game over, mode changes return here without effect, and gameMode is not updated
    /// either.
    /// </summary>
    private void OnModeChange(GameEnum.GameState mode) {
        if (!enabled)
            return;

        switch (mode) {
        // Disabling the component stops Update, and with it the HUD refresh, and makes later mode
        // changes in this run return early. The revive flags are reset before the save-me or
        // result flow begins. In tutorial mode the save-me step is skipped entirely.
        case GameEnum.GameState.GAME_OVER:
            enabled = false;
            pauseButton.SetEnabled(false);
            revived = revival = false;
            if (tutorialMode) {
                StartCoroutine(ShowGameOverUI());
            } else {
                StartCoroutine(GameOverCoroutine());
            }
            break;
        case GameEnum.GameState.TAKO_JUMP:
            ShowTakoJumpUI();
            break;
        case GameEnum.GameState.FLAP:
            ShowFlappyUI();
            break;
        case GameEnum.GameState.JJD:
            ShowJJDUI();
            break;
        case GameEnum.GameState.YAK_RIDE:
            ShowYakRideUI();
            break;
        case GameEnum.GameState.FLY:
            ShowFlyUI();
            break;
        // Handles leaving a mini game. gameMode still holds the mode being left, which decides
        // whether the mana bar slides back and, after Tako Jump, whether the timer is hidden.
        // Leaving FLY or any other mode changes nothing here.
        default:
            if (gameMode == GameEnum.GameState.YAK_RIDE) {
                ShowManaBar(true);
            } else if (gameMode == GameEnum.GameState.TAKO_JUMP) {
                timerLabel.SetEnabled(false);
                ShowManaBar(true);
            } else if (gameMode == GameEnum.GameState.FLAP || gameMode == GameEnum.GameState.JJD) {
                ShowManaBar(true);
            }
            break;
        }
        // Stored after the switch, so the default branch above still sees the mode being left.
        gameMode = mode;
    }

    /// <summary>
    /// Toggles touch, not visibility: a sub-screen opens over a menu that stays drawn but inert,
    /// and BackPressedOnMain turns touch back on. GameMainMenu is told too, so it refuses to start
    /// a run while the flag is off.
    /// </summary>
    public void EnableMainMenu(bool flag) {
        mainPlayButton.SetTouchEnabled(flag);
        shopButton.SetTouchEnabled(flag);
        missionButton.SetTouchEnabled(flag);
        costumeButton.SetTouchEnabled(flag);
        EnableTouchMainSettings(flag);
        EnableTouchMainInfo(flag);
        buyCoinButton.SetTouchEnabled(flag);
        buyDiamondButton.SetTouchEnabled(flag);

        GameMainMenu mainMenu = Singleton<GameMainMenu>.Instance;
        mainMenu.SetAllowPlay(flag);
    }

    /// <summary>
    /// Panel buttons are changed only while they are active, that is while the panel is open.
    /// CExpandPanel reads mainSettingsButton.TouchEnabled at its end to decide whether to enable
    /// them.
    /// </summary>
    private void EnableTouchMainSettings(bool flag) {
        mainSettingsButton.SetTouchEnabled(flag);
        if (mainSFXButton.IsActive()) {
            mainSFXButton.SetTouchEnabled(flag);
        }
        if (mainBGMButton.IsActive()) {
            mainBGMButton.SetTouchEnabled(flag);
        }
    }

    private void EnableTouchMainInfo(bool flag) {
        mainInfoButton.SetTouchEnabled(flag);
        if (mainCreditsButton.IsActive()) {
            mainCreditsButton.SetTouchEnabled(flag);
        }
        if (mainWebButton.IsActive()) {
            mainWebButton.SetTouchEnabled(flag);
        }
        if (mainFacebookButton.IsActive()) {
            mainFacebookButton.SetTouchEnabled(flag);
        }
        if (mainTwitterButton.IsActive()) {
            mainTwitterButton.SetTouchEnabled(flag);
        }
    }

    private void EnableMainSettings(bool flag) {
        mainSettingsButton.SetEnabled(flag);
    }

    private void EnableMainInfo(bool flag) {
        mainInfoButton.SetEnabled(flag);
    }

    public IAPScreen ScreenIAP { get { return iapScreen; } }

    /// <summary>
    /// A single handler for every main-menu button, telling them apart by reference. Sub-screens
    /// are created on first use and reused after that, and each one disables the menu before it
    /// opens so the menu cannot be touched underneath it.
    /// </summary>
    private void OnActionMainMenu(NGameButton button) {
        if (button == mainPlayButton) {
            GameMainMenu mainMenu = Singleton<GameMainMenu>.Instance;
            mainMenu.OnPlay();
        } else if (button == missionButton) {
            EnableMainMenu(false);
            if (missionScreen == null) {
                missionScreen = new MissionScreen(guiScreen);
            }
            GameEnum.ChallengeItem itemType = personalManager.GetChallengeType();
            int itemTypeIdx = (int)itemType;
            int targetItemCollected = personalManager.GetTargetItemCollected();
            int itemCollected = personalManager.GetItemCollected();
            // challengeItemTex is loaded with a single texture, so this lookup needs the challenge
            // type's integer value to be 0.
            missionScreen.SetDailyMission(challengeItemTex[itemTypeIdx], targetItemCollected, itemCollected, dailyRewardTex, 1);
            guiScreen.GUIScreen = missionScreen;
        } else if (button == costumeButton) {
            EnableMainMenu(false);
            if (customizeScreen == null) {
                customizeScreen = new CustomizeScreen(guiScreen);
            }
            guiScreen.GUIScreen = customizeScreen;
        } else if (button == shopButton) {
            EnableMainMenu(false);
            if (itemShopScreen == null) {
                itemShopScreen = new ItemShopScreen(guiScreen);
            }
            guiScreen.GUIScreen = itemShopScreen;
        } else if (button == buyCoinButton || button == buyDiamondButton) {
            EnableMainMenu(false);
            // Closing the IAP screen calls BackPressedOnMain, which closes the screen and
            // refreshes the coin and diamond labels.
            iapScreen.IAPClosed = BackPressedOnMain;
            guiScreen.GUIScreen = iapScreen;
        } else if (button == mainSettingsButton) {
            // Taps during an animation are ignored, so an expand and a collapse never overlap on
            // the same panel. Whether the panel is open is judged by whether its first button is
            // active.
            if (IsMainSettingsAnim())
                return;

            if (mainSFXButton.IsActive()) {
                StartCoroutine(CCollapsePanel(mainSettingsPanel, mainSettingsButtons));
            } else {
                StartCoroutine(CExpandPanel(mainSettingsPanel, mainSettingsButtons));
            }
        } else if (button == mainInfoButton) {
            if (IsMainInfoAnim())
                return;

            if (mainWebButton.IsActive()) {
                StartCoroutine(CCollapsePanel(mainInfoPanel, mainInfoButtons));
            } else {
                StartCoroutine(CExpandPanel(mainInfoPanel, mainInfoButtons));
            }
        } else if (button == mainBGMButton) {
            ToggleBGMButton();
        } else if (button == mainSFXButton) {
            ToggleSFXButton();
        } else if (button == mainWebButton) {
            Application.OpenURL("http://studio.example");
        } else if (button == mainTwitterButton) {
            Application.OpenURL("https://twitter.com/samplestudio");
        } else if (button == mainFacebookButton) {
            Application.OpenURL("https://www.facebook.com/samplestudio");
        } else if (button == mainCreditsButton) {
            EnableMainMenu(false);
            if (creditsScreen == null) {
                creditsScreen = new CreditsScreen(guiScreen);
            }
            guiScreen.GUIScreen = creditsScreen;
        }
    }

    /// <summary>
    /// Opens a panel in three phases. For 0.4 s, the panel and its buttons rise from y 0 to 0.02,
    /// their insets slide up from one height below to their resting insets, and the panel scale
    /// moves toward (-0.05, 0, 1). For the next 0.3 s they fall to -0.02 as the scale returns. For
    /// a final 0.3 s they settle back at 0. Resting insets are read from the current insets on
    /// entry, so the panel must be at rest when this starts.
    /// </summary>
    private IEnumerator CExpandPanel(GUITexture panel, NGameButton[] buttons) {
        bool isMainSettings = panel == mainSettingsPanel;
        // IsAnim points at the matching state check, so every loop below stops as soon as another
        // caller sets the state to idle.
        Func<bool> IsAnim;
        if (isMainSettings) {
            SetMainSettingsAnim(true);
            IsAnim = IsMainSettingsAnim;
        } else {
            SetMainInfoAnim(true);
            IsAnim = IsMainInfoAnim;
        }

        Rect finalPanelInset = panel.pixelInset;
        Rect[] finalButtonInsets = new Rect[buttons.Length];
        for (int i = 0; i < buttons.Length; i++) {
            finalButtonInsets[i] = buttons[i].GetInset();
        }
        Rect startPanelInset = finalPanelInset;
        startPanelInset.y = -startPanelInset.height;
        Rect[] startButtonInsets = new Rect[finalButtonInsets.Length];
        for (int i = 0; i < finalButtonInsets.Length; i++) {
            Rect startInset = finalButtonInsets[i];
            startInset.y = -startInset.height;
            startButtonInsets[i] = startInset;
        }

        Transform panelTransform = panel.transform;
        // The panel and buttons are activated at their off-screen start insets, and button touch
        // stays off until the whole animation is over.
        panel.gameObject.SetActive(true);
        panel.pixelInset = startPanelInset;

        Vector3 panelPos = panelTransform.position;
        Vector3[] buttonPos = new Vector3[buttons.Length];
        for (int i = 0; i < buttons.Length; i++) {
            NGameButton b = buttons[i];
            b.SetActive(true);
            b.SetTouchEnabled(false);
            b.SetInset(startButtonInsets[i]);
            buttonPos[i] = b.GetGUIPosition();
        }

        Vector3 finalPanelScale = panelTransform.localScale;
        Vector3 startPanelScale = finalPanelScale;
        Vector3 targetPanelScale = new Vector3(-0.05f, 0f, 1f);

        float elapsedTime = 0f;
        float dur = 0.4f;
        float mod = 1f / dur;

        float startPosY = 0f, targetPosY = 0.02f;
        // r can pass 1 on the last frame; Mathf.Lerp and Vector3.Lerp clamp it, so the loop ends
        // on the target values.
        while (IsAnim() && elapsedTime < dur) {
            yield return null;
            elapsedTime += Time.deltaTime;
            float r = elapsedTime * mod;
            float posY = Mathf.Lerp(startPosY, targetPosY, r);
            panelPos.y = posY;
            panelTransform.position = panelPos;

            panel.pixelInset = GameUtils.Lerp(startPanelInset, finalPanelInset, r);
            for (int i = 0; i < buttons.Length; i++) {
                NGameButton b = buttons[i];
                buttonPos[i].y = posY;
                b.SetGUIPosition(buttonPos[i]);

                buttons[i].SetInset(GameUtils.Lerp(startButtonInsets[i], finalButtonInsets[i], r));
            }
            panelTransform.localScale = Vector3.Lerp(startPanelScale, targetPanelScale, r);
        }
        // Reached only when the animation was stopped from outside. This phase's end values are
        // applied at once, and the later phases skip their loops for the same reason.
        if (!IsAnim()) {
            panelPos.y = targetPosY;
            panelTransform.position = panelPos;

            panel.pixelInset = finalPanelInset;
            for (int i = 0; i < buttons.Length; i++) {
                NGameButton b = buttons[i];
                buttonPos[i].y = panelPos.y;
                b.SetGUIPosition(buttonPos[i]);

                buttons[i].SetInset(finalButtonInsets[i]);
            }
            panelTransform.localScale = targetPanelScale;
        }

        elapsedTime = 0f;
        dur = 0.3f;
        mod = 1f / dur;
        startPosY = targetPosY;
        targetPosY = -0.02f;
        startPanelScale = targetPanelScale;
        targetPanelScale = finalPanelScale;
        while (IsAnim() && elapsedTime < dur) {
            yield return null;
            elapsedTime += Time.deltaTime;
            float r = elapsedTime * mod;
            float posY = Mathf.Lerp(startPosY, targetPosY, r);
            panelPos.y = posY;
            panelTransform.position = panelPos;

            for (int i = 0; i < buttons.Length; i++) {
                NGameButton b = buttons[i];
                buttonPos[i].y = posY;
                b.SetGUIPosition(buttonPos[i]);
            }
            panelTransform.localScale = Vector3.Lerp(startPanelScale, targetPanelScale, r);
        }
        if (!IsAnim()) {
            panelTransform.localScale = targetPanelScale;
        }

        elapsedTime = 0f;
        startPosY = targetPosY;
        targetPosY = 0f;
        while (IsAnim() && elapsedTime < dur) {
            yield return null;
            elapsedTime += Time.deltaTime;
            float r = elapsedTime * mod;
            float posY = Mathf.Lerp(startPosY, targetPosY, r);
            panelPos.y = posY;
            panelTransform.position = panelPos;

            for (int i = 0; i < buttons.Length; i++) {
                NGameButton b = buttons[i];
                buttonPos[i].y = panelPos.y;
                b.SetGUIPosition(buttonPos[i]);
            }
        }
        if (!IsAnim()) {
            panelPos.y = targetPosY;
            panelTransform.position = panelPos;

            for (int i = 0; i < buttons.Length; i++) {
                NGameButton b = buttons[i];
                buttonPos[i].y = panelPos.y;
                b.SetGUIPosition(buttonPos[i]);
            }
        }

        // Touch comes back only if the panel's toggle button still accepts touch. If
        // EnableMainMenu(false) ran during the animation, the panel buttons stay disabled until
        // EnableMainMenu(true) enables them.
        bool enableButtons = false;
        if (isMainSettings) {
            if (mainSettingsButton.TouchEnabled) {
                enableButtons = true;
            }
        } else {
            if (mainInfoButton.TouchEnabled) {
                enableButtons = true;
            }
        }
        if (enableButtons) {
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].SetTouchEnabled(true);
            }
        }

        // Marks the panel idle. This has to be the last step, so a new tap cannot start a second
        // animation while this one is still running.
        if (isMainSettings) {
            StopMainSettingsAnim();
        } else {
            StopMainInfoAnim();
        }
    }

    /// <summary>
    /// Closes a panel in 0.5 s by sliding the panel's and buttons' insets down by their own height,
    /// with button touch cut off from the first frame. Afterwards the panel and buttons are
    /// deactivated and the panel inset is put back to its starting value, so the next CExpandPanel
    /// reads the resting inset again.
    /// </summary>
    private IEnumerator CCollapsePanel(GUITexture panel, NGameButton[] buttons) {
        bool isMainSettings = panel == mainSettingsPanel;
        Func<bool> IsAnim;
        if (isMainSettings) {
            SetMainSettingsAnim(false);
            IsAnim = IsMainSettingsAnim;
        } else {
            SetMainInfoAnim(false);
            IsAnim = IsMainInfoAnim;
        }

        Rect startPanelInset = panel.pixelInset;
        Rect targetPanelInset = startPanelInset;
        targetPanelInset.y = -targetPanelInset.height;
        Rect[] startButtonInsets = new Rect[buttons.Length];
        Rect[] targetButtonInsets = new Rect[buttons.Length];
        for (int i = 0; i < buttons.Length; i++) {
            NGameButton b = buttons[i];
            startButtonInsets[i] = b.GetInset();
            Rect targetInset = startButtonInsets[i];
            targetInset.y = -targetInset.height;
            targetButtonInsets[i] = targetInset;
            b.SetTouchEnabled(false);
        }

        float elapsedTime = 0f;
        float dur = 0.5f;
        float mod = 1f / dur;
        while (IsAnim() && elapsedTime < dur) {
            yield return null;
            elapsedTime += Time.deltaTime;
            float r = elapsedTime * mod;
            panel.pixelInset = GameUtils.Lerp(startPanelInset, targetPanelInset, r);
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].SetInset(GameUtils.Lerp(startButtonInsets[i], targetButtonInsets[i], r));
            }
        }
        // Applies only when the collapse was stopped from outside: the buttons snap to their
        // off-screen insets before being hidden.
        if (!IsAnim()) {
            for (int i = 0; i < buttons.Length; i++) {
                buttons[i].SetInset(targetButtonInsets[i]);
            }
        }

        panel.gameObject.SetActive(false);
        panel.pixelInset = startPanelInset;
        for (int i = 0; i < buttons.Length; i++) {
            buttons[i].SetActive(false);
        }

        if (isMainSettings) {
            StopMainSettingsAnim();
        } else {
            StopMainInfoAnim();
        }
    }

    /// <summary>
    /// Current run distance plus CLAIM_BONUSCOIN; for example, 1200 gives 1700.
    /// </summary>
    private int BonusCoin {
        get {
            return gameManager.Distance + CLAIM_BONUSCOIN;
        }
    }

    /// <summary>
    /// Closes any pause screen, starts a white fade through FadeManager and restarts the run.
    /// CShowInventory then holds the new run until the fade ends, but only if the player owns boost
    /// items.
    /// </summary>
    internal void OnGameOverPlayAgain() {
        ShowPauseMenu(false);
        Singleton<FadeManager>.Instance.StartFade(false, Color.white, 1f);
        gameManager.RestartGame();
        StartCoroutine(CShowInventory());
    }

    /// <summary>
    /// Pays for a save-me. When UseDiamonds succeeds, the next save-me in this chain costs one more
    /// diamond (1, then 2, then 3). Clearing revival ends the countdown loop in GameOverCoroutine,
    /// and setting revived makes that coroutine return without the result screen. If the player
    /// cannot pay, paused freezes the countdown and the IAP screen opens, coming back through
    /// BackPressedOnPlay.
    /// </summary>
    private void OnActionGameOver(NGameButton button) {
        if (button == saveMeButton) {
            if (personalManager.UseDiamonds(diamondRequirement)) {
                diamondRequirement += 1;
                revival = false;
                revived = true;
                gameManager.Revive();
            } else {
                paused = true;
                saveMeButton.SetTouchEnabled(false);
                iapScreen.IAPClosed = BackPressedOnPlay;
                guiScreen.GUIScreen = iapScreen;
            }
        } else {
            BackPressedOnPlay();
        }
    }

    /// <summary>
    /// Flips the sound manager's current mute state and shows the turn-off overlay only while the
    /// track is muted.
    /// </summary>
    internal void ToggleBGMButton() {
        bool muted = !Singleton<SoundManager>.Instance.isBGMMute();
        Singleton<SoundManager>.Instance.MuteBGM(muted);
        mainBGMButton.SetIconOverlay(muted ? turnOffTex : null);
    }

    internal void ToggleSFXButton() {
        bool muted = !Singleton<SoundManager>.Instance.isSFXMute();
        Singleton<SoundManager>.Instance.MuteSFX(muted);
        mainSFXButton.SetIconOverlay(muted ? turnOffTex : null);
    }

    /// <summary>
    /// Handles the pause button and the skip button; skipping clears revival, which ends the
    /// save-me countdown on its next frame.
    /// </summary>
    private void OnActionPlay(NGameButton button) {
        if (button == pauseButton) {
            gameManager.SetPaused(true);
            ShowPauseMenu(true);
        } else if (button == skipSaveMeButton) {
            SkipSaveMe();
        }
    }

    /// <summary>
    /// Returns every staff type from 1 up to StaffTexSize - 1, leaving out value 0. With the 11
    /// staff textures loaded in InitGameplayGUI, that is values 1 to 10. InitGameplayGUI must have
    /// run first.
    /// </summary>
    public GameEnum.StaffType[] GetBuyableStaffTypes() {
        GameEnum.StaffType[] types = new GameEnum.StaffType[StaffTexSize - 1];
        for (int i = 1; i <= types.Length; i++) {
            types[i - 1] = (GameEnum.StaffType)i;
        }
        return types;
    }

    /// <summary>
    /// Gives two-digit minutes and seconds around a spaced colon: 125 gives "02 : 05" and 45 gives
    /// "00 : 45". Minutes above 99 simply get more digits.
    /// </summary>
    private string FormatTimer(int seconds) {
        string time = string.Empty;
        if (seconds >= 60) {
            int minutes = seconds / 60;
            seconds %= 60;
            time += (minutes > 9 ? minutes.ToString() : "0" + minutes);
        } else {
            time += "00";
        }
        time += " : ";
        time += (seconds > 9 ? seconds.ToString() : "0" + seconds);
        return time;
    }

    /// <summary>
    /// Runs every frame from Update while the component is enabled. During Tako Jump the timer
    /// label shows the runner's countdown and the distance text is not refreshed. Meters are set as
    /// fractions, so 3 s left of 10 s gives 0.3.
    /// </summary>
    private void UpdateGUI() {
        switch (gameMode) {
        case GameEnum.GameState.TAKO_JUMP:
            timerLabel.SetText(FormatTimer(runner.GetTakoJumpTimer()));
            break;
        default:
            coinDistanceBox.SetDistanceText(FormatDistance(gameManager.Distance));
            break;
        }
        // Only bars flagged in usingPowerUp are refreshed, and each bar's index is also its
        // GameEnum.PowerUp value.
        for (int i = 0; i < itemBars.Length; i++) {
            if (usingPowerUp[i]) {
                GameEnum.PowerUp p = (GameEnum.PowerUp)i;
                itemBars[i].SetMeter(runner.GetPowerUpTime(p) / runner.GetPowerUpTimeMaximum(p));
            }
        }
        staffBar.SetMeter(runner.GetMana() / runner.GetManaMaximum());

        coinDistanceBox.SetCoinText(FormatNumber(runner.GetCoin()));
    }

    /// <summary>
    /// One flag per item bar. Index 0 is the bar showing the first power-up texture and index 1 the
    /// bar showing the second.
    /// </summary>
    private bool[] usingPowerUp = new bool[2];

    /// <summary>
    /// When both bars are up, bar 0 is raised to y 0.12 so it stacks above bar 1 at y 0; hiding bar
    /// 1 drops bar 0 back to 0. PowerUp.NONE clears and slides out both bars. Any other p must map
    /// to index 0 or 1. While the pause button is inactive, only NONE has an effect, and it just
    /// clears the flags.
    /// </summary>
    public void ShowPowerUp(GameEnum.PowerUp p, bool show = true) {
        if (pauseButton.IsActive()) {
            switch (p) {
            case GameEnum.PowerUp.NONE:
                for (int i = 0; i < itemBars.Length; i++) {
                    usingPowerUp[i] = false;
                    itemBars[i].SetMeter(0f);
                    StartCoroutine(ExitToLeft(itemBars[i]));
                }
                break;
            default:
                int idx = (int)p;
                if (show) {
                    usingPowerUp[idx] = true;

                    if (idx == 0) {
                        Vector3 magnetPos = itemBars[0].GetGUIPosition();
                        if (usingPowerUp[1]) {
                            magnetPos.y = 0.12f;
                        } else {
                            magnetPos.y = 0f;
                        }
                        itemBars[0].SetGUIPosition(magnetPos);
                    } else {
                        if (usingPowerUp[0]) {
                            Vector3 magnetPos = itemBars[0].GetGUIPosition();
                            magnetPos.y = 0.12f;
                            itemBars[0].SetGUIPosition(magnetPos);
                        }
                    }
                    StartCoroutine(EnterFromLeft2(itemBars[idx]));
                } else {
                    usingPowerUp[idx] = false;

                    if (idx == 1 && usingPowerUp[0]) {
                        Vector3 magnetPos = itemBars[0].GetGUIPosition();
                        magnetPos.y = 0f;
                        itemBars[0].SetGUIPosition(magnetPos);
                    }

                    StartCoroutine(ExitToLeft(itemBars[idx]));
                }
                break;
            }
        } else {
            if (p == GameEnum.PowerUp.NONE) {
                for (int i = 0; i < usingPowerUp.Length; i++) {
                    usingPowerUp[i] = false;
                }
            }
        }
    }

    /// <summary>
    /// An open screen first gets to handle back itself, signalled by OnBackPressed returning true.
    /// Otherwise the screen is closed, the coin and diamond labels are refreshed in case a purchase
    /// changed them, and the menu is re-enabled. With no screen open, the application quits.
    /// </summary>
    public void BackPressedOnMain() {
        if (guiScreen.enabled) {
            if (!guiScreen.OnBackPressed()) {
                guiScreen.GUIScreen = null;
                UpdateCoinDiamondLabel();
                EnableMainMenu(true);
            }
        } else {
            Application.Quit();
        }
    }

    /// <summary>
    /// Clears revival, which ends the save-me countdown loop, and puts the BGM volume back to
    /// normal.
    /// </summary>
    private void SkipSaveMe() {
        revival = false;
        SetLowVolume(false);
    }

    /// <summary>
    /// During game over, before any revive: while the save-me popup is up, back either closes an
    /// IAP screen opened from it, refreshing its diamond count, re-enabling the button and
    /// unfreezing the countdown, or skips the save-me. Once the popup is gone, back closes the
    /// result screen and returns to the main menu, unless the screen handles it. Outside game over,
    /// back closes the pause menu and resumes, closes another screen, or opens the pause menu.
    /// </summary>
    public void BackPressedOnPlay() {
        if (gameMode == GameEnum.GameState.GAME_OVER) {
            if (!revived) {
                if (popupSaveMe.IsVisible()) {
                    if (guiScreen.enabled && guiScreen.GUIScreen == iapScreen) {
                        guiScreen.GUIScreen = null;
                        popupSaveMe.UpdateDiamonds(personalManager.GetDiamondsCount());
                        saveMeButton.SetTouchEnabled(true);
                        paused = false;
                    } else {
                        SkipSaveMe();
                    }
                } else if (guiScreen.enabled) {
                    if (!guiScreen.OnBackPressed()) {
                        guiScreen.GUIScreen = null;
                        gameManager.ShowMainMenu();
                    }
                }
            }
        } else {
            if (guiScreen.enabled) {
                if (!guiScreen.OnBackPressed()) {
                    if (guiScreen.GUIScreen == pauseScreen) {
                        ShowPauseMenu(false);
                        gameManager.SetPaused(false);
                    } else {
                        guiScreen.GUIScreen = null;
                    }
                }
            } else {
                ShowPauseMenu(true);
            }
        }
    }

    internal void BackToMainMenu() {
        if (guiScreen.enabled) {
            guiScreen.GUIScreen = null;
        }
        SetLowVolume(false);
        gameManager.ShowMainMenu();
    }

    /// <summary>
    /// Gameplay input here means only the pause button, and it is changed only while that button is
    /// shown.
    /// </summary>
    internal void EnableInputGameplay(bool flag) {
        if (pauseButton.IsActive()) {
            pauseButton.SetTouchEnabled(flag);
        }
    }

    internal void OnPlayResume() {
        ShowPauseMenu(false);
        gameManager.SetPaused(false);
    }

    /// <summary>
    /// Low volume is a quarter of the level read in Awake, so 0.8 becomes 0.2; restoring sets that
    /// stored level back.
    /// </summary>
    internal void SetLowVolume(bool low) {
        if (low) {
            Singleton<SoundManager>.Instance.SetBGMVolume(0.25f * normalBgmVol);
        } else {
            Singleton<SoundManager>.Instance.SetBGMVolume(normalBgmVol);
        }
    }

    /// <summary>
    /// Sets paused before anything else. The pause screen gets the current daily mission each time
    /// it opens, and CCountDailyTime refreshes it while it stays open.
    /// </summary>
    internal void ShowPauseMenu(bool flag) {
        paused = flag;
        if (flag) {
            EnableInputGameplay(false);

            GameEnum.ChallengeItem itemType = personalManager.GetChallengeType();
            int itemTypeIdx = (int)itemType;
            int targetItemCollected = personalManager.GetTargetItemCollected();
            int itemCollected = personalManager.GetItemCollected();
            pauseScreen.SetDailyMission(challengeItemTex[itemTypeIdx], targetItemCollected, itemCollected, dailyRewardTex, 1);
            guiScreen.GUIScreen = pauseScreen;

            SetLowVolume(true);
        } else {
            EnableInputGameplay(true);
            guiScreen.GUIScreen = null;

            SetLowVolume(false);
        }
    }

    public bool IsPopupMenu() {
        return paused;
    }

    #endregion

    /// <summary>
    /// The integer value of StaffType indexes staffTextures, whose order is fixed by staffFilename
    /// in InitGameplayGUI.
    /// </summary>
    public void ChangeStaff(GameEnum.StaffType s) {
        int idx = (int)s;
        staffBar.SetItemTexture(staffTextures[idx]);
    }

    private void ShowManaBar(bool flag) {
        if (flag) {
            StartCoroutine(EnterFromLeft(staffBar));
        } else {
            StartCoroutine(ExitToLeft(staffBar));
        }
    }

    #region GAMEOVER
    /// <summary>
    /// Subscribed to TouchManager.OnTap only while a chest or reward popup is waiting. Any tap
    /// clears whichever wait flag is set, and the waiting loop moves on at its next frame.
    /// </summary>
    private void OnTap(Vector2 pos) {
        if (chestClosed) {
            chestClosed = false;
        }
        if (tapContinue) {
            tapContinue = false;
        }
    }

    /// <summary>
    /// True from the start of the save-me countdown until a revive or the result screen.
    /// </summary>
    public bool InSaveMe { get; private set; }
    public bool TrueGameOver { get { return !revived; } }

    /// <summary>
    /// Runs the game-over sequence: a five-second save-me countdown, then, unless the player
    /// revived, the daily challenge chest if its target has just been reached, then the brown chest
    /// if the runner holds one, and finally the result screen. Each chest step waits on taps
    /// through OnTap and the shared wait flags.
    /// </summary>
    private IEnumerator GameOverCoroutine() {
        revival = true;
        popupSaveMe.ShowSaveMeUI(diamondRequirement, personalManager.GetDiamondsCount());
        skipSaveMeButton.SetEnabled(true);
        SetLowVolume(true);

        InSaveMe = true;

        // The countdown advances only while not paused, so time spent in the IAP screen does not
        // count. The popup receives the remaining fraction, so 2.5 s left gives 0.5. The loop ends
        // when the time runs out or when a revive, skip or back press clears revival.
        float saveMeTimer = 5f;
        while (saveMeTimer > 0f && revival) {
            if (!paused) {
                saveMeTimer -= Time.deltaTime;
                popupSaveMe.SetTimer(saveMeTimer / 5f);
            }
            yield return null;
        }
        popupSaveMe.SetVisible(false);
        skipSaveMeButton.SetEnabled(false);

        // Called on every exit path, so revival is always cleared and the BGM volume is back to
        // normal.
        SkipSaveMe();

        if (revived) {
            InSaveMe = false;
        } else {

            // The red chest is awarded once per challenge: the completed mark is set before the
            // chest plays, so later game overs do not offer it again.
            if (!personalManager.IsChallengeCompleted()) {
                int itemCollected = personalManager.GetItemCollected();
                int targetItemCollected = personalManager.GetTargetItemCollected();
                if (itemCollected >= targetItemCollected) {
                    personalManager.SetChallengeCompleted();
                    yield return StartCoroutine(DailyChallengeReward());
                }
            }

            if (runner.HasChest()) {
                ShowGameplayGUI(false);
                SetLowVolume(true);
                Transform chestTransform = chestBrown.transform;
                Animation chestAnimation = chestTransform.GetComponent<Animation>();
                chestTransform.gameObject.SetActive(true);
                chestAnimation.Play("Default");
                Transform cameraTransform = Camera.main.GetComponent<Transform>();
                // Places the chest 7 units in front of the camera and 1.5 below it, turned to face
                // the camera by adding 180 degrees to the camera's yaw.
                Vector3 chestPos = cameraTransform.position - cameraTransform.up * EXIT_OVER_SCREEN_TOP + cameraTransform.forward * 7f;
                chestTransform.position = chestPos;
                Quaternion chestRot = chestTransform.rotation;
                Vector3 chestEuler = chestTransform.eulerAngles;
                chestEuler.y = cameraTransform.eulerAngles.y + 180f;
                chestTransform.eulerAngles = chestEuler;

                TouchManager.OnTap += OnTap;
                chestClosed = true;
                // Keeps the chest shaking until a tap clears chestClosed.
                StartCoroutine(CAnimateChest(chestAnimation));

                popupTapToOpen.SetActive(true);
                while (chestClosed) {
                    yield return null;
                }
                popupTapToOpen.SetActive(false);
                TouchManager.OnTap -= OnTap;

                // Rolls 0 to 9. A roll of 4 to 9 (60%) gives the money bag. A roll of 0 to 3
                // becomes index 1 to 4, a crystal for Ice Rod Lv.2 to Lv.5, which is swapped for
                // the money bag if that staff is already owned. For example, a roll of 2 gives
                // index 3, the Part04 crystal, unless LEVEL4 is owned.
                int chance = UnityEngine.Random.Range(0, 10);
                GameObject reward;
                if (chance > 3) {
                    reward = chestBrownRewards[MONEY_REWARD_ID];
                } else {
                    chance++;
                    reward = chestBrownRewards[chance];
                    if (chance == 1) {
                        if (personalManager.HasStaff(GameEnum.StaffType.LEVEL2)) {
                            reward = chestBrownRewards[MONEY_REWARD_ID];
                        }
                    } else if (chance == 2) {
                        if (personalManager.HasStaff(GameEnum.StaffType.LEVEL3)) {
                            reward = chestBrownRewards[MONEY_REWARD_ID];
                        }
                    } else if (chance == 3) {
                        if (personalManager.HasStaff(GameEnum.StaffType.LEVEL4)) {
                            reward = chestBrownRewards[MONEY_REWARD_ID];
                        }
                    } else if (chance == 4) {
                        if (personalManager.HasStaff(GameEnum.StaffType.LEVEL5)) {
                            reward = chestBrownRewards[MONEY_REWARD_ID];
                        }
                    }
                }
                // The reward appears at the chest half a second after the open animation starts.
                // It is turned by the chest's yaw so it faces the camera too, then rises 1.5 units
                // along the chest's up axis over 0.5 s.
                Transform rewardTransform = reward.GetComponent<Transform>();
                PlayRewardChestSFX();
                chestAnimation.Play("Open Item");
                yield return new WaitForSeconds(0.5f);
                rewardTransform.position = chestPos;
                Vector3 rewardEuler = rewardTransform.eulerAngles;
                Vector3 tempRewardEuler = rewardEuler;
                tempRewardEuler.y += chestEuler.y;
                rewardTransform.eulerAngles = tempRewardEuler;
                reward.SetActive(true);
                Vector3 rewardPos = chestPos + chestTransform.up * EXIT_OVER_SCREEN_TOP;
                float elapsedTime = 0f, dur = 0.5f, mod = 1f / dur, r;
                while (elapsedTime < dur) {
                    yield return null;
                    elapsedTime += Time.deltaTime;
                    r = elapsedTime * mod;
                    rewardTransform.position = Vector3.Lerp(chestPos, rewardPos, r);
                }
                if (reward.CompareTag("MoneyBag")) {
                    // With int arguments, Random.Range excludes the upper bound, so this adds 100
                    // to 500 coins to the run.
                    int bonusCoins = UnityEngine.Random.Range(100, 501);
                    runner.AddCoin(bonusCoins);
                    moneyBagCoinsText.text = bonusCoins + " Coins";
                    popupMoneyBagCoins.SetActive(true);

                    tapContinue = true;
                    TouchManager.OnTap += OnTap;
                    while (tapContinue) {
                        yield return null;
                    }
                    TouchManager.OnTap -= OnTap;
                    popupMoneyBagCoins.SetActive(false);
                } else {
                    // Any reward not tagged Part02 to Part04 is treated as Part05. The message
                    // shows how many more crystals that staff level still needs.
                    int crystalsLeft, staffLevel;
                    if (reward.CompareTag("Part02")) {
                        personalManager.AddPart02();
                        crystalsLeft = personalManager.GetPart02Left();
                        staffLevel = 2;
                    } else if (reward.CompareTag("Part03")) {
                        personalManager.AddPart03();
                        crystalsLeft = personalManager.GetPart03Left();
                        staffLevel = 3;
                    } else if (reward.CompareTag("Part04")) {
                        personalManager.AddPart04();
                        crystalsLeft = personalManager.GetPart04Left();
                        staffLevel = 4;
                    } else {
                        personalManager.AddPart05();
                        crystalsLeft = personalManager.GetPart05Left();
                        staffLevel = 5;
                    }
                    partText.text = "You get 1 crystals.\nCollect " + crystalsLeft +
                            " more\nto unlock Ice Staff Lv. " + (staffLevel) + "!";
                    popupPart.SetActive(true);

                    tapContinue = true;
                    TouchManager.OnTap += OnTap;
                    while (tapContinue) {
                        yield return null;
                    }
                    TouchManager.OnTap -= OnTap;
                    popupPart.SetActive(false);
                }
                // The reward's own rotation is restored before it is hidden, because the same
                // object is shown again by later chests.
                rewardTransform.eulerAngles = rewardEuler;
                reward.SetActive(false);
                // The chest drops 0.3 units per frame until it is below y -2, so how fast it falls
                // depends on the frame rate. Its animation and rotation are then reset for the
                // next use.
                while (chestPos.y > -2f) {
                    chestPos.y -= 0.3f;
                    chestTransform.position = chestPos;
                    yield return null;
                }
                chestAnimation.Play("Default");
                yield return null;
                chestTransform.rotation = chestRot;
                chestTransform.gameObject.SetActive(false);
            }
            StartCoroutine(ShowGameOverUI());
        }
    }

    /// <summary>
    /// The chest sound is loaded on first use and kept in rewardChestSFX after that.
    /// </summary>
    private void PlayRewardChestSFX() {
        if (rewardChestSFX == null) {
            rewardChestSFX = SoundManager.LoadSFX("Reward Chest");
        }
        SoundManager sm = Singleton<SoundManager>.Instance;
        sm.PlaySFX(rewardChestSFX);
    }

    /// <summary>
    /// Plays the red chest for a completed daily challenge. It uses the same open, reveal and
    /// tap-to-continue flow as the brown chest, but a single roll from 0 to 99 decides both the
    /// reward and its size.
    /// </summary>
    private IEnumerator DailyChallengeReward() {
        ShowGameplayGUI(false);
        SetLowVolume(true);
        Animation chestAnimation = chestRed.animation;
        Transform chestTransform = chestRed.transform;
        chestTransform.gameObject.SetActive(true);
        chestAnimation.Play("Default");
        Transform cameraTransform = Camera.main.GetComponent<Transform>();
        Vector3 chestPos = cameraTransform.position - cameraTransform.up * EXIT_OVER_SCREEN_TOP + cameraTransform.forward * 7f;
        chestTransform.position = chestPos;
        Quaternion chestRot = chestTransform.rotation;
        Vector3 chestEuler = chestTransform.eulerAngles;
        chestEuler.y = cameraTransform.eulerAngles.y + 180f;
        chestTransform.eulerAngles = chestEuler;

        TouchManager.OnTap += OnTap;
        chestClosed = true;
        StartCoroutine(CAnimateChest(chestAnimation));

        popupTapToOpen.SetActive(true);
        while (chestClosed) {
            yield return null;
        }
        popupTapToOpen.SetActive(false);
        TouchManager.OnTap -= OnTap;

        // A roll below 10 (10%) gives diamonds; anything else gives the money bag shared with the
        // brown chest.
        int chance = UnityEngine.Random.Range(0, 100);
        GameObject reward;
        if (chance < 10) {
            reward = chestRedRewards[0];
        } else {
            reward = chestRedRewards[1];
        }
        Transform rewardTransform = reward.GetComponent<Transform>();
        PlayRewardChestSFX();
        chestAnimation.Play("Open Item");
        yield return new WaitForSeconds(0.5f);
        rewardTransform.position = chestPos;
        Vector3 rewardEuler = rewardTransform.eulerAngles;
        Vector3 tempRewardEuler = rewardEuler;
        tempRewardEuler.y += chestEuler.y;
        rewardTransform.eulerAngles = tempRewardEuler;
        reward.SetActive(true);
        Vector3 rewardPos = chestPos + chestTransform.up * EXIT_OVER_SCREEN_TOP;
        float elapsedTime = 0f, dur = 0.5f, mod = 1f / dur, r;
        while (elapsedTime < dur) {
            yield return null;
            elapsedTime += Time.deltaTime;
            r = elapsedTime * mod;
            rewardTransform.position = Vector3.Lerp(chestPos, rewardPos, r);
        }
        if (reward.CompareTag("MoneyBag")) {
            int bonusCoins;
            // In this branch the roll is 10 to 99: 10 to 19 gives 1000 to 2000 coins, 20 to 49
            // gives 500 to 1000, and 50 to 99 gives 300 to 500.
            if (chance < 20) {
                bonusCoins = UnityEngine.Random.Range(1000, 2001);
            } else if (chance < 50) {
                bonusCoins = UnityEngine.Random.Range(CLAIM_BONUSCOIN, 1001);
            } else {
                bonusCoins = UnityEngine.Random.Range(300, 501);
            }
            moneyBagCoinsText.text = bonusCoins + " Coins";
            popupMoneyBagCoins.SetActive(true);
            runner.AddCoin(bonusCoins);

            tapContinue = true;
            TouchManager.OnTap += OnTap;
            while (tapContinue) {
                yield return null;
            }
            TouchManager.OnTap -= OnTap;
            popupMoneyBagCoins.SetActive(false);
        } else {
            int bonusDiamonds;
            // In the diamond branch the roll is 0 to 9: 8 or 9 gives 3 diamonds, 5 to 7 gives 2,
            // and 0 to 4 gives 1.
            if (chance > 7) {
                bonusDiamonds = 3;
            } else if (chance > 4) {
                bonusDiamonds = 2;
            } else {
                bonusDiamonds = 1;
            }
            personalManager.AddDiamond(bonusDiamonds);
            partText.text = "\nYou get " + bonusDiamonds + " diamonds!";
            popupPart.SetActive(true);

            tapContinue = true;
            TouchManager.OnTap += OnTap;
            while (tapContinue) {
                yield return null;
            }
            TouchManager.OnTap -= OnTap;
            popupPart.SetActive(false);
        }
        rewardTransform.eulerAngles = rewardEuler;
        reward.SetActive(false);
        while (chestPos.y > -2f) {
            chestPos.y -= 0.3f;
            chestTransform.position = chestPos;
            yield return null;
        }
        chestAnimation.Play("Default");
        yield return null;
        chestTransform.rotation = chestRot;
        chestTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each cycle restarts on Shake 1, queues one to three copies of Shake 1 or Shake 2 with 0.2 s
    /// blends, then waits one to four whole seconds. chestClosed is checked only between cycles.
    /// </summary>
    private IEnumerator CAnimateChest(Animation chestAnimation) {
        while (chestClosed) {
            chestAnimation.CrossFade("Shake 1");
            int shakeId = UnityEngine.Random.Range(1, 3);
            int n = UnityEngine.Random.Range(1, 4);
            string shakeAnim = "Shake " + shakeId;
            for (int i = 0; i < n; i++) {
                chestAnimation.CrossFadeQueued(shakeAnim, 0.2f);
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(1, 5));
        }
    }

    /// <summary>
    /// Builds the result screen. The run's coins are added to the bonus once for the KING staff and
    /// once more for a permanent coin doubler, so 300 coins with both gives a bonus of 600, and any
    /// bonus is reported to the coin mission. diamondRequirement is reset, so the next save-me
    /// costs 1 again.
    /// </summary>
    private IEnumerator ShowGameOverUI() {

        diamondRequirement = 1;

        #region GAMEOVER_SCORE_REWARD

        int distance = gameManager.Distance;
        int coins = runner.GetCoin();
        int diamonds = runner.GetDiamond();
        int eggs = runner.GetEgg();
        int bonusCoins = 0;

        if (runner.GetStaff() == GameEnum.StaffType.KING) {
            bonusCoins += coins;
        }

        if (personalManager.IsCoinX2Forever()) {
            bonusCoins += coins;
        }
        if (bonusCoins > 0) {
            GameManager.OnMissionUpdate(GameEnum.ChallengeType.COLLECT_COIN, bonusCoins);
        }

        #endregion

        if (tutorialMode) {
            tutorialMode = false;
        }

        InSaveMe = false;

        yield return null;

        GameEnum.GameOverType gameOverType = runner.GetGameOverType();

        if (resultScreen == null) {
            resultScreen = new ResultScreen(guiScreen);
        }
        resultScreen.SetResult(gameOverType, distance, coins, bonusCoins, diamonds, eggs);
        guiScreen.GUIScreen = resultScreen;
        SetLowVolume(false);

        // Switches the music to the main-menu track once the result screen is showing.
        AudioClip bgmMainMenu = SoundManager.LoadBGM("tako_mainmenu v1.0c");
        Singleton<SoundManager>.Instance.PlayBGM(bgmMainMenu);
    }

    /// <summary>
    /// Waits until the first widget has fully left before starting the second one's entrance.
    /// </summary>
    private IEnumerator ExitEnterFromLeft(MovableGUI exitGUI, MovableGUI enterGUI) {
        yield return StartCoroutine(ExitToLeft(exitGUI));
        StartCoroutine(EnterFromLeft(enterGUI));
    }

    /// <summary>
    /// Slides a widget in from x -1 to its resting x at 0.03 per frame, so timing depends on frame
    /// rate: going from -1 to 0.02 takes 34 frames. The position is read again every frame, so
    /// changes made meanwhile, such as ShowPowerUp raising bar 0, are kept. The resting x is set
    /// exactly at the end.
    /// </summary>
    private IEnumerator EnterFromLeft(MovableGUI mgui) {
        Vector3 pos = mgui.GetGUIPosition();
        float x = pos.x;
        pos.x = OVER_SCREEN_LEFT;
        mgui.SetEnabled(true);
        while (pos.x < x) {
            pos.x += 0.03f;
            mgui.SetGUIPosition(pos);
            yield return null;
            pos = mgui.GetGUIPosition();
        }

        pos.x = x;
        mgui.SetGUIPosition(pos);
    }

    /// <summary>
    /// Works like EnterFromLeft but moves 0.05 per frame; ShowPowerUp uses it for the item bars.
    /// </summary>
    private IEnumerator EnterFromLeft2(MovableGUI mgui) {
        Vector3 pos = mgui.GetGUIPosition();
        float x = pos.x;
        pos.x = OVER_SCREEN_LEFT;
        mgui.SetEnabled(true);
        while (pos.x < x) {
            pos.x += 0.05f;
            mgui.SetGUIPosition(pos);
            yield return null;
            pos = mgui.GetGUIPosition();
        }

        pos.x = x;
        mgui.SetGUIPosition(pos);
    }

    /// <summary>
    /// Starts at x 1.8 and moves left 0.03 per frame. A button cannot be touched while it moves and
    /// gets touch back at the end only if the game is not paused.
    /// </summary>
    private IEnumerator EnterFromRight(MovableGUI mgui) {
        GameButton button = mgui as GameButton;
        Vector3 pos = mgui.GetGUIPosition();
        float x = pos.x;
        pos.x = OVER_SCREEN_RIGHT;
        mgui.SetEnabled(true);
        if (button != null)
            button.SetTouchEnabled(false);

        while (pos.x > x) {
            pos.x -= 0.03f;
            mgui.SetGUIPosition(pos);
            yield return null;
        }

        pos.x = x;
        mgui.SetGUIPosition(pos);
        if (button != null && !paused)
            button.SetTouchEnabled(true);
    }

    /// <summary>
    /// Transform variant: it activates the object, slides it in from the right at the same rate,
    /// and snaps it to its resting x.
    /// </summary>
    private IEnumerator EnterFromRight(Transform guiTransform) {
        Vector3 pos = guiTransform.position;
        float x = pos.x;
        pos.x = OVER_SCREEN_RIGHT;
        guiTransform.gameObject.SetActive(true);
        while (pos.x > x) {
            pos.x -= 0.03f;
            guiTransform.position = pos;
            yield return null;
        }

        pos.x = x;
        guiTransform.position = pos;
    }

    /// <summary>
    /// Enters from y 1.35 at 0.01 per frame, with the same touch handling for buttons as
    /// EnterFromRight.
    /// </summary>
    private IEnumerator EnterFromTop(MovableGUI mgui) {
        GameButton button = mgui as GameButton;
        Vector3 pos = mgui.GetGUIPosition();
        float y = pos.y;
        pos.y = OVER_SCREEN_TOP;
        mgui.SetEnabled(true);
        if (button != null)
            button.SetTouchEnabled(false);

        while (pos.y > y) {
            pos.y -= 0.01f;
            mgui.SetGUIPosition(pos);
            yield return null;
        }

        pos.y = y;
        mgui.SetGUIPosition(pos);
        if (button != null && !paused)
            button.SetTouchEnabled(true);
    }

    /// <summary>
    /// Moves left 0.03 per frame until past -1, then disables the widget and puts it back at its
    /// starting position. The next enter call therefore reads the resting position, not the
    /// off-screen one.
    /// </summary>
    private IEnumerator ExitToLeft(MovableGUI mgui) {
        Vector3 temp = mgui.GetGUIPosition();
        Vector3 pos = temp;
        while (pos.x > OVER_SCREEN_LEFT) {
            mgui.SetGUIPosition(pos);
            pos.x -= 0.03f;
            yield return null;
        }

        mgui.SetEnabled(false);
        mgui.SetGUIPosition(temp);
    }

    private IEnumerator ExitToRight(MovableGUI mgui) {
        Vector3 temp = mgui.GetGUIPosition();
        Vector3 pos = temp;
        while (pos.x < OVER_SCREEN_RIGHT) {
            mgui.SetGUIPosition(pos);
            pos.x += 0.03f;
            yield return null;
        }

        mgui.SetEnabled(false);
        mgui.SetGUIPosition(temp);
    }

    /// <summary>
    /// GameObject variant of ExitToLeft: when done it deactivates the object and restores its
    /// starting position in the same way.
    /// </summary>
    private IEnumerator ExitToLeft(GameObject guiObject) {
        Transform guiTransform = guiObject.GetComponent<Transform>();
        Vector3 temp = guiTransform.position;
        Vector3 pos = temp;
        while (pos.x > OVER_SCREEN_LEFT) {
            guiTransform.position = pos;
            pos.x -= 0.03f;
            yield return null;
        }

        guiObject.SetActive(false);
        guiTransform.position = temp;
    }

    private IEnumerator ExitToRight(GameObject guiObject) {
        Transform guiTransform = guiObject.GetComponent<Transform>();
        Vector3 temp = guiTransform.position;
        Vector3 pos = temp;
        while (pos.x < OVER_SCREEN_RIGHT) {
            guiTransform.position = pos;
            pos.x += 0.03f;
            yield return null;
        }

        guiObject.SetActive(false);
        guiTransform.position = temp;
    }

    /// <summary>
    /// Moves up 0.03 per frame past y 1.35, then deactivates the object and restores its starting
    /// position.
    /// </summary>
    private IEnumerator ExitToTop(GameObject guiObject) {
        Transform guiTransform = guiObject.GetComponent<Transform>();
        Vector3 temp = guiTransform.position;
        Vector3 pos = temp;
        while (pos.y < OVER_SCREEN_TOP) {
            guiTransform.position = pos;
            pos.y += 0.03f;
            yield return null;
        }

        guiObject.SetActive(false);
        guiTransform.position = temp;
    }

    /// <summary>
    /// Time-based variant: it lerps y toward 1.5 over the given seconds, then hides the object and
    /// restores its position. A time of 0 skips the loop.
    /// </summary>
    private IEnumerator ExitToTop(GameObject guiObject, float time) {
        Transform guiTransform = guiObject.GetComponent<Transform>();
        Vector3 temp = guiTransform.position;
        Vector3 pos = temp;
        float elapsedTime = 0;
        while (elapsedTime < time) {
            pos.y = Mathf.Lerp(temp.y, EXIT_OVER_SCREEN_TOP, elapsedTime / time);
            guiTransform.position = pos;
            yield return null;
            elapsedTime += Time.deltaTime;
        }

        guiObject.SetActive(false);
        guiTransform.position = temp;
    }

    private IEnumerator ExitToTop(MovableGUI gui) {
        Vector3 temp = gui.GetGUIPosition();
        Vector3 pos = temp;
        while (pos.y < OVER_SCREEN_TOP) {
            gui.SetGUIPosition(pos);
            pos.y += 0.03f;
            yield return null;
        }

        gui.SetEnabled(false);
        gui.SetGUIPosition(temp);
    }

    /// <summary>
    /// Time-based exit to x 1.8, which also hides the object and restores its position at the end.
    /// </summary>
    private IEnumerator ExitToRight(GameObject guiObject, float time) {
        Transform guiTransform = guiObject.GetComponent<Transform>();
        Vector3 temp = guiTransform.position;
        Vector3 pos = temp;
        float elapsedTime = 0;
        while (elapsedTime < time) {
            pos.x = Mathf.Lerp(temp.x, OVER_SCREEN_RIGHT, elapsedTime / time);
            guiTransform.position = pos;
            yield return null;
            elapsedTime += Time.deltaTime;
        }

        guiObject.SetActive(false);
        guiTransform.position = temp;
    }

    /// <summary>
    /// Moves down 0.03 per frame until below y -0.5, then restores the original y and disables the
    /// widget.
    /// </summary>
    private IEnumerator ExitToBottom(MovableGUI button) {
        Vector3 pos = button.GetGUIPosition();
        float y0 = pos.y;
        while (pos.y > OVER_SCREEN_BOTTOM) {
            button.SetGUIPosition(pos);
            pos.y -= 0.03f;
            yield return null;
        }
        pos.y = y0;
        button.SetGUIPosition(pos);
        button.SetEnabled(false);
    }

    private IEnumerator ExitToBottom(Transform guiTransform) {
        Vector3 pos = guiTransform.position;
        float y0 = pos.y;
        while (pos.y > OVER_SCREEN_BOTTOM) {
            pos.y -= 0.05f;
            guiTransform.position = pos;
            yield return null;
        }
        pos.y = y0;
        guiTransform.position = pos;
        guiTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts at y -0.5 and rises 0.05 per frame; unlike the other enter helpers, it does not
    /// activate the object.
    /// </summary>
    private IEnumerator EnterFromBottom(Transform guiTransform) {
        Vector3 pos = guiTransform.position;
        float y0 = pos.y;
        pos.y = OVER_SCREEN_BOTTOM;
        while (pos.y < y0) {
            pos.y += 0.05f;
            guiTransform.position = pos;
            yield return null;
        }
        pos.y = y0;
        guiTransform.position = pos;
    }

    /// <summary>
    /// Activates the object and lerps y from startY to its current y over the given seconds,
    /// finishing exactly on the resting y.
    /// </summary>
    private IEnumerator EnterFromBottom(GameObject guiObject, float time = 1f, float startY = OVER_SCREEN_BOTTOM) {
        Transform guiTransform = guiObject.GetComponent<Transform>();
        Vector3 pos = guiTransform.position;
        float y = pos.y;
        guiObject.SetActive(true);
        float elapsedTime = 0f;
        while (elapsedTime < time) {
            pos.y = Mathf.Lerp(startY, y, elapsedTime / time);
            guiTransform.position = pos;
            yield return null;
            elapsedTime += Time.deltaTime;
        }
        pos.y = y;
        guiTransform.position = pos;
    }

    /// <summary>
    /// Chains an entrance, an optional delay and an exit; the exit is started without waiting for
    /// it to finish.
    /// </summary>
    private IEnumerator EnterBottomExitTop(GameObject enterObject, GameObject exitObject, float delay = 0f) {
        yield return StartCoroutine(EnterFromBottom(enterObject));
        yield return new WaitForSeconds(delay);
        StartCoroutine(ExitToTop(exitObject));
    }

    private IEnumerator EnterBottomExitTop(GameObject enterObject, float enterTime, GameObject exitObject, float exitTime, float delay = 0f) {
        yield return StartCoroutine(EnterFromBottom(enterObject, enterTime));
        yield return new WaitForSeconds(delay);
        StartCoroutine(ExitToTop(exitObject, exitTime));
    }

    private IEnumerator EnterBottomExitTop(GameObject enterObject, float enterTime, float bottomY, GameObject exitObject, float exitTime, float delay = 0f) {
        yield return StartCoroutine(EnterFromBottom(enterObject, enterTime, bottomY));
        yield return new WaitForSeconds(delay);
        StartCoroutine(ExitToTop(exitObject, exitTime));
    }

    public void ShakeManaBar() {
        if (!shakeManaBar) {
            StartCoroutine(StartShakeManaBar(staffBar));
        }
    }

    /// <summary>
    /// Seven 0.1 s steps alternate between the resting position and a position offset by +0.01 in x
    /// and -0.01 in y, starting at rest. The bar jitters for about 0.7 s and ends where it started.
    /// </summary>
    private IEnumerator StartShakeManaBar(MovableGUI mgui) {
        shakeManaBar = true;
        Vector3 pos = mgui.GetGUIPosition();
        float x0 = pos.x;
        float x1 = x0 + 0.01f;
        float y0 = pos.y;
        float y1 = y0 - 0.01f;
        bool flag = false;
        int n = 7;
        while (n > 0) {
            if (flag) {
                pos.x = x1;
                pos.y = y1;
            } else {
                pos.x = x0;
                pos.y = y0;
            }
            mgui.SetGUIPosition(pos);
            yield return new WaitForSeconds(0.1f);

            flag = !flag;
            n--;
        }
        pos.x = x0;
        pos.y = y0;
        mgui.SetGUIPosition(pos);
        shakeManaBar = false;
    }

    #region DATA_ACCESS

    #region STRING_REPR
    public static string GetString(GameEnum.PowerUp p) {
        switch (p) {
        case GameEnum.PowerUp.MAGNET:
            return "Coin Magnet";
        case GameEnum.PowerUp.COIN_X2:
            return "King's Coin";
        case GameEnum.PowerUp.DOUBLE_JUMP:
            return "Winged Shoes";
        case GameEnum.PowerUp.BARRIER:
            return "Magic Shield";
        default:
            return string.Empty;
        }
    }

    /// <summary>
    /// Any value not listed falls to the default, "Ice Rod Lv.1".
    /// </summary>
    public static string GetString(GameEnum.StaffType s) {
        switch (s) {
        case GameEnum.StaffType.GRINNINGDRAGON_STAFF:
            return "Grinning Dragon Staff";
        case GameEnum.StaffType.XMAS_TREE:
            return "X'mas Tree";
        case GameEnum.StaffType.KING:
            return "King's Staff";
        case GameEnum.StaffType.BARBAR:
            return "Ethnic Rod";
        case GameEnum.StaffType.LEVEL5:
            return "Ice Rod Lv.5";
        case GameEnum.StaffType.LEVEL4:
            return "Ice Rod Lv.4";
        case GameEnum.StaffType.LEVEL3:
            return "Ice Rod Lv.3";
        case GameEnum.StaffType.LEVEL2:
            return "Ice Rod Lv.2";
        case GameEnum.StaffType.GOAT:
            return "Prosperity Goat Staff";
        case GameEnum.StaffType.BIRTHDAY:
            return "Strawberry Shortcake Staff";
        default:
            return "Ice Rod Lv.1";
        }
    }

    /// <summary>
    /// The DragonType value must be a valid index into dragonNames.
    /// </summary>
    public static string GetString(GameEnum.DragonType t) {
        return dragonNames[(int)t];
    }

    public static string GetString(GameEnum.CostumeType t) {
        switch (t) {
        case GameEnum.CostumeType.SANTA:
            return "Tako Santa";
        case GameEnum.CostumeType.ELF:
            return "Tako Elf";
        case GameEnum.CostumeType.NEW_YEAR:
            return "New Year Tako";
        case GameEnum.CostumeType.IMLEK:
            return "Good Fortune Suit";
        case GameEnum.CostumeType.BIRTHDAY:
            return "Birthday Boy";
        default:
            return "Tako";
        }
    }

    public static string GetString(GameEnum.DragonAccType t) {
        switch (t) {
        case GameEnum.DragonAccType.BIRTHDAY_HAT:
            return "Birthday Hat";
        case GameEnum.DragonAccType.BUNNY_BAND:
            return "Bunny Band";
        default:
            return "Nothing";
        }
    }
    #endregion

    #region DESC_REPR
    public static string GetDescString(GameEnum.PowerUp p) {
        switch (p) {
        case GameEnum.PowerUp.MAGNET:
            return "Make all the coins around you come to you!";
        case GameEnum.PowerUp.COIN_X2:
            return "Double the value of every coin you collect.";
        case GameEnum.PowerUp.DOUBLE_JUMP:
            return "Jump Twice! Jump Higher!";
        case GameEnum.PowerUp.BARRIER:
            return "Create a magical sphere to protect from obstacle.";
        default:
            return string.Empty;
        }
    }

    /// <summary>
    /// The StaffType value must be a valid index into staffDescs, which holds 11 entries.
    /// </summary>
    public static string GetDescString(GameEnum.StaffType s) {
        return staffDescs[(int)s];
    }

    public static string GetDescString(GameEnum.DragonType d) {
        return dragonDescs[(int)d];
    }

    public static string GetDescString(GameEnum.CostumeType t) {
        switch (t) {
        case GameEnum.CostumeType.SANTA:
            return "Ho-ho-ho!\nMerry Christmas everyone!";
        case GameEnum.CostumeType.ELF:
            return "This is the uniform of Santa's Gift Wrapper team.";
        case GameEnum.CostumeType.NEW_YEAR:
            return "Happy New Year 2015!\nWe wish you a great year ahead!";
        case GameEnum.CostumeType.IMLEK:
            return "Happy Chinese New Year!!\nMay luck be with you.";
        case GameEnum.CostumeType.BIRTHDAY:
            return "Special costume to celebrate\nSample Studio 2nd Birthday!\nHappy birthday to me..\nHappy birthday to me.. :|";
        default:
            return "This is Tako wearing a regular Tako Costume.";
        }
    }

    public static string GetDescString(GameEnum.DragonAccType t) {
        switch (t) {
        case GameEnum.DragonAccType.BIRTHDAY_HAT:
            return "Become rich faster!\nThe bronze coins will turn into gold coins 22% faster!";
        case GameEnum.DragonAccType.BUNNY_BAND:
            return "Easter Dragon!\nI mean Easter Bunny!\nMake the dragon egg appear 100% more often!";
        default:
            return "Plain dragon without any hat.\nSo sad.";
        }
    }
    #endregion

    #endregion
    #region DATA_BUYABLE
    /// <summary>
    /// Set up by InitGameplayGUI; before that, staffTextures is null and reading this throws.
    /// </summary>
    public int StaffTexSize {
        get {
            return staffTextures.Length;
        }
    }

    public int DragonTexSize {
        get {
            return dragonTextures.Length;
        }
    }

    public Texture GetStaffTexture(GameEnum.StaffType staff) {
        return staffTextures[(int)staff];
    }
    #endregion

    #region RUN_DATA_VALUE

    /// <summary>
    /// Runs after a restart and does nothing unless the player has boost items. In that case input
    /// is blocked, the run is halted and the game is pseudo-paused until the FadeManager fade
    /// finishes. The game is then paused behind the inventory screen until that screen clears
    /// GUIScreen itself. Finally the run restarts with input restored, and DelayPowerUp holds any
    /// power-ups active at the start.
    /// </summary>
    private IEnumerator CShowInventory() {

        bool hasBoostItem = personalManager.HasBoostItem();

        if (hasBoostItem) {
            EnableInputGameplay(false);
            runner.EnableInput(false);
            paused = true;
            gameManager.SetPseudoPaused(true);
            runner.animation.Play("Default");
            runner.HaltRun();
            FadeManager fadeManager = FadeManager.Instance;
            while (fadeManager.IsFading) {
                yield return null;
            }

            gameManager.SetPseudoPaused(false);
            SetLowVolume(true);
        }

        if (hasBoostItem) {
            if (inventoryScreen == null) {
                inventoryScreen = new InventoryScreen(guiScreen);
            }
            gameManager.SetPaused(true);
            guiScreen.GUIScreen = inventoryScreen;
            while (guiScreen.GUIScreen != null) {
                yield return null;
            }
            gameManager.SetPaused(false);
            paused = false;
        }

        if (hasBoostItem) {
            runner.StartRun(true);
            EnableInputGameplay(true);
            runner.EnableInput(true);
            StartCoroutine(DelayPowerUp());
            SetLowVolume(false);
        }
    }

    /// <summary>
    /// If a magnet or coin doubler is already running when the run starts, its timer is held for 5
    /// seconds.
    /// </summary>
    private IEnumerator DelayPowerUp() {
        if (runner.UsingMagnet || runner.UsingCoinX2) {
            runner.PausePowerUp(true);
            yield return new WaitForSeconds(5f);
            runner.PausePowerUp(false);
        }
    }

    /// <summary>
    /// May be called before InitGameplayGUI has created the box; in that case nothing happens.
    /// </summary>
    internal void UpdateMultiplier(int multiplier, float progress) {
        if (coinDistanceBox != null) {
            coinDistanceBox.SetMultiplier(multiplier, progress);
        }
    }
    #endregion

    /// <summary>
    /// Unity keeps coroutines running when a component is disabled, so clearing both panel states
    /// here makes any running expand or collapse stop at its next check. This runs whenever the
    /// component goes from enabled to disabled, for example at game over.
    /// </summary>
    private void OnDisable() {
        StopMainSettingsAnim();
        StopMainInfoAnim();
    }

    /// <summary>
    /// Built in InitMainMenuGUI and shared through statics; they stay null until the first
    /// ShowMainMenuGUI call.
    /// </summary>
    public static GUIStyle DefaultLabelStyle { get; private set; }
    public static GUIStyle DefaultCaptionStyle { get; private set; }
    public static GUIStyle DefaultLabelStyle2 { get; private set; }
    public static GUIStyle TitleLabelStyle { get; private set; }

    /// <summary>
    /// Sets the singleton instance directly, caches the camera and preview objects, and leaves the
    /// component disabled; the GUI itself is built later, in ShowMainMenuGUI. The BGM volume read
    /// here is the reference level for SetLowVolume. The daily-time coroutine started here runs for
    /// as long as this object lives.
    /// </summary>
    void Awake() {
        instance = this;
        mainCamera = Camera.main;
        managerTransform = GetComponent<Transform>();
        if (ButtonClickSFX == null) {
            ButtonClickSFX = SoundManager.LoadSFX("Button Click");
        }
        logo = null;
        personalManager = PersonalManager.Instance;
        paused = false;
        tutorialMode = false;
        diamondRequirement = 1;
        enabled = false;
        GameObject cameraPreview = GameObject.FindWithTag("PreviewCamera");
        CameraPreview = cameraPreview.camera;
        GameObject takoPreviewObj = GameObject.FindWithTag("PreviewTako");
        takoPreviewObj.SetActive(false);
        TakoPreview = takoPreviewObj.GetComponent<PreviewTako>();
        GameObject dragonPreviewObj = GameObject.FindWithTag("PreviewDragon");
        DragonPreview = dragonPreviewObj.GetComponent<PreviewDragon>();
        normalBgmVol = Singleton<SoundManager>.Instance.GetBGMVolume();
        StartCoroutine(CCountDailyTime(true));
    }

    /// <summary>
    /// Subscribes to mode changes; OnModeChange ignores them until ShowGameplayGUI enables the
    /// component.
    /// </summary>
    void Start() {
        GameManager.AddModeChangeListener(OnModeChange);
    }

    /// <summary>
    /// Builds the main-menu widgets once, when ShowMainMenuGUI finds logo still null. The base
    /// style is copied into three variants that change only the colour and alignment, or the font
    /// and size.
    /// </summary>
    private void InitMainMenuGUI() {
        InitGUI();

        // Padding, margin and overflow are zeroed and clipping is on, so text sits exactly inside
        // the rect it is drawn in.
        GUIStyle defaultStyle = new GUIStyle();
        defaultStyle.font = Resources.Load<Font>("Fonts/BRLNSR");
        defaultStyle.fontSize = 27;
        defaultStyle.normal.textColor = new Color32(135, 79, 20, 255);
        defaultStyle.wordWrap = true;
        defaultStyle.padding = new RectOffset(0, 0, 0, 0);
        defaultStyle.margin = new RectOffset(0, 0, 0, 0);
        defaultStyle.overflow = new RectOffset(0, 0, 0, 0);
        defaultStyle.clipping = TextClipping.Clip;
        defaultStyle.stretchWidth = false;
        defaultStyle.stretchHeight = false;
        DefaultLabelStyle = defaultStyle;

        DefaultCaptionStyle = new GUIStyle(defaultStyle) {
            normal = { textColor = new Color32(94, 54, 10, 255) }
        };
        DefaultLabelStyle2 = new GUIStyle(defaultStyle) {
            normal = { textColor = new Color32(255, 247, 153, 255) },
            alignment = TextAnchor.UpperRight
        };
        TitleLabelStyle = new GUIStyle(defaultStyle) {
            font = Resources.Load<Font>("Fonts/BRLNSDB"),
            fontSize = 40
        };

        logo = (GameObject)Instantiate(Resources.Load("Prefabs/Logo"));
        logo.transform.parent = managerTransform;

        mainBottomPanel = CreateUIObject("MainMenuBottomPanel");
        mainBottomPanel.transform.parent = managerTransform;

        // Holds a single entry, which is why the daily mission lookups need challenge type 0.
        challengeItemTex = new Texture[] {
                LoadTextureNew("simb_telor")
        };

        Texture texLabel = LoadTextureNew("label_angka");
        // The three labels sit at the top-left, top-centre and top-right of the screen (GUI x 0,
        // 0.5 and 1 at y 1), each inset 5 pixels from the edges, and stay hidden until the menu is
        // shown.
        personalHScoreLabel = new GameTextLabel(managerTransform, "Personal High Score", texLabel);
        personalHScoreLabel.SetGUIPosition(new Vector3(0f, 1f, 1f));
        personalHScoreLabel.SetInset(new Rect(5f, -5 - texLabel.height, texLabel.width, texLabel.height));
        personalHScoreLabel.SetTextOffset(new Vector2(140f, -16f));
        personalHScoreLabel.SetAnchorAlignment(TextAnchor.UpperRight, TextAlignment.Right);
        personalHScoreLabel.SetEnabled(false);
        personalHScoreLabel.SetFontSize(25);

        personalCoinLabel = new GameTextLabel(managerTransform, "Personal Coin", texLabel);
        personalCoinLabel.SetGUIPosition(new Vector3(0.5f, 1f, 1f));
        personalCoinLabel.SetInset(new Rect(-texLabel.width / 2, -5 - texLabel.height, texLabel.width, texLabel.height));
        personalCoinLabel.SetTextOffset(new Vector2(27f, -16f));
        personalCoinLabel.SetAnchorAlignment(TextAnchor.UpperRight, TextAlignment.Right);
        personalCoinLabel.SetEnabled(false);
        personalCoinLabel.SetFontSize(25);

        personalDiamondLabel = new GameTextLabel(managerTransform, "Personal Diamond", texLabel);
        personalDiamondLabel.SetGUIPosition(new Vector3(1f, 1f, 1f));
        personalDiamondLabel.SetInset(new Rect(-5 - texLabel.width, -5 - texLabel.height, texLabel.width, texLabel.height));
        personalDiamondLabel.SetTextOffset(new Vector2(-55f, -16f));
        personalDiamondLabel.SetAnchorAlignment(TextAnchor.UpperRight, TextAlignment.Right);
        personalDiamondLabel.SetEnabled(false);
        personalDiamondLabel.SetFontSize(25);

        GameObject icon = new GameObject("Coin Icon");
        GUITexture gTex = icon.AddComponent<GUITexture>();
        gTex.texture = LoadTextureNew("simb_highscore");
        gTex.pixelInset = new Rect(14, -48f, 45f, 36f);
        Transform gTransform = icon.transform;
        gTransform.parent = personalHScoreLabel.LabelTransform;
        gTransform.localPosition = new Vector3(0f, 0f, 2f);
        // A zero local scale makes a GUITexture draw purely from its pixel inset, so each icon
        // keeps a fixed pixel size and offset relative to its label.
        gTransform.localScale = Vector3.zero;

        icon = new GameObject("Coin Icon");
        gTex = icon.AddComponent<GUITexture>();
        gTex.texture = LoadTextureNew("simb_coin");
        gTex.pixelInset = new Rect(-72f, -43.5f, 32.5f, 28f);
        gTransform = icon.transform;
        gTransform.parent = personalCoinLabel.LabelTransform;
        gTransform.localPosition = new Vector3(0f, 0f, 2f);
        gTransform.localScale = Vector3.zero;

        icon = new GameObject("Diamond Icon");
        gTex = icon.AddComponent<GUITexture>();
        gTex.texture = LoadTextureNew("diamond");
        gTex.pixelInset = new Rect(-153f, -45f, 32.5f, 28f);
        gTransform = icon.transform;
        gTransform.parent = personalDiamondLabel.LabelTransform;
        gTransform.localPosition = new Vector3(0f, 0f, 2f);
        gTransform.localScale = Vector3.zero;

        GameObject button = CreateUIObject("MainMenuBuyCoin");
        button.transform.parent = managerTransform;
        buyCoinButton = button.GetComponent<NGameButton>();
        buyCoinButton.SetEnabled(false);
        // Every menu button is created hidden and sent to OnActionMainMenu, which tells them apart
        // by reference.
        buyCoinButton.OnAction += OnActionMainMenu;

        button = CreateUIObject("MainMenuBuyDiamond");
        button.transform.parent = managerTransform;
        buyDiamondButton = button.GetComponent<NGameButton>();
        buyDiamondButton.SetEnabled(false);
        buyDiamondButton.OnAction += OnActionMainMenu;

        turnOffTex = LoadTextureNew("Buttons/btb_turnoff");

        button = CreateUIObject("MainMenuPlay");
        button.transform.parent = managerTransform;
        mainPlayButton = button.GetComponent<NGameButton>();
        mainPlayButton.SetEnabled(false);
        mainPlayButton.OnAction += OnActionMainMenu;

        button = CreateUIObject("MainMenuMission");
        button.transform.parent = managerTransform;
        missionButton = button.GetComponent<NGameButton>();
        missionButton.SetEnabled(false);
        missionButton.OnAction += OnActionMainMenu;

        button = CreateUIObject("MainMenuCostume");
        button.transform.parent = managerTransform;
        costumeButton = button.GetComponent<NGameButton>();
        costumeButton.SetEnabled(false);
        costumeButton.OnAction += OnActionMainMenu;

        button = CreateUIObject("MainMenuShop");
        button.transform.parent = managerTransform;
        shopButton = button.GetComponent<NGameButton>();
        shopButton.SetEnabled(false);
        shopButton.OnAction += OnActionMainMenu;

        button = CreateUIObject("MainMenuSettings");
        button.transform.parent = managerTransform;
        mainSettingsButton = button.GetComponent<NGameButton>();
        mainSettingsButton.SetEnabled(false);
        mainSettingsButton.OnAction += OnActionMainMenu;

        button = CreateUIObject("MainMenuSettingsPanel");
        Transform pTransform = button.transform;
        pTransform.parent = managerTransform;
        // SFX and BGM are children of the settings panel prefab; their overlays start out matching
        // the sound manager's current mute state.
        mainSFXButton = pTransform.Find("SFX").GetComponent<NGameButton>();
        mainSFXButton.SetEnabled(false);
        mainSFXButton.OnAction += OnActionMainMenu;
        mainSFXButton.SetIconOverlay(Singleton<SoundManager>.Instance.isSFXMute() ? turnOffTex : null);
        mainBGMButton = pTransform.Find("BGM").GetComponent<NGameButton>();
        mainBGMButton.SetEnabled(false);
        mainBGMButton.OnAction += OnActionMainMenu;
        mainBGMButton.SetIconOverlay(Singleton<SoundManager>.Instance.isBGMMute() ? turnOffTex : null);
        mainSettingsPanel = pTransform.Find("Panel").guiTexture;
        mainSettingsPanel.gameObject.SetActive(false);

        // The order here is the order the expand and collapse coroutines animate. The first
        // button's IsActive also stands for whether the panel is open, both here and for
        // mainWebButton in the info list.
        mainSettingsButtons = new NGameButton[] {
            mainSFXButton, mainBGMButton
        };

        button = CreateUIObject("MainMenuInfo");
        button.transform.parent = managerTransform;
        mainInfoButton = button.GetComponent<NGameButton>();
        mainInfoButton.SetEnabled(false);
        mainInfoButton.OnAction += OnActionMainMenu;

        button = CreateUIObject("MainMenuInfoPanel");
        pTransform = button.transform;
        pTransform.parent = managerTransform;
        mainWebButton = pTransform.Find("Web").GetComponent<NGameButton>();
        mainWebButton.SetEnabled(false);
        mainWebButton.OnAction += OnActionMainMenu;

        mainTwitterButton = pTransform.Find("Twitter").GetComponent<NGameButton>();
        mainTwitterButton.SetEnabled(false);
        mainTwitterButton.OnAction += OnActionMainMenu;

        mainFacebookButton = pTransform.Find("Facebook").GetComponent<NGameButton>();
        mainFacebookButton.SetEnabled(false);
        mainFacebookButton.OnAction += OnActionMainMenu;

        mainCreditsButton = pTransform.Find("Credits").GetComponent<NGameButton>();
        mainCreditsButton.SetEnabled(false);
        mainCreditsButton.OnAction += OnActionMainMenu;

        mainInfoPanel = pTransform.Find("Panel").guiTexture;
        mainInfoPanel.gameObject.SetActive(false);

        mainInfoButtons = new NGameButton[] {
            mainWebButton, mainTwitterButton, mainFacebookButton, mainCreditsButton
        };
    }

    /// <summary>
    /// The first call builds everything, since logo is null until InitMainMenuGUI creates it. It
    /// adds the flying coin and egg managers and the GameGUI host, and after DisplayManager scales
    /// the UI it has each button and bar recompute its inset. Every call then hides the gameplay
    /// HUD, shows the menu, and resets the save-me cost and the paused flag. Clearing enabled stops
    /// Update.
    /// </summary>
    public void ShowMainMenuGUI() {
        enabled = false;
        if (logo == null) {
            InitMainMenuGUI();
            InitGameplayGUI();
            flyingCoin = gameObject.AddComponent<FlyingCoinManager>();
            flyingEgg = gameObject.AddComponent<FlyingEggManager>();
            // Insets are recomputed after the UI is scaled, so each widget picks up the scaled
            // size.
            DisplayManager.Instance.ScaleUI();

            if (guiScreen == null) {
                guiScreen = gameObject.AddComponent<GameGUI>();
                pauseScreen = new PauseScreen(guiScreen);
                iapScreen = new IAPScreen(guiScreen);
            }
            guiScreen.enabled = false;

            Color labelColor = DefaultLabelStyle2.normal.textColor;

            personalHScoreLabel.SetFontColor(labelColor);
            personalCoinLabel.SetFontColor(labelColor);
            personalDiamondLabel.SetFontColor(labelColor);

            Color fontColor = new Color32(255, 247, 153, 255);
            timerLabel.SetFontColor(fontColor);
            coinDistanceBox.SetCoinDistanceTextColor(fontColor);

            buyCoinButton.UpdateInset();
            buyDiamondButton.UpdateInset();
            mainPlayButton.UpdateInset();
            missionButton.UpdateInset();
            costumeButton.UpdateInset();
            shopButton.UpdateInset();
            mainSettingsButton.UpdateInset();
            for (int i = 0; i < mainSettingsButtons.Length; i++) {
                mainSettingsButtons[i].UpdateInset();
            }
            mainInfoButton.UpdateInset();
            for (int i = 0; i < mainInfoButtons.Length; i++) {
                mainInfoButtons[i].UpdateInset();
            }
            pauseButton.UpdateInset();
            staffBar.UpdateInset();
            itemBars[0].UpdateInset();
            itemBars[1].UpdateInset();
            popupSaveMe.UpdateInset();
            skipSaveMeButton.UpdateInset();
        }
        ShowGameplayGUI(false);
        ShowMainMenuGUI(true);
        diamondRequirement = 1;
        paused = false;
    }

    /// <summary>
    /// Must be called before the HUD uses gameManager or runner, because both are fetched only
    /// here. Enabling the component starts the per-frame UpdateGUI.
    /// </summary>
    public void ShowGameplayGUI() {
        gameManager = Singleton<GameManager>.Instance;
        runner = GameManager.Runner;
        ShowMainMenuGUI(false);
        ShowGameplayGUI(true);
        enabled = true;
    }

    private void UpdateCoinDiamondLabel() {
        int coin = personalManager.GetCoinsCount();
        personalCoinLabel.SetText(FormatNumber2(coin));
        int diamond = personalManager.GetDiamondsCount();
        personalDiamondLabel.SetText(FormatNumber2(diamond));
    }

    /// <summary>
    /// Labels are refreshed only when the menu is being shown. The panel buttons are left alone,
    /// since only the panel coroutines show or hide them.
    /// </summary>
    private void ShowMainMenuGUI(bool f) {
        logo.SetActive(f);
        mainBottomPanel.SetActive(f);
        if (f) {
            long bestScore = personalManager.GetBestScore();
            personalHScoreLabel.SetText(FormatNumber2(bestScore));
            UpdateCoinDiamondLabel();
        }
        personalHScoreLabel.SetEnabled(f);
        personalCoinLabel.SetEnabled(f);
        personalDiamondLabel.SetEnabled(f);
        buyCoinButton.SetEnabled(f);
        buyDiamondButton.SetEnabled(f);
        mainPlayButton.SetEnabled(f);
        shopButton.SetEnabled(f);
        missionButton.SetEnabled(f);
        costumeButton.SetEnabled(f);
        EnableMainSettings(f);
        EnableMainInfo(f);
    }

    public void HideMainMenuGUI() {
        StartCoroutine(CHideMainMenuGUI());
    }

    /// <summary>
    /// Closes any open settings or info panel before sliding the menu away. An expand in progress
    /// is stopped first, then two frames pass so its coroutine can resume, see the idle state and
    /// finish. A collapse that is already running is left to finish on its own.
    /// </summary>
    private IEnumerator CHideMainMenuGUI() {
        bool stopExpand = false;
        bool collapseSettings = false, collapseInfo = false;
        if (mainSFXButton.IsActive()) {
            if (IsMainSettingsExpand) {
                StopMainSettingsAnim();
                stopExpand = true;
            }
            collapseSettings = true;
        }
        if (mainWebButton.IsActive()) {
            if (IsMainInfoExpand) {
                StopMainInfoAnim();
                stopExpand = true;
            }
            collapseInfo = true;
        }
        if (stopExpand) {
            yield return null;
            yield return null;
        }
        if (collapseSettings && !IsMainSettingsCollapse) {
            StartCoroutine(CCollapsePanel(mainSettingsPanel, mainSettingsButtons));
        }
        if (collapseInfo && !IsMainInfoCollapse) {
            StartCoroutine(CCollapsePanel(mainInfoPanel, mainInfoButtons));
        }
        // When both panels are closing, only the info panel is waited on.
        if (collapseInfo) {
            while (IsMainInfoAnim()) {
                yield return null;
            }
        } else if (collapseSettings) {
            while (IsMainSettingsAnim()) {
                yield return null;
            }
        }
        // Top-bar items leave upward and bottom-bar items leave downward; each exit helper
        // disables its widget and restores its position when it is done.
        StartCoroutine(ExitToTop(logo));
        StartCoroutine(ExitToBottom(mainBottomPanel.transform));
        StartCoroutine(ExitToTop(personalHScoreLabel));
        StartCoroutine(ExitToTop(personalCoinLabel));
        StartCoroutine(ExitToTop(personalDiamondLabel));
        StartCoroutine(ExitToTop(buyCoinButton));
        StartCoroutine(ExitToTop(buyDiamondButton));
        StartCoroutine(ExitToBottom(shopButton));
        StartCoroutine(ExitToBottom(missionButton));
        StartCoroutine(ExitToBottom(costumeButton));
        StartCoroutine(ExitToBottom(mainSettingsButton));
        StartCoroutine(ExitToBottom(mainInfoButton));
        StartCoroutine(ExitToBottom(mainPlayButton));
    }
    #endregion
    #region GAMEPLAY_GUI

    /// <summary>
    /// The item bars, timer and skip button are always hidden here, even when showing the HUD;
    /// ShowPowerUp, ShowTakoJumpUI and GameOverCoroutine bring them in when they are needed.
    /// </summary>
    private void ShowGameplayGUI(bool f) {
        staffBar.SetEnabled(f);
        itemBars[0].SetEnabled(false);
        itemBars[1].SetEnabled(false);
        timerLabel.SetEnabled(false);
        coinDistanceBox.SetEnabled(f);
        pauseButton.SetEnabled(f);
        skipSaveMeButton.SetEnabled(false);
    }

    private void Update() {
        UpdateGUI();
    }

    /// <summary>
    /// These textures come from the Textures/UI folder through LoadTexture, which does no caching;
    /// dailyRewardTex is static and shared by the mission and pause screens.
    /// </summary>
    private void InitGUI() {
        bgmTex = new Texture[4];
        bgmTex[0] = LoadTexture("Buttons/bgm");
        bgmTex[1] = LoadTexture("Buttons/bgmPressed");
        bgmTex[2] = LoadTexture("Buttons/bgmMute");
        bgmTex[3] = LoadTexture("Buttons/bgmMutePressed");

        sfxTex = new Texture[4];
        sfxTex[0] = LoadTexture("Buttons/sfx");
        sfxTex[1] = LoadTexture("Buttons/sfxPressed");
        sfxTex[2] = LoadTexture("Buttons/sfxMute");
        sfxTex[3] = LoadTexture("Buttons/sfxMutePressed");

        dailyRewardTex = LoadTextureNew("icon_chest");
    }

    private void InitGameplayGUI() {
        staffBar = new VerticalMeterBar(managerTransform, Resources.Load("Prefabs/StaffBar"));
        staffBar.SetEnabled(false);

        // The order matters twice. The first two textures become the icons of item bars 0 and 1,
        // matching the usingPowerUp indices. GetRewardTexture also reads entry itemType - 1 for
        // challenge items MAGNET to BARRIER.
        powerUpTextures = new Texture[] {
            LoadTextureNew("magnet"), LoadTextureNew("coinx2"), 
            LoadTextureNew("icon_double_jump"), LoadTextureNew("icon_shield")
        };

        itemBars = new HorizontalMeterBar[2];
        for (int j = 0; j < itemBars.Length; j++) {
            itemBars[j] = new HorizontalMeterBar(managerTransform, Resources.Load("Prefabs/ItemBar"));
            itemBars[j].SetItemTexture(powerUpTextures[j]);
            itemBars[j].SetEnabled(false);
        }

        gameOverTex = new Texture[5] {
            LoadTexture("GameOver/jatuh"),
            LoadTexture("GameOver/kebakar"),
            LoadTexture("GameOver/nabrak"),
            LoadTexture("GameOver/nabraktembok"),
            LoadTexture("GameOver/tabrak yak"),
        };

        // A name's position in this list is the StaffType value used by GetStaffTexture and
        // ChangeStaff, and the list's length sets StaffTexSize.
        string[] staffFilename = new string[] {
            "imgStaff1", "imgStaff2", "imgStaff3", "imgStaffLance", "imgStaffKing",
            "imgStaffXmas", "imgStaffDragon", "imgStaff4", "imgStaff5", "imgStaffProsperityGoat", "imgStaffBday"
        };

        staffTextures = new Texture[staffFilename.Length];
        for (int k = 0; k < staffTextures.Length; k++) {
            staffTextures[k] = LoadTextureNew("Staffs/" + staffFilename[k]);
        }

        InitDragonData();

        Texture texTimer = LoadTextureNew("label_jam");
        timerLabel = new GameTextLabel(managerTransform, "Timer", texTimer);
        timerLabel.SetGUIPosition(new Vector3(0.01f, 1f, 1f));
        timerLabel.SetInset(new Rect(0f, -texTimer.height, texTimer.width, texTimer.height));
        timerLabel.SetAnchorAlignment(TextAnchor.MiddleCenter, TextAlignment.Center);
        timerLabel.SetTextOffset(new Vector2(130f, -30f));
        timerLabel.SetFontSize(28);
        timerLabel.SetEnabled(false);

        coinDistanceBox = new CoinDistanceBox(managerTransform, "CoinDistance");
        coinDistanceBox.SetGUIPosition(new Vector3(1f, 1f, 0f));

        GameObject button = CreateUIObject("PauseButton");
        button.transform.parent = managerTransform;
        pauseButton = button.GetComponent<NGameButton>();
        pauseButton.SetEnabled(false);
        pauseButton.OnAction += OnActionPlay;

        // The save-me popup's own button is sent to OnActionGameOver, while the separate skip
        // button goes through OnActionPlay.
        popupSaveMe = new PopupSaveMe(managerTransform, Resources.Load("Prefabs/PopupSaveMe"));
        saveMeButton = popupSaveMe.SaveMeButton;
        saveMeButton.OnAction += OnActionGameOver;

        button = CreateUIObject("SkipSaveMeButton");
        button.transform.parent = managerTransform;
        skipSaveMeButton = button.GetComponent<NGameButton>();
        skipSaveMeButton.SetEnabled(false);
        skipSaveMeButton.OnAction += OnActionPlay;

        popupTapToOpen = (GameObject)Instantiate(Resources.Load("Prefabs/PopupTapToOpen"));
        popupTapToOpen.transform.parent = managerTransform;
        popupTapToOpen.SetActive(false);

        popupMoneyBagCoins = (GameObject)Instantiate(Resources.Load("Prefabs/PopupMoneyBagCoins"));
        Transform popupMoneyBagTransform = popupMoneyBagCoins.transform;
        popupMoneyBagTransform.parent = managerTransform;
        moneyBagCoinsText = popupMoneyBagTransform.Find("Coins Text").GetComponent<GUIText>();
        popupMoneyBagCoins.SetActive(false);

        popupPart = (GameObject)Instantiate(Resources.Load("Prefabs/PopupPart"));
        Transform popupPartTransform = popupPart.transform;
        popupPartTransform.parent = managerTransform;
        partText = popupPartTransform.Find("Info Text").GetComponent<GUIText>();
        popupPart.SetActive(false);

        chestRed = (GameObject)Instantiate(Resources.Load("Prefabs/RewardChestRed"));
        chestRed.SetActive(false);
        chestBrown = (GameObject)Instantiate(Resources.Load("Prefabs/RewardChestBrown"));
        chestBrown.SetActive(false);

        // Brown chest slots: 0 is the money bag and 1 to 4 are the crystals for staff levels 2 to
        // 5, matching the roll in GameOverCoroutine. Red chest slots: 0 is the diamond and 1 is
        // the same money bag object as brown slot 0. The two chests play one after the other, so
        // that object is never needed in two places at once.
        chestRedRewards = new GameObject[2];
        chestBrownRewards = new GameObject[5];

        int i = 0;
        GameObject chestReward = (GameObject)Resources.Load("Prefabs/MoneyBag");
        chestBrownRewards[i] = (GameObject)Instantiate(chestReward);
        chestBrownRewards[i].transform.parent = managerTransform;
        chestBrownRewards[i].SetActive(false);

        i = 1;
        chestReward = (GameObject)Resources.Load("Prefabs/Part02");
        chestBrownRewards[i] = (GameObject)Instantiate(chestReward);
        chestBrownRewards[i].transform.parent = managerTransform;
        chestBrownRewards[i].SetActive(false);

        i = 2;
        chestReward = (GameObject)Resources.Load("Prefabs/Part03");
        chestBrownRewards[i] = (GameObject)Instantiate(chestReward);
        chestBrownRewards[i].transform.parent = managerTransform;
        chestBrownRewards[i].SetActive(false);

        i = 3;
        chestReward = (GameObject)Resources.Load("Prefabs/Part04");
        chestBrownRewards[i] = (GameObject)Instantiate(chestReward);
        chestBrownRewards[i].transform.parent = managerTransform;
        chestBrownRewards[i].SetActive(false);

        i = 4;
        chestReward = (GameObject)Resources.Load("Prefabs/Part05");
        chestBrownRewards[i] = (GameObject)Instantiate(chestReward);
        chestBrownRewards[i].transform.parent = managerTransform;
        chestBrownRewards[i].SetActive(false);

        i = 0;
        chestRedRewards[i] = (GameObject)Instantiate(Resources.Load("Prefabs/ChestDiamond"));
        chestRedRewards[i].transform.parent = managerTransform;
        chestRedRewards[i].SetActive(false);
        i = 1;
        chestRedRewards[i] = chestBrownRewards[MONEY_REWARD_ID];
    }

    /// <summary>
    /// Four widely shared textures are cached in statics after their first load; any other name is
    /// loaded from Textures/NewUI on every call.
    /// </summary>
    public static Texture LoadTextureNew(string fileName) {
        if (fileName.Equals("diamond")) {
            if (diamondTex == null) {
                diamondTex = LoadTextureNewUI("diamond");
            }
            return diamondTex;
        } else if (fileName.Equals("simb_coin")) {
            if (coinTex == null) {
                coinTex = LoadTextureNewUI("simb_coin");
            }
            return coinTex;
        } else if (fileName.Equals("Buttons/base_button_bulat")) {
            if (baseRoundGreenTex == null) {
                baseRoundGreenTex = LoadTextureNewUI("Buttons/base_button_bulat");
            }
            return baseRoundGreenTex;
        } else if (fileName.Equals("Buttons/gelembung_air_bulat")) {
            if (roundBubbleTex == null) {
                roundBubbleTex = LoadTextureNewUI("Buttons/gelembung_air_bulat");
            }
            return roundBubbleTex;
        }
        return LoadTextureNewUI(fileName);
    }

    private static Texture LoadTextureNewUI(string fileName) {
        return Resources.Load<Texture>("Textures/NewUI/" + fileName);
    }

    public static Texture LoadTexture(string fileName) {
        return (Texture)Resources.Load("Textures/UI/" + fileName);
    }

    public static GameObject LoadUIPrefab(string name) {
        return Resources.Load<GameObject>("Prefabs/UI/" + name);
    }

    /// <summary>
    /// Instantiates a prefab from Prefabs/UI; callers parent the result themselves.
    /// </summary>
    public static GameObject CreateUIObject(string name) {
        return (GameObject)Instantiate(Resources.Load("Prefabs/UI/" + name));
    }

    /// <summary>
    /// Converts a world position to screen pixels with the camera cached in Awake. The flying coin
    /// manager exists only after the first ShowMainMenuGUI call.
    /// </summary>
    public static void FlyCoin(int coinType, Vector3 worldPos) {
        Vector2 screenPos = mainCamera.WorldToScreenPoint(worldPos);
        flyingCoin.FlyCoin(coinType, screenPos);
    }

    public static void FlyEgg(Vector3 worldPos) {
        Vector2 screenPos = mainCamera.WorldToScreenPoint(worldPos);
        flyingEgg.FlyEgg(screenPos);
    }

    internal Texture GetDragonTexture(GameEnum.DragonType t) {
        return dragonTextures[(int)t];
    }

    /// <summary>
    /// Loads one texture per dragon name, in the same order, so dragonTextures shares its indices
    /// with dragonNames and DragonType.
    /// </summary>
    private void InitDragonData() {
        dragonTextures = new Texture[dragonNames.Length];

        for (int i = 0; i < dragonTextures.Length; i++) {
            dragonTextures[i] = LoadTextureNew("Dragons/" + dragonNames[i]);
        }
    }
    
    /// <summary>
    /// Ticks the daily challenge clock using real time, which ignores the time scale, so the clock
    /// keeps counting while the game is paused. Whole seconds are passed to DecrementDailyTime, and
    /// the leftover fraction is carried by shortening the next wait: after a 3.4 s hitch, 3 seconds
    /// are counted and the next wait is 0.6 s. When the clock reports a change, an open pause or
    /// mission screen gets the updated mission.
    /// </summary>
    private IEnumerator CCountDailyTime(bool fromAwake) {
        if (fromAwake) {
            // When started from Awake, waits one frame before taking the first time reading.
            yield return null;
        }
        float dur = 1f;
        while (true) {
            float lastTime = Time.realtimeSinceStartup;
            float elapsedTime = 0f;
            while (elapsedTime < dur) {
                yield return null;
                float currTime = Time.realtimeSinceStartup;
                elapsedTime += (currTime - lastTime);
                lastTime = currTime;
            }
            int seconds = (int)(elapsedTime / dur);
            bool dirty = personalManager.DecrementDailyTime(seconds);
            if (dirty && guiScreen.enabled) {
                if (guiScreen.GUIScreen == pauseScreen) {
                    GameEnum.ChallengeItem itemType = personalManager.GetChallengeType();
                    int idx = (int)itemType;
                    int targetItemCollected = personalManager.GetTargetItemCollected();
                    int itemCollected = personalManager.GetItemCollected();
                    pauseScreen.SetDailyMission(challengeItemTex[idx], targetItemCollected, itemCollected, dailyRewardTex, 1);
                } else if (guiScreen.GUIScreen == missionScreen) {
                    GameEnum.ChallengeItem itemType = personalManager.GetChallengeType();
                    int idx = (int)itemType;
                    int targetItemCollected = personalManager.GetTargetItemCollected();
                    int itemCollected = personalManager.GetItemCollected();
                    missionScreen.SetDailyMission(challengeItemTex[idx], targetItemCollected, itemCollected, dailyRewardTex, 1);
                }
            }
            // Carries the fraction over. With dur 1 and 1.03 s elapsed, 1 second is counted and
            // the next wait becomes 0.97 s, so the ticks stay on whole seconds of real time.
            dur = 1f - (elapsedTime - (dur * seconds));
        }
    }

    /// <summary>
    /// RUN counts go through FormatDistance, so 2500 reads "Run for 2.5 Km"; the other counts are
    /// shown as raw integers.
    /// </summary>
    private string GetShortMissionText(GameEnum.ChallengeType missionType, int count) {
        switch (missionType) {
        case GameEnum.ChallengeType.RUN:
            return "Run for " + FormatDistance(count);
        case GameEnum.ChallengeType.COLLECT_COIN:
            return "Collect " + count + " coins";
        case GameEnum.ChallengeType.COLLECT_EGG:
            return "Collect " + count + " eggs";
        case GameEnum.ChallengeType.TAKO_JUMP:
            return "Tako Jump x " + count;
        case GameEnum.ChallengeType.SUPER_TAKO:
            return "Super Tako x " + count;
        default:
            return "Buffalo Ride x " + count;
        }
    }

    /// <summary>
    /// Non-cumulative missions get " in one run" appended, so COLLECT_COIN with 500 reads "Collect
    /// 500 coins in one run". A null mission gives null.
    /// </summary>
    public string GetShortMissionText(GameMission mission) {
        if (mission != null) {
            GameEnum.ChallengeType missionType = mission.missionType;
            string str = GetShortMissionText(missionType, mission.missionCount);
            if (!mission.isCumulative) {
                str += " in one run";
            }
            return str;
        }
        return null;
    }

    /// <summary>
    /// Progress in the form "(current / target)" is shown for every type except a non-cumulative
    /// RUN mission, which only adds " in one run". Cumulative missions put the progress on its own
    /// line, for example "Collect 500 coins\n(120 / 500)".
    /// </summary>
    private string GetMissionText(GameEnum.ChallengeType missionType, int missionCount, bool cumulative, int currCount) {
        switch (missionType) {
        case GameEnum.ChallengeType.RUN:
            return "Run for " + FormatDistance(missionCount) + (cumulative ? "\n(" + currCount + " / " + missionCount + ")" : " in one run");
        case GameEnum.ChallengeType.COLLECT_COIN:
            return "Collect " + missionCount + " coins" + (cumulative ? "\n" : " in one run ") + "(" + currCount + " / " + missionCount + ")";
        case GameEnum.ChallengeType.COLLECT_EGG:
            return "Collect " + missionCount + " eggs" + (cumulative ? "\n" : " in one run ") + "(" + currCount + " / " + missionCount + ")";
        case GameEnum.ChallengeType.TAKO_JUMP:
            return "Tako Jump x " + missionCount + (cumulative ? "\n" : " in one run ") + "(" + currCount + " / " + missionCount + ")";
        case GameEnum.ChallengeType.SUPER_TAKO:
            return "Super Tako x " + missionCount + (cumulative ? "\n" : " in one run ") + "(" + currCount + " / " + missionCount + ")";
        default:
            return "Buffalo Ride x " + missionCount + (cumulative ? "\n" : " in one run ") + "(" + currCount + " / " + missionCount + ")";
        }
    }

    /// <summary>
    /// When GameManager has no mission for the id, id 3 reads as all dragons unlocked and any other
    /// id as max level.
    /// </summary>
    public string GetMissionText(int missionId, int currCount) {
        GameMission mission = GameManager.GetMission(missionId);
        if (mission != null) {
            return GetMissionText(mission.missionType, mission.missionCount, mission.isCumulative, currCount);
        } else {
            if (missionId == 3) {
                return "ALL Dragons Has Been Unlocked!";
            } else {
                return "MAX Level";
            }
        }
    }

    public Texture GetRewardTexture(int missionId) {
        GameMission mission = GameManager.GetMission(missionId);
        if (mission != null) {
            GameEnum.ChallengeItem rewardType = mission.rewardType;
            return GetRewardTexture(rewardType);
        }
        return null;
    }

    /// <summary>
    /// Maps challenge items by enum offset. MAGNET to BARRIER map to powerUpTextures[itemType - 1],
    /// so MAGNET must sit one above the power-up at index 0. DRAGON1 to DRAGON_OP3 map to
    /// dragonTextures starting at index 1, skipping the first dragon. DIAMOND loads its icon once.
    /// Anything else gives null.
    /// </summary>
    public Texture GetRewardTexture(GameEnum.ChallengeItem itemType) {
        if (itemType >= GameEnum.ChallengeItem.MAGNET && itemType <= GameEnum.ChallengeItem.BARRIER) {
            return powerUpTextures[(int)itemType - 1];
        } else if (itemType >= GameEnum.ChallengeItem.DRAGON1 && itemType <= GameEnum.ChallengeItem.DRAGON_OP3) {
            return dragonTextures[1 + (itemType - GameEnum.ChallengeItem.DRAGON1)];
        } else if (itemType == GameEnum.ChallengeItem.DIAMOND) {
            if (diamondRewardTex == null) {
                diamondRewardTex = LoadTextureNewUI("icon_diamond");
            }
            return diamondRewardTex;
        } else {
            return null;
        }
    }

    /// <summary>
    /// Uses the same enum offsets as GetRewardTexture, so a reward's name and icon always refer to
    /// the same power-up or dragon.
    /// </summary>
    public string GetRewardName(GameEnum.ChallengeItem itemType) {
        if (itemType >= GameEnum.ChallengeItem.MAGNET && itemType <= GameEnum.ChallengeItem.BARRIER) {
            return GetString((GameEnum.PowerUp)(itemType - 1));
        } else if (itemType >= GameEnum.ChallengeItem.DRAGON1 && itemType <= GameEnum.ChallengeItem.DRAGON_OP3) {
            return GetString((GameEnum.DragonType)(1 + (itemType - GameEnum.ChallengeItem.DRAGON1)));
        } else if (itemType == GameEnum.ChallengeItem.DIAMOND) {
            return "Diamond";
        } else {
            return null;
        }
    }

    private void ShowCupidUI() {
        ShowManaBar(false);
        if (IsPreferenceActive("CUPID_INFO")) {
            if (cupidTex == null) {
                cupidTex = LoadTextureNew("Mini Game/disp_valentine_game");
            }

            // Unlike the other mini-game popups, this one is shown with the black layer.
            ShowMiniGameUI("CUPID_INFO", "Heart Shooter!", cupidTex, "Tap the heart to get 10 Coins! Only in Eyes on Dragon you'll get more money on Valentine! XD", true);
        }
    }

    /// <summary>
    /// The heart shooter's start and end are reported by direct calls rather than through
    /// OnModeChange. Leaving it only slides the mana bar back in.
    /// </summary>
    public void OnEnterCupid() {
        ShowCupidUI();
    }

    public void OnExitCupid() {
        ShowManaBar(true);
    }
    #endregion
}

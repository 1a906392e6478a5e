/*
 * Provides one shared modal popup that shows one of four panels at a time inside a centred
 * background box. The panels are a message, a mission-completed congratulation, an unlock or skip
 * offer with coin and diamond balances, and a mini-game or world info card with a "don't show
 * again" toggle. The message and congratulation panels are built when the singleton is created;
 * the unlock and info widgets are built on the first call that needs them. Each public Set method
 * fills its panel, stores the caller's callbacks and switches panels. Button presses invoke those
 * callbacks, and Exit clears them.
 */
using UnityEngine;
internal class PopupScreen : IScreen {

    /// <summary>
    /// Created during type initialization, so the textures for the eagerly built panels load at
    /// that point.
    /// </summary>
    static PopupScreen instance = new PopupScreen();
    public static PopupScreen Instance { get { return instance; } }

    GBox box;

    // mission completed
    GContainer congratsPanel;
    GLabel completedLabel;
    GLabel missionLabel;
    GLabel multiplierRewardLabel;
    GLabel rewardLabel;
    GImageLabel rewardImageLabel;
    GImageLabel dragonRewardLabel;

    /// <summary>
    /// One close button shared by every panel; each ShowXPanel(bool) sets its visibility together
    /// with that panel's.
    /// </summary>
    MenuButton closeButton;

    // separator
    GImage[] separatorImages;

    // message
    GContainer messagePanel;
    GLabel messageLabel;

    // common styles
    GUIStyle labelStyle;
    GUIStyle darkStyle;
    GUIStyle midCenterStyle;

    // unlock
    GContainer unlockPanel;
    GLabel unlockLabel;
    GImageLabel unlockCostLabel;
    GButton unlockBuyButton;
    GImageLabel unlockCoinLabel;
    GImageLabel unlockDiamondLabel;
    GButton unlockBuyCoinButton;
    GButton unlockBuyDiamondButton;
    GLabel unlockForLabel;
    /// <summary>
    /// Supplied by SetUnlock or SetUnlockMission and invoked by the plus buttons; Exit resets it to
    /// null.
    /// </summary>
    System.Action BuyCoinDiamond;

    // info
    GContainer infoPanel;
    GImage miniGameBanner;
    GLabel miniGameLabel;
    GImageLabel miniGameInfoLabel;
    GImage worldBanner;
    GLabel worldLabel;
    GLabel worldInfoLabel;
    GToggle infoToggle;

    System.Action<bool> ToggleChanged;
    System.Action UnlockPressed;

    /// <summary>
    /// Reusable content used only to measure the unlock cost line.
    /// </summary>
    GUIContent content = new GUIContent();

    /// <summary>
    /// ShowBlackLayer is set after Init and reset to true on every Exit, so turning it off affects
    /// only the current popup.
    /// </summary>
    PopupScreen() {
        Init();

        ShowBlackLayer = true;
    }

    void Init() {
        // background
        Texture t = GUIManager.LoadTextureNew("bg_popup_small");
        // Centres the background in a 480 by 800 layout. For example, a 400 by 300 texture gives x
        // = 240 - 200 = 40 and y = 400 - 150 = 250.
        Rect r = new Rect(480 / 2 - t.width / 2, 800 / 2 - t.height / 2, t.width, t.height);

        // box must exist before InitCongrats and InitMessage, which size their panels from
        // box.GetBounding().
        box = new GBox(t);
        box.SetBounding(r);

        labelStyle = new GUIStyle(GUIManager.DefaultLabelStyle);
        labelStyle.alignment = TextAnchor.UpperCenter;

        darkStyle = new GUIStyle(GUIManager.DefaultCaptionStyle);
        darkStyle.alignment = TextAnchor.UpperCenter;

        midCenterStyle = new GUIStyle(labelStyle);
        midCenterStyle.alignment = TextAnchor.MiddleCenter;

        // congrats
        InitCongrats();

        // message
        InitMessage();

        // Each panel gets the box's size at a zero origin.
        Rect r2 = r;
        r2.x = 0;
        r2.y = 0;

        // unlock
        unlockPanel = new GContainer();
        // Only the empty container is made here; InitUnlockPopup fills it on first use.
        unlockPanel.SetBounding(r2);
        box.Add(unlockPanel);

        // info
        r2 = r;
        r2.x = 0;
        r2.y = 0;

        infoPanel = new GContainer();
        infoPanel.SetBounding(r2);
        box.Add(infoPanel);

        // close button
        t = GUIManager.LoadTextureNew("Buttons/base_button_bulat_merah");
        closeButton = new MenuButton(t, GUIManager.LoadTextureNew("Buttons/btb_close"), GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat"), null);
        // The close button is added to the box after every panel.
        closeButton.SetBounding(r.width - t.width - 10, 10, t.width, t.height);
        // The drawn button sits 10 pixels in from the right edge and 10 pixels down. The click
        // rect starts 10 further left and 10 higher and is 20 larger each way, so it adds a
        // 10-pixel margin on every side and its right edge reaches the box width.
        closeButton.SetClickBounding(new Rect(r.width - t.width - 20, 0, t.width + 20, t.height + 20));
        closeButton.OnPressed = OnPressed;
        box.Add(closeButton);
    }

    void InitMessage() {

        // message panel
        Rect r = box.GetBounding();
        r.x = 0;
        r.y = 0;

        messagePanel = new GContainer();
        messagePanel.SetBounding(r);
        box.Add(messagePanel);

        // Copied so the font size change does not alter midCenterStyle, which other labels and the
        // cost-line measurement use.
        GUIStyle style = new GUIStyle(midCenterStyle);
        style.fontSize = 32;
        messageLabel = new GLabel(string.Empty, style);
        messageLabel.SetBounding(70, 60, 330, 240);
        messagePanel.Add(messageLabel);
    }

    void InitCongrats() {

        Rect r = box.GetBounding();
        r.x = 0;
        r.y = 0;

        // congrats
        congratsPanel = new GContainer();
        congratsPanel.SetBounding(r);
        box.Add(congratsPanel);

        // banner
        Texture t = GUIManager.LoadTextureNew("banner_congrats");
        GImage image = new GImage(t);
        image.SetBounding(r.width / 2 - t.width / 2, 42, t.width, t.height);
        congratsPanel.Add(image);

        // reward

        completedLabel = new GLabel(string.Empty, labelStyle);
        completedLabel.SetBounding(50, 140, 370, 60);
        congratsPanel.Add(completedLabel);

        missionLabel = new GLabel(string.Empty, darkStyle);
        missionLabel.SetBounding(50, 176, 370, 30);
        congratsPanel.Add(missionLabel);

        multiplierRewardLabel = new GLabel(string.Empty, darkStyle);
        multiplierRewardLabel.SetBounding(50, 235, 370, 60);
        congratsPanel.Add(multiplierRewardLabel);

        rewardLabel = new GLabel("Reward:", null);
        rewardLabel.SetBounding(130, 252, 100, 30);
        congratsPanel.Add(rewardLabel);

        rewardImageLabel = new GImageLabel(null, string.Empty, GUIManager.DefaultLabelStyle);
        rewardImageLabel.SetTextOffset(5, 10);
        rewardImageLabel.SetBounding(230, 235, 120, 53);
        congratsPanel.Add(rewardImageLabel);

        GUIStyle style = new GUIStyle(labelStyle);
        style.alignment = TextAnchor.MiddleLeft;
        dragonRewardLabel = new GImageLabel(null, string.Empty, style);
        dragonRewardLabel.SetBounding(95, 217, 280, 100);
        dragonRewardLabel.SetTextOffset(10, 0);
        congratsPanel.Add(dragonRewardLabel);
    }

    /// <summary>
    /// Builds the unlock widgets. unlockLabel is the null check SetUnlock and SetUnlockMission use
    /// to decide whether to call this, so it must be assigned here to keep this a one-time build.
    /// </summary>
    void InitUnlockPopup() {

        // uncomplete mission / unlock dragon
        unlockLabel = new GLabel(string.Empty, midCenterStyle);
        unlockLabel.SetBounding(60, 124, 350, 60);
        unlockPanel.Add(unlockLabel);

        unlockForLabel = new GLabel("for", null);
        unlockForLabel.SetBounding(160, 188, 40, 30);
        unlockPanel.Add(unlockForLabel);

        unlockCostLabel = new GImageLabel(null, string.Empty, null);
        unlockCostLabel.SetBounding(195, 188, 200, 30);
        unlockCostLabel.SetTextOffset(5, 0);
        unlockPanel.Add(unlockCostLabel);

        // unlock button
        Texture buttonBase = GUIManager.LoadTextureNew("Buttons/base_button_panjang");
        Texture aura = GUIManager.LoadTextureNew("Buttons/gelembung_air_panjang");
        unlockBuyButton = new MenuButton(buttonBase, GUIManager.LoadTextureNew("Buttons/btx_buy"), aura, null);
        unlockBuyButton.SetBounding(153, 241, buttonBase.width, buttonBase.height);
        unlockBuyButton.OnPressed = Unlock;
        unlockPanel.Add(unlockBuyButton);

        // buy coin - diamond
        Texture t = GUIManager.LoadTextureNew("label_angka");
        // Coin balance box at (40, 40); the diamond box below sits at (215, 40) with the same
        // texture.
        Rect r = new Rect(40, 40, t.width, t.height);
        GBox b = new GBox(t);
        b.SetBounding(r);
        unlockPanel.Add(b);
        unlockCoinLabel = new GImageLabel(GUIManager.LoadTextureNew("simb_coin"), "0", GUIManager.DefaultLabelStyle2);
        unlockCoinLabel.SetBounding(6, 9, 114, 30);
        unlockCoinLabel.SetTextOffset(-1, 0);
        b.Add(unlockCoinLabel);

        Rect r2 = new Rect(215, 40, t.width, t.height);
        b = new GBox(t);
        b.SetBounding(r2);
        unlockPanel.Add(b);
        unlockDiamondLabel = new GImageLabel(GUIManager.LoadTextureNew("diamond"), "0", GUIManager.DefaultLabelStyle2);
        unlockDiamondLabel.SetBounding(6, 9, 114, 30);
        unlockDiamondLabel.SetTextOffset(-1, 0);
        b.Add(unlockDiamondLabel);

        t = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
        aura = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");
        unlockBuyCoinButton = new MenuButton(t, GUIManager.LoadTextureNew("Buttons/btb_plus"), aura, null);
        // Square plus button with side equal to the balance box height. It is placed at the box's
        // right end (r.x + r.width - r.height) and pushed 15 pixels further right.
        unlockBuyCoinButton.SetBounding(r.x + r.width - r.height + 15, 40, r.height, r.height);
        unlockBuyCoinButton.OnPressed = OnPressed;
        unlockPanel.Add(unlockBuyCoinButton);

        unlockBuyDiamondButton = new MenuButton(t, GUIManager.LoadTextureNew("Buttons/btb_plus"), aura, null);
        unlockBuyDiamondButton.SetBounding(r2.x + r2.width - r2.height + 15, 40, r2.height, r2.height);
        unlockBuyDiamondButton.OnPressed = OnPressed;
        unlockPanel.Add(unlockBuyDiamondButton);

    }

    /// <summary>
    /// Runs once on first use: SetMiniGameInfo checks miniGameLabel and SetWorldInfo checks
    /// worldLabel, and both are created here.
    /// </summary>
    void InitInfoPopup() {

        // banner
        Rect r = infoPanel.GetBounding();

        Texture t = GUIManager.LoadTextureNew("Mini Game/banner_mini_game");
        miniGameBanner = new GImage(t);
        miniGameBanner.SetBounding(r.width / 2 - t.width / 2, 42, t.width, t.height);
        infoPanel.Add(miniGameBanner);

        miniGameLabel = new GLabel(string.Empty, GUIManager.DefaultCaptionStyle);
        miniGameLabel.SetBounding(148, 115, 270, 30);
        infoPanel.Add(miniGameLabel);

        miniGameInfoLabel = new GImageLabel(null, string.Empty, null);
        miniGameInfoLabel.SetBounding(25, 148, 400, 125);
        miniGameInfoLabel.SetTextOffset(7, 5);
        infoPanel.Add(miniGameInfoLabel);

        // world
        worldBanner = new GImage(null);
        // The world banner starts without an image and is placed using the mini-game banner
        // texture's size; SetWorldInfo supplies its image.
        worldBanner.SetBounding(r.width / 2 - t.width / 2, 42, t.width, t.height);
        infoPanel.Add(worldBanner);

        worldLabel = new GLabel(string.Empty, labelStyle);
        worldLabel.SetBounding(60, 120, 350, 60);
        infoPanel.Add(worldLabel);

        GUIStyle style = new GUIStyle(midCenterStyle);
        style.fontSize = 23;
        worldInfoLabel = new GLabel(string.Empty, style);
        worldInfoLabel.SetBounding(60, 170, 350, 100);
        infoPanel.Add(worldInfoLabel);

        // don't show again
        Texture cb = GUIManager.LoadTextureNew("checkbox_kosong");
        Texture ct = GUIManager.LoadTextureNew("item_selected");
        infoToggle = new GToggle(ct, cb, "Don't show this again", GUIManager.DefaultCaptionStyle, null);
        infoToggle.SetBounding(40, 280, 290, 36);
        infoToggle.SetTextOffset(10, 3);
        infoPanel.Add(infoToggle);
    }

    /// <summary>
    /// Handler for the buy button; it forwards to the callback stored by the last Set unlock call
    /// and does nothing when there is none.
    /// </summary>
    void Unlock(GButton b) {
        if (UnlockPressed != null) {
            UnlockPressed();
        }
    }

    public bool ShowBlackLayer {
        get;
        set;
    }

    /// <summary>
    /// Each of these toggles the shared close button too, so the last call made decides whether it
    /// shows.
    /// </summary>
    void ShowMessagePanel(bool show) {

        messagePanel.Visible = show;
        closeButton.Visible = show;
    }

    void ShowUnlockPanel(bool show) {

        unlockPanel.Visible = show;
        closeButton.Visible = show;
    }

    void ShowCongratsPanel(bool show) {

        congratsPanel.Visible = show;
        closeButton.Visible = show;
    }

    void ShowInfoPanel(bool show) {

        infoPanel.Visible = show;
        closeButton.Visible = show;
    }

    /// <summary>
    /// The target panel is shown last. Otherwise a following hide call would also hide the shared
    /// close button.
    /// </summary>
    void ShowMessagePanel() {

        ShowUnlockPanel(false);
        ShowCongratsPanel(false);
        ShowInfoPanel(false);

        ShowMessagePanel(true);
    }

    void ShowUnlockPanel() {

        ShowMessagePanel(false);
        ShowCongratsPanel(false);
        ShowInfoPanel(false);

        ShowUnlockPanel(true);
    }

    void ShowCongratsPanel() {

        ShowMessagePanel(false);
        ShowUnlockPanel(false);
        ShowInfoPanel(false);

        ShowCongratsPanel(true);
    }

    void ShowInfoPanel() {

        ShowMessagePanel(false);
        ShowUnlockPanel(false);
        ShowCongratsPanel(false);

        ShowInfoPanel(true);
    }

    public void SetMessage(string message) {
        messageLabel.Text = message;
        ShowMessagePanel();
    }

    /// <summary>
    /// Differs from SetUnlock only in the header text. The offer callback is replaced on every
    /// call.
    /// </summary>
    public void SetUnlockMission(string missionText, Texture costTex, int cost, int currCoin, int currDiamond, System.Action OnUnlock, System.Action OnBuyCoinDiamond = null) {

        if (unlockLabel == null) {
            InitUnlockPopup();
        }

        UnlockPressed = OnUnlock;

        unlockLabel.Text = "Do you want to skip\n\"" + missionText + "\"";

        unlockCostLabel.Image = costTex;
        unlockCostLabel.Text = cost + " ?";

        unlockCoinLabel.Text = GUIManager.FormatNumber2(currCoin);
        unlockDiamondLabel.Text = GUIManager.FormatNumber2(currDiamond);

        string plainText = "for c ";

        // Measures a placeholder with one digit per character of the cost text, then centres the
        // "for" label and cost line around x = 235. For example, cost 150 gives "150 ?" (5
        // characters), so the placeholder is "for c 01234 ?". The "for" label goes at 235 - b/2,
        // where b is the maximum width, and the cost label goes 40 pixels to its right.
        for (int i = 0; i < unlockCostLabel.Text.Length; i++) {
            plainText += i;
        }

        plainText += " ?";

        content.text = plainText;
        float a, b;
        midCenterStyle.CalcMinMaxWidth(content, out a, out b);

        float x = 235 - (b) / 2;
        Rect r = unlockForLabel.GetBounding();
        r.x = x;
        unlockForLabel.SetBounding(r);

        r = unlockCostLabel.GetBounding();
        r.x = x + 40; // added "for" width
        unlockCostLabel.SetBounding(r);

        // Stored even when null, replacing any earlier callback, so the plus buttons then do
        // nothing.
        BuyCoinDiamond = OnBuyCoinDiamond;

        ShowUnlockPanel();
    }

    /// <summary>
    /// Offers to unlock an item. The cost line is centred the same way as in SetUnlockMission.
    /// </summary>
    public void SetUnlock(string name, Texture costTex, int cost, int currCoin, int currDiamond, System.Action OnUnlock, System.Action OnBuyCoinDiamond = null) {

        if (unlockLabel == null) {
            InitUnlockPopup();
        }

        UnlockPressed = OnUnlock;

        unlockLabel.Text = "Do you want to unlock\n\"" + name + "\"";

        unlockCostLabel.Image = costTex;
        unlockCostLabel.Text = cost + " ?";

        unlockCoinLabel.Text = GUIManager.FormatNumber2(currCoin);
        unlockDiamondLabel.Text = GUIManager.FormatNumber2(currDiamond);

        string plainText = "for c ";

        for (int i = 0; i < unlockCostLabel.Text.Length; i++) {
            plainText += i;
        }

        plainText += " ?";

        content.text = plainText;
        float a, b;
        midCenterStyle.CalcMinMaxWidth(content, out a, out b);

        float x = 235 - (b) / 2;
        Rect r = unlockForLabel.GetBounding();
        r.x = x;
        unlockForLabel.SetBounding(r);

        r = unlockCostLabel.GetBounding();
        r.x = x + 40; // added "for" width
        unlockCostLabel.SetBounding(r);

        BuyCoinDiamond = OnBuyCoinDiamond;

        ShowUnlockPanel();
    }

    /// <summary>
    /// Level summary variant: only completedLabel is shown, plus the multiplier line when
    /// bonusMultiplier is above zero. For example, 1.5 gives "Running Multiplier\nis increased by
    /// 1.5x!".
    /// </summary>
    public void SetMissionCompleted(int level, float bonusMultiplier) {

        completedLabel.Text = "You have completed\nALL missions in Lv. " + level + "!";

        if (bonusMultiplier > 0) {
            multiplierRewardLabel.Visible = true;
            multiplierRewardLabel.Text = "Running Multiplier\nis increased by " + bonusMultiplier + "x!";
        } else {
            multiplierRewardLabel.Visible = false;
        }

        missionLabel.Visible = false;
        rewardLabel.Visible = false;
        rewardImageLabel.Visible = false;
        dragonRewardLabel.Visible = false;

        ShowCongratsPanel();
    }

    /// <summary>
    /// Item reward variant: shows the mission text and the reward image with "x count"; the
    /// multiplier and dragon labels are hidden.
    /// </summary>
    public void SetMissionCompleted(string missionText, Texture rewardTex, int count) {

        completedLabel.Text = "You have completed mission:";
        missionLabel.Text = missionText;

        rewardImageLabel.Image = rewardTex;
        rewardImageLabel.Text = "x " + count;

        missionLabel.Visible = true;
        rewardLabel.Visible = true;
        rewardImageLabel.Visible = true;
        multiplierRewardLabel.Visible = false;
        dragonRewardLabel.Visible = false;

        ShowCongratsPanel();
    }

    /// <summary>
    /// Dragon reward variant: shows the mission text and the dragon image and name; the plain
    /// reward label and image are hidden.
    /// </summary>
    public void SetMissionCompleted(string missionText, Texture dragonTex, string dragonName) {

        completedLabel.Text = "You have completed mission:";
        missionLabel.Text = missionText;

        dragonRewardLabel.Image = dragonTex;
        dragonRewardLabel.Text = dragonName + "\nis UNLOCKED!!";

        missionLabel.Visible = true;
        dragonRewardLabel.Visible = true;
        multiplierRewardLabel.Visible = false;
        rewardLabel.Visible = false;
        rewardImageLabel.Visible = false;

        ShowCongratsPanel();
    }

    /// <summary>
    /// Resets the toggle to unchecked and replaces its callback on each call. The mini-game and
    /// world widgets share infoPanel, so the world ones are hidden here.
    /// </summary>
    public void SetMiniGameInfo(string title, Texture miniGameImg, string info, System.Action<bool> OnToggleChanged = null) {

        if (miniGameLabel == null) {
            InitInfoPopup();
        }

        miniGameLabel.Text = title;
        miniGameInfoLabel.Image = miniGameImg;
        miniGameInfoLabel.Text = info;

        infoToggle.Value = false;
        infoToggle.OnToggleChanged = OnToggleChanged;

        ShowInfoPanel();

        // mini game display
        worldBanner.Visible = false;
        worldLabel.Visible = false;
        worldInfoLabel.Visible = false;

        miniGameBanner.Visible = true;
        miniGameLabel.Visible = true;
        miniGameInfoLabel.Visible = true;
    }

    /// <summary>
    /// Mirror of SetMiniGameInfo: the world widgets are shown and the mini-game ones hidden.
    /// </summary>
    public void SetWorldInfo(Texture bannerImg, string title, string info, System.Action<bool> OnToggleChanged = null) {

        if (worldLabel == null) {
            InitInfoPopup();
        }

        worldBanner.Image = bannerImg;

        worldLabel.Text = title;
        worldInfoLabel.Text = info;

        infoToggle.Value = false;
        infoToggle.OnToggleChanged = OnToggleChanged;

        ShowInfoPanel();

        // world display
        miniGameBanner.Visible = false;
        miniGameLabel.Visible = false;
        miniGameInfoLabel.Visible = false;

        worldBanner.Visible = true;
        worldLabel.Visible = true;
        worldInfoLabel.Visible = true;
    }

    /// <summary>
    /// Only OnPressed reads it. Exit does not clear it, so it stays set across popups until
    /// reassigned.
    /// </summary>
    public System.Action PopupClosed {
        private get;
        set;
    }

    /// <summary>
    /// Close invokes PopupClosed, and both plus buttons invoke BuyCoinDiamond. The buy button
    /// reports to Unlock instead.
    /// </summary>
    void OnPressed(GButton b) {

        if (b == closeButton) {
            if (PopupClosed != null) {
                PopupClosed();
            }
        } else if (b == unlockBuyCoinButton || b == unlockBuyDiamondButton) {

            if (BuyCoinDiamond != null) {
                BuyCoinDiamond();
            }
        }
    }

    #region IScreen Implement
    public void Enter() {
    }

    public void Draw() {
        box.Draw();
    }

    /// <summary>
    /// Drops the per-popup callbacks and the toggle handler. infoToggle is null-checked because the
    /// info panel may never have been built.
    /// </summary>
    public void Exit() {

        if (UnlockPressed != null) {
            UnlockPressed = null;
        }

        if (BuyCoinDiamond != null) {
            BuyCoinDiamond = null;
        }

        if (infoToggle != null && infoToggle.OnToggleChanged != null) {
            infoToggle.OnToggleChanged = null;
        }

        if (!ShowBlackLayer) {
            ShowBlackLayer = true;
        }
    }

    public bool OnBackPressed() {
        return false;
    }
    #endregion
}

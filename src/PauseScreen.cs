/*
 * Builds and draws the in-game pause popup: a daily-mission summary, four mission rows, and home,
 * sound-effect, music and resume buttons. The constructor lays out every widget once. Enter reads
 * the current mute state and refreshes the mission rows from GUIManager and GameManager.
 * SetDailyMission fills the daily texts and starts a coroutine on the owning GameGUI that rewrites
 * the time-left label every real-time second. Exit clears the countTimeLeft flag, which ends that
 * loop. All four buttons report to one OnPressed handler that compares the sender with each stored
 * button.
 */
using UnityEngine;
using System.Collections;

internal class PauseScreen : IScreen {

    /// <summary>
    /// Row size and spacing. With a row height of 66 and the 78-pixel stride used in
    /// InitMissionPanel, rows sit 12 pixels apart; MISSION_ITEM_GAP also spaces the round sound
    /// buttons.
    /// </summary>
    private const int MISSION_ITEM_WIDTH = 396;
    private const int MISSION_ITEM_HEIGHT = 66;
    private const int MISSION_ITEM_GAP = 12;

    /// <summary>
    /// One mission row: a reward image on the left, a caption to its right, and a check mark
    /// centred over the image when completed is set.
    /// </summary>
    class MissionItem : GComponent {

        /// <summary>
        /// Loaded once for the type and shared by every row, so each constructor can size checkRect
        /// from it.
        /// </summary>
        static Texture checkIcon = GUIManager.LoadTextureNew("mission_completed");

        public bool completed;
        readonly Rect checkRect;
        public readonly GImage itemImage;
        public readonly GLabel missionLabel;

        public MissionItem(Texture img, string name, int y) {
            int x = 3;
            Rect r = new Rect(x + 15, y, 47, 53);
            itemImage = new GImage(img);
            itemImage.SetBounding(r);
            // Centres the check icon on the image rect. For example, r = (18, y, 47, 53) and a
            // 30-pixel-wide icon give x = 18 + 23.5 - 15 = 26.5; checkIcon.width / 2 is integer
            // division.
            checkRect = new Rect(r.x + r.width / 2 - checkIcon.width / 2, r.y + r.height / 2 - checkIcon.height / 2, checkIcon.width, checkIcon.height);

            GUIStyle style = new GUIStyle(GUIManager.DefaultCaptionStyle);
            style.alignment = TextAnchor.MiddleLeft;
            missionLabel = new GLabel(name, style);
            missionLabel.SetBounding(x + 80, y, 230, 60);
            // Calls the base directly, because this class overrides SetBounding as a no-op.
            base.SetBounding(new Rect(x, y, MISSION_ITEM_WIDTH, MISSION_ITEM_HEIGHT));
        }

        public string Text {
            set {
                missionLabel.Text = value;
            }
        }

        /// <summary>
        /// Draws only during the Repaint event, so layout and input passes draw nothing. The check
        /// is drawn after the image so it appears on top.
        /// </summary>
        protected override void DrawGUI() {
            if (Event.current.type == EventType.Repaint) {
                itemImage.Draw();
                missionLabel.Draw();
                if (completed) {
                    GUI.DrawTexture(checkRect, checkIcon);
                }

            }
        }

        /// <summary>
        /// No-op override: any later SetBounding call leaves the row where its constructor placed
        /// it.
        /// </summary>
        public override void SetBounding(Rect b) {
        }
    }

    GBox box;

    GImageLabel missionLabel;
    GLabel timeLeftLabel;
    GLabel collectedLabel;
    GImageLabel rewardLabel;

    GLabel levelLabel;
    /// <summary>
    /// Four rows: UpdateMission treats indices 0 to 2 as regular missions and index 3 as the dragon
    /// mission.
    /// </summary>
    MissionItem[] missionItems;

    GButton homeButton;

    GButton bgmButton;
    GButton sfxButton; 
    GButton resumeButton;

    /// <summary>
    /// Overlay texture drawn over a sound button when it is muted. The rects equal the button
    /// bounds, and the two flags mirror SoundManager's mute state.
    /// </summary>
    Texture offTex;
    Rect sfxOffRect;
    Rect bgmOffRect;
    bool sfxOff;
    bool bgmOff;

    GameGUI gui;
    /// <summary>
    /// True while the time-left coroutine runs. It stops a second coroutine from starting, and Exit
    /// clears it to end the loop.
    /// </summary>
    bool countTimeLeft = false;

    public PauseScreen(GameGUI guiScreen) {
        gui = guiScreen;
        Texture t = GUIManager.LoadTextureNew("bg_popup_large");
        Rect r = new Rect(5, 5, t.width, t.height);

        // main popup
        box = new GBox(t);
        box.SetBounding(r);

        // paused banner
        t = GUIManager.LoadTextureNew("banner_paused");
        GImage image = new GImage(t);
        image.SetBounding(44, 46, t.width, t.height);
        box.Add(image);

        InitDaily();

        InitMissionPanel();

        float y = 723;

        // bottom up (back to front)
        // buttons texture
        Texture aura = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");
        Texture buttonBase = GUIManager.LoadTextureNew("Buttons/base_button_bulat_merah");

        // home button
        homeButton = new MenuButtonPause(buttonBase, GUIManager.LoadTextureNew("Buttons/btb_home"), aura, null);
        homeButton.SetBounding(20, y, buttonBase.width, buttonBase.height);
        homeButton.OnPressed = OnPressed;

        // BGM + SFX
        buttonBase = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
        // This rect is also the SFX button's bounds, so the off overlay covers the button exactly.
        // x = 20 + one button width + 12 places it right after the home button.
        sfxOffRect = new Rect(20 + buttonBase.width + MISSION_ITEM_GAP, y, buttonBase.width, buttonBase.height);

        sfxButton = new MenuButtonPause(buttonBase, GUIManager.LoadTextureNew("Buttons/btb_sfx"), aura, null);
        sfxButton.SetBounding(sfxOffRect);
        sfxButton.OnPressed = OnPressed;

        // The music button follows the SFX button with another 12-pixel gap.
        bgmOffRect = new Rect(sfxOffRect.x + sfxOffRect.width + 12, y, buttonBase.width, buttonBase.height);

        bgmButton = new MenuButtonPause(buttonBase, GUIManager.LoadTextureNew("Buttons/btb_bgm"), aura, null);
        bgmButton.SetBounding(bgmOffRect);
        bgmButton.OnPressed = OnPressed;

        offTex = GUIManager.LoadTextureNew("Buttons/btb_turnoff");

        // resume
        buttonBase = GUIManager.LoadTextureNew("Buttons/base_button_panjang_biru");
        aura = GUIManager.LoadTextureNew("Buttons/gelembung_air_panjang");
        resumeButton = new MenuButtonPause(buttonBase, GUIManager.LoadTextureNew("Buttons/btx_resume"), aura, null);
        resumeButton.SetBounding(282, y + 2, buttonBase.width, buttonBase.height);
        resumeButton.OnPressed = OnPressed;
    }

    /// <summary>
    /// One handler for all four buttons, matched by reference.
    /// </summary>
    void OnPressed(GButton b) {

        GUIManager guiManager = GUIManager.Instance;

        if (b == homeButton) {
            guiManager.BackToMainMenu();

        } else if (b == resumeButton) {
            guiManager.BackPressedOnPlay();

        } else if (b == sfxButton) {

			// After toggling, the flag is read back from SoundManager rather than flipped locally,
			// so the overlay follows the actual mute state.
			guiManager.ToggleSFXButton();
			sfxOff = SoundManager.Instance.isSFXMute();
			
        } else if (b == bgmButton) {

            guiManager.ToggleBGMButton();
			bgmOff = SoundManager.Instance.isBGMMute();
        }
    }

    void InitDaily() {

        GLabel l = new GLabel("Daily Mission: collect ", GUIManager.DefaultCaptionStyle);
        l.SetBounding(59, 126, 225, 30);
        box.Add(l);
        missionLabel = new GImageLabel(null, string.Empty, GUIManager.DefaultCaptionStyle);
        missionLabel.SetBounding(292, 122, 150, 36);
        missionLabel.SetTextOffset(5, 2);
        box.Add(missionLabel);

        timeLeftLabel = new GLabel("Time Left: ", null);
        timeLeftLabel.SetBounding(59, 163, 384, 30);
        box.Add(timeLeftLabel);

        collectedLabel = new GLabel(string.Empty, null);
        collectedLabel.SetBounding(59, 202, 384, 30);
        box.Add(collectedLabel);

        l = new GLabel("Reward:", null);
        l.SetBounding(59, 241, 100, 30);
        box.Add(l);
        rewardLabel = new GImageLabel(null, string.Empty, null);
        rewardLabel.SetBounding(169, 225, 270, 53);
        rewardLabel.SetTextOffset(2, 12);
        box.Add(rewardLabel);
    }

    void InitMissionPanel() {

        GContainer c = new GContainer();
        c.SetBounding(37, 286, 410, 500);
        box.Add(c);

        // banner
        Texture t = GUIManager.LoadTextureNew("banner_mission");
        GImage image = new GImage(t);
        image.SetBounding(0, 0, t.width, t.height);
        c.Add(image);

        // level
        GUIStyle style = new GUIStyle(GUIManager.DefaultLabelStyle);
        style.normal.textColor = Color.white;
        style.fontSize = 25;

        levelLabel = new GLabel("Lv. 0", style);
        levelLabel.SetBounding(244, 24, 100, 28);
        c.Add(levelLabel);

        int n = 4;
        missionItems = new MissionItem[n];

        t = GUIManager.LoadTextureNew("garis_batas_popup");

        // Rows are placed at y = 80, 158, 236 and 314. A separator follows each of the first three
        // at row top plus 66: 146, 224 and 302.
        int yInc = 80;
        for (int i = 0; i < n; i++) {

            // Rows start with no image and empty text; UpdateMission fills them on each Enter.
            MissionItem b = new MissionItem(null, string.Empty, yInc);
            c.Add(b);

            if (i < n - 1) {
                image = new GImage(t);
                image.SetBounding(0, yInc + MISSION_ITEM_HEIGHT, t.width, t.height);
                c.Add(image);
            }

            missionItems[i] = b;

            yInc += 78;
        }
    }

    /// <summary>
    /// Fills the daily-mission block. "(COMPLETED!)" is appended once collected reaches target.
    /// "(CLAIMED!)" is appended only in that case, and only if the reward was claimed. For example,
    /// target 50, collected 50 and rewardCount 3 with a claimed reward give "Collected: 50 / 50
    /// (COMPLETED!)" and " x 3 (CLAIMED!)".
    /// </summary>
    public void SetDailyMission(Texture itemTex, int target, int collected, Texture rewardTex, int rewardCount) {

        missionLabel.Text = "x " + target;
        missionLabel.Image = itemTex;

        string rewardStr = " x " + rewardCount;

        string collectedStr = "Collected: " + collected + " / " + target;

        if (collected >= target) {
            collectedStr += " (COMPLETED!)";

            if (PersonalManager.Instance.DailyRewardClaimed) {
                rewardStr += " (CLAIMED!)";
            }
        }

        collectedLabel.Text = collectedStr;

        rewardLabel.Text = rewardStr;
        rewardLabel.Image = rewardTex;

        // Each call starts a coroutine, but the countTimeLeft guard makes an extra one end at once
        // while another is running.
        gui.StartCoroutine(CCountTimeLeft());
    }

    /// <summary>
    /// Sets the label immediately, then once per real-time second until countTimeLeft is cleared.
    /// After Exit, the loop ends when its current one-second wait completes.
    /// </summary>
    IEnumerator CCountTimeLeft() {

        if (countTimeLeft) {
            yield break;
        }
        countTimeLeft = true;

        PersonalManager pm = PersonalManager.Instance;
        timeLeftLabel.Text = "Time left: " + GUIManager.FormatTime(pm.DailyTimeLeft);

        while (countTimeLeft) {
            yield return gui.StartCoroutine(WaitFor(1));
            timeLeftLabel.Text = "Time left: " + GUIManager.FormatTime(pm.DailyTimeLeft);
        }

        countTimeLeft = false;
    }

    /// <summary>
    /// Waits dur seconds of real time by summing Time.realtimeSinceStartup deltas each frame.
    /// Unlike scaled time, this keeps advancing while Time.timeScale is zero.
    /// </summary>
    IEnumerator WaitFor(float dur) {
        float lastTime = Time.realtimeSinceStartup;

        float elapsedTime = 0;
        while (elapsedTime < dur) {
            yield return null;

            float currTime = Time.realtimeSinceStartup;
            elapsedTime += currTime - lastTime;
            lastTime = currTime;
        }
    }

    void UnlockMission(int i, bool unlock) {
        missionItems[i].completed = unlock;
    }

    /// <summary>
    /// Refreshes every row. A row counts as completed when its mission is completed or when
    /// GetRewardTexture returns null for it. Rows 0 to 2 use CheckMissionCompleted(i); row 3 uses
    /// CheckDragonMissionCompleted.
    /// </summary>
    void UpdateMission() {

        PersonalManager p = PersonalManager.Instance;
        GUIManager guiManager = GUIManager.Instance;

        for (int i = 0; i < missionItems.Length; i++) {
            MissionItem b = missionItems[i];

            Texture t = guiManager.GetRewardTexture(i);

            b.itemImage.Image = t;
            b.missionLabel.Text = guiManager.GetMissionText(i, GameManager.GetMissionCount(i));

            if (i < 3) {
                // regular mission
                if (GameManager.CheckMissionCompleted(i) || t == null) {
                    UnlockMission(i, true);
                } else {
                    UnlockMission(i, false);
                }
            } else {
                // dragon mission
                if (GameManager.CheckDragonMissionCompleted() || t == null) {
                    UnlockMission(i, true);
                } else {
                    UnlockMission(i, false);
                }
            }
        }

        levelLabel.Text = p.MissionLevelText;
    }

    #region IScreen implementation
    /// <summary>
    /// Re-reads the mute state on each entry, so the off overlays match SoundManager when the
    /// screen opens.
    /// </summary>
    public void Enter() {

        SoundManager sm = SoundManager.Instance;
        sfxOff = sm.isSFXMute();
        bgmOff = sm.isBGMMute();

        UpdateMission();
    }

    /// <summary>
    /// The off overlays are drawn after the buttons so they appear above them.
    /// </summary>
    public void Draw() {
        box.Draw();
        homeButton.Draw();

        sfxButton.Draw();
        bgmButton.Draw();

        resumeButton.Draw();

        if (sfxOff) {
            GUI.DrawTexture(sfxOffRect, offTex);
        }

        if (bgmOff) {
            GUI.DrawTexture(bgmOffRect, offTex);
        }
    }

    /// <summary>
    /// Only stops the time-left loop; labels and rows keep their contents until the next Enter or
    /// SetDailyMission.
    /// </summary>
    public void Exit() {

        if (countTimeLeft) {
            countTimeLeft = false;
        }
    }

    public bool OnBackPressed() {
        return false;
    }
    #endregion
}

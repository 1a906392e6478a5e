/*
 * Runs the end-of-run result screen. Enter starts three coroutines on the GameGUI host that share
 * state: CStart records and submits the score and loads leaderboards, CCountTotalScore counts
 * distance, coins, diamonds and eggs into the total, and CCheckMission waits for that count before
 * awarding finished missions through popups. The flags countTotalScore, checkingMission, waitPopup
 * and the animateNext pair coordinate them, and a tap or Back clears countTotalScore to skip the
 * count. Draw shows the name prompt, the mission panel, or the friends and global leaderboard
 * tabs, depending on inputNameBox and showMissionScreen. SetResult must run before each Enter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal class ResultScreen : IScreen
{
	private Camera previewCamera;
	private PreviewTako previewTako;
	/// <summary>
	/// World position passed to previewTako.EnterFromTop on every Enter.
	/// </summary>
	private Vector3 defaultTakoPosition = new Vector3(-299.3f, 5f, -302f);
	
	private GBox box;
	private GLabel totalDistanceLabel;
	private GImageLabel totalCoinsLabel;
	private GImageLabel totalDiamondsLabel;
	private GImageLabel totalEggsLabel;
	private GLabel totalScoreLabel;
	
	private const int PANEL_WIDTH = 360;
	private const int PANEL_HEIGHT = 270;
	/// <summary>
	/// Unscaled leaderboard viewport. It is reused twice: shifted into each tab's local space to
	/// place the scroll panels, and shifted and scaled into screen pixels to give scrollRect for
	/// touch hit tests.
	/// </summary>
	private Rect originalScrollRect = new Rect(75, 370, PANEL_WIDTH, PANEL_HEIGHT);
	
	private MenuButton facebookScoreButton;
	private MenuButton globalScoreButton;
	private MenuButton fbConnectButton;
	private MenuButton homeButton;
	private MenuButton restartButton;
	private GLabel fbMessageLabel;
	private GLabel globalMessageLabel;
	private GScrollPanel fbScrollPanel;
	/// <summary>
	/// Parallel arrays, one entry per friends-leaderboard slot. Slots 0 to 2 hold the top three and
	/// sit directly in fbScrollPanel; slots 3 and up sit in fbPostBigThreePanel.
	/// </summary>
	private GContainer[] fbScoreBoxes;
	private GLabel[] fbRankLabels;
	private GImage[] fbProfileImages;
	private GLabel[] fbNameLabels;
	private GLabel[] fbScoreLabels;
	/// <summary>
	/// Holds the slots after the top three. ShowFBLeaderboard moves it and resizes it, and adds a
	/// separator gap when the player's window is far below rank 3.
	/// </summary>
	private GContainer fbPostBigThreePanel;
	private GScrollPanel globalScrollPanel;
	private GLabel[] globalRankLabels;
	private GLabel[] globalNameLabels;
	private GLabel[] globalScoreLabels;
	
	/// <summary>
	/// The panel the touch handlers and CScrollY drive. The tab buttons switch it so dragging
	/// always moves the visible list.
	/// </summary>
	private GScrollPanel activeScrollPanel;
	private bool focusOnScroll;
	private Rect scrollRect;
	/// <summary>
	/// Both tabs share the same bounds. Draw paints backTab and then topTab, and the tab buttons
	/// swap the two references.
	/// </summary>
	private GBox topTab, backTab, friendsTab, globalTab;
	private const int FBSCOREBOX_HEIGHT = 75;
	private const int FBSCOREBOX_DISTANCE = 80;
	private const int FBSEPARATOR_HEIGHT = 30;
	/// <summary>
	/// Number of ranks shown on each side of the player's own rank when the player sits deep in the
	/// friends list, so the window spans up to 11 ranks.
	/// </summary>
	private const int NCLOSE_SCORE = 5;
	private const string SCOREBOARD_URL = "http://scores.example/getscoreboard.php";
	private const string SUBMIT_SCORE_URL = "http://scores.example/submitscore.php";
	private const int GLOBALSCORE_HEIGHT = 60;
	private const int GLOBALSCORE_DISTANCE = 70;
	private const int GLOBALSCORE_NUMBER = 10;
	private const int MAXCHAR_NAME = 25;
	private const int SCORE_FONT_SIZE = 40;
	private GameGUI gui;
	/// <summary>
	/// Written through the FBLoading and GlobalLoading setters, which start the dot animation on a
	/// false-to-true change. They also stop a second load from starting while one is in progress.
	/// </summary>
	private bool fbLoading, globalLoading;
	/// <summary>
	/// Set once a leaderboard has been shown since Enter, so switching tabs reuses the rows instead
	/// of requesting again.
	/// </summary>
	private bool anyFriendsLeaderboard, anyGlobalLeaderboard;
	
	private GBox inputNameBox;
	private GLabel inputNameLabel;
	private GLabel inputNameText;
	
	private long totalScore;
	
	private int distance;
	private int bonusDistance;
	private int coins;
	private int bonusCoins;
	private int totalDiamonds;
	private int totalEggs;
	private GameEnum.GameOverType gameOver;
	
	private PersonalManager personalManager;
	
	private GUIStyle totalScoreStyle;
	private AudioClip missionCompletedSFX, nextLevelSFX;
	
	/// <summary>
	/// Score weights, applied both by GetTotalScore and step by step in CCountTotalScore. For
	/// example 1000 m, 200 coins, 3 diamonds and 2 eggs give 1000 + 400 + 150 + 200 = 1750.
	/// </summary>
	private const int DISTANCE_SCORE = 1;
	private const int COIN_SCORE = 2;
	private const int DIAMOND_SCORE = 50;
	private const int EGG_SCORE = 100;
	
	/// <summary>
	/// Change in fling speed per second. CScrollY applies it against the sign of the current speed,
	/// so a fling slows toward zero from either direction.
	/// </summary>
	private const float DECELERATION = -200;
	
	private bool fbConnected;
	
	/// <summary>
	/// Touch-drag state. startTouchTime and lastPosY feed the fling speed in OnTouchEnded, and
	/// scrolling marks a running CScrollY.
	/// </summary>
	private float startTouchTime;
	private float startPosY;
	private float lastPosY;
	private bool scrolling;
	
	/// <summary>
	/// Builds every widget once, laid out relative to the popup box at (5, 5). The global panel is
	/// built lazily on the first global tab press. The constructor ends with the friends tab on
	/// top.
	/// </summary>
	public ResultScreen(GameGUI guiScreen)
	{
	    gui = guiScreen;
		personalManager = PersonalManager.Instance;
		missionCompletedSFX = SoundManager.LoadSFX("Mission Completed");
		nextLevelSFX = SoundManager.LoadSFX("Fanfare");
		
		Texture texture = GUIManager.LoadTextureNew("bg_popup_large");
		Rect boxRect = new Rect(5, 5, texture.width, texture.height);
		box = new GBox(texture);
		box.SetBounding(boxRect);
		
		GUIStyle countStyle = GUIManager.DefaultCaptionStyle;
		totalDistanceLabel = new GLabel(string.Empty, countStyle);
		// The count labels are drawn on their own by Draw rather than added to the box, so the box
		// origin is added to their coordinates by hand.
		totalDistanceLabel.SetBounding(boxRect.x + 235, boxRect.y + 36, 200, 30);
		
		texture = GUIManager.LoadTextureNew("simb_coin");
		totalCoinsLabel = new GImageLabel(texture, string.Empty, countStyle);
		totalCoinsLabel.SetBounding(boxRect.x + 223, boxRect.y + 77, 200, texture.height);
		totalCoinsLabel.SetTextOffset(5, 0);
		
		texture = GUIManager.LoadTextureNew("diamond");
		totalDiamondsLabel = new GImageLabel(texture, string.Empty, countStyle);
		totalDiamondsLabel.SetBounding(boxRect.x + 223, boxRect.y + 118, 195, texture.height);
		totalDiamondsLabel.SetTextOffset(5, 0);
		
		texture = GUIManager.LoadTextureNew("simb_telor");
		totalEggsLabel = new GImageLabel(texture, string.Empty, countStyle);
		totalEggsLabel.SetBounding(boxRect.x + 223, boxRect.y + 158, 195, texture.height);
		totalEggsLabel.SetTextOffset(5, 0);
		
        texture = GUIManager.LoadTextureNew("TotalScore");
		var image = new GImage(texture);
		image.SetBounding(212, 201, texture.width, texture.height);
		// This image is a child of the box, so its coordinates are box-local and it is drawn by
		// box.Draw.
		box.Add(image);
		
		// Copied style, because SetTotalScoreLabel changes fontSize on every update; the copy
		// keeps the shared title style untouched.
		totalScoreStyle = new GUIStyle(GUIManager.TitleLabelStyle);
		totalScoreStyle.normal.textColor = new Color32(157, 10, 14, 255);
        totalScoreStyle.alignment = TextAnchor.UpperCenter;
        totalScoreStyle.fontSize = SCORE_FONT_SIZE;
		totalScoreLabel = new GLabel(string.Empty, totalScoreStyle);
		totalScoreLabel.SetBounding(boxRect.x + 225, boxRect.y + 220, 195, 50);
		
		InitMissionPanel();
		
		//Facebook Tabs
		texture = GUIManager.LoadTextureNew("tab_friends");
		friendsTab = new GBox(texture);
		// Both tabs get the same bounds. Only draw order decides which one appears in front.
		friendsTab.SetBounding(originalScrollRect.x - 30, originalScrollRect.y - 85, texture.width, texture.height);
		
		texture = GUIManager.LoadTextureNew("tab_global");
		globalTab = new GBox(texture);
		globalTab.SetBounding(originalScrollRect.x - 30, originalScrollRect.y - 85, texture.width, texture.height);
		
        var normalBg = GUIManager.LoadTextureNew("Buttons/gelembung_air_panjang");
        facebookScoreButton = new MenuButton(null, null, normalBg, null);
		facebookScoreButton.SetBounding(65, originalScrollRect.y - 81, normalBg.width, normalBg.height);
		// Every button here routes to OnPressed, which tells them apart by reference.
		facebookScoreButton.OnPressed = OnPressed;
		globalScoreButton = new MenuButton(null, null, normalBg, null);
		globalScoreButton.SetBounding(255, originalScrollRect.y - 81, normalBg.width, normalBg.height);
		globalScoreButton.OnPressed = OnPressed;
		
		var normalButton = GUIManager.LoadTextureNew("Buttons/base_button_panjang_biru");
		fbConnectButton = new MenuButton(normalButton, GUIManager.LoadTextureNew("Buttons/btx_connect"), normalBg, null);
		fbConnectButton.SetBounding(120, 275, normalButton.width, normalButton.height);
		fbConnectButton.OnPressed = OnPressed;
		
		var textStyle = new GUIStyle(GUIManager.DefaultLabelStyle);
		textStyle.alignment = TextAnchor.UpperCenter;
		fbMessageLabel = new GLabel("Loading...", textStyle);
		fbMessageLabel.SetBounding(37, 130, 315, 160);
		
		globalMessageLabel = new GLabel("Loading...", textStyle);
		globalMessageLabel.SetBounding(37, 130, 315, 160);
		
		//Normal buttons
		var roundBg = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");
		float buttonY = 730;
		normalButton = GUIManager.LoadTextureNew("Buttons/base_button_bulat_merah");
		var normalImage = GUIManager.LoadTextureNew("Buttons/btb_home");
		homeButton = new MenuButton(normalButton, normalImage, roundBg, null);
		homeButton.SetBounding(20, buttonY, normalButton.width, normalButton.height);
		homeButton.OnPressed = OnPressed;

		normalButton = GUIManager.LoadTextureNew("Buttons/base_button_panjang");
		normalImage = GUIManager.LoadTextureNew("Buttons/btx_play_continue");
		restartButton = new MenuButton(normalButton, normalImage, normalBg, null);
		restartButton.SetBounding(282, buttonY, normalButton.width, normalButton.height);
		restartButton.OnPressed = OnPressed;
		
		previewCamera = GUIManager.Instance.CameraPreview;
		previewTako = GUIManager.Instance.TakoPreview;
		
		//Modify position of scroll rect
		float scale = GameGUI.UIScale;
		Vector3 offset = GameGUI.PosOffset;
		scrollRect = originalScrollRect;
		scrollRect.x += boxRect.x + offset.x;
		scrollRect.y += boxRect.y + offset.y;
		// Turns the viewport into screen pixels: box origin and GameGUI.PosOffset first, then
		// UIScale. With scale 2 and zero offset, (75, 370, 360, 270) becomes (160, 750, 720, 540),
		// which is compared with touch positions after their y is flipped.
		scrollRect.x *= scale;
		scrollRect.y *= scale;
		scrollRect.width *= scale;
		scrollRect.height *= scale;

		// Needs friendsTab's bounds, set above, to place the scroll panel in tab-local
		// coordinates.
		InitFacebookPanel();
		
		friendsTab.Add(fbMessageLabel);
		friendsTab.Add(fbConnectButton);
		topTab = friendsTab;
		backTab = globalTab;
		
		//Set default screen
		facebookScoreButton.Visible = false;
		// The tab button for the tab already on top is hidden, so only the other tab's button can
		// be pressed.
		globalScoreButton.Visible = true;
		activeScrollPanel = fbScrollPanel;
	}
	
	/// <summary>
	/// Stores the raw run counts and arms the count. Setting countTotalScore here lets
	/// CCountTotalScore run its loops, and makes CCheckMission wait until counting ends. totalScore
	/// is reset only here, so SetResult must come before each Enter.
	/// </summary>
	public void SetResult(GameEnum.GameOverType type, int runDistance, int coinCount, int bonusCoinCount, int diamondCount, int eggCount)
	{
		gameOver = type;
		totalScore = 0;
		
		distance = runDistance;
		coins = coinCount;
		bonusCoins = bonusCoinCount;
		totalDiamonds = diamondCount;
		totalEggs = eggCount;
		
		//Check bonus distance
		if (personalManager.GetStaffType() == GameEnum.StaffType.GRINNINGDRAGON_STAFF)
		{
			// Half the run distance, truncated. For example 1235 m gives 617 bonus metres.
			bonusDistance = (int)(distance * 0.5f);
		}
		else
		{
			bonusDistance = 0;
		}
		
		countTotalScore = true;
	}
	
	/// <summary>
	/// Final score as the plain weighted sum. CStart calls it with distance and coins already
	/// including their bonuses. CCountTotalScore reaches the same value by adding the same weights
	/// in steps.
	/// </summary>
	public static long GetTotalScore(int distance, int coinCount, int diamondCount, int eggCount)
	{
		int distanceScore = distance*DISTANCE_SCORE;
		int coinScore = coinCount*COIN_SCORE;
		int diamondScore = diamondCount*DIAMOND_SCORE;
		int eggScore = eggCount*EGG_SCORE;
		
		long totalScore = distanceScore + coinScore
			+ diamondScore + eggScore;
		
		return totalScore;
	}
	
	/// <summary>
	/// Builds the 14 friends slots. Slots 0 to 2 go into the scroll panel at y 0, 80 and 160. Slots
	/// 3 to 13 go into fbPostBigThreePanel at local y 0 to 800, for example slot 5 at y 160. The
	/// panel's content height starts at 0 until ShowFBLeaderboard sets it.
	/// </summary>
	private void InitFacebookPanel()
	{
		Rect containerRect = friendsTab.GetBounding();
		Rect scrollRect = originalScrollRect;
		scrollRect.x -= containerRect.x;
		scrollRect.y -= containerRect.y;
		fbScrollPanel = new GScrollPanel(new Vector2(PANEL_WIDTH, 0));
		fbScrollPanel.SetBounding(scrollRect);
		friendsTab.Add(fbScrollPanel);
		
		fbPostBigThreePanel = new GContainer();
		fbPostBigThreePanel.SetBounding(0, 0, PANEL_WIDTH, 0);
		fbScrollPanel.Add(fbPostBigThreePanel);
		
		GContainer container;
		GContainer parentContainer;
		int x = 0;
		int y = 0;
		// Fourteen slots cover the top three plus the widest window ShowFBLeaderboard builds: rank
		// ± NCLOSE_SCORE, that is 11 rows.
		int maxSlot = 14;
		fbScoreBoxes = new GContainer[maxSlot];
		fbProfileImages = new GImage[maxSlot];
		fbRankLabels = new GLabel[maxSlot];
		fbNameLabels = new GLabel[maxSlot];
		fbScoreLabels = new GLabel[maxSlot];
		
		GImage image;
		GLabel rankLabel, nameLabel, scoreLabel;
		for (int i=0; i<fbScoreBoxes.Length; i++)
		{
			int j = i;
			// Slot index minus 3 restarts the row position at the top of the second container.
			if (j >= 3)
			{
				j -= 3;
				parentContainer = fbPostBigThreePanel;
			}
			else
				parentContainer = fbScrollPanel;

			//Rounded box
			y = j*FBSCOREBOX_DISTANCE;
			container = new GContainer();
			container.SetBounding(x, y, PANEL_WIDTH, FBSCOREBOX_HEIGHT);
			parentContainer.Add(container);

			rankLabel = new GLabel("#", null);
			rankLabel.SetBounding(0, 15, 80, 30);
			container.Add(rankLabel);
			
			image = new GImage(null);
			image.SetBounding(80, 9, 56, 56);
			container.Add(image);
			
			nameLabel = new GLabel("---", null);
			nameLabel.SetBounding(155, 11, 150, 30);
			container.Add(nameLabel);
			
			scoreLabel = new GLabel("---", null);
			scoreLabel.SetBounding(155, 41, 150, 30);
			container.Add(scoreLabel);
			
			fbScoreBoxes[i] = container;
			fbProfileImages[i] = image;
			fbRankLabels[i] = rankLabel;
			fbNameLabels[i] = nameLabel;
			fbScoreLabels[i] = scoreLabel;
		}
		
		// Starts the list at the top before any data arrives.
		fbScrollPanel.SetScrollY(0);
	}
	
	/// <summary>
	/// Builds 10 global rows at y 0, 70, …, 630, each 60 high, inside a 700-high content area so
	/// the last row ends at 690. Called from OnPressed the first time the global tab is chosen.
	/// </summary>
	private void InitGlobalPanel()
	{
		Rect containerRect = globalTab.GetBounding();
		Rect scrollRect = originalScrollRect;
		scrollRect.x -= containerRect.x;
		scrollRect.y -= containerRect.y;
		globalScrollPanel = new GScrollPanel(new Vector2(PANEL_WIDTH, 700));
		globalScrollPanel.SetBounding(scrollRect);
		
		globalTab.Add(globalScrollPanel);
		
		GContainer container;
		int x = 0;
		int y = 0;
		globalRankLabels = new GLabel[GLOBALSCORE_NUMBER];
		globalNameLabels = new GLabel[globalRankLabels.Length];
		globalScoreLabels = new GLabel[globalRankLabels.Length];
		for (int i=0; i<globalRankLabels.Length; i++)
		{
			//Rounded box
			container = new GContainer();
			container.SetBounding(x, y, PANEL_WIDTH, GLOBALSCORE_HEIGHT);
			globalScrollPanel.Add(container);

			GLabel rankLabel = new GLabel("#", null);
			rankLabel.SetBounding(0, 0, 70, 30);
			container.Add(rankLabel);
			
			GLabel nameLabel = new GLabel("---", null);
			nameLabel.SetBounding(90, 0, 150, 30);
			container.Add(nameLabel);
			
			GLabel scoreLabel = new GLabel("---", null);
			scoreLabel.SetBounding(90, 30, 200, 30);
			container.Add(scoreLabel);
			
			globalRankLabels[i] = rankLabel;
			globalNameLabels[i] = nameLabel;
			globalScoreLabels[i] = scoreLabel;
			
			y += GLOBALSCORE_DISTANCE;
		}
		
		globalScrollPanel.SetScrollY(0);
		// The message label is added after the scroll panel and shares the tab, so loading and
		// error text shows in the same area.
		globalTab.Add(globalMessageLabel);
	}
	
	/// <summary>
	/// Produces "&lt;distance&gt; m +", or "&lt;distance&gt; + &lt;bonus&gt; m +" when a bonus is
	/// positive. The trailing plus chains the rows visually toward the "=" on the eggs row.
	/// </summary>
	private void SetTotalDistanceLabel(int dist, int bonusDist = 0)
	{
		totalDistanceLabel.Text = GUIManager.FormatNumber(dist) + 
			(bonusDist > 0 ? " + " + GUIManager.FormatNumber(bonusDist) : string.Empty) +
				" m +";
	}
	
	private void SetTotalCoinsLabel(int coinCount, int bonusCoinCount = 0)
	{
		totalCoinsLabel.Text = "x " + GUIManager.FormatNumber(coinCount) + 
			(bonusCoinCount > 0 ? " + " + GUIManager.FormatNumber(bonusCoinCount) : string.Empty) +
				" +";
	}
	
	private void SetTotalDiamondsLabel(int n)
	{
		totalDiamondsLabel.Text = "x " + GUIManager.FormatNumber(n) + " +";
	}
	
	private void SetTotalEggsLabel(int n)
	{
		// The last row ends with "=" because the total score label follows it.
		totalEggsLabel.Text = "x " + GUIManager.FormatNumber(n) + " =";
	}
	
	private void SetTotalScoreLabel(double n)
	{
		SetTotalScoreLabel((long)n);
	}
	
	/// <summary>
	/// Shrinks the font by 10% for each character beyond 9. An 11-character string gives (1 − 0.2)
	/// × 40 = 32. Up to 9 characters restores the full size of 40.
	/// </summary>
	private void SetTotalScoreLabel(long n)
	{
		var s = GUIManager.FormatNumber(n);
		totalScoreLabel.Text = s;
		var nChar = s.Length;
		if (nChar > 9)
		{
			totalScoreStyle.fontSize = (int)((1-(nChar-9)*0.1f)*SCORE_FONT_SIZE);
		}
		else
		{
			totalScoreStyle.fontSize = SCORE_FONT_SIZE;
		}
	}
	
	/// <summary>
	/// Refreshes the four mission rows. Rows 0 to 2 are level missions and row 3 is the dragon
	/// mission. A row counts as completed, showing the check mark and hiding its unlock button,
	/// when the mission is done or when it has no reward texture.
	/// </summary>
	private void UpdateMission()
	{
		var guiManager = GUIManager.Instance;
		for (int i=0; i<missionItems.Length; i++)
		{
			MissionItem item = missionItems[i];
			Texture t = guiManager.GetRewardTexture(i);
			item.itemImage.Image = t;
			item.missionLabel.Text = guiManager.GetMissionText(i, GameManager.GetMissionCount(i));
			if (i < 3)
			{
				if (GameManager.CheckMissionCompleted(i) || t == null)
				{
					UnlockMission(i, true);
				}
				else
				{
					UnlockMission(i, false);
				}
			}
			else
			{
				if (GameManager.CheckDragonMissionCompleted() || t == null)
				{
					UnlockMission(i, true);
				}
				else
				{
					UnlockMission(i, false);
				}
			}
		}
		
		levelLabel.Text = personalManager.MissionLevelText;
	}

	/// <summary>
	/// Resets the visible counters to zero and starts CStart, CCheckMission and CCountTotalScore.
	/// The mission panel is shown first; leaderboards appear only after ToScoreScreen. The count
	/// labels are hidden here and revealed one by one by CCountTotalScore.
	/// </summary>
	public void Enter()
	{
		SetTotalDistanceLabel(0, 0);
		SetTotalCoinsLabel(0, 0);
		SetTotalDiamondsLabel(0);
		SetTotalEggsLabel(0);
		SetTotalScoreLabel(0);

		//Posisikan Tako di atas layar
		previewTako.gameObject.SetActive(true);
		previewTako.EnterFromTop(defaultTakoPosition);
		// With the camera disabled, the preview is rendered only by Draw's explicit Render call on
		// Repaint. Exit enables it again.
		previewCamera.enabled = false;
		
		fbMessageLabel.Text = string.Empty;
		fbMessageLabel.Visible = fbConnected;
		fbConnectButton.Visible = !fbConnected;
		fbScrollPanel.Visible = false;
		anyFriendsLeaderboard = false;
		anyGlobalLeaderboard = false;
		
		previewTako.OnGameOver(gameOver);
		// CStart may open the name prompt. Both other coroutines wait while inputNameBox is
		// non-null, so starting CStart first lets that prompt block the count and the mission
		// check.
		gui.StartCoroutine(CStart());
		
		UpdateMission();
		showMissionScreen = true;
		// Cleared so the fresh CCheckMission below is not rejected by its own running-instance
		// guard.
		checkingMission = false;
		gui.StartCoroutine(CCheckMission());
		nextButton.Visible = false;
		
		totalDistanceLabel.Visible = false;
		totalCoinsLabel.Visible = false;
		totalDiamondsLabel.Visible = false;
		totalEggsLabel.Visible = false;
		
		gui.StartCoroutine(CCountTotalScore());
	}

	/// <summary>
	/// Popup-close callback that releases the waitPopup loops in CCheckMission.
	/// </summary>
	private void OnPopupClosed()
	{
		if (waitPopup)
		{
			waitPopup = false;
		}
	}
	
	/// <summary>
	/// A missionId of −1 checks everything, 0 to 2 checks only the level missions, and 3 checks
	/// only the dragon mission. A second call while one is running returns at once. Before
	/// awarding, it waits for the name prompt to close, the GUI animation to end and the score
	/// count to finish, with extra frame yields in between. Each award shows a popup and waits for
	/// it to close before the next.
	/// </summary>
	private IEnumerator CCheckMission(int missionId = -1)
	{
		if (checkingMission)
			yield break;

		checkingMission = true;
		// Skips a frame so the prompt from CStart, started in the same Enter, has a chance to
		// appear before the wait below checks for it.
		yield return null;
		//Check if the game over UI appeared...
		while (inputNameBox != null)
		{
			yield return null;
		}
		while (gui.IsAnimating)
		{
			yield return null;
		}
		yield return null;
		while (countTotalScore)
		{
			yield return null;
		}
		yield return null;
		
		var guiManager = GUIManager.Instance;
		var popup = PopupScreen.Instance;
		var soundManager = SoundManager.Instance;
		bool nextLevelMission = false;
		// True for −1 and for 0 to 2, so the full check and unlock checks both cover the level
		// missions.
		if (missionId < 3)
		{
			//Check Simple Missions
			int nmission = 0;
			for (int i=0; i<3; i++)
			{
				if (personalManager.IsLevelMissionCompleted(i))
				{
					nmission++;
					//Unclaimed
					if (!personalManager.IsLevelMissionClaimed(i))
					{
						// Claimed is marked before the popup, so a later pass does not give the
						// same reward again.
						personalManager.SetLevelMissionClaimed(i);
						var mission = GameManager.GetMission(i);
						GiveReward(mission.rewardType, mission.rewardCount);
						var item = guiManager.GetRewardTexture(i);
						popup.SetMissionCompleted(guiManager.GetShortMissionText(mission), item, mission.rewardCount);
						gui.ShowPopup(OnPopupClosed);
						soundManager.PlaySFX(missionCompletedSFX, 1);
						waitPopup = true;
						
						while (waitPopup)
						{
						    yield return null;
						}
					}
				}
			}
			
			// Counts completed missions whether claimed now or on an earlier run, so the level-up
			// fires once all three are complete.
			nextLevelMission = nmission == 3;
			//Reward for 3 completed missions
			if (nextLevelMission)
			{
				// The popup shows the current level and the multiplier for level + 1.
				// NextMissionLevel is called only after the popup data is built from that value.
				int lv = personalManager.MissionLevel;
				popup.SetMissionCompleted(lv, GameManager.Instance.GetMultiplierIncrease(lv+1));
				gui.ShowPopup(OnPopupClosed);
				soundManager.PlaySFX(nextLevelSFX, 0);
				GameManager.NextMissionLevel();
				waitPopup = true;
						
				while (waitPopup)
				{
					yield return null;
				}
			}
		}
		
		bool dragonUnlocked = false;
		// Runs for a full check (−1) or a dragon unlock (3).
		if (missionId == 3 || missionId == -1) {
			dragonUnlocked = GameManager.CheckDragonMissionCompleted();
			if (dragonUnlocked)
			{
				var mission = GameManager.GetMission(3);
				var type = mission.rewardType;
				GiveReward(type, mission.rewardCount);
				var icon = guiManager.GetRewardTexture(type);
				var rewardName = guiManager.GetRewardName(type);
				popup.SetMissionCompleted(guiManager.GetShortMissionText(mission), icon, rewardName);
				gui.ShowPopup(OnPopupClosed);
				soundManager.PlaySFX(missionCompletedSFX, 0);
				GameManager.NextDragonMission();
				waitPopup = true;
						
				while (waitPopup)
				{
					yield return null;
				}
			}
		}
		
		// Cleared before the slide animation starts, so a new check can begin while rows are
		// moving.
		checkingMission = false;
		
		if (nextLevelMission || dragonUnlocked)
		{
			gui.StartCoroutine(CUpdateNextMission(nextLevelMission, dragonUnlocked));
		}
	}
	
	/// <summary>
	/// Maps a reward to inventory by enum offset. MAGNET through BARRIER become PowerUp values
	/// counted from MAGNET, so MAGNET gives 0. DRAGON1 through DRAGON_OP3 become DragonType values
	/// starting at 1. The count is used only for power-ups and diamonds. Any other item type does
	/// nothing.
	/// </summary>
	private void GiveReward(GameEnum.ChallengeItem itemType, int count)
	{
		if (itemType >= GameEnum.ChallengeItem.MAGNET && itemType <= GameEnum.ChallengeItem.BARRIER)
		{
			personalManager.AddBoostItem((GameEnum.PowerUp)(itemType - GameEnum.ChallengeItem.MAGNET), count);
		}
		else if (itemType >= GameEnum.ChallengeItem.DRAGON1 && itemType <= GameEnum.ChallengeItem.DRAGON_OP3)
		{
			personalManager.UnlockDragon((GameEnum.DragonType)(1 + (itemType - GameEnum.ChallengeItem.DRAGON1)));
		}
		else if (itemType == GameEnum.ChallengeItem.DIAMOND)
		{
			personalManager.AddDiamond(count);
		}
		else if (itemType == GameEnum.ChallengeItem.DRAGON_EGG)
		{
			personalManager.AddDragonEgg();
		}
	}
	
	/// <summary>
	/// Copies the current look of rows 0 to 2 into the hidden copy rows and swaps visibility. The
	/// copies can then slide out while the real rows are refreshed and slide in.
	/// </summary>
	private void ShowCopyLevelMissions()
	{
		for (int i=0; i<3; i++)
		{
			MissionItem actualItem = missionItems[i];
			MissionItem copyItem = copyMissionItems[i];
			copyItem.itemImage.Image = actualItem.itemImage.Image;
			copyItem.missionLabel.Text = actualItem.missionLabel.Text;
			copyItem.completed = actualItem.completed;
			copyItem.unlockButton.Visible = actualItem.unlockButton.Visible;
			
			actualItem.Visible = false;
			copyItem.Visible = true;
		}
	}
	
	private void ShowCopyDragonMission()
	{
		MissionItem actualItem = missionItems[3];
		MissionItem copyItem = copyMissionItems[3];
		copyItem.itemImage.Image = actualItem.itemImage.Image;
		copyItem.missionLabel.Text = actualItem.missionLabel.Text;
		copyItem.completed = actualItem.completed;
		copyItem.unlockButton.Visible = actualItem.unlockButton.Visible;
		
		actualItem.Visible = false;
		copyItem.Visible = true;
	}

	/// <summary>
	/// True while any mission slide runs. The slide loops read it every frame, so clearing both
	/// flags (as Exit does) makes each slide jump to its end.
	/// </summary>
	private bool AnimateNextMissions
	{
		get { return animateNextLevelMissions || animateNextDragonMission; }
	}
	
	/// <summary>
	/// A group already sliding is not started again. The rows run from iStart to iLast: both groups
	/// gives 0 to 3, level only gives 0 to 2, and dragon only gives 3. Each old row exits left, and
	/// after a 0.25 s stagger its replacement enters from the right. Only the last entry is awaited
	/// before the flags are cleared.
	/// </summary>
	private IEnumerator CUpdateNextMission(bool nextLevelMission, bool nextDragonMission)
	{
		bool animateLevelMissions = !animateNextLevelMissions && nextLevelMission;
		bool animateDragonMission = !animateNextDragonMission && nextDragonMission;

		if (animateLevelMissions)
		{
			animateNextLevelMissions = true;
		}
		if (animateDragonMission)
		{
			animateNextDragonMission = true;
		}
		
		if (animateLevelMissions || animateDragonMission)
		{
			if (animateLevelMissions)
			{
				ShowCopyLevelMissions();
			}
			if (animateDragonMission)
			{
				ShowCopyDragonMission();
			}
			UpdateMission();
			// Example: a dragon-only change gives iStart 3 and iLast 3, so only the dragon row
			// slides.
			int iStart = animateLevelMissions ? 0 : 3;
			int iLast = animateDragonMission ? 3 : 2;
			for (int i=iStart; i<=iLast; i++)
			{
				gui.StartCoroutine(CExitToLeft(copyMissionItems[i]));
				if (AnimateNextMissions)
				{
					// The stagger is skipped once the flags have been cleared, so an interrupted
					// sequence finishes in the same frame.
					yield return new WaitForSeconds(0.25f);
				}
				if (i == iLast)
				{
					// Waiting only on the last entry keeps the flags set until every row has
					// arrived, since the earlier slides started sooner and run no longer.
					yield return gui.StartCoroutine(CEnterFromRight(missionItems[i]));
				}
				else
				{
					gui.StartCoroutine(CEnterFromRight(missionItems[i]));
				}
			}
			
			if (animateLevelMissions)
			{
				animateNextLevelMissions = false;
			}
			if (animateDragonMission)
			{
				animateNextDragonMission = false;
			}
		}
	}
	
	private IEnumerator CEnterFromRight(MissionItem item)
	{
		//Use Realtime since timeScale = 0 when UI appears
		float startX = missionPanel.GetBounding().width;
		item.SetPositionX(startX);
		item.Visible = true;
		float target = 0;
		float elapsedTime = 0;
		float dur = 0.4f;
		float mod = 1/dur;
		float lastTime = Time.realtimeSinceStartup;
		while (elapsedTime < dur)
		{
			yield return null;
			if (AnimateNextMissions)
			{
				float currTime = Time.realtimeSinceStartup;
				elapsedTime += currTime - lastTime;
				lastTime = currTime;
			}
			else
			{
				elapsedTime = dur;
			}
			// Elapsed time may overshoot dur by one frame; the lerp clamps at the target.
			item.SetPositionX(Mathf.Lerp(startX, target, elapsedTime*mod));
		}
	}
	
	private IEnumerator CExitToLeft(MissionItem item)
	{
		//Use Realtime since timeScale = 0 when UI appears
		Rect itemRect = item.GetBounding();
		float startX = itemRect.x;
		// Target is the panel's x minus the row width, 40 − 380 = −340, reached over 0.25 s of
		// real time.
		float target = missionPanel.GetBounding().x - itemRect.width;
		float elapsedTime = 0;
		float dur = 0.25f;
		float mod = 1/dur;
		float lastTime = Time.realtimeSinceStartup;
		while (elapsedTime < dur)
		{
			yield return null;
			if (AnimateNextMissions)
			{
				float currTime = Time.realtimeSinceStartup;
				elapsedTime += currTime - lastTime;
				lastTime = currTime;
			}
			else
			{
				elapsedTime = dur;
			}
			item.SetPositionX(Mathf.Lerp(startX, target, elapsedTime*mod));
		}
		// The copy is hidden and reset to x 0 so the next ShowCopy call can reuse it in place.
		item.Visible = false;
		item.SetPositionX(0);
	}
	
	/// <summary>
	/// True from SetResult until counting ends or is skipped. CCheckMission waits on it, and the
	/// tap and Back handlers clear it to skip the count.
	/// </summary>
	private bool countTotalScore;
	private AudioClip countSFX;
	/// <summary>
	/// Counts six phases in order: distance, bonus distance, coins, bonus coins, diamonds, eggs.
	/// Each tick adds up to step units times the weight and waits. Distance and coins use steps of
	/// 5 every 0.01 s; diamonds and eggs use steps of 1 every 0.1 s. When countTotalScore is
	/// cleared, each phase adds its whole remainder at once, so the total always ends at the full
	/// weighted sum.
	/// </summary>
	private IEnumerator CCountTotalScore()
	{
		yield return null;
		//Check if the game over UI appeared...
		while (inputNameBox != null)
		{
			yield return null;
		}
		while (gui.IsAnimating)
		{
			yield return null;
		}
		
		// Tapping during the count skips it. The handler is removed at the end here, and also in
		// Exit.
		TouchManager.OnTap += OnTap;
		
		totalDistanceLabel.Visible = true;
		nextButton.Visible = false;
		totalCoinsLabel.Visible = false;
		totalDiamondsLabel.Visible = false;
		totalEggsLabel.Visible = false;
		
		// Back is swallowed for the first second so the press that ended the run cannot skip the
		// count or leave the screen.
		disableBack = true;
		yield return new WaitForSeconds(1);
		disableBack = false;
		
		var soundManager = SoundManager.Instance;
		if (countSFX == null)
			countSFX = SoundManager.LoadSFX("Count Score");
		int count = 0;
		int remaining = distance;
		int step = 5;
		int mul = DISTANCE_SCORE;
		int sfxCount = 0;
		// Example: 12 m with step 5 gives three ticks showing 5, 10 and 12.
		while (countTotalScore && remaining > 0)
		{
			int n = remaining > step ? step:remaining;
			remaining -= n;
			count += n;
			totalScore += n*mul;
			SetTotalDistanceLabel(count);
			SetTotalScoreLabel(totalScore);
			// Plays the count sound on every fourth tick: play and set 3, then count down 3, 2, 1,
			// then play again.
			if (sfxCount == 0)
			{
				soundManager.PlaySFX(countSFX, 0);
				sfxCount = 3;
			}
			else
				sfxCount--;
			yield return new WaitForSeconds(0.01f);
		}
		
		// Skip path: adds what is left of this phase in one go.
		if (!countTotalScore && remaining > 0)
		{
			count += remaining;
			totalScore += remaining*mul;
			remaining = 0;
			SetTotalDistanceLabel(count);
			SetTotalScoreLabel(totalScore);
		}
		
		// Keeps the counted base distance so the bonus phase shows "<base> + <bonus> m +".
		int dist = count;
		count = 0;
		remaining = bonusDistance;
		step = 5;
		mul = DISTANCE_SCORE;
		sfxCount = 0;
		while (countTotalScore && remaining > 0)
		{
			int n = remaining > step ? step:remaining;
			remaining -= n;
			count += n;
			totalScore += n*mul;
			SetTotalDistanceLabel(dist, count);
			SetTotalScoreLabel(totalScore);
			if (sfxCount == 0)
			{
				soundManager.PlaySFX(countSFX, 0);
				sfxCount = 3;
			}
			else
				sfxCount--;
			yield return new WaitForSeconds(0.01f);
		}
		
		if (!countTotalScore && remaining > 0)
		{
			count += remaining;
			totalScore += remaining*mul;
			remaining = 0;
			SetTotalDistanceLabel(dist, count);
			SetTotalScoreLabel(totalScore);
		}
		
		totalCoinsLabel.Visible = true;
		yield return new WaitForSeconds(0.1f);
		count = 0;
		remaining = coins;
		step = 5;
		mul = COIN_SCORE;
		sfxCount = 0;
		while (countTotalScore && remaining > 0)
		{
			int n = remaining > step ? step:remaining;
			remaining -= n;
			count += n;
			totalScore += n*mul;
			SetTotalCoinsLabel(count);
			SetTotalScoreLabel(totalScore);
			if (sfxCount == 0)
			{
				soundManager.PlaySFX(countSFX, 0);
				sfxCount = 3;
			}
			else
				sfxCount--;
			yield return new WaitForSeconds(0.01f);
		}
		
		if (!countTotalScore && remaining > 0)
		{
			count += remaining;
			totalScore += remaining*mul;
			remaining = 0;
			SetTotalCoinsLabel(count);
			SetTotalScoreLabel(totalScore);
		}
		
		// Keeps the counted base coins so the bonus phase appends to them.
		int coinsCollected = count;
		count = 0;
		remaining = bonusCoins;
		step = 5;
		mul = COIN_SCORE;
		sfxCount = 0;
		while (countTotalScore && remaining > 0)
		{
			int n = remaining > step ? step:remaining;
			remaining -= n;
			count += n;
			totalScore += n*mul;
			SetTotalCoinsLabel(coinsCollected, count);
			SetTotalScoreLabel(totalScore);
			if (sfxCount == 0)
			{
				soundManager.PlaySFX(countSFX, 0);
				sfxCount = 3;
			}
			else
				sfxCount--;
			yield return new WaitForSeconds(0.01f);
		}
		
		if (!countTotalScore && remaining > 0)
		{
			count += remaining;
			totalScore += remaining*mul;
			remaining = 0;
			SetTotalCoinsLabel(coinsCollected, count);
			SetTotalScoreLabel(totalScore);
		}
		
		totalDiamondsLabel.Visible = true;
		yield return new WaitForSeconds(0.1f);
		count = 0;
		remaining = totalDiamonds;
		// Diamonds and eggs count one by one at 0.1 s, since each is worth much more than a metre
		// or a coin.
		step = 1;
		mul = DIAMOND_SCORE;
		sfxCount = 0;
		while (countTotalScore && remaining > 0)
		{
			int n = remaining > step ? step:remaining;
			remaining -= n;
			count += n;
			totalScore += n*mul;
			SetTotalDiamondsLabel(count);
			SetTotalScoreLabel(totalScore);
			if (sfxCount == 0)
			{
				soundManager.PlaySFX(countSFX, 0);
				sfxCount = 3;
			}
			else
				sfxCount--;
			yield return new WaitForSeconds(0.1f);
		}
		
		if (!countTotalScore && remaining > 0)
		{
			count += remaining;
			totalScore += remaining*mul;
			remaining = 0;
			SetTotalDiamondsLabel(count);
			SetTotalScoreLabel(totalScore);
		}
		
		totalEggsLabel.Visible = true;
		yield return new WaitForSeconds(0.1f);
		count = 0;
		remaining = totalEggs;
		step = 1;
		mul = EGG_SCORE;
		sfxCount = 0;
		while (countTotalScore && remaining > 0)
		{
			int n = remaining > step ? step:remaining;
			remaining -= n;
			count += n;
			totalScore += n*mul;
			SetTotalEggsLabel(count);
			SetTotalScoreLabel(totalScore);
			if (sfxCount == 0)
			{
				soundManager.PlaySFX(countSFX, 0);
				sfxCount = 3;
			}
			else
				sfxCount--;
			yield return new WaitForSeconds(0.1f);
		}
		
		if (!countTotalScore && remaining > 0)
		{
			count += remaining;
			totalScore += remaining*mul;
			remaining = 0;
			SetTotalEggsLabel(count);
			SetTotalScoreLabel(totalScore);
		}

		// Counting is over, so later taps no longer need handling here.
		TouchManager.OnTap -= OnTap;
		
		if (countTotalScore)
			countTotalScore = false;
		
		// The next button appears only after the count, and it leads on to the leaderboards.
		nextButton.Visible = true;
	}

	/// <summary>
	/// Computes the final score directly rather than waiting for the animation, and records it. A
	/// best score goes through CSubmitScore, which may prompt for a name. Otherwise the stored best
	/// is pushed to Facebook if that is behind. Leaderboards are then loaded for whichever data
	/// applies.
	/// </summary>
	private IEnumerator CStart()
	{
		int totalDistance = distance + bonusDistance;
		int totalCoins = coins + bonusCoins;
		long score = GetTotalScore(totalDistance, totalCoins, totalDiamonds, totalEggs);
		
		// The returned flag marks this run as a new best score.
		bool isBestScore = personalManager.AddResultData(score, totalCoins);
		if (isBestScore)
		{
			yield return gui.StartCoroutine(CSubmitScore(score));
		}
		else
		{
			yield return gui.StartCoroutine(CSubmitBestScoreToFB());
		}

		//If Facebook connected, check the leaderboard
		if (fbConnected)
			gui.StartCoroutine(CShowFBLeaderboard());
		// Only reloads the global board if that tab is already on top; otherwise it loads when the
		// tab is pressed.
		if (topTab == globalTab)
			gui.StartCoroutine(CShowGlobalLeaderboard());
	}
	
	/// <summary>
	/// While inputNameBox is non-null, the name prompt replaces the whole screen. Otherwise the
	/// result box and counters are drawn, followed by either the mission panel or the leaderboard
	/// tabs and buttons.
	/// </summary>
	public void Draw()
	{
		//ResultScreen GUI
		if (inputNameBox == null)
		{
			box.Draw();
			// OnGUI runs for several events per frame, so rendering only on Repaint draws the
			// preview once per frame.
			if (Event.current.type == EventType.Repaint)
			{
				previewCamera.Render();
			}
			
			totalDistanceLabel.Draw();
			totalCoinsLabel.Draw();
			totalDiamondsLabel.Draw();
			totalEggsLabel.Draw();
			totalScoreLabel.Draw();
			if (showMissionScreen)
			{
				missionPanel.Draw();
			}
			else
			{
				// The back tab is drawn first so the top tab covers it.
				backTab.Draw();
				
				topTab.Draw();
				
				facebookScoreButton.Draw();
				globalScoreButton.Draw();
				
				homeButton.Draw();
				restartButton.Draw();
			}
		}
		else //Input Name UI
		{
			inputNameBox.Draw();
		}
	}
	
	/// <summary>
	/// Removes the input handlers, restores the preview camera and clears the flags that running
	/// coroutines read, so the count and the slides finish at once.
	/// </summary>
	public void Exit()
	{
		TouchManager.OnTap -= OnTap;
		EnableScroll(false);
		previewCamera.enabled = true;
		previewTako.gameObject.SetActive(false);
		if (countTotalScore)
			countTotalScore = false;
		if (animateNextLevelMissions)
			animateNextLevelMissions = false;
		if (animateNextDragonMission)
			animateNextDragonMission = false;
	}
	
	/// <summary>
	/// Adds or removes all three touch handlers as a set. ToScoreScreen enables them once per
	/// Enter, guarded by showMissionScreen, and Exit removes them.
	/// </summary>
	private void EnableScroll(bool enabled)
	{
		if (enabled)
		{
			TouchManager.OnTouchBegan += OnTouchBegan;
			TouchManager.OnTouchEnded += OnTouchEnded;
			TouchManager.OnTouchMoved += OnTouchMoved;
		}
		else
		{
			TouchManager.OnTouchBegan -= OnTouchBegan;
			TouchManager.OnTouchEnded -= OnTouchEnded;
			TouchManager.OnTouchMoved -= OnTouchMoved;
		}
	}
	
	/// <summary>
	/// Dispatches by button. Either tab button brings its tab forward and sets it as the scroll
	/// target, and shows its rows if loaded. If nothing is loaded or loading, it starts the load.
	/// The friends load is started this way only when Facebook is already connected.
	/// </summary>
	private void OnPressed(GButton b)
	{
		if (b == homeButton)
		{
			GUIManager.Instance.BackPressedOnPlay();
		}
		else if (b == restartButton)
		{
			//Restart game DIRECTLY without Leaderboard name input
			GUIManager.Instance.OnGameOverPlayAgain();
		}
		else if (b == facebookScoreButton)
		{
			facebookScoreButton.Visible = false;
			globalScrollPanel.Visible = false;
			globalScoreButton.Visible = true;
			fbMessageLabel.Text = string.Empty;
			fbScrollPanel.Visible = anyFriendsLeaderboard;
			backTab = globalTab;
			topTab = friendsTab;
			activeScrollPanel = fbScrollPanel;
			// Without a connection the connect button stays the way in, so no load starts here.
			if (fbConnected && !anyFriendsLeaderboard && !fbLoading)
			{
				if (!fbMessageLabel.Visible)
					fbMessageLabel.Visible = true;
				gui.StartCoroutine(CShowFBLeaderboard());
			}
		}
		else if (b == globalScoreButton)
		{
			globalScoreButton.Visible = false;
			fbScrollPanel.Visible = false;

			// The global panel and its rows are built on first use.
			if (globalScrollPanel == null)
			{
				InitGlobalPanel();
			}

			globalScrollPanel.Visible = anyGlobalLeaderboard;
			facebookScoreButton.Visible = true;
			backTab = friendsTab;
			topTab = globalTab;
			globalMessageLabel.Text = string.Empty;
			activeScrollPanel = globalScrollPanel;
			if (!anyGlobalLeaderboard && !globalLoading)
			{
				if (!globalMessageLabel.Visible)
					globalMessageLabel.Visible = true;
				gui.StartCoroutine(CShowGlobalLeaderboard());
			}
		}
		else if (b == fbConnectButton)
		{
			// The connect button starts the login-and-load flow in CShowFBLeaderboard.
			fbConnectButton.Visible = false;
			fbMessageLabel.Visible = true;
			gui.StartCoroutine(CShowFBLeaderboard());
		}
	}
	
	private void OnTouchBegan(Vector2 pos)
	{
		// Touch y is measured from the screen bottom and GUI rects from the top, so y is flipped
		// before the hit test. For example, with a 1920-pixel-high screen a touch at 400 becomes
		// 1520.
		pos.y = Screen.height - pos.y;
		focusOnScroll = scrollRect.Contains(pos);
		if (focusOnScroll && activeScrollPanel.Visible)
		{
			// A new touch on the list stops any fling still running.
			if (scrolling)
			{
				scrolling = false;
				scrollSpeed = 0;
			}
			startPosY = pos.y;
			lastPosY = startPosY;
			startTouchTime = Time.time;
		}
	}
	
	private void OnTouchEnded(Vector2 pos)
	{
		if (focusOnScroll && activeScrollPanel.Visible)
		{
			pos.y = Screen.height - pos.y;
			focusOnScroll = false;
			// Speed is the last movement step divided by five times the whole touch duration. For
			// example, a last step from 500 to 480 after 0.4 s gives 20 / 2 = 10 scroll units per
			// frame. Moving the finger up gives a positive speed, which increases the scroll
			// value.
			float sp = (lastPosY - pos.y)/((Time.time - startTouchTime)*5);
			gui.StartCoroutine(CScrollY(sp));
			startPosY = 0;
			lastPosY = startPosY;
		}
	}
	
	private void OnTouchMoved(Vector2 pos)
	{
		if (focusOnScroll && activeScrollPanel.Visible)
		{
			pos.y = Screen.height - pos.y;
			if (scrollRect.Contains(pos))
			{
				float diff = lastPosY - pos.y;
				float scrollY = activeScrollPanel.GetScrollY();
				float newScrollY = scrollY + diff;
				activeScrollPanel.SetScrollY(newScrollY);
				lastPosY = pos.y;
			}
			else
			{
				// Flips y back because OnTouchEnded flips it again. Leaving the viewport ends the
				// drag as a release with the current speed.
				pos.y = Screen.height - pos.y;
				OnTouchEnded(pos);
			}
		}
	}
	
	/// <summary>
	/// scrollY is the requested offset, which can run past the panel's clamped value. Comparing the
	/// two is how CScrollY finds the list's end.
	/// </summary>
	private float scrollY;
	private float scrollSpeed;
	/// <summary>
	/// Applies a fling: each frame the speed moves 200 × deltaTime toward zero and is added to the
	/// offset. At 60 fps, a speed of 10 drops by about 3.3 each frame. The fling ends when the
	/// speed falls to 0.5 or below, or when the panel clamps the offset; zeroing the speed on a
	/// clamp ends the loop on the next frame.
	/// </summary>
	private IEnumerator CScrollY(float speed)
	{
		scrollY = activeScrollPanel.GetScrollY();
		scrollSpeed = speed;
		// If a fling is already running, this call only replaces the offset and speed that the
		// running loop reads, then returns.
		if (scrolling)
			yield break;
		scrolling = true;
		bool anyScroll = Mathf.Abs(scrollSpeed) > 0.5f;
		while (scrolling && anyScroll)
		{
			yield return null;
			bool negative = scrollSpeed < 0;
			float deceleration = DECELERATION*Time.deltaTime;
			if (negative)
			{
				deceleration = -deceleration;
			}
			scrollSpeed += deceleration;
			
			scrollY += scrollSpeed;
			activeScrollPanel.SetScrollY(scrollY);
			
			if (negative)
			{
				if (scrollY < activeScrollPanel.GetScrollY())
				{
					scrollSpeed = 0;
				}
				else
				{
					anyScroll = scrollSpeed < -0.5f;
				}
			}
			else
			{
				if (scrollY > activeScrollPanel.GetScrollY())
				{
					scrollSpeed = 0;
				}
				else
				{
					anyScroll = scrollSpeed > 0.5f;
				}
			}
		}
		
		scrolling = false;
	}
	
	/// <summary>
	/// Ordinal rank text, for example 1 gives "1st", 12 gives "12th" and 102 gives "102nd".
	/// </summary>
	private string GetRankString(int rank)
	{
		return rank.ToString() + GetRankSuffix(rank);
	}
	
	private string GetRankSuffix(int rank)
	{
		// Ranks ending in 11, 12 or 13 take "th" whatever their last digit, so 111 gives "111th".
		int lastTwo = rank%100;
		if (lastTwo >= 11 && lastTwo <= 13)
			return "th";
		int last = rank%10;
		switch (last)
		{
			case 1 : return "st";
			case 2 : return "nd";
			case 3 : return "rd";
			default: return "th";
		}
	}

	private bool disableBack;
	/// <summary>
	/// Returns true when the press was handled here. In order, it swallows Back during the first
	/// second of the count, skips the count, or leaves the mission panel for the leaderboards. It
	/// returns false otherwise so the caller can act.
	/// </summary>
	public bool OnBackPressed()
	{
		if (disableBack)
			return true;
		
		if (countTotalScore)
		{
			countTotalScore = false;
			return true;
		}
		
		if (showMissionScreen)
		{
			ToScoreScreen();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Any tap during the count skips to the final values.
	/// </summary>
	private void OnTap(Vector2 pos)
	{
		if (countTotalScore)
			countTotalScore = false;
	}

	//Call after request FB Leaderboard success
	private void ShowFBLeaderboard(FBLeaderboard leaderboard)
	{
		// Fills the friends rows from a leaderboard with a 1-based MyRank. The top three always
		// take slots 0 to 2. A second block comes next, and its position and the content height
		// depend on the rank. Unused slots are hidden, profile pictures load in the background,
		// and the list scrolls near the player's row.
		List<string> imgURLList = new List<string>(14);
		int rank = leaderboard.MyRank;
		List<FBLeaderboard.User> scores = leaderboard.Scores;
		// A rank of 0 or below means the player is not in the list, so no name is taken or stored.
		string name = rank > 0 ? scores[rank-1].Name : string.Empty;
		if (name.Length > MAXCHAR_NAME)
		{
			name = name.Substring(0, MAXCHAR_NAME);
		}
		if (rank > 0)
			personalManager.LeaderboardName = name;
		int maxNonScroll = 9;
		int start;
		int end;
		// Deep rank: show rank ± 5, cut off at the list end, below a 30 px separator. For example,
		// rank 20 in 30 entries gives ranks 15 to 25, so 11 rows.
		if (rank > maxNonScroll)
		{
			start = rank - NCLOSE_SCORE;
			end = rank + NCLOSE_SCORE;
			if (end > scores.Count)
			{
				if (scores.Count > rank)
				{
					end = scores.Count;
				}
				else
				{
					end = rank;
				}
			}
			// Rows in the window, inclusive of both ends. Ranks 15 to 25 give 11.
			int count = 1 + (end - start);
			
			Rect containerRect = fbPostBigThreePanel.GetBounding();
			containerRect.height = count*FBSCOREBOX_DISTANCE;
			// The window starts below the three top rows and the separator: 3 × 80 + 30 = 270.
			containerRect.y = FBSCOREBOX_DISTANCE*3 + FBSEPARATOR_HEIGHT;
			fbPostBigThreePanel.SetBounding(containerRect);
			
			Vector2 contentSize = fbScrollPanel.GetContentSize();
			// Example: 11 window rows give 30 + 14 × 80 = 1150.
			contentSize.y = FBSEPARATOR_HEIGHT + (3 + count)*FBSCOREBOX_DISTANCE;
			fbScrollPanel.SetContentSize(contentSize);
		}
		else
		{
			Rect containerRect = fbPostBigThreePanel.GetBounding();
			
			// Ranks 1 to 5 show ranks 4 to 10 straight after the top three. With fewer than 4
			// entries there is no second block. With exactly 4 entries the block is one row, 80
			// high.
			if (rank <= 5)
			{
				start = 4;
				end = 10;
				if (start > scores.Count)
				{
					start = 0;
					end = 0;
					containerRect.height = 0;
				}
				else
				{
					if (end > scores.Count)
					{
						if (scores.Count > rank)
						{
							end = scores.Count;
						}
						else
						{
							end = rank;
						}
					}
					containerRect.height = (1 + end - start)*FBSCOREBOX_DISTANCE;
				}
			}
			else
			{
				// Ranks 6 to 9 show from rank 4 to rank + 5, cut off at the list end. For example,
				// rank 8 in 20 entries gives ranks 4 to 13, a block height of (13 − 3) × 80 = 800.
				start = 4;
				end = rank + NCLOSE_SCORE;
				if (end > scores.Count)
				{
					if (scores.Count > rank)
					{
						end = scores.Count;
					}
					else
					{
						end = rank;
					}
				}
				containerRect.height = (end - 3)*FBSCOREBOX_DISTANCE;
			}
			
			int maxItem;
			
			// Rows in the list: three plus the block. With no block the entry count is used, and
			// it is 3 or fewer here. Example: ranks 4 to 13 give 3 + 10 = 13 rows, so 1040 high.
			if (start > 0)
				maxItem = 3 + (end - start) + 1;
			else
				maxItem = scores.Count;

			containerRect.y = FBSCOREBOX_DISTANCE*3;
			fbPostBigThreePanel.SetBounding(containerRect);
			Vector2 contentSize = fbScrollPanel.GetContentSize();
			contentSize.y = maxItem*FBSCOREBOX_DISTANCE;
			// Content is kept at least as tall as the viewport, 270.
			if (contentSize.y < originalScrollRect.height)
				contentSize.y = originalScrollRect.height;
			fbScrollPanel.SetContentSize(contentSize);
		}

		// i ends as the number of filled slots. The top-three loop stops early when there are
		// fewer than three entries.
		int i = 0;
		for (; i<3; i++)
		{
			if (i < scores.Count)
			{
				int j = i+1;
				FBLeaderboard.User user = scores[i];
				name = user.Name;
				if (name.Length > MAXCHAR_NAME)
				{
					name = name.Substring(0, MAXCHAR_NAME);
				}
				fbRankLabels[i].Text = GetRankString(j);
				fbNameLabels[i].Text = name;
				fbScoreLabels[i].Text = GUIManager.FormatNumber(user.Score);
				imgURLList.Add(user.ProfilePictureURL);
			}
			else
				break;
		}
		
		// start is 0 when there is no second block, so only the top three are filled.
		if (start > 3)
		{
			for (int j = start; j<=end; j++)
			{
				FBLeaderboard.User user = scores[j-1];
				name = user.Name;
				if (name.Length > MAXCHAR_NAME)
				{
					name = name.Substring(0, MAXCHAR_NAME);
				}
				fbRankLabels[i].Text = GetRankString(j);
				fbNameLabels[i].Text = name;
				fbScoreLabels[i].Text = GUIManager.FormatNumber(user.Score);
				imgURLList.Add(user.ProfilePictureURL);
				i++;
			}
		}
		
		// Slots at index i and beyond are hidden, so rows from an earlier, longer list never show.
		for (int j=0; j<fbScoreBoxes.Length; j++)
		{
			fbScoreBoxes[j].Visible = (j < i);
		}
		
		gui.StartCoroutine(CShowFBProfileImages(imgURLList));
		
		// Example: rank 20 with start 15 gives 160 + 5 × 80 + 30 = 590.
		if (rank > 3)
		{
			int yPos = 160 + (rank - start)*FBSCOREBOX_DISTANCE;
			if (start > 4)
			{
				yPos += FBSEPARATOR_HEIGHT;
			}
			fbScrollPanel.SetScrollY(yPos);
		}
		else
			fbScrollPanel.SetScrollY(0);
		
		anyFriendsLeaderboard = true;
	    fbScrollPanel.Visible = true;
	}
	
	/// <summary>
	/// Marks Facebook loading, which starts the dot animation, for as long as a request runs and
	/// until the window has focus again.
	/// </summary>
	private IEnumerator WaitFBRequest()
	{
		FBLoading = true;
		while (FacebookManager.IsRequesting)
		{
			yield return null;
		}
		//Wait until window focuses again after login dialog closed
		while (!gui.HasFocus)
		{
			yield return null;
		}
		FBLoading = false;
	}
	
	/// <summary>
	/// Does nothing while a Facebook load runs. Otherwise: wait out any pending request, log in if
	/// needed, check permissions, and log in again with the second argument set to true if that
	/// check fails. Then it requests the leaderboard and shows it, or writes a failure message. A
	/// failed login shows the connect button again.
	/// </summary>
	private IEnumerator CShowFBLeaderboard()
	{
		if (fbLoading)
			yield break;
		
		string defaultPermissions = "public_profile";
		string permissions = "user_friends,publish_actions";
		if (FacebookManager.IsRequesting)
		{
			yield return gui.StartCoroutine(WaitFBRequest());
		}
		
		// The two-second pause after login gives the Facebook state time to settle before it is
		// read.
		if (!FacebookManager.IsLoggedIn)
		{
			FacebookManager.Login(permissions, false);
			yield return gui.StartCoroutine(WaitFBRequest());
			yield return new WaitForSeconds(2);
		}

		if (FacebookManager.IsLoggedIn)
		{
			fbConnected = true;
			// Marked connected as soon as login succeeds, even if the leaderboard request later
			// fails.
			FacebookManager.CheckPermissions(defaultPermissions);
			yield return gui.StartCoroutine(WaitFBRequest());
			
			if (!FacebookManager.IsSuccess)
			{
				FacebookManager.Login(permissions, true);
				yield return gui.StartCoroutine(WaitFBRequest());
				yield return new WaitForSeconds(2);
			}
			
			if (FacebookManager.IsSuccess)
			{
				FacebookManager.RequestLeaderboard();
				yield return gui.StartCoroutine(WaitFBRequest());
				
				if (FacebookManager.IsSuccess)
				{
					FBLeaderboard leaderboard = FacebookManager.Leaderboard;
					if (leaderboard == null)
					{
						fbMessageLabel.Text = "Failed to get Friends Leaderboard";
					}
					else
					{
						ShowFBLeaderboard(leaderboard);
						fbMessageLabel.Text = string.Empty;
						fbMessageLabel.Visible = false;
					}
				}
				else
				{
					fbMessageLabel.Text = "Failed to get Friends Leaderboard";
				}
			}
			else
			{
				fbMessageLabel.Text = "Failed to get Friends Leaderboard";
			}
		}
		else
		{
			// A failed login puts the connect button back so the user can try again.
			fbConnectButton.Visible = true;
			fbMessageLabel.Text = "Failed to Login to Facebook";
		}
	}
	
	/// <summary>
	/// After 0.5 s of loading, cycles the label through "Loading.", "Loading..", "Loading..." and
	/// back to "Loading" every 0.5 s. When loading ends, it clears the text only if it still says
	/// Loading, so a failure message stays.
	/// </summary>
	private IEnumerator CShowFBLoading()
	{
		fbMessageLabel.Text = "Loading";
		int loadingPhase = 0;
		float waitDur = 0.5f;
		float elapsedTime = 0;
		// The first wait delays the dots so short loads show only the plain "Loading" text.
		while (fbLoading && elapsedTime < waitDur)
		{
			yield return null;
			elapsedTime += Time.deltaTime;
		}

		while (fbLoading)
		{
			switch (loadingPhase)
			{
			case 0:
			case 1:
			case 2:
				fbMessageLabel.Text += ".";
				loadingPhase++;
				break;
				
			case 3:
				fbMessageLabel.Text = "Loading";
				loadingPhase = 0;
				break;
				
			default:
				break;
			}
			
			elapsedTime = 0;
			while (fbLoading && elapsedTime < waitDur)
			{
				yield return null;
				elapsedTime += Time.deltaTime;
			}
		}
		
		// A failure or result text written during loading does not contain "Loading", so it is
		// kept.
		if (fbMessageLabel.Text.Contains("Loading"))
			fbMessageLabel.Text = string.Empty;
	}
	
	private IEnumerator CShowGlobalLoading()
	{
		globalMessageLabel.Text = "Loading";
		int loadingPhase = 0;
		float waitDur = 0.5f;
		float elapsedTime = 0;
		while (globalLoading && elapsedTime < waitDur)
		{
			yield return null;
			elapsedTime += Time.deltaTime;
		}
		while (globalLoading)
		{
			switch (loadingPhase)
			{
			case 0:
			case 1:
			case 2:
				globalMessageLabel.Text += ".";
				loadingPhase++;
				break;
				
			case 3:
				globalMessageLabel.Text = "Loading";
				loadingPhase = 0;
				break;
				
			default:
				break;
			}
			
			elapsedTime = 0;
			while (globalLoading && elapsedTime < waitDur)
			{
				yield return null;
				elapsedTime += Time.deltaTime;
			}
		}
		
		if (globalMessageLabel.Text.Contains("Loading"))
			globalMessageLabel.Text = string.Empty;
	}
	
	/// <summary>
	/// Write-only. The animation starts only on a false-to-true change, so one animation runs per
	/// loading period.
	/// </summary>
	private bool FBLoading
	{
		set
		{
			bool oldValue = fbLoading;
			fbLoading = value;
			if (!oldValue && fbLoading)
			{
				gui.StartCoroutine(CShowFBLoading());
			}
		}
	}
	
	private bool GlobalLoading
	{
		set
		{
			bool oldValue = globalLoading;
			globalLoading = value;
			if (!oldValue && globalLoading)
			{
				gui.StartCoroutine(CShowGlobalLoading());
			}
		}
	}
	
	/// <summary>
	/// Posts a request for the "all" board and parses the reply. The reply is entries split by '#',
	/// each "name,score". For example, "name1,1200#name2,900" fills 1st and 2nd, and rows 3rd to
	/// 10th show "-". A reply of two characters or fewer counts as empty. Any entry without exactly
	/// two fields stops the parse with a network error message.
	/// </summary>
	private IEnumerator CShowGlobalLeaderboard()
	{
		string type = "all";
		GlobalLoading = true;
		
		WWWForm form = new WWWForm();
		//Add App ID to be able to filter in server database
		form.AddField("id", "YOUR_APP_ID");
		form.AddField("type", type);
		// The coroutine resumes when the request completes, whether it succeeded or failed.
		WWW scoreboard = new WWW(SCOREBOARD_URL, form);
		yield return scoreboard;

		GlobalLoading = false;
		
		if (string.IsNullOrEmpty(scoreboard.error))
		{
			string leaderboard = scoreboard.text;
			int i = 0;
			if (leaderboard.Length > 2)
			{
				// Each part becomes the row at the same index, ranked index + 1.
				string[] scores = GameUtils.SplitPart(leaderboard, new char[]{'#'});
				for (i=0; i<scores.Length; i++)
				{
					string[] score = GameUtils.SplitPart(scores[i], new char[]{','});
					if (score.Length != 2)
					{
						Debug.Log("An error occured when requesting " + type + " scoreboard from server " + score.Length + " =" + score[0]);
						globalMessageLabel.Text = "Network Error!\nFailed to get Global Leaderboard from server.";
						yield break;
					}
					globalRankLabels[i].Text = GetRankString(i+1);
					globalNameLabels[i].Text = score[0];
					globalScoreLabels[i].Text = GUIManager.FormatNumber(long.Parse(score[1]));
				}
			}
			// Rows without data show their rank with "-" placeholders.
			while (i < GLOBALSCORE_NUMBER)
			{
				globalRankLabels[i].Text = GetRankString(i+1);
				globalNameLabels[i].Text = "-";
				globalScoreLabels[i].Text = "-";
				i++;
			}
			Debug.Log("Successfully retrieved " + type + " scoreboard from server");
			globalMessageLabel.Text = string.Empty;
			globalMessageLabel.Visible = false;
			// Marks the board as loaded so later tab switches reuse these rows.
			anyGlobalLeaderboard = true;
			globalScrollPanel.Visible = true;
		}
		else
		{
			Debug.Log("An error occured when requesting " + type + " scoreboard from server: " + scoreboard.error);
			globalMessageLabel.Text = "Network Error!\nFailed to get Global Leaderboard from server.";
		}
	}
	
	/// <summary>
	/// Downloads pictures one at a time, in slot order, which matches the order ShowFBLeaderboard
	/// built the list in. A failed download leaves that slot's image as it was but still moves to
	/// the next slot. There is a 0.5 s pause after each successful picture.
	/// </summary>
	private IEnumerator CShowFBProfileImages(List<string> imgURLList)
	{
		int i=0;
		foreach (string url in imgURLList)
		{
			WWW www = new WWW(url);
			yield return www;
			
			if (string.IsNullOrEmpty(www.error))
			{
				fbProfileImages[i].Image = www.texture;
				yield return new WaitForSeconds(0.5f);
			}

			i++;
		}
	}
	
	/// <summary>
	/// Submits a best score to the score server under the stored leaderboard name, prompting for
	/// one first when none is stored. An empty name skips the submission. When Facebook is
	/// connected, the score also goes to Facebook after the server post.
	/// </summary>
	private IEnumerator CSubmitScore(long score)
	{
		Debug.Log("Try Submit score...");
		
	    string name = personalManager.LeaderboardName;
	    // Only a null name triggers the prompt.
	    if (name == null)
	    {
			Debug.Log("Input name from keyboard");
   	    	yield return gui.StartCoroutine(CInputLeaderboardName());
   	    	name = personalManager.LeaderboardName;
    	}
    	
    	if (!string.IsNullOrEmpty(name))
    	{
    		yield return null;
	    	Debug.Log("Submit score for  " + name);
	    	WWWForm form = new WWWForm();
			//Add App ID to be able to filter in server database
			form.AddField("id", "YOUR_APP_ID");
			form.AddField("name", name);
			form.AddField("score", score.ToString());

			WWW submitScore = new WWW(SUBMIT_SCORE_URL, form);
			yield return submitScore;

			// The server reply is not read; the Facebook submit follows regardless.
			if (fbConnected)
			{
				yield return gui.StartCoroutine(CSubmitScoreToFB(score));
			}
		}
	}
	
	/// <summary>
	/// Pushes the local best to Facebook only when connected, Facebook already holds a positive
	/// score, and the local best is higher.
	/// </summary>
	private IEnumerator CSubmitBestScoreToFB()
	{
		if (fbConnected)
		{
			long fbScore = FacebookManager.MyScore;
			//If score > 0, it is confirmed that the user has already submitted to FB
			if (fbScore > 0)
			{
				long bestScore = personalManager.GetBestScore();
				if (bestScore > fbScore)
				{
					yield return gui.StartCoroutine(CSubmitScoreToFB(bestScore));
				}
			}
		}
	}
	
	/// <summary>
	/// Submits and then waits until Facebook is no longer busy. The outcome is not checked.
	/// </summary>
	private IEnumerator CSubmitScoreToFB(long score)
	{
		Debug.Log("Submit FB score for  " + personalManager.LeaderboardName);
    	FacebookManager.SubmitScore(score);
    	while (FacebookManager.IsRequesting)
    	{
    		yield return null;
    	}
	}
	
	private void InitInputNameBox()
	{
		var texture = GUIManager.LoadTextureNew("bg_popup_small");
		inputNameBox = new GBox(texture);
		// Centres the box horizontally on a 480-wide layout: x = (480 − width) / 2.
		inputNameBox.SetBounding((480-texture.width)/2, 0, texture.width, texture.height);

		var textStyle = new GUIStyle(GUIManager.DefaultLabelStyle);
		textStyle.alignment = TextAnchor.UpperCenter;
		textStyle.fontSize = SCORE_FONT_SIZE;
		textStyle.font = Resources.Load<Font>("Fonts/BRLNSDB");
		inputNameLabel = new GLabel("Input your name:", textStyle);
		inputNameLabel.SetBounding(70, 70, 320, 50);
		inputNameBox.Add(inputNameLabel);
		
		textStyle = new GUIStyle(GUIManager.DefaultLabelStyle);
		textStyle.alignment = TextAnchor.UpperCenter;
		textStyle.fontSize = 32;
		textStyle.font = Resources.Load<Font>("Fonts/BRLNSR");
		inputNameText = new GLabel(string.Empty, textStyle);
		inputNameText.SetBounding(70, 170, 320, 40);
		inputNameBox.Add(inputNameText);
	}
	
	/// <summary>
	/// Opens the on-screen keyboard and mirrors its text, cut to 25 characters, into the prompt box
	/// each frame. A cancelled edit, or no keyboard at all, stores an empty name. Draw shows the
	/// box while inputNameBox is non-null, and setting it to null afterward releases the count and
	/// the mission check.
	/// </summary>
	private IEnumerator CInputLeaderboardName()
	{
    	string name = string.Empty;
    	var keyboard = TouchScreenKeyboard.Open(name, TouchScreenKeyboardType.NamePhonePad, false);
    	// Without a keyboard, no box is shown and the empty name is stored straight away.
    	if (keyboard != null)
    	{
    		if (inputNameBox == null)
    			InitInputNameBox();
			inputNameText.Text = name;
   	    	while (!keyboard.done)
    		{
    			string text = keyboard.text;
    			// Cut to MAXCHAR_NAME, so the displayed text and the stored name never exceed 25
    			// characters.
    			if (text.Length > MAXCHAR_NAME)
    			{
    				text = text.Substring(0, MAXCHAR_NAME);
    			}
    			inputNameText.Text = text;
    			yield return null;
    		}
    		if (!keyboard.wasCanceled)
    		{
    			name = inputNameText.Text;
    		}
    		if (keyboard.active)
    		{
        		keyboard.active = false;
        	}
    		// Dropped after each prompt, so the box is rebuilt the next time a prompt opens.
    		inputNameBox = null;
    	}
    	personalManager.LeaderboardName = name;
	}
	
	/// <summary>
	/// Set while a mission popup is open and cleared by OnPopupClosed; the award loops in
	/// CCheckMission wait on it.
	/// </summary>
	private bool waitPopup;
	
	/// <summary>
	/// A completed row shows its check mark and hides its unlock button; an open row does the
	/// reverse.
	/// </summary>
	private void UnlockMission(int i, bool unlock)
	{
		missionItems[i].completed = unlock;
		missionItems[i].unlockButton.Visible = !unlock;
	}
	
	private void OnMission(GButton b)
	{
		if (b == nextButton)
		{
			ToScoreScreen();
		}
	}
	
	/// <summary>
	/// Finds the row whose unlock button was pressed by reference and opens that mission's unlock
	/// popup.
	/// </summary>
	private void OnUnlockMission(GButton b)
	{
		for (int i=0; i<missionItems.Length; i++)
		{
			if (b == missionItems[i].unlockButton)
			{
				OnUnlockMission(i);
				break;
			}
		}
	}
	
	/// <summary>
	/// Remembered for the popup callbacks TryUnlock, TryIAP and OnIAPClosed, which take no
	/// arguments.
	/// </summary>
	private int unlockMissionId;
	private int unlockCost;
	private bool costCoin;
	/// <summary>
	/// Shows the unlock popup with the mission's cost in coins or diamonds and the player's current
	/// balances. The popup calls TryUnlock to pay or TryIAP to buy more.
	/// </summary>
	private void OnUnlockMission(int idx)
	{
		GameMission mission = GameManager.GetMission(idx);
		unlockMissionId = idx;
		costCoin = mission.costCoin;
		unlockCost = mission.cost;
		Texture itemIcon;
		if (costCoin)
		{
			itemIcon = GUIManager.LoadTextureNew("simb_coin");
		}
		else
		{
			itemIcon = GUIManager.LoadTextureNew("diamond");
		}
		var pm = PersonalManager.Instance;
		PopupScreen.Instance.SetUnlockMission(GUIManager.Instance.GetShortMissionText(mission), itemIcon, unlockCost, 
			pm.GetCoinsCount(), pm.GetDiamondsCount(), TryUnlock, TryIAP);
		gui.ShowPopup(null);
	}

	/// <summary>
	/// Reopens the unlock popup after the shop closes, with the new balances.
	/// </summary>
	private void OnIAPClosed()
	{
		OnUnlockMission(unlockMissionId);
	}

	private void TryIAP()
	{
		gui.ClosePopup();
		gui.ShowIAP(OnIAPClosed, false);
	}
	
	/// <summary>
	/// Charges the unlock cost. On success it raises the mission count to its target in both
	/// GameManager and PersonalManager, marks a level mission as completed, refreshes the rows and
	/// runs CCheckMission for that mission to give its reward. If the charge fails, it opens the
	/// shop instead.
	/// </summary>
	private void TryUnlock()
	{
		PersonalManager pm = PersonalManager.Instance;
		bool paid;
		if (costCoin)
		{
			paid = pm.UseCoins(unlockCost);
		}
		else
		{
			paid = pm.UseDiamonds(unlockCost);
		}
		
		if (paid)
		{
			GameMission mission = GameManager.GetMission(unlockMissionId);
			// How far the stored count is below the target. At zero or below, nothing is changed
			// and only the popup closes.
			int missing = mission.missionCount - pm.GetMissionCount(unlockMissionId);
			if (missing > 0)
			{
				GameManager.SetMissionCount(unlockMissionId, mission.missionCount);
				pm.SetMissionCount(unlockMissionId, mission.missionCount);
				if (unlockMissionId < 3)
				{
					pm.SetLevelMissionCompleted(unlockMissionId);
				}
				UpdateMission();
				// If a check is already running, this call returns at once because of the guard in
				// CCheckMission.
				gui.StartCoroutine(CCheckMission(unlockMissionId));
			}
			gui.ClosePopup();
		}
		else
		{
			TryIAP();
		}
	}
	
	/// <summary>
	/// Switches from the mission panel to the leaderboards at most once per Enter, enabling touch
	/// scrolling along with it.
	/// </summary>
	private void ToScoreScreen()
	{
		if (showMissionScreen)
		{
			showMissionScreen = false;
			EnableScroll(true);
		}
	}
	
	/// <summary>
	/// checkingMission guards CCheckMission. The two animate flags track level-row and dragon-row
	/// slides and are read by AnimateNextMissions.
	/// </summary>
	bool checkingMission;
	bool animateNextLevelMissions;
	bool animateNextDragonMission;
	
	private GContainer missionPanel;
	private GLabel levelLabel;
	private GButton nextButton;
	private MissionItem[] missionItems;
	private MissionItem[] copyMissionItems;
	
	bool showMissionScreen;
	
	/// <summary>
	/// Builds the mission panel: banner, level label, next button, and four rows with separators.
	/// Rows sit at y 80, 158, 236 and 314, a step of 66 + 12. A matching hidden copy of each row,
	/// with no unlock handler, sits at the same position for the slide-out animation.
	/// </summary>
	private void InitMissionPanel()
	{
		missionPanel = new GContainer();
		
		//Ubah posisi box di sini
		missionPanel.SetBounding(40, 286, 410, 500);
		
		var texture = GUIManager.LoadTextureNew("banner_mission");
		var image = new GImage(texture);
		image.SetBounding(0, 0, texture.width, texture.height);
		missionPanel.Add(image);
		
		var titleFont = GUIManager.DefaultLabelStyle;
		var levelStyle = new GUIStyle(titleFont);
		levelStyle.normal.textColor = Color.white;
		levelStyle.fontSize = 25;
		// The placeholder text is replaced by UpdateMission on each Enter.
		levelLabel = new GLabel("Lv. 99", levelStyle);
		levelLabel.SetBounding(244, 24, 100, 28);
		missionPanel.Add(levelLabel);
		
		var normalButton = GUIManager.LoadTextureNew("Buttons/base_button_panjang");
		var normalBg = GUIManager.LoadTextureNew("Buttons/gelembung_air_panjang");
		var normalImage = GUIManager.LoadTextureNew("Buttons/btx_next");
		nextButton = new MenuButton(normalButton, normalImage, normalBg, null);
		nextButton.SetBounding(242, 444, normalButton.width, normalButton.height);
		nextButton.OnPressed = OnMission;
		
		missionPanel.Add(nextButton);
		
		int n = 4;
		missionItems = new MissionItem[n];
		var lineTex = GUIManager.LoadTextureNew("garis_batas_popup");
		//Mission item height = 66
		int yOffset = 80;
		for (int i=0; i<n; i++)
		{
			var itemComp = new MissionItem(null, string.Empty, yOffset);
			itemComp.OnUnlock = OnUnlockMission;
			missionPanel.Add(itemComp);
			
			if (i < n-1)
			{
				var image2 = new GImage(lineTex);
				// Separators sit just under the first three rows, at y 146, 224 and 302.
				image2.SetBounding(5, yOffset + MISSION_ITEM_HEIGHT, lineTex.width, lineTex.height);
				missionPanel.Add(image2);
			}
			
			missionItems[i] = itemComp;
			
			yOffset += MISSION_ITEM_HEIGHT + MISSION_ITEM_GAP;
		}
		
		// Copy rows share the real rows' positions and stay hidden until ShowCopyLevelMissions or
		// ShowCopyDragonMission shows them.
		copyMissionItems = new MissionItem[n];
		yOffset = 80;
		for (int i=0; i<n; i++)
		{
			var itemComp = new MissionItem(null, string.Empty, yOffset);
			missionPanel.Add(itemComp);
			itemComp.Visible = false;
			copyMissionItems[i] = itemComp;
			yOffset += MISSION_ITEM_HEIGHT + MISSION_ITEM_GAP;
		}
	}

	private const int MISSION_ITEM_HEIGHT = 66;
	private const int MISSION_ITEM_GAP = 12;
	private const int MISSION_ITEM_STARTX = 0;
	private const int MISSION_ITEM_WIDTH = 380;
	
	/// <summary>
	/// A mission row made of an icon, a text label and an unlock button. They are not added to a
	/// container; DrawGUI draws them, and the Parent setter hands them the same parent, so their
	/// bounds are relative to the mission panel. SetBounding is overridden to do nothing, so the
	/// row moves only through SetPositionX.
	/// </summary>
	private class MissionItem : GComponent
	{
		/// <summary>
		/// Loaded once when the class is first used and shared by every row.
		/// </summary>
		private static Texture checkIcon = GUIManager.LoadTextureNew("mission_completed");
		
		public bool completed;
		public readonly GImage itemImage;
		public readonly GLabel missionLabel;
		public readonly GButton unlockButton;
		
		private Rect checkRect;
		
		/// <summary>
		/// Passes the parent on to the child widgets so their drawing uses the same origin as the
		/// row.
		/// </summary>
		public override GContainer Parent
		{
			get { return parent; }
			set
			{
				parent = value;
				itemImage.Parent = parent;
				missionLabel.Parent = parent;
				unlockButton.Parent = parent;
			}
		}
		
		public string Text
		{
			set { missionLabel.Text = value; }
		}
		
		//Action OnUnlock
		public System.Action<GButton> OnUnlock
		{
			set { unlockButton.OnPressed = value; }
		}
		
		public MissionItem(Texture img, string name, int yOffset)
		{
			int x = MISSION_ITEM_STARTX;
			
			Rect itemImageRect = new Rect(x+15, yOffset, 47, 53);
			itemImage = new GImage(img);
			itemImage.SetBounding(itemImageRect);
			// Centres the check icon on the 47 × 53 icon; its x is 15 + 23.5 − half the icon
			// width.
			checkRect = new Rect(itemImageRect.x + itemImageRect.width/2 - checkIcon.width/2, itemImageRect.y + itemImageRect.height/2 - checkIcon.height/2, checkIcon.width, checkIcon.height);
			
			var guiStyle = new GUIStyle(GUIManager.DefaultCaptionStyle);
			guiStyle.alignment = TextAnchor.MiddleLeft;
			missionLabel = new GLabel(name, guiStyle);
			missionLabel.SetBounding(x+80, yOffset, 230, 60);
			
			var normalButton = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
			var normalImage = GUIManager.LoadTextureNew("Buttons/btb_unlock");
			var normalBg = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");
			unlockButton = new MenuButton(normalButton, normalImage, normalBg, null);
			unlockButton.SetBounding(x+315, yOffset, normalButton.width, normalButton.height);
			
			// Calls base.SetBounding directly because this class's own override ignores its
			// argument.
			base.SetBounding(new Rect(x, yOffset, MISSION_ITEM_WIDTH, MISSION_ITEM_HEIGHT));
		}
		
		/// <summary>
		/// The icon, label and check mark are drawn only on Repaint. The unlock button is drawn for
		/// every GUI event, not only Repaint.
		/// </summary>
		protected override void DrawGUI()
		{
			if (Event.current.type == EventType.Repaint)
			{
				itemImage.Draw();
				missionLabel.Draw();
				if (completed)
				{
					GUI.DrawTexture(checkRect, checkIcon);
				}
			}
			
			unlockButton.Draw();
		}
		
		/// <summary>
		/// Moves all parts together. The offsets 15, 80 and 315 match the constructor, and the
		/// check mark follows the icon.
		/// </summary>
		public void SetPositionX(float startX)
		{
			Rect rect = itemImage.GetBounding();
			rect.x = startX + 15;
			itemImage.SetBounding(rect);
			checkRect.x = rect.x + rect.width/2 - checkIcon.width/2;
			
			rect = missionLabel.GetBounding();
			rect.x = startX + 80;
			missionLabel.SetBounding(rect);
			
			rect = unlockButton.GetBounding();
			rect.x = startX + 315;
			unlockButton.SetBounding(rect);
			
			// Writes the bounds field directly because SetBounding ignores calls on this type.
			bounding.x = startX;
		}
		
		/// <summary>
		/// Deliberately empty, so container layout calls cannot move a row; SetPositionX and the
		/// constructor set its bounds.
		/// </summary>
		public override void SetBounding(Rect b)
		{
		}
	}
}

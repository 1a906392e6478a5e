/*
 * Builds a mission screen inside a popup box: a daily-mission section with a live countdown, and a
 * panel of four mission rows plus four hidden copy rows. Rows 0-2 are level missions and row 3 is
 * the dragon mission. Pressing a row's unlock button opens a purchase popup, and TryUnlock spends
 * coins or diamonds, marks the mission done, refreshes the rows and starts CCheckMission. That
 * coroutine grants rewards one popup at a time, and when a set is finished it slides the old rows
 * out through the copies and the refreshed rows in. Boolean flags stop coroutines from stacking,
 * and Exit clears them so running loops end.
 */
using System.Collections;

using UnityEngine;

class MissionScreen : IScreen {
	const int MISSION_ITEM_WIDTH = 396;
	const int MISSION_ITEM_HEIGHT = 66;
	/// <summary>
	/// Row pitch is MISSION_ITEM_HEIGHT plus this gap, 78 units.
	/// </summary>
	const int MISSION_ITEM_GAP = 12;
	const int MISSION_ITEM_STARTX = 0;

	GBox box;
	
	GImageLabel missionLabel;
	GLabel timeLeftLabel;
	GLabel collectedLabel;
	GImageLabel rewardLabel;

	GLabel levelLabel;

	GButton backButton;

	GContainer missionPanel;
	MissionItem[] missionItems;
	MissionItem[] copyMissionItems;
	GImage[] separatorImages;
	
	GameGUI gui;

	public MissionScreen(GameGUI guiScreen) {
		gui = guiScreen;
		
		Texture bgTex = GUIManager.LoadTextureNew("bg_popup_large");
		Rect boundBox = new Rect(5, 5, bgTex.width, bgTex.height);
		box = new GBox(bgTex);
		box.SetBounding(boundBox);
		
		InitDaily();
		InitMissionPanel();

		// Vertical position of the back button in the box's layout.
		float ypos = 730;
		Texture bubbleTex = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");
		Texture baseTex = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
		
		backButton = new MenuButton(baseTex, GUIManager.LoadTextureNew("Buttons/btb_back"),
			bubbleTex, null);
		backButton.SetBounding(20f, ypos, baseTex.width, baseTex.height);
		backButton.OnPressed = OnPressed;
	}
	
	void OnPressed(GButton b) {
		GUIManager guiManager = Singleton<GUIManager>.Instance;
		if (b == backButton) {
			guiManager.BackPressedOnMain();	
		}
	}
	
	//-----------------------------------------------------------
	// DAILY MISSION
	//-----------------------------------------------------------
	
	void InitDaily() {
		// Baseline of the daily section; the lines below it sit 41, 80 and 119 units lower.
		int yteksinfo = 470;

		GLabel teksCaption = new GLabel("Daily Mission: collect ", GUIManager.DefaultCaptionStyle);
		teksCaption.SetBounding(59, yteksinfo+4, 225, 30);
		box.Add(teksCaption);
		missionLabel = new GImageLabel(null, string.Empty, GUIManager.DefaultCaptionStyle);
		missionLabel.SetBounding(292, yteksinfo, 150, 36);
		missionLabel.SetTextOffset(5, 2f);
		box.Add(missionLabel);
		teksCaption = new GLabel("Time Left: ", null);
		teksCaption.SetBounding(59, yteksinfo+41, 384, 30);
		box.Add(teksCaption);		
		// The "Time Left: " caption is kept so CCountTimeLeft can overwrite its text every second.
		timeLeftLabel = teksCaption;

		collectedLabel = new GLabel(string.Empty, null);
		collectedLabel.SetBounding(59, yteksinfo+80, 384, 30);
		box.Add(collectedLabel);

		teksCaption = new GLabel("Reward:", null);
		teksCaption.SetBounding(59, yteksinfo+119, 100, 30);
		box.Add(teksCaption);

		rewardLabel = new GImageLabel(null, string.Empty, null);
		rewardLabel.SetBounding(169, yteksinfo+105, 270, 53);
		rewardLabel.SetTextOffset(2, 12f);
		box.Add(rewardLabel);
	}
	
	//-----------------------------------------------------------
	// MISSION PANEL
	//-----------------------------------------------------------
	
	void InitMissionPanel() {
		missionPanel = new GContainer();
		missionPanel.SetBounding(37, 46, 410, 400);
		box.Add(missionPanel);

		Texture bannerTex = GUIManager.LoadTextureNew("banner_mission");
		GImage banner = new GImage(bannerTex);
		banner.SetBounding(0, 0, bannerTex.width, bannerTex.height);
		missionPanel.Add(banner);

		GUIStyle textStyle = new GUIStyle(GUIManager.DefaultLabelStyle);
		textStyle.normal.textColor = Color.white;
		textStyle.fontSize = 25;
		levelLabel = new GLabel("Lv. 0", textStyle);
		levelLabel.SetBounding(244, 24, 100, 28);
		missionPanel.Add(levelLabel);
		
		// Indices 0-2 are level missions and 3 is the dragon mission, matching the checks in
		// UpdateMission and CCheckMission.
		int n = 4;
		
		// -4 mission items
		missionItems = new MissionItem[n];
		separatorImages = new GImage[n];
		Texture sepTex = GUIManager.LoadTextureNew("garis_batas_popup");

		// Rows start at y 80 and step by 78, giving 80, 158, 236 and 314; each separator sits 66
		// below its row's top.
		int y = 80;
		for (int i = 0; i < n; i++) {
			MissionItem item = new MissionItem(null, string.Empty, y);
			item.OnUnlock = OnUnlockMission;
			missionPanel.Add(item);
			
			GImage separator = new GImage(sepTex);
			separator.SetBounding(0, y+MISSION_ITEM_HEIGHT, 
				sepTex.width, sepTex.height);
			missionPanel.Add(separator);
			
			missionItems[i] = item;
			separatorImages[i] = separator;
			y += (MISSION_ITEM_HEIGHT + MISSION_ITEM_GAP);
		}
		
		// Copies share the live rows' positions but start hidden and get no unlock callback; they
		// stand in for the old rows while those slide out.
		copyMissionItems = new MissionItem[n];
		
		y = 80;
		for (int i = 0; i < n; i++) {
			MissionItem itemCopy = new MissionItem(null, string.Empty, y);
			missionPanel.Add(itemCopy);
			itemCopy.Visible = false;
			copyMissionItems[i] = itemCopy;
			y += (MISSION_ITEM_HEIGHT + MISSION_ITEM_GAP);
		}
	}
	
	public void SetDailyMission(Texture itemTex, int target, 
		int collected, Texture rewardTex, int rewardCount) {
		// For example, target 10 and collected 10 gives "Collected: 10 / 10 (COMPLETED!)";
		// "(CLAIMED!)" is added only when the mission is complete and the reward was claimed.
		missionLabel.Text = "x " + target;
		missionLabel.Image = itemTex;
		string rewardStr = " x " + rewardCount;		
		string collString = "Collected: " + collected + " / " + target;
		if (collected >= target) {
			collString += " (COMPLETED!)";
			if (PersonalManager.Instance.DailyRewardClaimed) {
				rewardStr += " (CLAIMED!)";
			}
		}
		collectedLabel.Text = collString;
		rewardLabel.Text = rewardStr;
		rewardLabel.Image = rewardTex;
		
		// Repeated calls do not stack countdowns, because CCountTimeLeft returns at once while one
		// is already running.
		gui.StartCoroutine(CCountTimeLeft());
	}
	
	bool countTimeLeft = false;
	IEnumerator CCountTimeLeft() {
		if (countTimeLeft) { yield break; }
		countTimeLeft = true;
		
		PersonalManager personalManager = PersonalManager.Instance;
		timeLeftLabel.Text = "Time left: " + GUIManager.FormatTime(personalManager.DailyTimeLeft);
		// Runs until Exit clears countTimeLeft, refreshing the label about once per real-time
		// second.
		while (countTimeLeft) {
			yield return gui.StartCoroutine(WaitFor(1f));
			timeLeftLabel.Text = "Time left: " + GUIManager.FormatTime(personalManager.DailyTimeLeft);
		}
		countTimeLeft = false;
	}
	
	/// <summary>
	/// Counts Time.realtimeSinceStartup instead of scaled time, so the wait still ends when
	/// Time.timeScale is 0.
	/// </summary>
	IEnumerator WaitFor(float dur) {
		float lastTime = Time.realtimeSinceStartup;
		float elapsedTime = 0f;
		while (elapsedTime < dur) {
			yield return null;
			float currTime = Time.realtimeSinceStartup;
			elapsedTime += (currTime - lastTime);
			lastTime = currTime;
		}
	}

	// each mission item
	void UnlockMission(int i, bool unlock) {
		// A completed row shows the check icon and hides its unlock button.
		missionItems[i].completed = unlock;
		missionItems[i].unlockButton.Visible = ! unlock;
	}

	void OnUnlockMission(GButton b) {
		// Maps the pressed button back to its row index by reference.
		for (int i = 0; i < missionItems.Length; i++) {
			if (b == missionItems[i].unlockButton) {
				OnUnlockMission(i);
				return;
			}
		}
	}
	
	int unlockMissionId;
	int unlockCost;
	bool costCoin;
	
	void OnUnlockMission(int idx) {
		GameMission mission = GameManager.GetMission(idx);
		
		// The mission, currency and cost are kept in fields because TryUnlock, TryIAP and
		// OnIAPClosed take no arguments.
		unlockMissionId = idx;
		costCoin = mission.costCoin;
		unlockCost = mission.cost;
		
		Texture tex;
		if (costCoin) {
			tex = GUIManager.LoadTextureNew("simb_coin");
		} else {
			tex = GUIManager.LoadTextureNew("diamond");
		}
		
		PersonalManager pm = PersonalManager.Instance;
		PopupScreen.Instance.SetUnlockMission(Singleton<GUIManager>.Instance.GetShortMissionText(mission), tex,
			unlockCost, pm.GetCoinsCount(), pm.GetDiamondsCount(), TryUnlock, TryIAP);
		gui.ShowPopup(null);
	}

	void OnIAPClosed() {
		// Reopens the unlock popup after the purchase screen closes, so the player can retry with
		// the updated balances.
		OnUnlockMission(unlockMissionId);
	}

	void TryIAP() {
		gui.ClosePopup();
		gui.ShowIAP(OnIAPClosed, false);
	}
	
	void TryUnlock() {
		PersonalManager pm = PersonalManager.Instance;
		
		bool bUnlock;
		if (costCoin) {
			// UseCoins and UseDiamonds return whether the spend succeeded; on failure the player
			// is sent to the purchase screen.
			bUnlock = pm.UseCoins(unlockCost);
		} else {
			bUnlock = pm.UseDiamonds(unlockCost);
		}

		if (bUnlock) {
			gui.ClosePopup();

			GameMission selMission = GameManager.GetMission(unlockMissionId);

			// Unlocking sets the progress count to the mission's full missionCount in both
			// GameManager and PersonalManager.
			GameManager.SetMissionCount(unlockMissionId, selMission.missionCount);
			pm.SetMissionCount(unlockMissionId, selMission.missionCount);
			
			// Only level missions 0-2 carry a completed flag; the dragon mission's state comes
			// from GameManager.CheckDragonMissionCompleted.
			if (unlockMissionId < 3) {
				pm.SetLevelMissionCompleted(unlockMissionId);
			}
			
			UpdateMission();

			// Started after UpdateMission, so the rows already show the new state when reward
			// popups appear.
			gui.StartCoroutine(CCheckMission(unlockMissionId));
		} else {
			// buy IAP
			TryIAP();
		}
	}

	//--------------------------------------------------------------
	
	AudioClip missionCompletedSFX;
	AudioClip nextLevelSFX;
	bool waitPopup = false;
	
	void OnPopupClosed() {
		// Passed to ShowPopup as the close callback; clearing waitPopup releases the coroutine
		// waiting on the current popup.
		if (waitPopup) {
			waitPopup = false;
		}
	}
	
	bool checkingMission = false;
	
	IEnumerator CCheckMission(int missionId) {
		// A second call while a check is running returns at once and does nothing.
		if (checkingMission) yield break;
		
		// Both sounds load together on the first check.
		if (missionCompletedSFX == null) {
			missionCompletedSFX = SoundManager.LoadSFX("Mission Completed");
			nextLevelSFX = SoundManager.LoadSFX("Fanfare");
		}
		
		checkingMission = true;

		PersonalManager pm = PersonalManager.Instance;
 		GUIManager gm = Singleton<GUIManager>.Instance;
		PopupScreen popup = PopupScreen.Instance;
		SoundManager sm = Singleton<SoundManager>.Instance;
		
		// Each completed level mission that is not yet claimed is marked claimed before its reward
		// is given, so no reward is granted twice; the loop waits for each popup to close before
		// moving on.
		if (missionId < 3) {
			// check if all mission completed			
			int nmission = 0;
			for (int i = 0; i < 3; i++) {
				if (pm.IsLevelMissionCompleted(i)) {
					nmission += 1;
					
					// pop it up
					if (! pm.IsLevelMissionClaimed(i)) {
						pm.SetLevelMissionClaimed(i);
						
						// give reward
						GameMission mission = GameManager.GetMission(i);
						GiveReward(mission.rewardType, mission.rewardCount);
						
						// show popup window
						popup.SetMissionCompleted(gm.GetShortMissionText(mission), 
							gm.GetRewardTexture(i), mission.rewardCount);
						gui.ShowPopup(OnPopupClosed);
						sm.PlaySFX(missionCompletedSFX, 0);
						
						waitPopup = true;
						while (waitPopup) yield return null;
					}
				}
			}
			
			// With all three level missions done, the level-up popup shows the multiplier for the
			// next level (level 2 asks for level 3), and the mission level then advances.
			if (nmission == 3) {
				int lv = pm.MissionLevel;
				popup.SetMissionCompleted(lv, Singleton<GameManager>.Instance.GetMultiplierIncrease(lv+1));
				gui.ShowPopup(OnPopupClosed);
				sm.PlaySFX(nextLevelSFX, 0);
				
				GameManager.NextMissionLevel();
				
				waitPopup = true;
				while (waitPopup) yield return null;

				// Not awaited; CUpdateNextLevelMissions waits until checkingMission clears at the
				// end of this coroutine.
				gui.StartCoroutine(CUpdateNextLevelMissions());
			}
		} else {
			// Repeats while the current dragon mission is complete: grant the reward, advance to
			// the next dragon mission, wait for the popup, snapshot the old row and refresh. If
			// the new mission is also complete, the slide is awaited before the next pass.
			bool dragonUnlocked = GameManager.CheckDragonMissionCompleted();
			while (dragonUnlocked) {
				GameMission dragonMission = GameManager.GetMission(3);
				GameEnum.ChallengeItem type = dragonMission.rewardType;
				GiveReward(type, dragonMission.rewardCount);
				popup.SetMissionCompleted(gm.GetShortMissionText(dragonMission), 
					gm.GetRewardTexture(type), gm.GetRewardName(type));
				gui.ShowPopup(OnPopupClosed);
				sm.PlaySFX(missionCompletedSFX, 0);
				GameManager.NextDragonMission();
				
				waitPopup = true;
				while (waitPopup) yield return null;

				ShowCopyDragonMission();
				UpdateMission();
								
				dragonUnlocked = GameManager.CheckDragonMissionCompleted();
				if (dragonUnlocked) {
					yield return gui.StartCoroutine(CUpdateNextDragonMission());
				} else {
					gui.StartCoroutine(CUpdateNextDragonMission());
				}
			}
		}
		
		checkingMission = false;
	}
	
	void GiveReward(GameEnum.ChallengeItem itemType, int count) {
		// Maps reward ranges by offset: MAGNET..BARRIER become PowerUp values counted from MAGNET,
		// so MAGNET gives PowerUp 0, and DRAGON1..DRAGON_OP3 become DragonType values counted from
		// DRAGON1. This needs both enums in matching order. count is not used for dragons or eggs,
		// and other items give nothing.
		int t = (int) itemType;
		if (t >= (int)GameEnum.ChallengeItem.MAGNET && 
		    t <= (int)GameEnum.ChallengeItem.BARRIER) {
			PersonalManager.Instance.AddBoostItem((GameEnum.PowerUp)(t-(int)GameEnum.ChallengeItem.MAGNET), count);
		} else if (t >= (int)GameEnum.ChallengeItem.DRAGON1 && t <= (int)GameEnum.ChallengeItem.DRAGON_OP3) {
			int selId = (int)GameEnum.DragonType.DRAGON1 + (t - (int)GameEnum.ChallengeItem.DRAGON1);
			PersonalManager.Instance.UnlockDragon((GameEnum.DragonType)(selId));
		} else if (itemType == GameEnum.ChallengeItem.DIAMOND) {
			PersonalManager.Instance.AddDiamond(count);
		} else if (itemType == GameEnum.ChallengeItem.DRAGON_EGG) {
			PersonalManager.Instance.AddDragonEgg();
		}
	}
	
	void ShowCopyLevelMissions() {
		for (int i = 0; i < 3; i++) {
			// Copies each old row into its copy and hides the live row, so UpdateMission can
			// refill the live row unseen while the copy slides out.
			MissionItem mi = missionItems[i];
			MissionItem copyMi = copyMissionItems[i];
			copyMi.itemImage.Image = mi.itemImage.Image;
			copyMi.missionLabel.Text = mi.missionLabel.Text;
			copyMi.completed = mi.completed;
			copyMi.unlockButton.Visible = mi.unlockButton.Visible;
			
			mi.Visible = false;
			copyMi.Visible = true;
		}
	}
	
	void ShowCopyDragonMission() {
		MissionItem mi = missionItems[3];
		MissionItem copyMi = copyMissionItems[3];
		copyMi.itemImage.Image = mi.itemImage.Image;
		copyMi.missionLabel.Text = mi.missionLabel.Text;
		copyMi.completed = mi.completed;
		copyMi.unlockButton.Visible = mi.unlockButton.Visible;

		mi.Visible = false;
		copyMi.Visible = true;
	}
	
	bool AnimateNextMissions {
		get {
			// While either transition runs, slides advance by real time; once both flags are
			// false, as after Exit, the slides jump straight to their end.
			return animateNextLevelMissions || animateNextDragonMission;
		}
	}
	
	bool animateNextLevelMissions = false;
	IEnumerator CUpdateNextLevelMissions() {
		while (checkingMission) yield return null;
		
		// Set only after the check coroutine has finished, so the level-up popups are closed
		// before rows move.
		animateNextLevelMissions = true;
		
		ShowCopyLevelMissions();
		UpdateMission();
		
		// Each copy starts leaving, and 0.25 s later its replacement enters; only the last entry
		// is awaited, so the flag stays set until that row lands. The pause is skipped once the
		// flag is cleared.
		for (int i = 0; i < 3; i++) {
			gui.StartCoroutine(CExitToLeft(copyMissionItems[i]));
			
			if (animateNextLevelMissions)
				yield return new WaitForSeconds(0.25f);
			
			if (i == 2) {
				yield return gui.StartCoroutine(CEnterFromRight(missionItems[i]));
			} else {
				gui.StartCoroutine(CEnterFromRight(missionItems[i]));
			}
		}
		
		animateNextLevelMissions = false;
	}
	
	bool animateNextDragonMission = false;
	IEnumerator CUpdateNextDragonMission() {
		animateNextDragonMission = true;
		
		gui.StartCoroutine(CExitToLeft(copyMissionItems[3]));
		yield return new WaitForSeconds(0.25f);
		yield return gui.StartCoroutine(CEnterFromRight(missionItems[3]));
		
		animateNextDragonMission = false;
	}
	
	IEnumerator CEnterFromRight(MissionItem item) {
		// Starts at the panel's right edge in panel coordinates and reaches x 0 in 0.4 s; mod is
		// 2.5, so with width 410 the row is at 205 after 0.2 s.
		float startX = missionPanel.GetBounding().width;
		item.SetPositionX(startX);
		item.Visible = true;
		
		float target = MISSION_ITEM_STARTX;
		
		float elapsedTime = 0f;
		float dur = 0.4f;
		float mod = 1f/dur;
		float lastTime = Time.realtimeSinceStartup;
		while (elapsedTime < dur) {
			yield return null;
			
			if (AnimateNextMissions) {
				float currTime = Time.realtimeSinceStartup;
				elapsedTime += (currTime-lastTime);
				lastTime = currTime;
			} else {
				elapsedTime = dur;
			}
			
			// Mathf.Lerp clamps t to 0..1, so the last frame's overshoot lands exactly on the
			// target.
			item.SetPositionX(Mathf.Lerp(startX, target, elapsedTime*mod));
		}
	}

	IEnumerator CExitToLeft(MissionItem item) {
		Rect itemRect = item.GetBounding();
		float startX = itemRect.x;
		// For example, panel x 37 minus row width 396 gives -359, fully off the left side;
		// afterwards the row is hidden and reset to x 0.
		float target = missionPanel.GetBounding().x - itemRect.width;
		
		float elapsedTime = 0f;
		float dur = 0.25f;
		float mod = 1f/dur;
		float lastTime = Time.realtimeSinceStartup;
		while (elapsedTime < dur) {
			yield return null;
			
			if (AnimateNextMissions) {
				float currTime = Time.realtimeSinceStartup;
				elapsedTime += (currTime-lastTime);
				lastTime = currTime;
			} else {
				elapsedTime = dur;
			}
			
			item.SetPositionX(Mathf.Lerp(startX, target, elapsedTime*mod));
		}
		item.Visible = false;
		item.SetPositionX(0f);
	}
	
	//--------------------------------------------------------------
	
	void UpdateMission() {
		PersonalManager pm = PersonalManager.Instance;
		GUIManager gm = Singleton<GUIManager>.Instance;
		
		for (int i = 0; i < missionItems.Length; i++) {
			MissionItem item = missionItems[i];
			
			// A row with no reward texture counts as completed, which hides its unlock button.
			Texture rewardTex = gm.GetRewardTexture(i);
			item.itemImage.Image = rewardTex;
			item.missionLabel.Text = gm.GetMissionText(i,
				pm.GetMissionCount(i));
			
			if (i < 3) {
				if (pm.IsLevelMissionCompleted(i) || rewardTex == null) {
					UnlockMission(i, true);
				} else {
					UnlockMission(i, false);
				}
			} else {
				if (GameManager.CheckDragonMissionCompleted() || rewardTex == null) {
					UnlockMission(i, true);
				} else {
					UnlockMission(i, false);
				}
			}
		}
		
		levelLabel.Text = pm.MissionLevelText;
	}

	//--------------------------------------------------------------

	public void Enter() {
		UpdateMission();

		// Cleared here so a check cut short by Exit does not block later checks.
		checkingMission = false;
	}

	public void Draw() {
		box.Draw();
		backButton.Draw();
	}

	public void Exit() {
		// Running coroutines read these flags: the countdown loop ends and slides jump to their
		// end. A CCheckMission already waiting on a popup keeps waiting for that popup's close
		// callback.
		if (countTimeLeft) countTimeLeft = false;
		if (checkingMission) checkingMission = false;
		if (animateNextLevelMissions) animateNextLevelMissions = false;
		if (animateNextDragonMission) animateNextDragonMission = false;
	}

	public bool OnBackPressed() {
		return false;
	}

	//--------------------------------------------------------------
	
	class MissionItem : GComponent {
		/// <summary>
		/// The row draws its image, label and button itself; the Parent setter passes the container
		/// on to all three so their positions resolve against it.
		/// </summary>
		public readonly GImage itemImage;
		public readonly GLabel missionLabel;
		public readonly GButton unlockButton;
		
		public bool completed = false;
		
		Rect checkRect;
		static Texture checkIcon = GUIManager.LoadTextureNew("mission_completed");
		
		public MissionItem(Texture img, string name, int ypos) {
			const int x = MISSION_ITEM_STARTX;
			
			Rect imgRect = new Rect(x+15, ypos, 47, 53);
			itemImage = new GImage(img);
			itemImage.SetBounding(imgRect);
			
			// Centres the check icon over the item image.
			checkRect = new Rect(imgRect.x + imgRect.width/2 - checkIcon.width/2, 
					imgRect.y + imgRect.height/2 - checkIcon.height/2,
					checkIcon.width, checkIcon.height);
			
			GUIStyle textStyle = new GUIStyle(GUIManager.DefaultCaptionStyle);
			textStyle.alignment = TextAnchor.MiddleLeft;
			missionLabel = new GLabel(name, textStyle);
			missionLabel.SetBounding(x+80, ypos, 230, 60);
			
			Texture baseTex = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
			Texture bubbleTex = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");
			unlockButton = new MenuButton(baseTex, 
				GUIManager.LoadTextureNew("Buttons/btb_unlock"), bubbleTex, null);
			unlockButton.SetBounding(x+315, ypos, baseTex.width, baseTex.height);
			
			// Calls the base version because this class's SetBounding ignores calls; after this,
			// only SetPositionX moves the row.
			base.SetBounding(new Rect(x, ypos, MISSION_ITEM_WIDTH, MISSION_ITEM_HEIGHT));
		}
		
		public override GContainer Parent {
			get { return parent; }
			set {
				parent = value;
				itemImage.Parent = parent;
				missionLabel.Parent = parent;
				unlockButton.Parent = parent;
			}
		}
		
		public string Text {
			set {
				missionLabel.Text = value;
			}
		}
		
		public System.Action<GButton> OnUnlock {
			set {
				unlockButton.OnPressed = value;
			}
		}
		
		protected override void DrawGUI() {
			// The image, label and check are drawn only on repaint, while the button is drawn on
			// every event so it can take clicks.
			if (Event.current.type == EventType.Repaint) {
				itemImage.Draw();
				missionLabel.Draw();
				if (completed) {
					GUI.DrawTexture(checkRect, checkIcon);
				}
			}
			unlockButton.Draw();
		}
		
		public void SetPositionX(float startX) {
			Rect itemRect = itemImage.GetBounding();
			// The offsets 15, 80 and 315 match the constructor, so the whole row moves as one
			// piece.
			itemRect.x = startX + 15;
			itemImage.SetBounding(itemRect);
			checkRect.x = itemRect.x + itemRect.width/2 - checkIcon.width/2;
			
			Rect labRect = missionLabel.GetBounding();
			labRect.x = startX + 80;
			missionLabel.SetBounding(labRect);
			
			labRect = unlockButton.GetBounding();
			labRect.x = startX + 315;
			unlockButton.SetBounding(labRect);
			
			bounding.x = startX;
		}
		
		/// <summary>
		/// Outside callers cannot resize or move the row; position changes go through SetPositionX.
		/// </summary>
		public override void SetBounding(Rect b) {
			// do not change
		}
	}
}

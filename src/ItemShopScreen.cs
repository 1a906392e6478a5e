/*
 * Builds a popup with two switchable scroll lists: one sells consumable power-up items for coins,
 * the other buys power-up level upgrades for coins or diamonds. Init lays out every widget once.
 * Enter refreshes labels and subscribes to touch events, and Exit removes those subscriptions.
 * Show picks which panel and which screen-pixel touch rectangle the drag handlers act on.
 * Purchases go through PersonalManager and open the IAP screen when funds are short. A released
 * drag is continued by a coroutine that slows the scroll each frame.
 */
using System;
using UnityEngine;

class ItemShopScreen : IScreen {
	/// <summary>
	/// Indexed by the int value of GameEnum.PowerUp. The code casts 0..3 to MAGNET, COIN_X2,
	/// DOUBLE_JUMP and BARRIER in that order, so these arrays, the icon and name arrays in Init and
	/// the enum must keep the same order.
	/// </summary>
	static int[] itemPrices = new int[]{300,200,750,1000};
	/// <summary>
	/// One row per power-up and one column per target level. Column 0 is never charged, because
	/// only a next level above 0 is buyable. For MAGNET and COIN_X2 the level 5 entry is charged in
	/// diamonds, as IsUpgradeUsingCoin decides; every other entry is charged in coins.
	/// </summary>
	static int[][] upgradePrices = new int[][]{
		new int[]{0,100,300,700,1500,3},		//magnet
		new int[]{0,50,200,500,1000,2},		//coin x2
		new int[]{0,150,400,900,1700,3000},		//double jump
		new int[]{0,200,500,1100,2200,3500}		//barrier
	};

	private const float DECELERATION = -200.0f;
	private const int SHOP_ITEM_WIDTH = 396;
	private const int SHOP_ITEM_HEIGHT = 165;
	private const int SHOP_ITEM_GAP = 20;
	private const int UPGRADE_MAX_HEIGHT = 165;
	private const int UPGRADE_BAR_GAP = 5;

	private GBox box;
	private GImageLabel coinLabel;
	private GImageLabel diamondLabel;
	private MenuButton buyCoinButton;
	private MenuButton buyDiamondButton;
	private GButton backButton;
	private GButton shopButton;
	private GButton upgradeButton;

	/// <summary>
	/// The panel and screen-pixel rectangle that the touch handlers currently target; Show points
	/// them at either the item pair or the upgrade pair.
	/// </summary>
	private GScrollPanel scrollPanel;
	private Rect scrollRect;

	private GScrollPanel itemPanel;
	private ShopItem[] shopItems;
	private Rect shopScrollRect;

	private GScrollPanel upgradePanel;
	private UpgradeItem[] upgradeItems;
	private Rect upgradeScrollRect;

	private PersonalManager personalManager;

	private GameGUI gui;
	private bool showShop;

	/// <summary>
	/// Drag state set in OnTouchBegan. lastPosY follows the finger in flipped screen pixels, and
	/// focusOnScroll records whether the touch started inside scrollRect.
	/// </summary>
	private float startTouchTime;
	private float startPosY;
	private float lastPosY;
	private bool focusOnScroll;

	/// <summary>
	/// Fling state shared with CScrollY. scrolling is true while a fling coroutine runs, and a new
	/// fling only overwrites scrollY and scrollSpeed for that running loop.
	/// </summary>
	private bool scrolling;
	private float scrollY;
	private float scrollSpeed;

	/// <summary>
	/// One row of the consumables list, placed at a fixed startY inside the item panel; its price
	/// text is set once at construction.
	/// </summary>
	private class ShopItem : GComponent {
		private static Texture coinIcon = GUIManager.LoadTextureNew("simb_coin");
		public readonly string itemName;
		private GImage itemImage;
		private GLabel nameLabel;
		private GLabel descLabel;
		private GImageLabel priceLabel;
		public readonly GButton buyButton;

		public ShopItem(Texture img, string name, string desc, int price, int startY) {
			itemName = name;
			int START_X = 8;
			itemImage = new GImage(img);
			itemImage.SetBounding(START_X+5,startY+5,47,53);
			nameLabel = new GLabel(itemName, GUIManager.DefaultCaptionStyle);
			nameLabel.SetBounding(START_X+70, startY, 300,30);
			descLabel = new GLabel(desc, null);
			descLabel.SetBounding(START_X+70, startY+30, 300,60);
			priceLabel = new GImageLabel(coinIcon, price.ToString(), GUIManager.DefaultCaptionStyle);
			priceLabel.SetBounding(START_X, startY+105, 200,36);
			priceLabel.SetTextOffset(0,2);

			Texture baseTexture = GUIManager.LoadTextureNew("Buttons/base_button_bulat"); 
			Texture overlayTexture = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat"); 
			buyButton = new MenuButton(baseTexture, GUIManager.LoadTextureNew("Buttons/btb_buy"), overlayTexture);
			buyButton.SetBounding(START_X+315, startY+95, baseTexture.width, baseTexture.height);

			// Bounds are set through the base class here because this type's own SetBounding
			// override ignores every call, so the row keeps the layout computed above.
			base.SetBounding(new Rect(START_X, startY, SHOP_ITEM_WIDTH, SHOP_ITEM_HEIGHT));
		}

		/// <summary>
		/// Shows the level one-based: level 2 with 3 owned gives "&lt;name&gt; Lv. 3 (x3)". The
		/// count suffix is left out when none are owned.
		/// </summary>
		public void SetItem(int level, int inventoryCount) {
			string name = itemName;
			name += " Lv. " + (level+1);
			if (inventoryCount > 0) {
				name += " (x" + inventoryCount + ")";
			}
			nameLabel.Text = name;
		}

		public Action<GButton> OnBuy {
			set {buyButton.OnPressed = value;}
		}

		/// <summary>
		/// Images and labels are painted only on Repaint events, while the button is drawn for
		/// every event so it can also receive its click.
		/// </summary>
		protected override void DrawGUI() {
			if (Event.current.type == EventType.Repaint) {
				itemImage.Draw();
				nameLabel.Draw();
				descLabel.Draw();
				priceLabel.Draw();
			}

			buyButton.Draw();
		}

		public override void SetBounding (Rect b)
		{
			//do nothing
		}
	}

	/// <summary>
	/// One row of the upgrade list. When constructed with a price of 0 or less, no price label or
	/// buy button is created and both stay null, so the row can never offer a purchase later.
	/// </summary>
	private class UpgradeItem : GComponent {
		private const int START_X = 8;
		private const int BAR_START_X = 22;
		private const float BAR_XGAP = 60;
		private int nextLevel;
		private int barStartY;
		private static Texture coinIcon = GUIManager.LoadTextureNew("simb_coin");
		private static Texture diamondIcon = GUIManager.LoadTextureNew("diamond");
		private static Texture barTex = GUIManager.LoadTextureNew("isiBarUpgradeItem");
		private static Texture barPanelTex = GUIManager.LoadTextureNew("barUpgradeItem");
		public readonly string itemName;
		private readonly string upgradeFormat;
		private readonly string maxFormat;
		private GImage itemImage;
		private GLabel nameLabel;
		private GLabel descLabel;
		private GImageLabel priceLabel;
		public readonly GButton buyButton;
		private GImage barPanelImage;
		private GImageTint lastBarImage;

		public UpgradeItem(Texture img, string name, string upgradeFormat, string maxFormat, int price, int startY) {
			itemName = name;
			this.upgradeFormat = upgradeFormat;
			this.maxFormat = maxFormat;
			itemImage = new GImage(img);
			itemImage.SetBounding(START_X+5,startY+5,47,53);
			nameLabel = new GLabel(itemName, GUIManager.DefaultCaptionStyle);
			nameLabel.SetBounding(START_X+70, startY, 300,30);
			descLabel = new GLabel(string.Empty, null);
			descLabel.SetBounding(START_X+70, startY+30, 300,30);
			barPanelImage = new GImage(barPanelTex);
			barPanelImage.SetBounding(START_X, startY+67, barPanelTex.width, barPanelTex.height);
			barStartY = startY+67+8;

			if (price > 0) {
				priceLabel = new GImageLabel(coinIcon, GUIManager.FormatNumber(price), GUIManager.DefaultCaptionStyle);
				priceLabel.SetBounding(START_X, startY+105, 200,36);
				priceLabel.SetTextOffset(0,2);
	
				Texture baseTexture = GUIManager.LoadTextureNew("Buttons/base_button_bulat"); 
				Texture overlayTexture = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat"); 
				buyButton = new MenuButton(baseTexture, GUIManager.LoadTextureNew("Buttons/btb_buy"), overlayTexture);
				buyButton.SetBounding(START_X+315, startY+95, baseTexture.width, baseTexture.height);
				base.SetBounding(new Rect(START_X, startY, SHOP_ITEM_WIDTH, SHOP_ITEM_HEIGHT));
			} else {
				base.SetBounding(new Rect(START_X, startY, SHOP_ITEM_WIDTH, SHOP_ITEM_HEIGHT));
			}
		}

		/// <summary>
		/// A value above 0 is the level that can be bought next and is shown one-based. A value of
		/// 0 or below means the item is maxed and reads "Lv. Max".
		/// </summary>
		public int NextUpgradeLevel {
			set {
				nextLevel = value;
				string name = itemName;
				if (nextLevel > 0) {
					name += " Lv. " + (nextLevel+1);
				} else {
					name += " Lv. Max";
				}
				nameLabel.Text = name;
			}
			get {
				return nextLevel;
			}
		}

		public string DescText {
			get {return descLabel.Text;}
		}

		/// <summary>
		/// Max-level text: fills maxFormat with the current value and hides the price and buy
		/// button if they exist.
		/// </summary>
		public void SetUpgradeDesc(int value) {
			descLabel.Text = string.Format(maxFormat, value);
			if (priceLabel != null && priceLabel.Visible) {
				priceLabel.Visible = false;
				buyButton.Visible = false;
			}
		}

		/// <summary>
		/// Upgrade text: fills upgradeFormat with the current and next values, switches the price
		/// icon between coin and diamond, and re-shows the price and button if they were hidden.
		/// </summary>
		public void SetUpgradeDesc(int from, int to, int price, bool usingCoin) {
			descLabel.Text = string.Format(upgradeFormat, from, to);
			if (priceLabel != null) {
				priceLabel.Image = (usingCoin) ? coinIcon : diamondIcon;
				priceLabel.Text = GUIManager.FormatNumber(price);
				if (!priceLabel.Visible) {
					priceLabel.Visible = true;
					buyButton.Visible = true;
				}
			}
		}

		public Action<GButton> OnBuy {
			set {buyButton.OnPressed = value;}
		}

		protected override void DrawGUI() {
			if (Event.current.type == EventType.Repaint) {
				itemImage.Draw();
				nameLabel.Draw();
				descLabel.Draw();
				barPanelImage.Draw();

				// Bars are laid out left to right, 60 pixels apart. With nextLevel 3, solid bars
				// go at x 22, 82 and 142 and a blinking bar at 202. A maxed item draws 6 solid
				// bars and no blinking one.
				Rect barRect = new Rect(BAR_START_X, barStartY, barTex.width, barTex.height);
				bool showBarPanel = (nextLevel > 0);
				int maxBar = (showBarPanel) ? nextLevel : 6;
				for (int i=0; i<maxBar; i++) {
					GUI.DrawTexture(barRect, barTex);
					barRect.x += BAR_XGAP;
				}
				if (showBarPanel) {
					// GUI.color is saved and restored so that the ping-pong alpha, which cycles
					// from 0 to 1 and back every 2 seconds, only affects the next-level bar.
					Color oldC = GUI.color;
					Color c = Color.white;
					c.a = Mathf.PingPong(Time.time, 1);
					GUI.color = c;
					GUI.DrawTexture(barRect, barTex);
					GUI.color = oldC;
				}

				if (priceLabel != null) {
					priceLabel.Draw();
				}
			}
			if (buyButton != null) {
				buyButton.Draw();
			}
		}

		public override void SetBounding (Rect b)
		{
			//ignore
		}
	}		

	public ItemShopScreen(GameGUI guiScreen) {
		gui = guiScreen;
		personalManager = PersonalManager.Instance;
		Init();
	}

	private void Init() {
		Texture texture = GUIManager.LoadTextureNew("bg_popup_large");
		Rect bounding = new Rect(5,5,texture.width,texture.height);
		box = new GBox(texture);
		box.SetBounding(bounding);

		texture = GUIManager.LoadTextureNew("label_angka");
		Rect coinRect = new Rect(85,40,texture.width,texture.height);
		GBox labelBox = new GBox(texture);
		labelBox.SetBounding(coinRect);
		box.Add(labelBox);
		// Both counters start as "0" and are filled by UpdateCoinDiamondLabel on Enter, after each
		// purchase and when the IAP screen closes.
		coinLabel = new GImageLabel(GUIManager.LoadTextureNew("simb_coin"), "0", GUIManager.DefaultLabelStyle2);
		coinLabel.SetBounding(6,9,114,30);
		coinLabel.SetTextOffset(-1,0);
		labelBox.Add(coinLabel);

		Rect diaRect = new Rect(265,40,texture.width,texture.height);
		labelBox = new GBox(texture);
		labelBox.SetBounding(diaRect);
		box.Add(labelBox);
		diamondLabel = new GImageLabel(GUIManager.LoadTextureNew("diamond"), "0", GUIManager.DefaultLabelStyle2);
		diamondLabel.SetBounding(6,9,114,30);
		diamondLabel.SetTextOffset(-1,0);
		labelBox.Add(diamondLabel);

		Texture baseTexture = GUIManager.LoadTextureNew("Buttons/base_button_bulat"); 
		Texture overlayTexture = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat"); 
		buyCoinButton = new MenuButton(baseTexture,
			GUIManager.LoadTextureNew("Buttons/btb_plus"), overlayTexture);
		// Square button as tall as the counter box, placed so it overhangs the box's right edge by
		// 15 pixels.
		buyCoinButton.SetBounding(15 + coinRect.x+coinRect.width-coinRect.height,
			40, coinRect.height, coinRect.height);
		buyCoinButton.OnPressed = OnPressed;
		box.Add(buyCoinButton);

		buyDiamondButton = new MenuButton(baseTexture, GUIManager.LoadTextureNew("Buttons/btb_plus"), overlayTexture);
		buyDiamondButton.SetBounding(15 + diaRect.x+diaRect.width-diaRect.height,
			40, diaRect.height, diaRect.height);
		buyDiamondButton.OnPressed = OnPressed;
		box.Add(buyDiamondButton);

		string[] icon = new string[]{"magnet","coinx2","icon_double_jump","icon_shield"};
		string[] name = new string[]{GUIManager.GetString(GameEnum.PowerUp.MAGNET),
			GUIManager.GetString(GameEnum.PowerUp.COIN_X2),
			GUIManager.GetString(GameEnum.PowerUp.DOUBLE_JUMP),
			GUIManager.GetString(GameEnum.PowerUp.BARRIER)};
		string[] desc = new string[]{GUIManager.GetDescString(GameEnum.PowerUp.MAGNET),
			GUIManager.GetDescString(GameEnum.PowerUp.COIN_X2),
			GUIManager.GetDescString(GameEnum.PowerUp.DOUBLE_JUMP),
			GUIManager.GetDescString(GameEnum.PowerUp.BARRIER)};

		shopItems = new ShopItem[icon.Length];
		// Content height is rows times row-plus-gap minus the trailing gap: 4 * (165 + 20) - 20 =
		// 720, scrolled inside a view 577 pixels high.
		itemPanel = new GScrollPanel(new Vector2(SHOP_ITEM_WIDTH, shopItems.Length*(SHOP_ITEM_HEIGHT+SHOP_ITEM_GAP) - SHOP_ITEM_GAP));
		itemPanel.SetBounding(37, 95, SHOP_ITEM_WIDTH,577);
		box.Add(itemPanel);
		Texture lineTexture = GUIManager.LoadTextureNew("garis_batas_popup");
		int startY = 0;
		for (int i=0;i<shopItems.Length;i++) {
			ShopItem item = new ShopItem(GUIManager.LoadTextureNew(icon[i]), name[i], desc[i], itemPrices[i], startY);
			GameEnum.PowerUp p = (GameEnum.PowerUp)i;
			item.SetItem(personalManager.GetUpgradeLevel(p), personalManager.GetBoostItemCount(p));
			item.OnBuy = OnBuy;
			itemPanel.Add(item);
			if (i < shopItems.Length-1) {
				GImage line = new GImage(lineTexture);
				line.SetBounding(0,startY+SHOP_ITEM_HEIGHT,lineTexture.width,lineTexture.height);
				itemPanel.Add(line);
			}
			shopItems[i] = item;
			startY += SHOP_ITEM_HEIGHT + SHOP_ITEM_GAP;
		}

		string[] formatUpgrade = new string[] {"Duration: {0}s --> {1}s",
			"Duration: {0}s --> {1}s",
			"Jump Power: {0}x --> {1}x",
			"Shield Power: {0}x --> {1}x"};
		string[] descMax = new string[]{"Duration: {0}s",
			"Duration: {0}s",
			"Jump Power: {0}x",
			"Shield Power: {0}x"};
		// Next levels are read once here, so the panel-height pass and the row-building pass below
		// see the same values.
		int[] nextLevel = new int[4];
		int panelHeight = 0;
		GameEnum.PowerUp p2 = GameEnum.PowerUp.MAGNET;
		for (int i=0; i<4; i++) {
			int n = personalManager.GetNextUpgradeLevel(p2);
			nextLevel[i] = n;
			if (n > 0) {
				panelHeight += UPGRADE_MAX_HEIGHT;
			} else {
				panelHeight += UPGRADE_MAX_HEIGHT;
			}
			panelHeight += SHOP_ITEM_GAP;

			p2++;
		}
		panelHeight -= SHOP_ITEM_GAP;

		upgradeItems = new UpgradeItem[icon.Length];
		upgradePanel = new GScrollPanel(new Vector2(SHOP_ITEM_WIDTH, panelHeight));
		upgradePanel.SetBounding(37, 95, SHOP_ITEM_WIDTH,577);
		box.Add(upgradePanel);
		p2 = GameEnum.PowerUp.MAGNET;
		startY = 0;
		for (int i=0;i<upgradeItems.Length;i++) {
			int nxLevel = nextLevel[i];
			bool buyable = nxLevel>0;
			// Non-buyable rows get price -1, which makes UpgradeItem skip its price label and buy
			// button; only buyable rows are wired to OnUpgrade.
			int price = (buyable) ? upgradePrices[i][nxLevel] : -1;
			UpgradeItem item = new UpgradeItem(GUIManager.LoadTextureNew(icon[i]), name[i], formatUpgrade[i], descMax[i],
				price, startY);
			item.NextUpgradeLevel = nxLevel;
			int ups = personalManager.GetUpgradeValue(p2);
			if (buyable) {
				int next = personalManager.GetNextUpgradeValue(p2);
				item.SetUpgradeDesc(ups, next, upgradePrices[i][nxLevel], IsUpgradeUsingCoin(p2,nxLevel));
				item.OnBuy = OnUpgrade;
			} else {
				item.SetUpgradeDesc(ups);
			}
			upgradePanel.Add(item);
			if (i < upgradeItems.Length-1) {
				GImage line = new GImage(lineTexture);
				line.SetBounding(0,startY+UPGRADE_MAX_HEIGHT,lineTexture.width,lineTexture.height);
				upgradePanel.Add(line);
			}
			upgradeItems[i] = item;
			startY += ((buyable) ? UPGRADE_MAX_HEIGHT : UPGRADE_MAX_HEIGHT) + SHOP_ITEM_GAP;

			p2++;
		}

		// Converts each panel's bounds into screen pixels for touch hit-testing: add the popup
		// origin and the GUI offset, then scale. With bounds (37,95,396,577), the popup at (5,5),
		// a zero offset and scale 2, the result is (84,200,792,1154).
		float uiScale = GameGUI.UIScale;
		Vector3 offset = GameGUI.PosOffset;
		shopScrollRect = itemPanel.GetBounding();
		shopScrollRect.x += bounding.x + offset.x;
		shopScrollRect.y += bounding.y + offset.y;
		shopScrollRect.x *= uiScale;
		shopScrollRect.y *= uiScale;
		shopScrollRect.width *= uiScale;
		shopScrollRect.height *= uiScale;

		upgradeScrollRect = upgradePanel.GetBounding();
		upgradeScrollRect.x += bounding.x + offset.x;
		upgradeScrollRect.y += bounding.y + offset.y;
		upgradeScrollRect.x *= uiScale;
		upgradeScrollRect.y *= uiScale;
		upgradeScrollRect.width *= uiScale;
		upgradeScrollRect.height *= uiScale;

		float ypos = 460+270;
		Texture longBaseTexture = GUIManager.LoadTextureNew("Buttons/base_button_panjang"); 
		Texture longOverlayTexture = GUIManager.LoadTextureNew("Buttons/gelembung_air_panjang");

		// The shop and upgrade buttons share this one spot; Show makes only one of them visible,
		// and Draw paints only that one.
		float rightXpos = 460 - longBaseTexture.width;
		shopButton = new MenuButton(longBaseTexture, GUIManager.LoadTextureNew("Buttons/btx_shop"), longOverlayTexture);
		shopButton.SetBounding(rightXpos,ypos,longBaseTexture.width,longBaseTexture.height);
		shopButton.OnPressed = OnPressed;

		upgradeButton = new MenuButton(longBaseTexture, GUIManager.LoadTextureNew("Buttons/btx_upgrade"), longOverlayTexture);
		upgradeButton.SetBounding(rightXpos,ypos,longBaseTexture.width,longBaseTexture.height);
		upgradeButton.OnPressed = OnPressed;

		backButton = new MenuButton(baseTexture, GUIManager.LoadTextureNew("Buttons/btb_back"), overlayTexture);
		backButton.SetBounding(20,ypos,baseTexture.width,baseTexture.height);
		backButton.OnPressed = OnPressed;

		Show(true);
	}

	/// <summary>
	/// Switches lists: toggles panel and tab-button visibility, retargets the touch handlers and
	/// scrolls the newly chosen panel back to the top.
	/// </summary>
	private void Show(bool shop) {
		showShop = shop;

		itemPanel.Visible = showShop;
		upgradePanel.Visible = !showShop;

		shopButton.Visible = !showShop;
		upgradeButton.Visible = showShop;

		if (showShop) {
			scrollPanel = itemPanel;
			scrollRect = shopScrollRect;
		} else {
			scrollPanel = upgradePanel;
			scrollRect = upgradeScrollRect;
		}
		scrollPanel.SetScrollY(0);
	}

	/// <summary>
	/// Shared handler for the top-bar and tab buttons. Any button not matched here, which among the
	/// wired ones is backButton, returns to the main screen.
	/// </summary>
	private void OnPressed(GButton b) {
		if (b == buyCoinButton || b == buyDiamondButton) {
			gui.ShowIAP(OnIAPClosed, false);
		} else if (b == shopButton) {
			Show(true);
		} else if (b == upgradeButton) {
			Show(false);
		} else {
			GUIManager.Instance.BackPressedOnMain();
		}
	}

	private void UpdateCoinDiamondLabel() {
		coinLabel.Text = GUIManager.FormatNumber2(personalManager.GetCoinsCount());
		diamondLabel.Text = GUIManager.FormatNumber2(personalManager.GetDiamondsCount());
	}
	#region IScreen implementation
	/// <summary>
	/// Refreshes every shop row from PersonalManager's current counts and levels, then resets to
	/// the shop list. Exit must remove the touch subscriptions added here, or a later Enter would
	/// deliver each touch twice.
	/// </summary>
	public void Enter ()
	{
		for (int i=0;i<shopItems.Length;i++) {
			ShopItem item = shopItems[i];
			GameEnum.PowerUp p = (GameEnum.PowerUp)i;
			item.SetItem(personalManager.GetUpgradeLevel(p), personalManager.GetBoostItemCount(p));
		}
		UpdateCoinDiamondLabel();
		Show(true);

		TouchManager.OnTouchBegan += OnTouchBegan;
		TouchManager.OnTouchMoved += OnTouchMoved;
		TouchManager.OnTouchEnded += OnTouchEnded;
	}

	/// <summary>
	/// Only the tab button for the hidden list is drawn here; the panels are drawn as children of
	/// box.
	/// </summary>
	public void Draw ()
	{
		box.Draw();
		backButton.Draw();

		if (showShop) {
			upgradeButton.Draw();
		} else {
			shopButton.Draw();
		}
	}

	public void Exit ()
	{
		TouchManager.OnTouchBegan -= OnTouchBegan;
		TouchManager.OnTouchMoved -= OnTouchMoved;
		TouchManager.OnTouchEnded -= OnTouchEnded;
	}

	public bool OnBackPressed ()
	{
		return false;
	}
	#endregion

	private void OnBuy(GButton b) {
		for (int i=0;i<shopItems.Length;i++) {
			if (b == shopItems[i].buyButton) {
				OnBuy(i);
				return;
			}
		}
	}

	/// <summary>
	/// On a successful coin charge, a boost item is added and the row and counters refresh;
	/// otherwise the IAP screen opens.
	/// </summary>
	private void OnBuy(int idx) {
		int price = itemPrices[idx];
		if (personalManager.UseCoins(price)) {
			GameEnum.PowerUp p = (GameEnum.PowerUp) idx;
			personalManager.AddBoostItem(p);
			ShopItem item = shopItems[idx];
			item.SetItem(personalManager.GetUpgradeLevel(p), personalManager.GetBoostItemCount(p));
			UpdateCoinDiamondLabel();
		} else {
			gui.ShowIAP(OnIAPClosed, true);
		}
	}

	private void OnUpgrade(GButton b) {
		for (int i=0;i<upgradeItems.Length;i++) {
			if (b == upgradeItems[i].buyButton) {
				OnUpgrade(i);
				return;
			}
		}
	}

	/// <summary>
	/// Reads the level being bought from the row, charges coins or diamonds per IsUpgradeUsingCoin,
	/// then refreshes the row from PersonalManager's new state. The description is captured before
	/// the row changes, so the popup shows the from/to text of the upgrade just bought.
	/// </summary>
	private void OnUpgrade(int idx) {
		UpgradeItem item = upgradeItems[idx];
		int nextLevel = item.NextUpgradeLevel;
		int price = upgradePrices[idx][nextLevel];
		GameEnum.PowerUp p = (GameEnum.PowerUp)idx;
		bool bought = (IsUpgradeUsingCoin(p,nextLevel))
			? personalManager.UseCoins(price)
			: personalManager.UseDiamonds(price);
		if (bought) {
			string oldDesc = item.DescText;
			personalManager.UpgradePowerUp(p);
			int newNextLevel = personalManager.GetNextUpgradeLevel(p);
			item.NextUpgradeLevel = newNextLevel;
			int value = personalManager.GetUpgradeValue(p);
			if (newNextLevel > 0) {
				int nxval = personalManager.GetNextUpgradeValue(p);
				item.SetUpgradeDesc(value, nxval, upgradePrices[idx][newNextLevel], IsUpgradeUsingCoin(p,newNextLevel));
			} else {
				item.SetUpgradeDesc(value);
			}
			// The shop row gets the level that was just paid for, not a fresh read from
			// PersonalManager.
			shopItems[idx].SetItem(nextLevel, personalManager.GetBoostItemCount(p));
			UpdateCoinDiamondLabel();
			// Touch input stays off while the message is shown and returns half a second after the
			// message closes, through OnPopupClosed and CDelayTouch.
			TouchManager.Instance.enabled = false;
			gui.ShowMessage(item.itemName + " UPGRADED!\n\n" + oldDesc, OnPopupClosed);
		} else {
			gui.ShowIAP(OnIAPClosed, true);
		}
	}
	/// <summary>
	/// Only level 5 of MAGNET or COIN_X2 is paid in diamonds; every other level and power-up is
	/// paid in coins.
	/// </summary>
	private bool IsUpgradeUsingCoin(GameEnum.PowerUp p, int lv) {
		return !(lv==5 && (p==GameEnum.PowerUp.MAGNET || p==GameEnum.PowerUp.COIN_X2));
	}

	private void OnIAPClosed() {
		UpdateCoinDiamondLabel();
	}

	private void OnPopupClosed() {
		gui.StartCoroutine(CDelayTouch());
	}

	private System.Collections.IEnumerator CDelayTouch() {
		yield return new WaitForSeconds(0.5f);
		TouchManager.Instance.enabled = true;
	}

	/// <summary>
	/// Flips y to match the top-left origin of scrollRect. A new touch inside the panel stops a
	/// running fling by clearing scrolling, which ends CScrollY's loop on its next frame.
	/// </summary>
	private void OnTouchBegan(Vector2 pos) {
		pos.y = Screen.height - pos.y;
		focusOnScroll = scrollRect.Contains(pos);

		if (focusOnScroll && scrollPanel.Visible) {
			if (scrolling) {
				scrolling = false;
				scrollSpeed = 0;
			}

			startPosY = pos.y;
			lastPosY = startPosY;

			startTouchTime = Time.time;
		}
	}

	/// <summary>
	/// Turns the release into a fling speed: the distance from the last tracked position divided by
	/// five times the touch duration. A 50-pixel gap over 0.5 seconds gives 50 / 2.5 = 20 pixels
	/// per frame.
	/// </summary>
	private void OnTouchEnded(Vector2 pos) {
		if (focusOnScroll && scrollPanel.Visible) {
			pos.y = Screen.height - pos.y;
			focusOnScroll = false;

			float elapsed = Time.time - startTouchTime;
			elapsed *= 5f;
			float velocityY = (lastPosY - pos.y) / elapsed;
			gui.StartCoroutine(CScrollY(velocityY));

			startPosY = 0;
			lastPosY = startPosY;
		}
	}

	/// <summary>
	/// Dragging scrolls by the finger's movement since the last event, so moving up 10 pixels adds
	/// 10 to the scroll offset. Leaving scrollRect ends the drag as a release.
	/// </summary>
	private void OnTouchMoved(Vector2 pos) {
		if (focusOnScroll && scrollPanel.Visible) {
			pos.y = Screen.height - pos.y;

			if (scrollRect.Contains(pos)) {
				float delta = lastPosY - pos.y;
				float ypos = scrollPanel.GetScrollY();
				float scrollDest = ypos + delta;
				
				scrollPanel.SetScrollY(scrollDest);
				lastPosY = pos.y;
			} else {
				// Undoes the flip, because OnTouchEnded flips the coordinate itself and expects
				// raw touch input.
				pos.y = Screen.height - pos.y;
				OnTouchEnded(pos);
			}
		}
	}

	/// <summary>
	/// A call made while a fling is running only replaces scrollY and scrollSpeed and returns,
	/// leaving the running loop to continue with the new speed.
	/// </summary>
	private System.Collections.IEnumerator CScrollY(float speed) {
		scrollY = scrollPanel.GetScrollY();
		scrollSpeed = speed;

		if (scrolling) yield break;

		scrolling = true;

		bool anyScroll = Mathf.Abs(scrollSpeed) > 0.5f;
		while (scrolling && anyScroll) {
			yield return null;

			bool negative = scrollSpeed < 0;
			// At 60 frames per second the speed loses about 3.3 per frame, so a speed of 20 falls
			// below the 0.5 cutoff after about 6 frames.
			float deceleration = DECELERATION * Time.deltaTime;
			if (negative) deceleration = -deceleration;

			scrollSpeed += deceleration;
			scrollY += scrollSpeed;
			scrollPanel.SetScrollY(scrollY);

			// When the panel reports a scroll value short of the requested scrollY in the
			// direction of travel, the move was not fully applied, so the speed is zeroed.
			if (negative) {
				if (scrollY < scrollPanel.GetScrollY()) {
					scrollSpeed = 0;
				} else {
					anyScroll = scrollSpeed < -0.5f;
				}
			} else {
				if (scrollY > scrollPanel.GetScrollY()) {
					scrollSpeed = 0;
				} else {
					anyScroll = scrollSpeed > 0.5f;
				}
			}
		}
		scrolling = false;
	}

	public static int GetPrice(GameEnum.PowerUp p) {
		return itemPrices[(int)p];
	}
}

/*
 * Shows an in-app purchase popup with coin and diamond totals and a scrolling list of seven
 * purchasable rows, and runs the store query and purchases through IAPManager. Enter starts a
 * coroutine that polls the manager until it stops requesting. On success it fills in prices, hooks
 * the touch events and clears the loading flag, so Draw switches from the loading label to the
 * popup. Dragging moves the list directly, and releasing starts a coroutine that keeps it gliding
 * while the speed decays. A pressed buy button is mapped back to its row index to pick the
 * product.
 */
using UnityEngine;
using System.Collections;
using OwnPlugin.IAP;

internal class IAPScreen : IScreen
{

    private GBox box;
    private GImageLabel coinLabel;
    private GImageLabel diamondLabel;
    private GScrollPanel itemPanel;
    private MenuButton backButton;

    /// <summary>
    /// Rows in display order. Indexes 0 to 5 are cast to GameIAP.Consumable and index 6 is the
    /// double-coin durable, both for prices and for purchases.
    /// </summary>
    private IAPItem[] items;
    private Rect scrollRect;

    private PersonalManager personalManager;
    private GameGUI gui;

    private IAPManager iapManager;
    private GameIAP iap;

    private GLabel messageLabel;
    private GLabel loadingLabel;

    private static GUIStyle darkStyle;
    /// <summary>
    /// True from the start of the store query until it succeeds. While set, Draw shows only the
    /// loading label, and OnPopupClosed uses it to tell a failed query (close the screen) from a
    /// purchase result (stay open).
    /// </summary>
    private bool loading = false;
    private float startTouchTime = 0;
    private float startPosY = 0;
    private float lastPosY = 0;

    private bool focusOnScroll = false, scrolling = false;
    private float scrollY = 0, scrollSpeed = 0;
    /// <summary>
    /// Used while the not-enough message shows: the list starts 100 lower and is 107 shorter,
    /// leaving room for messageLabel at y 95.
    /// </summary>
    private readonly Rect messageItemRect = new Rect(35, 195, 396, 470);
    private readonly Rect defaultItemRect = new Rect(35, 95, 396, 577);
    private const int SHOP_ITEM_WIDTH = 396;
    private const int SHOP_ITEM_HEIGHT = 75;
    private const int LAST_SHOP_ITEM_HEIGHT = 105;
    private const int SHOP_ITEM_GAP = 20;
    private const float DECELERATION = -200; // pixel/sec

    public IAPScreen(GameGUI guiScreen)
    {

        iapManager = new IAPManager();
        iap = new GameIAP(iapManager);

        gui = guiScreen;
        personalManager = PersonalManager.Instance;
        if (darkStyle == null)
        {
            darkStyle = GUIManager.DefaultCaptionStyle;
        }

        // Init builds IAPItem rows, which read darkStyle, so this call has to stay after the style
        // is assigned.
        Init();

        GUIStyle centerStyle = new GUIStyle(GUIManager.DefaultLabelStyle);
        centerStyle.alignment = TextAnchor.MiddleCenter;
        centerStyle.normal.textColor = Color.white;
        loadingLabel = new GLabel("LOADING...", centerStyle);
        loadingLabel.SetBounding(140, 350, 200, 100);

        Texture background = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
        Texture gelembung = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");

        backButton = new MenuButton(background,
                GUIManager.LoadTextureNew("Buttons/btb_back"), gelembung);
        backButton.SetBounding(20, 730, background.width, background.height);

        backButton.OnPressed = OnPressed;
    }

    /// <summary>
    /// Read only inside this class. Exit sets it to null, so a popup that closes later no longer
    /// reaches the old listener.
    /// </summary>
    public System.Action IAPClosed { private get; set; }

    void OnPressed(GButton b)
    {
        if (IAPClosed != null)
        {
            IAPClosed();
        }
    }

    private void Init()
    {
        Texture bgTex = GUIManager.LoadTextureNew("bg_popup_large");

        Rect bounding = new Rect(5, 5, bgTex.width, bgTex.height);
        box = new GBox(bgTex);
        box.SetBounding(bounding);

        // COIN: 120,40
        Texture labelTex = GUIManager.LoadTextureNew("label_angka");
        GBox box1 = new GBox(labelTex);
        box1.SetBounding(120, 40, labelTex.width, labelTex.height);
        box.Add(box1);

        Texture coinTex = GUIManager.LoadTextureNew("simb_coin");
        coinLabel = new GImageLabel(coinTex, "0", GUIManager.DefaultLabelStyle2);
        coinLabel.SetBounding(9, 9, 130, 30);
        box1.Add(coinLabel);

        // DIAMOND: 280, 40
        GBox box2 = new GBox(labelTex);
        box2.SetBounding(280, 40, labelTex.width, labelTex.height);
        box.Add(box2);

        Texture diamondTex = GUIManager.LoadTextureNew("diamond");
        diamondLabel = new GImageLabel(diamondTex, "0", GUIManager.DefaultLabelStyle2);
        diamondLabel.SetBounding(9, 9, 130, 30);
        box2.Add(diamondLabel);

        // Starts empty and is filled and shown by ShowNotEnoughMessage. It sits where the top of
        // the list is by default, which is why that method moves the list down.
        messageLabel = new GLabel(string.Empty);
        messageLabel.SetBounding(defaultItemRect.x + 10,
                              defaultItemRect.y,
                              defaultItemRect.width - 10,
                              100);
        box.Add(messageLabel);

        string[] imageNames = { "iap_coinA", "iap_coinB", "iap_coinC", "iap_diamondA", "iap_diamondB", "iap_diamondC", "iap_dblCoin" };
        string doubleCoinName = "Double Coin Forever + Remove Ads";


        Texture coinIcon = GUIManager.LoadTextureNew("simb_coin");
        Texture diamondIcon = GUIManager.LoadTextureNew("diamond");

        Texture[] consumableIcons = new Texture[]{ 
                                                coinIcon, 
                                                coinIcon, 
                                                coinIcon, 
                                                diamondIcon, 
                                                diamondIcon,
                                                diamondIcon};


        // Rows with an index below values.Length become consumables with a value and icon, and the
        // rest become the double-coin row; with six values, rows 0 to 5 are consumables and row 6
        // is the double-coin row.
        int[] values = iap.GetConsumableValues();

        items = new IAPItem[imageNames.Length];

        // Content height is six regular rows with their gaps plus the taller last row: 6 * (75 +
        // 20) + 105 = 675, against a visible height of 577 by default or 470 with the message.
        itemPanel = new GScrollPanel(new Vector2(SHOP_ITEM_WIDTH, (items.Length - 1) * (SHOP_ITEM_HEIGHT +
                                         (SHOP_ITEM_GAP)) + (LAST_SHOP_ITEM_HEIGHT)));
        itemPanel.SetBounding(defaultItemRect);
        box.Add(itemPanel);

        Texture separatorTex = GUIManager.LoadTextureNew("garis_batas_popup");
        int iy = 0;
        for (int i = 0; i < items.Length; i++)
        {
            string itemName;
            int itemHeight = SHOP_ITEM_HEIGHT;
            int val = 0;
            Texture valueIcon = null;
            if (i < values.Length)
            {
                val = values[i];
                valueIcon = consumableIcons[i];
                itemName = "Get";
            }
            else
            {
                itemName = doubleCoinName;
                itemHeight = LAST_SHOP_ITEM_HEIGHT;
            }
            IAPItem item = new IAPItem(GUIManager.LoadTextureNew("IAP/" + imageNames[i]), itemName, valueIcon, GUIManager.FormatNumber(val),
                                   "only for IDR 999.999", iy, itemHeight);
            item.OnBuy = OnBuy;
            itemPanel.Add(item);

            if (i < items.Length - 1)
            {
                GImage separator = new GImage(separatorTex);
                separator.SetBounding(5, iy + SHOP_ITEM_HEIGHT, separatorTex.width, separatorTex.height);
                itemPanel.Add(separator);
            }

            items[i] = item;
            // Rows start every 95 units (0, 95, ... 570), and the last one, 105 tall, ends at 675,
            // the content height.
            iy += SHOP_ITEM_HEIGHT+SHOP_ITEM_GAP;
        }

        // Set special double coin
        Rect it = items[6].nameLabel.GetBounding();
        it.height = 60;
        items[6].nameLabel.SetBounding(it);

        it = items[6].descLabel.GetBounding();
        it.y += 30;
        items[6].descLabel.SetBounding(it);

        it = items[6].buyButton.GetBounding();
        it.y += 25;
        items[6].buyButton.SetBounding(it);

        items[6].valueLabel.Visible = false;

        UpdateScrollRect();
    }

    /// <summary>
    /// Converts the panel's box-relative bounds to screen pixels: add the box origin and
    /// GameGUI.PosOffset, then multiply by GameGUI.UIScale. Example: a panel at (35, 95, 396, 577)
    /// in a box at (5, 5), with zero offset and scale 2, gives (80, 200, 792, 1154). Call it again
    /// whenever the panel moves, or touches are tested against the old area.
    /// </summary>
    private void UpdateScrollRect()
    {
        Rect boxRect = box.GetBounding();
        float scale = GameGUI.UIScale;
        Vector3 offset = GameGUI.PosOffset;
        scrollRect = itemPanel.GetBounding();
        scrollRect.x += boxRect.x + offset.x;
        scrollRect.y += boxRect.y + offset.y;
        scrollRect.x *= scale;
        scrollRect.y *= scale;
        scrollRect.width *= scale;
        scrollRect.height *= scale;
    }

    /// <summary>
    /// Callback for every message popup. After a failed query loading is still true, so the screen
    /// closes; after a purchase loading is already false, so the screen stays open.
    /// </summary>
    private void OnPopupClosed()
    {
        if (loading)
        {
            loading = false;
            if (IAPClosed != null)
            {
                IAPClosed();
            }
        }
    }

    private void UpdateCoinDiamondLabel()
    {
        coinLabel.Text = GUIManager.FormatNumber2(personalManager.GetCoinsCount());
        diamondLabel.Text = GUIManager.FormatNumber2(personalManager.GetDiamondsCount());
    }

    private void QueryInventory()
    {
        gui.StartCoroutine(CQueryInventory());
    }

    private IEnumerator CQueryInventory()
    {
        loading = true;
        iapManager.RequestProductListings();
        while (iapManager.Requesting)
        {
           yield return null;
        }

        if (iapManager.Success)
        { // Success query!
            for (int i = 0; i < 6; i++)
            {
                string price = iapManager.GetPrice(iap.GetProductID((GameIAP.Consumable)i));
                items[i].Price = price;
            }

            string price2 = iapManager.GetPrice(iap.GetProductID(GameIAP.Durable.DOUBLE_COIN));
            items[6].Price = price2;
            // Resets the list to the top, then adds the touch handlers, which happens only on
            // success.
            itemPanel.SetScrollY(0);

            // Register touch event
            TouchManager.OnTouchBegan += OnTouchBegan;
            TouchManager.OnTouchMoved += OnTouchMoved;
            TouchManager.OnTouchEnded += OnTouchEnded;

            UpdateCoinDiamondLabel();
            loading = false;

        }
        else
        { // Failed query!
            // loading stays true, so Draw still shows neither the popup nor the back button, and
            // closing the message ends the screen through OnPopupClosed.
            loadingLabel.Visible = false;
            gui.ShowMessage("Network Error!\nTry again later.", OnPopupClosed);
        }
    }

    /// <summary>
    /// The list moves between messageItemRect and defaultItemRect, and the touch area is recomputed
    /// so dragging matches what is drawn.
    /// </summary>
    public void ShowNotEnoughMessage(bool show)
    {
        messageLabel.Visible = show;
        if (show)
        {
            messageLabel.Text = "You don't have enough coins or diamonds to purchase this item.\nDon't worry, we have this offer:";

            itemPanel.SetBounding(messageItemRect);
        }
        else
        {
            itemPanel.SetBounding(defaultItemRect);
        }
        UpdateScrollRect();
    }

    public void Enter()
    {
        loadingLabel.Visible = true;
        QueryInventory();
    }

    public void Draw()
    {
        if (loading)
        {
            loadingLabel.Draw();
        }
        else
        {
            box.Draw();
            backButton.Draw();
        }
    }

    /// <summary>
    /// Removing handlers that were never added, as after a failed query, leaves the delegates
    /// unchanged.
    /// </summary>
    public void Exit()
    {
        TouchManager.OnTouchBegan -= OnTouchBegan;
        TouchManager.OnTouchMoved -= OnTouchMoved;
        TouchManager.OnTouchEnded -= OnTouchEnded;
        IAPClosed = null;
    }

    public bool OnBackPressed()
    {
        return false;
    }

    /// <summary>
    /// Finds the pressed button among the rows by reference and forwards its index. A button that
    /// belongs to no row does nothing.
    /// </summary>
    private void OnBuy(GButton b)
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (b == items[i].buyButton)
            {
                OnBuy(i);
                return;
            }
        }
    }

    /// <summary>
    /// Uses the same index mapping as the price lookup in CQueryInventory, so each row buys the
    /// product whose price it shows.
    /// </summary>
    private void OnBuy(int idx)
    {
        string productId;
        if (idx < 6)
        {
            productId = iap.GetProductID((GameIAP.Consumable)idx);
        }
        else
        {
            productId = iap.GetProductID(GameIAP.Durable.DOUBLE_COIN);
        }
        gui.StartCoroutine(CPurchase(productId));
    }

    /// <summary>
    /// Waits on the same Requesting flag as the query. On success the counters are refreshed before
    /// the message shows, and both messages close through OnPopupClosed.
    /// </summary>
    private IEnumerator CPurchase(string productId)
    {
        iapManager.PurchaseProduct(productId);
        while (iapManager.Requesting)
        {
            yield return null;
        }

        if (iapManager.Success)
        { // Success purchase!
            UpdateCoinDiamondLabel();
            gui.ShowMessage("Purchase Success!", OnPopupClosed);
        }
        else
        { // Failed purchase!
            gui.ShowMessage("Purchase Failed!", OnPopupClosed);
        }
    }

    /// <summary>
    /// Flips y with Screen.height - y to match the top-down scrollRect. A touch inside the list
    /// clears scrolling, so a running glide stops at its next loop check, and the drag start
    /// position and time are recorded.
    /// </summary>
    private void OnTouchBegan(Vector2 pos)
    {
        pos.y = Screen.height - pos.y;
        focusOnScroll = scrollRect.Contains(pos);
        if (focusOnScroll && itemPanel.Visible)
        {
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

    /// <summary>
    /// Fling speed is the drag distance over five times the elapsed time. Dragging from y 500 to
    /// 300 in 0.4 s gives 200 / 2 = 100, a positive value that increases the scroll. CScrollY
    /// either starts a glide with it or hands it to the one already running.
    /// </summary>
    private void OnTouchEnded(Vector2 pos)
    {
        if (focusOnScroll && itemPanel.Visible)
        {
            pos.y = Screen.height - pos.y;

            focusOnScroll = false;

            float speed = (startPosY - pos.y) / ((Time.time - startTouchTime) * 5);

            gui.StartCoroutine(CScrollY(speed));

            startPosY = 0;
            lastPosY = startPosY;
        }
    }

    private void OnTouchMoved(Vector2 pos)
    {
        if (focusOnScroll && itemPanel.Visible)
        {
            pos.y = Screen.height - pos.y;

            if (scrollRect.Contains(pos))
            {
                float deltaY = lastPosY - pos.y;
                float lastY = itemPanel.GetScrollY();
                float newScrollY = lastY + deltaY;

                itemPanel.SetScrollY(newScrollY);
                lastPosY = pos.y;
            }
            else
            {
                // Restores the raw y because OnTouchEnded flips it again. Leaving the list area
                // ends the drag as if the finger were lifted there.
                pos.y = Screen.height - pos.y;
                OnTouchEnded(pos);
            }
        }
    }

    /// <summary>
    /// When a glide is already running, this call only overwrites scrollY and scrollSpeed and
    /// exits, and the running loop continues with the new values. Each frame the speed moves 200 *
    /// deltaTime toward zero and is added to the position: speed 10 at deltaTime 0.02 becomes 6,
    /// and the scroll grows by 6. The loop runs while the speed stays beyond ±0.5 and scrolling is
    /// set.
    /// </summary>
    private IEnumerator CScrollY(float speed)
    {
        scrollY = itemPanel.GetScrollY();
        scrollSpeed = speed;

        if (scrolling)
        {
            yield break;
        }

        scrolling = true;
        bool anyScroll = Mathf.Abs(scrollSpeed) > 0.5f;
        while (scrolling && anyScroll)
        {
            yield return null;

            bool negative = (scrollSpeed < 0);
            float deceleration = DECELERATION * Time.deltaTime;
            if (negative)
            {
                deceleration = -deceleration;
            }

            scrollSpeed += deceleration;
            scrollY += scrollSpeed;

            itemPanel.SetScrollY(scrollY);

            // If the panel reports less travel than was requested in the direction of motion, the
            // request went past where the panel goes, and the speed is set to 0.
            if (negative)
            {
                if (scrollY < itemPanel.GetScrollY())
                {
                    scrollSpeed = 0;
                }
                else
                {
                    anyScroll = (scrollSpeed < -0.5);
                }
            }
            else
            {
                if (scrollY > itemPanel.GetScrollY())
                {
                    scrollSpeed = 0;
                }
                else
                {
                    anyScroll = (scrollSpeed > 0.5);
                }
            }
        }
        scrolling = false;
    }

    /// <summary>
    /// One row of the list, with every child placed from startY in the constructor. SetBounding is
    /// a no-op, so only the base call there sets the row's area, while its children can still be
    /// moved one by one.
    /// </summary>
    private class IAPItem : GComponent
    {

        private GImage itemImage;
        public readonly GLabel nameLabel;
        public readonly GImageLabel valueLabel;
        public readonly GLabel descLabel;
        public readonly GButton buyButton;

        public IAPItem(Texture img, string name, Texture valueTex, string value, string desc, int startY, int height = SHOP_ITEM_HEIGHT)
        {
            int startX = 0;
            itemImage = new GImage(img);
            itemImage.SetBounding(startX + 5, startY, img.width, img.height);

            nameLabel = new GLabel(name, IAPScreen.darkStyle);
            nameLabel.SetBounding(startX + 90, startY + 8, 240, 30);

            valueLabel = new GImageLabel(valueTex, value, IAPScreen.darkStyle);
            valueLabel.SetBounding(startX + 140, startY + 5, 240, 30);
            valueLabel.SetTextOffset(5, 2);

            descLabel = new GLabel(desc);
            descLabel.SetBounding(startX + 90, startY + 38, 240, 30);

            Texture background = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
            Texture gelembung = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");

            buyButton= new MenuButton(background,
                    GUIManager.LoadTextureNew("Buttons/btb_buy"), gelembung);
            buyButton.SetBounding(startX + 330, startY + 5, background.width, background.height);

            base.SetBounding(new Rect(startX, startY, SHOP_ITEM_WIDTH, height));
        }

        public string Price
        {
            set
            {
                descLabel.Text = "only for " + value;
            }
        }

        public System.Action<GButton> OnBuy
        {
            set
            {
                buyButton.OnPressed = value;
            }
        }

        /// <summary>
        /// Image and labels are drawn only on Repaint events, while the button is drawn for every
        /// event so it receives the input events it reacts to.
        /// </summary>
        protected override void DrawGUI()
        {
            if (Event.current.type == EventType.Repaint)
            {
                itemImage.Draw();
                nameLabel.Draw();
                valueLabel.Draw();
                descLabel.Draw();
            }
            buyButton.Draw();
        }

        public override void SetBounding(Rect b)
        {
            //DO NOTHING
        }
    }
}

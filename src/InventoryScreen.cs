/*
 * Shows a small popup listing the four boost power-ups the player owns, each with a count and a
 * use button that applies it on GameManager.Runner. Enter re-reads the counts, hides rows that
 * have none, packs the rest to the top and resizes the scroll content. The touch handlers are
 * hooked only when more than two rows remain. Dragging and flinging work as in the purchase
 * screen: the handlers move the panel directly and a coroutine continues the glide with decaying
 * speed.
 */
using UnityEngine;
using System.Collections;

internal class InventoryScreen : IScreen
{

    private GBox box;
    private GLabel coinLabel;
    private GButton closeButton;
    private GScrollPanel itemPanel;
    /// <summary>
    /// Screen-pixel touch area of the list, computed once in Init from the popup position, offset
    /// and scale.
    /// </summary>
    private Rect scrollRect;

    private ShopItem[] items;
    private PersonalManager personalManager;
    private GameGUI gui;
    /// <summary>
    /// Separator i sits under row slot i, and it never moves. Showing the first total - 1
    /// separators puts one between each pair of packed rows.
    /// </summary>
    private GImage[] separatorImages;

    private float startTouchTime = 0;
    private float startPosY = 0;
    private float lastPosY = 0;

    private bool focusOnScroll = false, scrolling = false;
    private float scrollY = 0, scrollSpeed = 0;
    /// <summary>
    /// Visible list height. UpdateInventory pads shorter content up to this value.
    /// </summary>
    private const int ITEM_PANEL_HEIGHT = 195;
    private const int SHOP_ITEM_WIDTH = 396;
    private const int SHOP_ITEM_HEIGHT = 66;
    private const int SHOP_ITEM_GAP = 12;
    private const float DECELERATION = -200; // pixel/sec

    public InventoryScreen(GameGUI guiScreen)
    {
        gui = guiScreen;
        personalManager = PersonalManager.Instance;
        Init();
    }

    void Init()
    {
        Texture bgTex = GUIManager.LoadTextureNew("bg_popup_small");

        // Centres the popup on point (240, 400) of the UI layout.
        Rect bounding = new Rect((240 - (bgTex.width / 2)), (400 - (bgTex.height / 2)), bgTex.width, bgTex.height);
        box = new GBox(bgTex);
        box.SetBounding(bounding);

        Texture bannerTex = GUIManager.LoadTextureNew("banner_inventory");
        GImage bannerImg = new GImage(bannerTex);
        bannerImg.SetBounding(bgTex.width / 2 - bannerTex.width / 2, 42, bannerTex.width, bannerTex.height);
        box.Add(bannerImg);

        Texture closeTex = GUIManager.LoadTextureNew("Buttons/base_button_bulat_merah");
        closeButton = new MenuButton(closeTex,
                GUIManager.LoadTextureNew("Buttons/btb_close"), GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat"));
        closeButton.SetBounding(bounding.width - closeTex.width- 10, 10, closeTex.width, closeTex.height);
        closeButton.OnPressed = OnPressed;
        box.Add(closeButton);

        // Row i is paired with GameEnum.PowerUp by casting i, so these arrays have to follow that
        // enum's order.
        string[] names = {"magnet", "coinx2", "icon_double_jump", "icon_shield"};
        string[] texts = {
            GUIManager.GetString(GameEnum.PowerUp.MAGNET),
            GUIManager.GetString(GameEnum.PowerUp.COIN_X2),
            GUIManager.GetString(GameEnum.PowerUp.DOUBLE_JUMP),
            GUIManager.GetString(GameEnum.PowerUp.BARRIER)};

        items = new ShopItem[names.Length];

        // Each row takes 66 + 2 * 12 = 90, less one trailing gap, so four rows give 4 * 90 - 12 =
        // 348.
        itemPanel = new GScrollPanel(new Vector2(SHOP_ITEM_WIDTH, items.Length * (SHOP_ITEM_HEIGHT + SHOP_ITEM_GAP*2) - SHOP_ITEM_GAP));
        itemPanel.SetBounding(37, 125, 396, ITEM_PANEL_HEIGHT);
        box.Add(itemPanel);

        separatorImages = new GImage[items.Length - 1];
        Texture separatorTex = GUIManager.LoadTextureNew("garis_batas_popup");
        int iy = 0;
        for (int i = 0; i < items.Length; i++)
        {
            ShopItem item = new ShopItem(GUIManager.LoadTextureNew(names[i]), texts[i], iy);
            item.InventoryCount = personalManager.GetBoostItemCount((GameEnum.PowerUp)i);
            item.OnUse = OnUse;
            itemPanel.Add(item);

            if (i < separatorImages.Length)
            {
                GImage separator = new GImage(separatorTex);
                separator.SetBounding(0, iy + SHOP_ITEM_HEIGHT, separatorTex.width, separatorTex.height);
                itemPanel.Add(separator);

                separatorImages[i] = separator;
            }

            items[i] = item;
            iy += (SHOP_ITEM_HEIGHT + SHOP_ITEM_GAP*2);
        }

        // Adds the box origin and GameGUI.PosOffset, then scales by GameGUI.UIScale. It is not
        // recomputed, so touches stay tested against this area.
        float scale = GameGUI.UIScale;
        Vector3 offset = GameGUI.PosOffset;
        scrollRect = itemPanel.GetBounding();
        scrollRect.x += bounding.x + offset.x;
        scrollRect.y += bounding.y + offset.y;
        scrollRect.x *= scale;
        scrollRect.y *= scale;
        scrollRect.width *= scale;
        scrollRect.height *= scale;
    }

    void OnPressed(GButton b)
    {
        Singleton<GUIManager>.Instance.BackPressedOnPlay();
    }

    /// <summary>
    /// Rows with a positive count move to consecutive slots 90 apart and are shown with their use
    /// button, and rows with none are hidden. It returns how many are shown. Example: counts 2, 0,
    /// 1, 3 put rows 0, 2 and 3 at y 0, 90 and 180, giving total 3 and content height 3 * 90 - 12 =
    /// 258.
    /// </summary>
    private int UpdateInventory()
    {
        int total = 0;
        int iy = 0;
        for (int i = 0; i < items.Length; i++)
        {
            ShopItem item = items[i];
            int count = personalManager.GetBoostItemCount((GameEnum.PowerUp)i);
            if (count > 0)
            {
                item.SetY(iy);
                item.InventoryCount = count;
                if (!item.Visible)
                {
                    item.Visible = true;
                }
                if (!item.useButton.Visible)
                {
                    item.useButton.Visible = true;
                }
                iy += (SHOP_ITEM_HEIGHT + SHOP_ITEM_GAP*2);
                total++;
            }
            else
            {
                if (item.Visible)
                {
                    item.Visible = false;
                }
            }
        }

        // With total 0 or 1, last is -1 or 0, and no separator shows.
        int last = total - 1;
        for (int i = 0; i < separatorImages.Length; i++)
        {
            separatorImages[i].Visible = (i < last);
        }

        // A single row gives 78, so short lists are padded to 195 to fill the panel.
        int h = total * (SHOP_ITEM_HEIGHT + SHOP_ITEM_GAP*2) - SHOP_ITEM_GAP;
        if (h < ITEM_PANEL_HEIGHT)
        {
            h = ITEM_PANEL_HEIGHT;
        }
        itemPanel.SetContentSize(new Vector2(SHOP_ITEM_WIDTH, h));

        return total;
    }

    /// <summary>
    /// Two rows (2 * 90 - 12 = 168) fit in the 195-unit panel, so touch scrolling is hooked only
    /// for three or more.
    /// </summary>
    public void Enter()
    {
        if (UpdateInventory() > 2) {
            TouchManager.OnTouchBegan += OnTouchBegan;
            TouchManager.OnTouchMoved += OnTouchMoved;
            TouchManager.OnTouchEnded += OnTouchEnded;
        }

        itemPanel.SetScrollY(0);
    }

    public void Draw()
    {
        box.Draw();
    }

    public void Exit()
    {
        // Removing handlers that Enter did not add leaves the delegates unchanged.
        TouchManager.OnTouchBegan -= OnTouchBegan;
        TouchManager.OnTouchMoved -= OnTouchMoved;
        TouchManager.OnTouchEnded -= OnTouchEnded;
    }

    public bool OnBackPressed()
    {
        return false;
    }

    //----------------------------- Custom ---------------------

    private void OnUse(GButton b)
    {
        // Maps the pressed use button back to its row index by reference.
        for (int i = 0; i < items.Length; i++)
        {
            if (b == items[i].useButton)
            {
                OnUse(i);
                return;
            }
        }
    }

    private void OnUse(int idx)
    {
        GameEnum.PowerUp pwUp = (GameEnum.PowerUp)idx;
        // The power-up applies only when UseBoostItem returns true. The row's use button is then
        // hidden, so each power-up can be used once per visit, and the next Enter shows the button
        // again if the count is still positive. The row stays visible at count 0, where its label
        // drops the "(xN)" part.
        if (personalManager.UseBoostItem(pwUp)) {
            
            //Use item
            GameManager.Runner.SetPowerUp(pwUp);

            //Update inventory
            ShopItem item = items[idx];
            item.InventoryCount = personalManager.GetBoostItemCount(pwUp);
            item.useButton.Visible = false;
        }
    }

    //----------------- Input handle ------------------
    private void OnTouchBegan(Vector2 pos)
    {
        // Flips y to top-down to match scrollRect. A touch inside the list stops a running glide
        // and records where and when the drag began.
        pos.y = Screen.height - pos.y;
        focusOnScroll = scrollRect.Contains(pos);
        if (focusOnScroll && itemPanel.Visible) {
            if (scrolling) { 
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
                // Restores the raw y, since OnTouchEnded flips it again.
                pos.y = Screen.height - pos.y;
                OnTouchEnded(pos);
            }
        }
    }

    /// <summary>
    /// A call while a glide runs only replaces the position and speed. Otherwise the speed moves
    /// 200 * deltaTime per frame toward zero and is added to the position until it falls within
    /// ±0.5. The speed is set to 0 when the panel does not follow the requested position.
    /// </summary>
    private IEnumerator CScrollY(float speed)
    {
        scrollY = itemPanel.GetScrollY();
        scrollSpeed = speed;

        if (scrolling) { 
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
    /// One inventory row. Its SetBounding is a no-op, so SetY is the only way to move it after
    /// construction.
    /// </summary>
    private class ShopItem : GComponent
    {
        public readonly string itemName;

        private GImage itemImage;
        private GLabel nameLabel;
        public readonly GButton useButton;

        public ShopItem(Texture img, string name, int startY)
        {
            itemName = name;
            int startX = 8;
            itemImage = new GImage(img);
            itemImage.SetBounding(startX + 5, startY+3, 47, 53);

            nameLabel = new GLabel(itemName, GUIManager.DefaultCaptionStyle);
            nameLabel.SetBounding(startX + 70, startY + SHOP_ITEM_GAP, 300, 30);

            Texture background = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
            Texture gelembung = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");

            useButton= new MenuButton(background,
                    GUIManager.LoadTextureNew("Buttons/btb_use"), gelembung);
            useButton.SetBounding(startX + 315, startY, background.width, background.height);

            base.SetBounding(new Rect(startX, startY, SHOP_ITEM_WIDTH, SHOP_ITEM_HEIGHT));
        }

        public int InventoryCount
        {
            // Shows "name (xN)" for a positive count and the bare name otherwise.
            set {
                string txt = itemName;
                if (value > 0)
                {
                    txt = txt + " (x" + value + ")";
                }
                nameLabel.Text = txt;
            }
        }

        public System.Action<GButton> OnUse
        {
            set
            {
                useButton.OnPressed = value;
            }
        }

        protected override void DrawGUI()
        {
            // Static parts draw only on Repaint, and the button draws on every event so it
            // receives input.
            if (Event.current.type == EventType.Repaint)
            {
                itemImage.Draw();
                nameLabel.Draw();
            }
            useButton.Draw();
        }

        public void SetY(int yStart)
        {
            // Moves each child to the same offsets the constructor used and writes the inherited
            // bounding field directly, because SetBounding is overridden to ignore calls.
            Rect it = itemImage.GetBounding();
            it.y = yStart + 3;
            itemImage.SetBounding(it);

            it = nameLabel.GetBounding();
            it.y = yStart + (SHOP_ITEM_GAP);
            nameLabel.SetBounding(it);

            it = useButton.GetBounding();
            it.y = yStart;
            useButton.SetBounding(it);

            // Update this
            bounding.y = yStart;
        }

        public override void SetBounding(Rect b)
        {
            //DO NOTHING
        }
    }
}

/*
 * Runs the shop and selection screen where the player picks, buys or unlocks a staff, a dragon, a
 * costume or a dragon accessory while a 3D preview shows the result. Four horizontal scroll panels
 * share one on-screen area, and the customizeState field decides which one is active and which
 * branch Select, CSnapScrollToX and the buy handlers take. Touch events scroll the active panel,
 * and a release snaps it to the nearest tile, stores that tile in currTile and refreshes the
 * preview, labels and buttons. The buttons then act on currTile: spending coins, diamonds or parts
 * through PersonalManager, opening the IAP screen, or showing a coin-for-parts popup. Enter
 * subscribes the touch handlers and shows the preview objects, and Exit undoes both and restores
 * the preview to the saved selections, so the two calls must come in pairs.
 */
using System;
using System.Collections;

using UnityEngine;

internal class CustomizeScreen : IScreen
{
    /// <summary>
    /// Only the MIN size sets the item image height; the MAX size is handed to the panel as MaxSize
    /// and also positions the selection marker in Select and the Init*Panel methods.
    /// </summary>
    private const int STAFFBUTTON_MIN_SIZE = 90;
    private const int STAFFBUTTON_MAX_SIZE = 120;

    private const int DRAGONBUTTON_MIN_SIZE = 90;
    private const int DRAGONBUTTON_MAX_SIZE = 120;

    /// <summary>
    /// Spacing between neighbouring items in panel units. One tile of scrolling equals one
    /// distance, so tile n sits at scroll x = n * distance.
    /// </summary>
    private const int STAFFBUTTON_DISTANCE = 80;
    private const int DRAGONBUTTON_DISTANCE = 120;

    /// <summary>
    /// Values of customizeState. -1 means no mode, and branches that test the other three modes
    /// treat -1 the same as DRAGONACC_STATE.
    /// </summary>
    private const int STAFF_STATE = 0;
    private const int DRAGON_STATE = 1;
    private const int COSTUME_STATE = 2;
    private const int DRAGONACC_STATE = 3;

    /// <summary>
    /// Indexed by currency code: 0 coin, 1 diamond, 2 to 5 the part textures, in the order the
    /// constructor loads them. The array is static, so every instance shares it and each
    /// construction reloads it.
    /// </summary>
    private static readonly Texture[] currencyTextures = new Texture[6];
    /// <summary>
    /// staffCurrencies and staffPrices are parallel tables indexed by staff tile, not by StaffType
    /// value. For example, tile 1 costs 5 of currency 2, and tile 5 costs 50000 of currency 0
    /// (coins).
    /// </summary>
    private static readonly int[] staffCurrencies = { 0, 2, 3, 4, 5, 0, 1, 1, 1, 1, 1 };
    private static readonly int[] staffPrices = {0, 5, 10, 16, 20, 50000, 22, 100, 200, 150, 250};
    /// <summary>
    /// Coin total for the part-priced tiles 1 to 4, read at tile - 1 by TryBuyStaff when the player
    /// lacks parts.
    /// </summary>
    private static readonly int[] staffPartCoinPrices = { 2500, 10000, 20000, 40000 };

    /// <summary>
    /// Every entry is zero, so TryBuyCostume charges every costume in coins.
    /// </summary>
    private static readonly int[] costumeCurrencies = new int[6];
    private static readonly int[] costumePrices = { 0, 100, 1000, 2222, 5000, 15000 };

    /// <summary>
    /// Indexed by accessory tile. Tile 2 uses currency 1, so TryBuyDragonAcc charges it in
    /// diamonds; the other tiles are charged in coins.
    /// </summary>
    private static readonly int[] dragonAccCurrencies = { 0, 0, 1};
    private static readonly int[] dragonAccPrices = { 0, 22222, 25 };

    /// <summary>
    /// World position handed to previewTako.EnterFromTop when the screen is entered.
    /// </summary>
    private readonly Vector3 defaultTakoPosition = new Vector3(-299.3f, 4, -302);

    /// <summary>
    /// Scroll panel area in box-local, unscaled GUI units. Every panel uses it as its bounds, and
    /// scrollRect is derived from it for touch hit tests.
    /// </summary>
    private readonly Rect originalScrollRect = new Rect(55, 535, 360, 140);

    private Camera previewCamera;
    private PreviewTako previewTako;
    private PreviewDragon previewDragon;

    private GBox box;

    private GImageLabel coinLabel;
    private GImageLabel diamondLabel;

    private MenuButton buyCoinButton;
    private MenuButton buyDiamondButton;
    private MenuButton selectButton;
    private MenuButton buyButton;
    private MenuButton unlockDragonButton;

    private GLabel nameLabel;
    private GLabel descLabel;
    private GImageLabel priceLabel;

    private MenuButton backButton;

    private MenuButton customDragonButton;
    private MenuButton customStaffButton;
    private MenuButton customCostumeButton;
    private MenuButton customDragonAccButton;

    private ScrollPanelDisplay staffScrollPanel;
    private ScrollPanelDisplay dragonScrollPanel;
    private ScrollPanelDisplay costumeScrollPanel;
    private ScrollPanelDisplay dragonAccScrollPanel;

    private GImage[] staffImages;
    private GImage[] dragonImages;

    private GImage staffSelectedImage;
    private GImage dragonSelectedImage;
    private GImage costumeSelectedImage;
    private GImage dragonAccSelectedImage;

    /// <summary>
    /// The staff panel uses the staff spacing; the dragon, costume and accessory panels all use the
    /// dragon constants, both for snapping and for placing the marker.
    /// </summary>
    private int ButtonMaxSize { get { return CustomizingStaff ? STAFFBUTTON_MAX_SIZE : DRAGONBUTTON_MAX_SIZE; } }
    private int ButtonDistance { get { return CustomizingStaff ? STAFFBUTTON_DISTANCE : DRAGONBUTTON_DISTANCE; } }

    private ScrollPanelDisplay activeScrollPanel;

    /// <summary>
    /// Set only when a touch begins inside scrollRect. Move and end events are ignored while it is
    /// false.
    /// </summary>
    private bool focusOnScroll;
    /// <summary>
    /// Screen-pixel copy of originalScrollRect, offset and scaled in the constructor so that touch
    /// positions can be tested against it directly.
    /// </summary>
    private Rect scrollRect;

    private float uiScale;
    /// <summary>
    /// Reciprocal of uiScale, used to turn screen-pixel drags back into panel units.
    /// </summary>
    private float in_uiScale;

    /// <summary>
    /// Starts at 0, which is STAFF_STATE, before any mode button is pressed.
    /// </summary>
    private int customizeState;
    private bool CustomizingStaff { 
        get { return customizeState == STAFF_STATE; } 
        set
        {
            // Setting true always switches to this mode.
            if(value)
            {
                customizeState = STAFF_STATE;
            }
            else if(customizeState == STAFF_STATE)
            {
                // Setting false clears the state only if this mode is the current one, so clearing
                // one flag never cancels a different mode.
                customizeState = -1;
            }
        }
    }
    private bool CustomizingDragon { 
        get { return customizeState == DRAGON_STATE; }
        set
        {
            if(value)
            {
                customizeState = DRAGON_STATE;
            }
            else if(customizeState == DRAGON_STATE)
            {
                customizeState = -1;
            }
        }
    }
    private bool CustomizingCostume
    {
        get { return customizeState == COSTUME_STATE; }
        set
        {
            if (value)
            {
                customizeState = COSTUME_STATE;
            }
            else if (customizeState == COSTUME_STATE)
            {
                customizeState = -1;
            }
        }
    }
    private bool CustomizingDragonAcc
    {
        get { return customizeState == DRAGONACC_STATE; }
        set
        {
            if (value)
            {
                customizeState = DRAGONACC_STATE;
            }
            else if (customizeState == DRAGONACC_STATE)
            {
                customizeState = -1;
            }
        }
    }

    private GameGUI gui;
    private PersonalManager personalManager;

    /// <summary>
    /// Index of the tile currently centred in the active panel. It is -1 until a mode button or a
    /// snap sets it, and the price tables and the buy and unlock handlers all index with it.
    /// </summary>
    private int currTile = -1;
    /// <summary>
    /// True while the first CSnapScrollToX pass is running, so that overlapping snaps do not each
    /// update the preview.
    /// </summary>
    private bool scrolling;

    /// <summary>
    /// TryUnlockDragon stores the pending dragon unlock here because the popup callbacks
    /// UnlockDragon and TryIAP take no arguments.
    /// </summary>
    private int unlockDragonIdx;
    private int unlockCost;
    private bool costCoin;
    /// <summary>
    /// When true, OnIAPClosed reopens the dragon unlock popup after the IAP screen closes.
    /// </summary>
    private bool showUnlockIAP;

    /// <summary>
    /// Touch x positions, in screen pixels, at the start of the touch and at the last move; their
    /// difference tells a tap from a drag.
    /// </summary>
    private float startPosX;
    private float lastPosX;

    /// <summary>
    /// Coin price computed by TryBuyStaff and then charged by TryAltBuyStaff when altBuyButton is
    /// pressed.
    /// </summary>
    private int altCoinCost;

    private GBox altBuyPopup;
    private GImageLabel altCoinLabel;
    private MenuButton altBuyCoinButton;
    private GLabel altHaveLabel;
    private GImageLabel altPartLabel;
    private GLabel altUnlockLabel;
    private GLabel altForLabel;
    private GImageLabel altCoinCostLabel;

    /// <summary>
    /// While true, Draw greys out the main screen and draws altBuyPopup on top, and OnBackPressed
    /// closes the popup instead of leaving the screen.
    /// </summary>
    private bool showAltBuyPopup;

    private MenuButton altBuyButton;
    private MenuButton altCloseButton;

    /// <summary>
    /// Builds the popup box, the currency counters, the preview labels, the action buttons and the
    /// mode buttons, and creates the staff panel. The dragon, costume and accessory panels and the
    /// parts popup are built on first use.
    /// </summary>
    public CustomizeScreen(GameGUI guiScreen)
    {
        gui = guiScreen;

        personalManager = PersonalManager.Instance;

        // box
        Texture texture = GUIManager.LoadTextureNew("bg_popup_large");
        // The box origin (5, 5) is added to scrollRect below, so moving the box also means
        // changing that offset.
        Rect rect = new Rect(5, 5, texture.width, texture.height);

        box = new GBox(texture);
        box.SetBounding(rect);

        texture = GUIManager.LoadTextureNew("label_angka");
        Rect rect2 = new Rect(85, 40, texture.width, texture.height);

        GBox labelBox = new GBox(texture);
        labelBox.SetBounding(rect2);
        box.Add(labelBox);

        coinLabel = new GImageLabel(
            GUIManager.LoadTextureNew("simb_coin"),
            "0",
            GUIManager.DefaultLabelStyle2
            );
        // Sits inside labelBox, so these coordinates are relative to the label background.
        coinLabel.SetBounding(6, 9, 114, 30);
        coinLabel.SetTextOffset(-1, 0);
        labelBox.Add(coinLabel);

        Rect rect3 = new Rect(265, 40, texture.width, texture.height);
        GBox labelBox2 = new GBox(texture);
        labelBox2.SetBounding(rect3);
        box.Add(labelBox2);

        diamondLabel = new GImageLabel(
            GUIManager.LoadTextureNew("diamond"),
            "0",
            GUIManager.DefaultLabelStyle2
            );
        diamondLabel.SetBounding(6, 9, 114, 30);
        diamondLabel.SetTextOffset(-1, 0);
        labelBox2.Add(diamondLabel);

        // button
        Texture buttonBg = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
        Texture buttonFill = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");

        buyCoinButton = new MenuButton(
            buttonBg,
            GUIManager.LoadTextureNew("Buttons/btb_plus"),
            buttonFill,
            null
            );
        // Square button as tall as the label, aligned to the label's right edge and shifted 15
        // units further right. With a 150x40 label at x 85, it lands at 15 + 85 + 150 - 40 = 210.
        buyCoinButton.SetBounding(15 + rect2.x + rect2.width - rect2.height, 40, rect2.height, rect2.height);
        buyCoinButton.OnPressed = OnPressed;
        box.Add(buyCoinButton);

        buyDiamondButton = new MenuButton(
            buttonBg,
            GUIManager.LoadTextureNew("Buttons/btb_plus"),
            buttonFill,
            null
            );
        buyDiamondButton.SetBounding(15 + rect3.x + rect3.width - rect3.height, 40, rect3.height, rect3.height);
        buyDiamondButton.OnPressed = OnPressed;
        box.Add(buyDiamondButton);

        // preview label
        GUIStyle titleStyle = new GUIStyle(GUIManager.DefaultCaptionStyle);
        titleStyle.fontSize = GUIManager.TitleLabelStyle.fontSize;
        nameLabel = new GLabel(string.Empty, titleStyle);
        nameLabel.SetBounding(54, 310, 370, 46);
        box.Add(nameLabel);

        GUIStyle descStyle = new GUIStyle(GUIManager.DefaultLabelStyle);
        descStyle.fontSize = 25;
        // Initial text only; every SetPreview* method overwrites it with the item's description.
        descLabel = new GLabel("Keterangan item ini berisi bla bla bla bla yang ngejelasin si item ini bisa apa aja. bla bla bla blba.", descStyle);
        descLabel.SetBounding(54, 355, 370, 110);
        box.Add(descLabel);

        // Load order defines the currency codes used by the price tables and by TryBuyStaff.
        currencyTextures[0] = GUIManager.LoadTextureNew("simb_coin");
        currencyTextures[1] = GUIManager.LoadTextureNew("diamond");
        currencyTextures[2] = GUIManager.LoadTextureNew("crystal2");
        currencyTextures[3] = GUIManager.LoadTextureNew("crystal3");
        currencyTextures[4] = GUIManager.LoadTextureNew("crystal4");
        currencyTextures[5] = GUIManager.LoadTextureNew("crystal5");

        // Starts with no image; SetPreview* sets the currency icon and amount and shows the label
        // only for items not yet owned.
        priceLabel = new GImageLabel(null, string.Empty, GUIManager.DefaultCaptionStyle);
        priceLabel.SetBounding(54, 480, 200, 40);
        priceLabel.SetTextOffset(5, 0);
        box.Add(priceLabel);

        // buttons
        buttonBg = GUIManager.LoadTextureNew("Buttons/base_button_panjang");
        buttonFill = GUIManager.LoadTextureNew("Buttons/gelembung_air_panjang");
        Texture buttonBg2 = GUIManager.LoadTextureNew("Buttons/base_button_panjang_biru");

        selectButton = new MenuButton(
            buttonBg,
            GUIManager.LoadTextureNew("Buttons/btx_select"),
            buttonFill,
            null
            );
        // selectButton, buyButton and unlockDragonButton share this bounding box; the SetPreview*
        // methods and the buy handlers toggle their Visible flags so that only one shows at a
        // time.
        selectButton.SetBounding(275, 470, buttonBg.width, buttonBg.height);
        selectButton.OnPressed = OnPressed;
        box.Add(selectButton);

        buyButton = new MenuButton(
            buttonBg2,
            GUIManager.LoadTextureNew("Buttons/btx_buy"),
            buttonFill,
            null
            );
        buyButton.SetBounding(275, 470, buttonBg2.width, buttonBg2.height);
        buyButton.OnPressed = OnPressed;
        box.Add(buyButton);

        unlockDragonButton = new MenuButton(
            buttonBg2,
            GUIManager.LoadTextureNew("Buttons/btx_unlock"),
            buttonFill,
            null
            );
        unlockDragonButton.SetBounding(275, 470, buttonBg2.width, buttonBg2.height);
        unlockDragonButton.OnPressed = OnPressed;
        box.Add(unlockDragonButton);

        texture = GUIManager.LoadTextureNew("garis_batas_popup");
        GImage separatorImage = new GImage(texture);
        separatorImage.SetBounding(37, 530, texture.width, texture.height);
        box.Add(separatorImage);

        // caption
        float buttonBgWidth = rect.width - 15;
        float buttonBgY = 730;

        // back button
        buttonBg = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
        // The back button and the four mode buttons are not added to box; Draw draws them itself
        // after the box.
        backButton = new MenuButton(
            buttonBg,
            GUIManager.LoadTextureNew("Buttons/btb_back"),
            GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat"),
            null
            );
        backButton.SetBounding(20, buttonBgY, buttonBg.width, buttonBg.height);
        backButton.OnPressed = OnPressed;

        // customize staff button
        customStaffButton = new MenuButton(
            buttonBg,
            GUIManager.LoadTextureNew("Buttons/btb_staff"),
            GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat"),
            null
            );
        // Rightmost button. Each button further left is moved by one more button width plus 20, so
        // from right to left the order is staff, dragon accessory, dragon, costume.
        customStaffButton.SetBounding(
            buttonBgWidth - buttonBg.width,
            buttonBgY,
            buttonBg.width,
            buttonBg.height
            );
        customStaffButton.OnPressed = OnPressed;

        // buy dragon acc button
        customDragonAccButton = new MenuButton(
            buttonBg,
            GUIManager.LoadTextureNew("Buttons/btb_dragon_hat"),
            GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat"),
            null
            );
        customDragonAccButton.SetBounding(
            buttonBgWidth - (buttonBg.width * 2 + 20),
            buttonBgY,
            buttonBg.width,
            buttonBg.height
            );
        customDragonAccButton.OnPressed = OnPressed;

        // customize dragon button
        customDragonButton = new MenuButton(
            buttonBg,
            GUIManager.LoadTextureNew("Buttons/btb_dragon"),
            GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat"),
            null
            );
        customDragonButton.SetBounding(
            buttonBgWidth - (buttonBg.width * 3 + 40),
            buttonBgY,
            buttonBg.width,
            buttonBg.height
            );
        customDragonButton.OnPressed = OnPressed;

        // customize costume button
        customCostumeButton = new MenuButton(
            buttonBg,
            GUIManager.LoadTextureNew("Buttons/btb_costume"),
            GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat"),
            null
            );
        customCostumeButton.SetBounding(
            buttonBgWidth - (buttonBg.width * 4 + 60),
            buttonBgY,
            buttonBg.width,
            buttonBg.height
            );
        customCostumeButton.OnPressed = OnPressed; 

        // init scroll panel

        GUIManager guiManager = Singleton<GUIManager>.Instance;
        // Shared preview objects owned by GUIManager; Enter and Exit switch them on and off.
        previewCamera = guiManager.CameraPreview;
        previewTako = guiManager.TakoPreview;
        previewDragon = guiManager.DragonPreview;

        uiScale = GameGUI.UIScale;
        in_uiScale = 1f / uiScale;

        Vector3 posOffset = GameGUI.PosOffset;

        // Converts the panel rect to screen pixels: add the box origin and the global offset, then
        // scale. With uiScale 1 and a zero offset, (55, 535) becomes (60, 540) and the size stays
        // 360x140.
        scrollRect = originalScrollRect;
        scrollRect.x += rect.x + posOffset.x;
        scrollRect.y += rect.y + posOffset.y;
        scrollRect.x *= uiScale;
        scrollRect.y *= uiScale;
        scrollRect.width *= uiScale;
        scrollRect.height *= uiScale;

        // Only the staff panel is built here, so staffScrollPanel is never null, while the other
        // panels are null-checked until their mode is first opened.
        InitStaffPanel();

        activeScrollPanel = staffScrollPanel;
    }

    /// <summary>
    /// Lays out one image per staff texture along a horizontal strip. Every image has the size of
    /// the LEVEL1 texture scaled to the minimum height, and a selection marker is added last.
    /// </summary>
    private void InitStaffPanel()
    {
        GUIManager guiManager = Singleton<GUIManager>.Instance;

        int numStaves = guiManager.StaffTexSize;

        Texture tex = guiManager.GetStaffTexture(GameEnum.StaffType.LEVEL1);

        // Example: a square texture gives ratio 1, so the button is 90x90, x = 180 - 45 = 135 and
        // y = (140 - 90) / 2 = 25. With 11 staves the content width is 2 * 135 + 11 * 80 = 1150.
        float ratio = (float)tex.width / tex.height;
        int btnWidth = (int)(STAFFBUTTON_MIN_SIZE * ratio);
        int btnHeight = STAFFBUTTON_MIN_SIZE;
        int x = (int)(originalScrollRect.width / 2f - btnWidth / 2f);
        int y = (int)((originalScrollRect.height - btnHeight) / 2f);

        // Padding of x on both sides lets the first and the last item sit in the centre of the
        // panel at scroll 0 and at the maximum scroll.
        int contentWidth = 2 * x + (numStaves * STAFFBUTTON_DISTANCE);

        staffScrollPanel = new ScrollPanelDisplay(
            new Vector2(contentWidth, originalScrollRect.height)
            );
        staffScrollPanel.SetBounding(originalScrollRect);
        box.Add(staffScrollPanel);

        staffImages = new GImage[numStaves];

        // init staff customize button
        for (int i = 0; i < staffImages.Length; i++)
        {
            // Images are placed in tile order, and GetStaffType maps each tile to its StaffType,
            // so the panel order can differ from the enum order.
            Texture texture = guiManager.GetStaffTexture(GetStaffType(i));
            GImage staffImage = new GImage(texture);
            staffImage.SetBounding(x, y, btnWidth, btnHeight);
            staffScrollPanel.Add(staffImage);

            staffImages[i] = staffImage;

            x += STAFFBUTTON_DISTANCE;
        }

        // Tells the panel how far items may grow from their minimum width up to the maximum size
        // over ResizeDistance.
        staffScrollPanel.MinScale = ratio;
        staffScrollPanel.MinSize = btnWidth;
        staffScrollPanel.MaxSize = STAFFBUTTON_MAX_SIZE;

        staffScrollPanel.ResizeDistance = STAFFBUTTON_DISTANCE;
        staffScrollPanel.ScrollSpeed = 300;

        // Starts scrolled to tile 0; the mode button later scrolls to the saved staff.
        staffScrollPanel.SetScrollX(0);

        // The marker's x is left at 0 here and is set by Select. Its y places it 10 units above
        // the bottom of a maximum-size item.
        Texture selectedTexture = GUIManager.LoadTextureNew("item_selected");
        staffSelectedImage = new GImage(selectedTexture);
        staffSelectedImage.SetBounding(
            0,
            STAFFBUTTON_MAX_SIZE - selectedTexture.height - (10),// Tweakable selection height
            selectedTexture.width,
            selectedTexture.height
            );
        staffScrollPanel.Add(staffSelectedImage);
    }

    /// <summary>
    /// Same layout as InitStaffPanel, using the dragon constants and DRAGON0 as the size reference.
    /// Called lazily the first time the dragon mode button is pressed.
    /// </summary>
    private void InitDragonPanel()
    {
        GUIManager guiManager = Singleton<GUIManager>.Instance;

        int numDragon = guiManager.DragonTexSize;

        Texture tex = guiManager.GetDragonTexture(GameEnum.DragonType.DRAGON0);

        float ratio = (float)tex.width / tex.height;
        int btnWidth = (int)(DRAGONBUTTON_MIN_SIZE * ratio);
        int btnHeight = DRAGONBUTTON_MIN_SIZE;
        int x = (int)(originalScrollRect.width / 2f - btnWidth / 2f);
        int y = (int)((originalScrollRect.height - btnHeight) / 2f);

        int contentWidth = 2 * x + (numDragon * DRAGONBUTTON_DISTANCE);

        dragonScrollPanel = new ScrollPanelDisplay(
            new Vector2(contentWidth, originalScrollRect.height)
            );
        dragonScrollPanel.SetBounding(originalScrollRect);
        box.Add(dragonScrollPanel);

        dragonImages = new GImage[numDragon];

        // init dragon customize button
        for (int i = 0; i < dragonImages.Length; i++)
        {
            // Dragon tiles map straight onto DragonType values, unlike staff tiles.
            Texture texture = guiManager.GetDragonTexture((GameEnum.DragonType)i);
            GImage dragonImage = new GImage(texture);
            dragonImage.SetBounding(x, y, btnWidth, btnHeight);
            dragonScrollPanel.Add(dragonImage);

            dragonImages[i] = dragonImage;

            x += DRAGONBUTTON_DISTANCE;
        }

        dragonScrollPanel.MinScale = ratio;
        dragonScrollPanel.MinSize = btnWidth;
        dragonScrollPanel.MaxSize = DRAGONBUTTON_MAX_SIZE;

        dragonScrollPanel.ResizeDistance = DRAGONBUTTON_DISTANCE;
        dragonScrollPanel.ScrollSpeed = 300;

        dragonScrollPanel.SetScrollX(0);

        Texture selectedTexture = GUIManager.LoadTextureNew("item_selected");
        dragonSelectedImage = new GImage(selectedTexture);
        dragonSelectedImage.SetBounding(
            0,
            DRAGONBUTTON_MAX_SIZE - selectedTexture.height - (10), // Tweakable selection height
            selectedTexture.width,
            selectedTexture.height
        );
        dragonScrollPanel.Add(dragonSelectedImage);
    }

    /// <summary>
    /// Builds the costume strip from a fixed list of texture names. Called lazily on the first
    /// press of the costume mode button.
    /// </summary>
    private void InitCostumePanel()
    {
        // The list order is the tile order; GetCostumeIdx and GetCustomCostumeTile translate
        // between these tiles and CostumeType values.
        string[] costumeNames = {
            "tako_normal",
            "tako_new_year",
            "tako_imlek",
            "tako_bday",
            "tako_elf",
            "tako_santa"
        };

        Texture[] costumeTextures = new Texture[costumeNames.Length];
        for(int i = 0; i < costumeNames.Length; ++i)
        {
            costumeTextures[i] = GUIManager.LoadTextureNew("Costume/" + costumeNames[i]);
        }

        int numCostumes = costumeTextures.Length;

        // The first costume texture sets the aspect ratio for every costume button.
        Texture tex = costumeTextures[0];

        float ratio = (float)tex.width / tex.height;
        int btnWidth = (int)(DRAGONBUTTON_MIN_SIZE * ratio);
        int btnHeight = DRAGONBUTTON_MIN_SIZE;
        int x = (int)(originalScrollRect.width / 2f - btnWidth / 2f);
        int y = (int)((originalScrollRect.height - btnHeight) / 2f);

        int contentWidth = 2 * x + (numCostumes * DRAGONBUTTON_DISTANCE);

        costumeScrollPanel = new ScrollPanelDisplay(
            new Vector2(contentWidth, originalScrollRect.height)
            );
        costumeScrollPanel.SetBounding(originalScrollRect);
        box.Add(costumeScrollPanel);

        GImage[] costumeImages = new GImage[numCostumes];

        // init costume customize button
        for (int i = 0; i < costumeImages.Length; i++)
        {
            Texture texture = costumeTextures[i];
            GImage costumeImage = new GImage(texture);
            costumeImage.SetBounding(x, y, btnWidth, btnHeight);
            costumeScrollPanel.Add(costumeImage);

            costumeImages[i] = costumeImage;

            x += DRAGONBUTTON_DISTANCE;
        }

        costumeScrollPanel.MinScale = ratio;
        costumeScrollPanel.MinSize = btnWidth;
        costumeScrollPanel.MaxSize = DRAGONBUTTON_MAX_SIZE;

        costumeScrollPanel.ResizeDistance = DRAGONBUTTON_DISTANCE;
        costumeScrollPanel.ScrollSpeed = 300;

        costumeScrollPanel.SetScrollX(0);

        Texture selectedTexture = GUIManager.LoadTextureNew("item_selected");
        costumeSelectedImage = new GImage(selectedTexture);
        // Unlike the staff and dragon markers, this one has no extra 10-unit lift, so it sits at
        // the bottom edge of a maximum-size item.
        costumeSelectedImage.SetBounding(
            0,
            DRAGONBUTTON_MAX_SIZE - selectedTexture.height, // Tweakable selection height
            selectedTexture.width,
            selectedTexture.height
        );
        costumeScrollPanel.Add(costumeSelectedImage);
    }

    /// <summary>
    /// Builds the dragon accessory strip from three texture names in tile order. Called lazily on
    /// the first press of the accessory mode button.
    /// </summary>
    private void InitDragonAccPanel()
    {
        string[] dragonAccNames = {
            "imgNA",
            "imgBdayHat",
            "imgBunnyBand"
        };

        Texture[] dragonAccTextures = new Texture[dragonAccNames.Length];
        for(int i = 0; i < dragonAccNames.Length; ++i)
        {
            dragonAccTextures[i] = GUIManager.LoadTextureNew("DragonAcc/" + dragonAccNames[i]);
        }

        int numDragonAccs = dragonAccTextures.Length;
        Texture tex = dragonAccTextures[0];

        float ratio = (float)tex.width / tex.height;
        int btnWidth = (int)(DRAGONBUTTON_MIN_SIZE * ratio);
        int btnHeight = DRAGONBUTTON_MIN_SIZE;
        int x = (int)(originalScrollRect.width / 2f - btnWidth / 2f);
        int y = (int)((originalScrollRect.height - btnHeight) / 2f);

        int contentWidth = 2 * x + (numDragonAccs * DRAGONBUTTON_DISTANCE);

        dragonAccScrollPanel = new ScrollPanelDisplay(
            new Vector2(contentWidth, originalScrollRect.height)
            );
        dragonAccScrollPanel.SetBounding(originalScrollRect);
        box.Add(dragonAccScrollPanel);

        GImage[] dragonAccImages = new GImage[numDragonAccs];

        // init dragon accessory customize button
        for (int i = 0; i < dragonAccImages.Length; i++)
        {
            Texture texture = dragonAccTextures[i];
            GImage dragonAccImage = new GImage(texture);
            dragonAccImage.SetBounding(x, y, btnWidth, btnHeight);
            dragonAccScrollPanel.Add(dragonAccImage);

            dragonAccImages[i] = dragonAccImage;

            x += DRAGONBUTTON_DISTANCE;
        }

        dragonAccScrollPanel.MinScale = ratio;
        dragonAccScrollPanel.MinSize = btnWidth;
        dragonAccScrollPanel.MaxSize = DRAGONBUTTON_MAX_SIZE;

        dragonAccScrollPanel.ResizeDistance = DRAGONBUTTON_DISTANCE;
        dragonAccScrollPanel.ScrollSpeed = 300;

        dragonAccScrollPanel.SetScrollX(0);

        Texture selectedTexture = GUIManager.LoadTextureNew("item_selected");
        dragonAccSelectedImage = new GImage(selectedTexture);
        dragonAccSelectedImage.SetBounding(
            0,
            DRAGONBUTTON_MAX_SIZE - selectedTexture.height, // Tweakable selection height
            selectedTexture.width,
            selectedTexture.height
        );
        dragonAccScrollPanel.Add(dragonAccSelectedImage);
    }

    /// <summary>
    /// Stores the item at the given tile as the player's choice for the current mode, tells the
    /// other systems about it, and moves that mode's selection marker under the tile.
    /// </summary>
    private void Select(int tile)
    {
        GImage selectedImage;
        
        if(CustomizingDragon)
        {
            personalManager.SetDragonType((GameEnum.DragonType)tile);
            Singleton<GameMainMenu>.Instance.UpdateDragon();

            selectedImage = dragonSelectedImage;
        }
        else if(CustomizingStaff)
        {
            GameEnum.StaffType staff = GetStaffType(tile);

            GameEnum.StaffType staffType = personalManager.GetStaffType();
            // Only a real change is stored and passed to the runner and the preview, so
            // re-selecting the equipped staff does nothing but move the marker.
            if (staff != staffType)
            {
                personalManager.SetStaffType(staff);

                GameManager.Runner.ChangeStaff(staff);
                previewTako.OnStaffChanged();
            }

            selectedImage = staffSelectedImage;
        }
        else if(CustomizingCostume)
        {
            GameEnum.CostumeType costume = GetCostumeType(tile);
            personalManager.SetCostumeType(costume);
            GameManager.Runner.ChangeCostume(costume);

            selectedImage = costumeSelectedImage;
        }
        else
        {
            GameEnum.DragonAccType dragonAcc = GetDragonAccType(tile);
            personalManager.SetDragonAccType(dragonAcc);
            Singleton<GameMainMenu>.Instance.UpdateDragonAcc();
            Singleton<MapManager>.Instance.OnDragonAccChanged(dragonAcc);

            selectedImage = dragonAccSelectedImage;
        }

        // Example: staff mode, tile 2 gives 120 + 2 * 80 = 280; dragon mode, tile 2 gives 120 + 2
        // * 120 = 360.
        int selectedX = ButtonMaxSize + tile * ButtonDistance;
        Rect selectedRect = selectedImage.GetBounding();
        selectedRect.x = selectedX;
        selectedImage.SetBounding(selectedRect);
    }

    /// <summary>
    /// Shows the saved dragon and costume in the preview, then enters staff mode as if its button
    /// had been pressed.
    /// </summary>
    private void Init()
    {
        GameEnum.DragonType type = personalManager.GetDragonType();
        SetPreviewDragon(type);

        GameEnum.CostumeType costume = personalManager.GetCostumeType();
        SetPreviewCostume(costume);
        // Must come last: it sets the mode, currTile and the visible panel that touches and
        // buttons rely on.
        OnPressed(customStaffButton);
    }

    /// <summary>
    /// Both counters are read fresh from PersonalManager; this is called after every purchase,
    /// unlock or IAP close.
    /// </summary>
    private void UpdateCoinDiamondLabel()
    {
        coinLabel.Text = GUIManager.FormatNumber2(personalManager.GetCoinsCount());
        diamondLabel.Text = GUIManager.FormatNumber2(personalManager.GetDiamondsCount());
    }

    /// <summary>
    /// Pairs with Exit. Calling it twice without Exit would add each touch handler twice, because
    /// C# events keep duplicate subscriptions.
    /// </summary>
    public void Enter()
    {
        // subscribe to touch event
        TouchManager.OnTouchBegan += OnTouchBegan;
        TouchManager.OnTouchEnded += OnTouchEnded;
        TouchManager.OnTouchMoved += OnTouchMoved;

        // Init runs before the counters are refreshed and before the preview objects are
        // activated.
        Init();

        UpdateCoinDiamondLabel();

        // lakukan animasi dari atas lalu berhenti
        previewTako.gameObject.SetActive(true);
        previewTako.EnterFromTop(defaultTakoPosition);

        // tampilkan head
        previewDragon.gameObject.SetActive(true);

        // The camera is turned off so that it renders only when Draw calls Render during repaint.
        previewCamera.enabled = false;
    }

    /// <summary>
    /// Updates the preview and the name, description, price and button visibility for a staff. The
    /// price is looked up with currTile, so currTile must already point at this staff's tile.
    /// </summary>
    private void SetPreviewStaff(GameEnum.StaffType staff)
    {
        // set correct taco & stick on preview
        previewTako.SetStaff(staff);

        // check if current selected is already unlocked
        bool hasStaff = personalManager.HasStaff(staff);
        selectButton.Visible = hasStaff;
        buyButton.Visible = !hasStaff;

        nameLabel.Text = GUIManager.GetString(staff);
        descLabel.Text = GUIManager.GetDescString(staff);

        if (hasStaff)
        {
            priceLabel.Visible = false;
        }
        else
        {
            // Price tables are indexed by tile, not by StaffType value.
            int idx = currTile;
            priceLabel.Image = GetCurrencyTexture(staffCurrencies[idx]);
            priceLabel.Text = GUIManager.FormatNumber(staffPrices[idx]);
            priceLabel.Visible = true;
        }
    }

    /// <summary>
    /// Updates the dragon preview and its labels. A locked dragon's price comes from its mission
    /// rather than from a local table.
    /// </summary>
    private void SetPreviewDragon(GameEnum.DragonType dragon)
    {
        // set correct dragon on preview
        if (previewDragon.SetDragon(dragon))
        {
            previewTako.OnDragonChanged();
        }
        // check if current selected is already unlocked
        bool hasDragon = personalManager.IsDragonUnlocked(dragon);
        selectButton.Visible = hasDragon;
        unlockDragonButton.Visible = !hasDragon;

        nameLabel.Text = GUIManager.GetString(dragon);
        descLabel.Text = GUIManager.GetDescString(dragon);

        if (hasDragon)
        {
            priceLabel.Visible = false;
        }
        else
        {
            int idx = currTile;
            // The mission flag costCoin selects the coin icon, otherwise the diamond icon.
            GameMission mission = GameManager.GetDragonMission(idx);
            priceLabel.Image = GetDragonCurrencyTexture(mission.costCoin);
            priceLabel.Text = GUIManager.FormatNumber(mission.cost);
            priceLabel.Visible = true;
        }
    }

    /// <summary>
    /// Same steps as SetPreviewStaff for a costume; Init calls it before any costume tile is set,
    /// so currTile then still holds its earlier value.
    /// </summary>
    private void SetPreviewCostume(GameEnum.CostumeType costume)
    {
        // set correct costume on preview
        previewTako.SetCostume(costume);

        // check if current selected is already unlocked
        bool hasCostume = personalManager.HasCostume(costume);
        selectButton.Visible = hasCostume;
        buyButton.Visible = !hasCostume;

        nameLabel.Text = GUIManager.GetString(costume);
        descLabel.Text = GUIManager.GetDescString(costume);

        if (hasCostume)
        {
            priceLabel.Visible = false;
        }
        else
        {
            int idx = currTile;
            priceLabel.Image = GetCurrencyTexture(costumeCurrencies[idx]);
            priceLabel.Text = GUIManager.FormatNumber(costumePrices[idx]);
            priceLabel.Visible = true;
        }
    }

    /// <summary>
    /// Same steps for a dragon accessory; the tako is refreshed only when SetDragonAcc reports a
    /// change.
    /// </summary>
    private void SetPreviewDragonAcc(GameEnum.DragonAccType dragonAcc)
    {
        // set correct dragon on preview
        if (previewDragon.SetDragonAcc(dragonAcc))
        {
            previewTako.OnDragonChanged();
        }

        // check if current selected is already unlocked
        bool hasDragonAcc = personalManager.HasDragonAcc(dragonAcc);
        selectButton.Visible = hasDragonAcc;
        buyButton.Visible = !hasDragonAcc;

        nameLabel.Text = GUIManager.GetString(dragonAcc);
        descLabel.Text = GUIManager.GetDescString(dragonAcc);

        if (hasDragonAcc)
        {
            priceLabel.Visible = false;
        }
        else
        {
            int idx = currTile;
            priceLabel.Image = GetCurrencyTexture(dragonAccCurrencies[idx]);
            priceLabel.Text = GUIManager.FormatNumber(dragonAccPrices[idx]);
            priceLabel.Visible = true;
        }
    }

    /// <summary>
    /// Draws the screen each GUI pass. While the parts popup is open, everything beneath it is
    /// drawn disabled and a black layer separates it from the popup.
    /// </summary>
    public void Draw()
    {
        bool guiEnabled = GUI.enabled;
        // Saves the incoming GUI.enabled so that it can be restored for the popup and is never
        // turned on when the caller had it off.
        GUI.enabled = guiEnabled && !showAltBuyPopup;

        box.Draw();

        customStaffButton.Draw();
        customDragonButton.Draw();
        customCostumeButton.Draw();
        customDragonAccButton.Draw();

        backButton.Draw();

        // OnGUI runs several times per frame for different event types; rendering only on Repaint
        // draws the preview once per frame.
        if(Event.current.type == EventType.Repaint)
        {
            previewCamera.Render();
        }

        if (showAltBuyPopup)
        {
            gui.DrawBlackLayer();

            // Restores the original enabled state so that the popup's buttons respond.
            GUI.enabled = guiEnabled;
            altBuyPopup.Draw();
        }
    }

    /// <summary>
    /// Undoes Enter: re-enables the preview camera, hides the preview objects, resets every panel
    /// that exists, unsubscribes the touch handlers and puts the preview back to the saved staff,
    /// costume and accessory.
    /// </summary>
    public void Exit()
    {
        // unsubscribe touch event
        previewCamera.enabled = true;
        previewDragon.gameObject.SetActive(false);
        previewTako.gameObject.SetActive(false);
   
        staffScrollPanel.Reset();
        // These panels exist only if their mode was opened at least once.
        if(dragonScrollPanel!=null)
            dragonScrollPanel.Reset();
        if(costumeScrollPanel!=null)
            costumeScrollPanel.Reset();
        if (dragonAccScrollPanel!=null)
            dragonAccScrollPanel.Reset();
        
        TouchManager.OnTouchBegan -= OnTouchBegan;
        TouchManager.OnTouchEnded -= OnTouchEnded;
        TouchManager.OnTouchMoved -= OnTouchMoved;

        // Restores the preview to what PersonalManager has saved, discarding items that were
        // browsed but not selected.
        ResetStaff();
        ResetCostume();
        ResetDragonAcc();
    }

    /// <summary>
    /// Scrolls the active panel to x, snaps to the nearest whole tile, stores it in currTile and
    /// refreshes the preview for that tile in the current mode.
    /// </summary>
    private IEnumerator CSnapScrollToX(float x)
    {
        // A snap already in progress keeps ownership of the final snap and preview update; this
        // call only starts another scroll toward x.
        if (scrolling)
        {
            gui.StartCoroutine(activeScrollPanel.CScrollToX(x));
            yield break;
        }
        scrolling = true;

        yield return gui.StartCoroutine(activeScrollPanel.CScrollToX(x));

        // Example with uiScale 1 in staff mode: scroll 130 gives tile round(130 / 80) = 2 and
        // snapX 160, so the panel scrolls a further 30 to centre tile 2.
        float scrollX = activeScrollPanel.GetScrollX() * uiScale;
        int tile = Mathf.RoundToInt(scrollX / (ButtonDistance * uiScale));
        int snapX = tile * ButtonDistance;

        if (scrollX != snapX)
        {
            yield return gui.StartCoroutine(activeScrollPanel.CScrollToX(snapX));
        }
        // currTile is set only after the snap scroll has finished.
        currTile = tile;

        scrolling = false;

        // set the correct preview for the selected staff
        if(CustomizingDragon)
        {
            GameEnum.DragonType dragon = (GameEnum.DragonType)tile;

            SetPreviewDragon(dragon);
        }
        else if(CustomizingStaff)
        {
            GameEnum.StaffType staff = GetStaffType(tile);

            SetPreviewStaff(staff);
        }
        else if(CustomizingCostume)
        {
            GameEnum.CostumeType costume = GetCostumeType(tile);

            SetPreviewCostume(costume);
        }
        else
        {
            GameEnum.DragonAccType dragonAcc = GetDragonAccType(tile);

            SetPreviewDragonAcc(dragonAcc);
        }
    }

    /// <summary>
    /// Puts the staff in the preview back to the saved one; the Reset methods change only the
    /// preview, never the saved data.
    /// </summary>
    private void ResetStaff()
    {
        GameEnum.StaffType staff = personalManager.GetStaffType();
        previewTako.SetStaff(staff);
    }

    private void ResetDragon()
    {
        GameEnum.DragonType dragon = personalManager.GetDragonType();
        if (previewDragon.SetDragon(dragon))
        {
            previewTako.OnDragonChanged();
        }
    }

    private void ResetCostume()
    {
        GameEnum.CostumeType costume = personalManager.GetCostumeType();
        previewTako.SetCostume(costume);
    }

    private void ResetDragonAcc()
    {
        GameEnum.DragonAccType dragonAcc = personalManager.GetDragonAccType();
        if (previewDragon.SetDragonAcc(dragonAcc))
        {
            previewTako.OnDragonChanged();
        }
    }

    /// <summary>
    /// Single handler for every button on the screen and on the parts popup, dispatched by
    /// comparing references.
    /// </summary>
    private void OnPressed(GButton b)
    {
        if (b == buyCoinButton || b == buyDiamondButton)
        {
            // The false flag is passed when the player asks for IAP directly; purchase failures
            // pass true.
            gui.ShowIAP(OnIAPClosed, false);
        }
        else if (b == selectButton)
        {
            // Equips the item at the centred tile.
            Select(currTile);
        }
        else if (b == buyButton)
        {
            // Staff prices are read here and passed in; costume and accessory prices are looked up
            // inside their own buy methods.
            if(CustomizingStaff)
            {
                int currency = staffCurrencies[currTile];
                int price = staffPrices[currTile];

                TryBuyStaff(currTile, currency, price);
            }
            else if(CustomizingCostume)
            {
                TryBuyCostume(currTile);
            }
            else
            {
                TryBuyDragonAcc(currTile);
            }
        }
        else if (b == unlockDragonButton)
        {
            // Opens a confirmation popup; nothing is spent until the player confirms it.
            TryUnlockDragon(currTile);
        }
        else if(b == altBuyButton)
        {
            // Pays altCoinCost, computed when the popup was opened, for the staff at the current
            // tile.
            TryAltBuyStaff(GetStaffType(currTile), altCoinCost);
        }
        else if(b == altBuyCoinButton)
        {
            gui.ShowIAP(OnIAPClosed, false);
        }
        else if(b == altCloseButton)
        {
            showAltBuyPopup = false;
        }
        else if (b == backButton)
        {
            Singleton<GUIManager>.Instance.BackPressedOnMain();
        }
        else if (b == customDragonButton)
        {
            // The dragon panel is built the first time this mode opens.
            if(dragonScrollPanel==null)
            {
                InitDragonPanel();
            }
            // Setting the mode first makes ButtonDistance return the dragon spacing used below.
            CustomizingDragon = true;

            // Other modes may have left browsed but unselected items in the preview, so they are
            // reset to the saved values.
            ResetStaff();
            ResetCostume();
            ResetDragonAcc();

            GameEnum.DragonType dragon = personalManager.GetDragonType();
            // Dragon tiles equal DragonType values, so the saved dragon scrolls to tile
            // (int)dragon * 120.
            int tileIdx = (int)dragon;

            // get start x position

            float scrollX = tileIdx * ButtonDistance;

            dragonScrollPanel.SetScrollX(scrollX);

            currTile = tileIdx;
            // Re-saves the already saved dragon; this is done to move the marker under it.
            Select(currTile);

            SetPreviewDragon(dragon);

            // The saved item is owned, so the buy and unlock buttons are hidden; unlock would
            // otherwise stay visible from an earlier dragon view.
            buyButton.Visible = false;
            unlockDragonButton.Visible = false;

            // turn off the unused panels
            if (staffScrollPanel.Visible)
            {
                staffScrollPanel.Visible = false;
            }
            if(costumeScrollPanel != null && costumeScrollPanel.Visible)
            {
                costumeScrollPanel.Visible = false;
            }
            if(dragonAccScrollPanel != null && dragonAccScrollPanel.Visible)
            {
                dragonAccScrollPanel.Visible = false;
            }

            // Disabling the button of the current mode keeps it from being pressed again while
            // that mode is active.
            customDragonButton.Enabled = false;
            customStaffButton.Enabled = true;
            customCostumeButton.Enabled = true;
            customDragonAccButton.Enabled = true;

            // turn on the right panel
            dragonScrollPanel.Visible = true;

            // Touch and snap handling follow activeScrollPanel, so this must change along with the
            // visible panel.
            activeScrollPanel = dragonScrollPanel;
        }
        else if (b == customStaffButton)
        {
            // No lazy initialisation is needed here because the constructor already built the
            // staff panel.
            CustomizingStaff = true;

            ResetDragon();
            ResetCostume();
            ResetDragonAcc();

            GameEnum.StaffType staff = personalManager.GetStaffType();
            // The saved StaffType is converted to its tile because the panel is ordered by tile.
            int tileIdx = GetCustomStaffTile(staff);

            float scrollX = tileIdx * ButtonDistance;
            staffScrollPanel.SetScrollX(scrollX);
            currTile = tileIdx;
            Select(currTile);
            SetPreviewStaff(staff);

            buyButton.Visible = false;
            unlockDragonButton.Visible = false;

            // turn off the unused panels
            if (dragonScrollPanel != null && dragonScrollPanel.Visible)
            {
                dragonScrollPanel.Visible = false;
            }
            if (costumeScrollPanel != null && costumeScrollPanel.Visible)
            {
                costumeScrollPanel.Visible = false;
            }
            if(dragonAccScrollPanel != null && dragonAccScrollPanel.Visible)
            {
                dragonAccScrollPanel.Visible = false;
            }

            customStaffButton.Enabled = false;
            customDragonButton.Enabled = true;
            customCostumeButton.Enabled = true;
            customDragonAccButton.Enabled = true;

            // turn on the right panel
            staffScrollPanel.Visible = true;

            activeScrollPanel = staffScrollPanel;
        }
        else if (b == customCostumeButton)
        {
            // The costume panel is built the first time this mode opens.
            if(costumeScrollPanel==null)
            {
                InitCostumePanel();
            }
            CustomizingCostume = true;

            ResetStaff();
            ResetDragon();
            ResetDragonAcc();

            GameEnum.CostumeType costume = personalManager.GetCostumeType();
            // Converts the saved CostumeType to its tile; for example NEW_YEAR is tile 1, scrolled
            // to 120.
            int tileIdx = GetCustomCostumeTile(costume);

            // get start x position

            float scrollX = tileIdx * ButtonDistance;

            costumeScrollPanel.SetScrollX(scrollX);

            currTile = tileIdx;
            Select(currTile);

            SetPreviewCostume(costume);

            buyButton.Visible = false;
            unlockDragonButton.Visible = false;

            // turn off the unused panels
            if (staffScrollPanel.Visible)
            {
                staffScrollPanel.Visible = false;
            }
            if(dragonScrollPanel != null && dragonScrollPanel.Visible)
            {
                dragonScrollPanel.Visible = false;
            }
            if(dragonAccScrollPanel != null && dragonAccScrollPanel.Visible)
            {
                dragonAccScrollPanel.Visible = false;
            }

            customCostumeButton.Enabled = false;
            customStaffButton.Enabled = true;
            customDragonButton.Enabled = true;
            customDragonAccButton.Enabled = true;

            // turn on the right panel
            costumeScrollPanel.Visible = true;

            activeScrollPanel = costumeScrollPanel;
        }
        else if (b == customDragonAccButton)
        {
            // The accessory panel is built the first time this mode opens.
            if(dragonAccScrollPanel==null)
            {
                InitDragonAccPanel();
            }
            CustomizingDragonAcc = true;

            ResetStaff();
            ResetDragon();
            ResetCostume();

            GameEnum.DragonAccType dragonAcc = personalManager.GetDragonAccType();
            // Accessory tiles equal DragonAccType values.
            int tileIdx = GetCustomDragonAccTile(dragonAcc);

            // get start x position

            float scrollX = tileIdx * ButtonDistance;

            dragonAccScrollPanel.SetScrollX(scrollX);

            currTile = tileIdx;
            Select(currTile);

            SetPreviewDragonAcc(dragonAcc);

            buyButton.Visible = false;
            unlockDragonButton.Visible = false;

            // turn off the unused panels
            if (staffScrollPanel.Visible)
            {
                staffScrollPanel.Visible = false;
            }
            if(dragonScrollPanel != null && dragonScrollPanel.Visible)
            {
                dragonScrollPanel.Visible = false;
            }
            if(costumeScrollPanel != null && costumeScrollPanel.Visible)
            {
                costumeScrollPanel.Visible = false;
            }

            customDragonAccButton.Enabled = false;
            customStaffButton.Enabled = true;
            customDragonButton.Enabled = true;
            customCostumeButton.Enabled = true;

            // turn on the right panel
            dragonAccScrollPanel.Visible = true;

            activeScrollPanel = dragonAccScrollPanel;
        }
    }

    /// <summary>
    /// Charges the costume at the tile in coins when its currency code is 0 and in diamonds
    /// otherwise, unlocks it and equips it. When the charge fails, it opens IAP instead.
    /// </summary>
    private void TryBuyCostume(int idx)
    {
        int currency = costumeCurrencies[idx];
        int price = costumePrices[idx];

        bool success;

        if (currency == 0)
        {
            success = personalManager.UseCoins(price);
        }
        else
        {
            success = personalManager.UseDiamonds(price);
        }

        if (success)
        {
            GameEnum.CostumeType costume = GetCostumeType(idx);
            personalManager.UnlockCostume(costume);

            bool unlocked = personalManager.HasCostume(costume);
            selectButton.Visible = unlocked;
            buyButton.Visible = !unlocked;
            priceLabel.Visible = !unlocked;

            // The counters refresh through this callback when the message is closed.
            gui.ShowMessage("Purchase Success!", UpdateCoinDiamondLabel);

            // Buying also equips the costume right away.
            Select(currTile);
        }
        else
        {
            // Passing true marks an IAP opened because of a failed purchase.
            gui.ShowIAP(OnIAPClosed, true);
        }
    }

    /// <summary>
    /// Same flow as TryBuyCostume, using the accessory price tables and unlock.
    /// </summary>
    private void TryBuyDragonAcc(int idx)
    {
        int currency = dragonAccCurrencies[idx];
        int price = dragonAccPrices[idx];

        bool success;

        if (currency == 0)
        {
            success = personalManager.UseCoins(price);
        }
        else
        {
            success = personalManager.UseDiamonds(price);
        }

        if (success)
        {
            GameEnum.DragonAccType dragonAcc = GetDragonAccType(idx);
            personalManager.UnlockDragonAcc(dragonAcc);

            bool unlocked = personalManager.HasDragonAcc(dragonAcc);
            selectButton.Visible = unlocked;
            buyButton.Visible = !unlocked;
            priceLabel.Visible = !unlocked;

            gui.ShowMessage("Purchase Success!", UpdateCoinDiamondLabel);

            Select(currTile);
        }
        else
        {
            gui.ShowIAP(OnIAPClosed, true);
        }
    }

    /// <summary>
    /// Reads the dragon's mission for its cost, stores the data that the no-argument callbacks
    /// need, then shows a popup that either confirms (UnlockDragon) or goes to IAP (TryIAP).
    /// </summary>
    private void TryUnlockDragon(int idx)
    {
        // Also reused by OnIAPClosed to reopen this popup after an IAP visit.
        unlockDragonIdx = idx;

        GameMission mission = GameManager.GetDragonMission(unlockDragonIdx);
        costCoin = mission.costCoin;
        unlockCost = mission.cost;

        PopupScreen.Instance.SetUnlock(
            nameLabel.Text,
            GetDragonCurrencyTexture(mission.costCoin),
            mission.cost,
            personalManager.GetCoinsCount(),
            personalManager.GetDiamondsCount(),
            UnlockDragon,
            TryIAP
            );

        gui.ShowPopup(null);
    }

    /// <summary>
    /// Confirm callback of the unlock popup. It charges the stored cost in coins or diamonds and
    /// unlocks and equips the dragon; when the charge fails, it sends the player to IAP and asks
    /// for the popup to reopen afterwards.
    /// </summary>
    private void UnlockDragon()
    {
        bool success;

        if (costCoin)
        {
            success = personalManager.UseCoins(unlockCost);
        }
        else
        {
            success = personalManager.UseDiamonds(unlockCost);
        }

        if (success)
        {
            GameEnum.DragonType type = (GameEnum.DragonType)unlockDragonIdx;
            personalManager.UnlockDragon(type);

            // If this dragon's mission is the one returned for mission 3, the dragon mission
            // sequence is advanced.
            GameMission unlockTutorMission = GameManager.GetMission(3);
            GameMission dragonMission = GameManager.GetDragonMission(unlockDragonIdx);

            if(unlockTutorMission == dragonMission)
            {
                GameManager.NextDragonMission();
            }

            bool unlocked = personalManager.IsDragonUnlocked(type);
            selectButton.Visible = unlocked;
            unlockDragonButton.Visible = !unlocked;
            priceLabel.Visible = !unlocked;

            // The popup is closed before the counters refresh and the dragon is equipped.
            gui.ClosePopup();
            UpdateCoinDiamondLabel();

            Select(currTile);
        }
        else
        {
            // Set before IAP opens, so that OnIAPClosed brings the unlock popup back.
            showUnlockIAP = true;
            gui.ClosePopup();
            gui.ShowIAP(OnIAPClosed, true);
        }
    }

    /// <summary>
    /// IAP callback of the unlock popup; it flags the unlock popup to reappear when IAP closes.
    /// </summary>
    private void TryIAP()
    {
        showUnlockIAP = true;
        gui.ClosePopup();
        gui.ShowIAP(OnIAPClosed, false);
    }

    /// <summary>
    /// Called whenever an IAP screen opened from here closes; it refreshes the counters and, if
    /// flagged, reopens the dragon unlock popup.
    /// </summary>
    private void OnIAPClosed()
    {
        UpdateCoinDiamondLabel();

        if (showUnlockIAP)
        {
            // The flag is cleared before the popup is reopened, so the popup returns only once per
            // IAP visit.
            showUnlockIAP = false;
            TryUnlockDragon(unlockDragonIdx);
        }
    }

    /// <summary>
    /// Starts a scroll gesture only when the touch begins inside the panel area.
    /// </summary>
    private void OnTouchBegan(Vector2 pos)
    {
        // Flips y to a top-left origin so that the touch point can be compared with scrollRect,
        // which uses GUI coordinates.
        pos.y = Screen.height - pos.y;
        focusOnScroll = scrollRect.Contains(pos);

        if (focusOnScroll)
        {
            startPosX = pos.x;
            lastPosX = startPosX;
        }
    }

    /// <summary>
    /// A touch whose net horizontal movement is under 10 pixels counts as a tap and centres the
    /// tapped item; a longer touch snaps from where the drag left the panel.
    /// </summary>
    private void OnTouchEnded(Vector2 pos)
    {
        if (focusOnScroll)
        {
            focusOnScroll = false;

            if (Mathf.Abs(lastPosX - startPosX) < 10)
            {
                // Example with uiScale 1: scroll 160, width 360, tap at dx 260 gives 160 + 260 -
                // 180 = 240, which snaps to staff tile 3. A tap at the centre, dx 180, keeps the
                // current tile.
                float dx = pos.x - scrollRect.x;

                float scrollX = activeScrollPanel.GetScrollX() * uiScale;
                scrollX = scrollX + dx;
                scrollX = scrollX - scrollRect.width / 2;

                gui.StartCoroutine(CSnapScrollToX(scrollX * in_uiScale));
            }
            else
            {
                // Already in panel units, so no scale conversion is needed.
                float scrollX = activeScrollPanel.GetScrollX();

                gui.StartCoroutine(CSnapScrollToX(scrollX));
            }
                

            // Cleared so that the next touch starts a new measurement.
            startPosX = 0;
            lastPosX = startPosX;
        }
    }

    /// <summary>
    /// Drags the active panel by the finger's horizontal movement while it stays inside scrollRect;
    /// moving the finger left increases the scroll.
    /// </summary>
    private void OnTouchMoved(Vector2 pos)
    {
        pos.y = Screen.height - pos.y;
        if (focusOnScroll && scrollRect.Contains(pos))
        {
            // Example: uiScale 2 and a finger moving from 300 to 260 scroll the panel by (300 -
            // 260) * 0.5 = 20 units.
            float dx = (lastPosX - pos.x) * in_uiScale;
            float scrollX = activeScrollPanel.GetScrollX();
            float newScrollX = scrollX + dx;

            activeScrollPanel.SetScrollX(newScrollX);
            lastPosX = pos.x;
        }
    }

    /// <summary>
    /// Returns true when it handled the back key by closing the parts popup; false lets the caller
    /// handle it.
    /// </summary>
    public bool OnBackPressed()
    {
        if(showAltBuyPopup)
        {
            showAltBuyPopup = false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Maps a staff tile to its StaffType. Tiles 0 to 2 keep their value, 3 and 4 become 7 and 8, 5
    /// is GOAT, 6 is BIRTHDAY, and 7 and above become value - 4, so tile 10 is 6.
    /// </summary>
    private GameEnum.StaffType GetStaffType(int customStaffTile)
    {
        switch (customStaffTile)
        {
            case 5:
                {
                    return GameEnum.StaffType.GOAT;
                }
            case 6:
                {
                    return GameEnum.StaffType.BIRTHDAY;
                }
            default:
                if (customStaffTile >= 3 && customStaffTile <= 4)
                {
                    return (GameEnum.StaffType)(customStaffTile + 4);
                }
                else if (customStaffTile >= 7)
                {
                    return (GameEnum.StaffType)(customStaffTile - 4);
                }
                else
                {
                    return (GameEnum.StaffType)customStaffTile;
                }
        }
    }

    /// <summary>
    /// Inverse of GetStaffType: values 0 to 2 keep their tile, 3 to 6 go to tiles 7 to 10, GOAT and
    /// BIRTHDAY go to 5 and 6, and any other value from 7 up moves back by 4, so 8 gives tile 4.
    /// GOAT and BIRTHDAY reach the switch only if their values are 7 or more.
    /// </summary>
    private int GetCustomStaffTile(GameEnum.StaffType type)
    {
        int index = (int)type;

        if (index < 3)
        {
            return index;
        }
        else if (index < 7)
        {
            return index + 4;
        }

        switch (type)
        {
            case GameEnum.StaffType.GOAT:
                {
                    return 5;
                }
            case GameEnum.StaffType.BIRTHDAY:
                {
                    return 6;
                }
            default:
                return index - 4;
        }
    }

    /// <summary>
    /// Maps a CostumeType to its tile: NEW_YEAR 1, IMLEK 2, BIRTHDAY 3, value 0 stays 0, and other
    /// values move up by 3, so value 2 goes to tile 5.
    /// </summary>
    private int GetCustomCostumeTile(GameEnum.CostumeType costume)
    {
        int index = (int)costume;

        switch(costume)
        {
            case GameEnum.CostumeType.NEW_YEAR:
                {
                    return 1;
                }
            case GameEnum.CostumeType.IMLEK:
                {
                    return 2;
                }
            case GameEnum.CostumeType.BIRTHDAY:
                {
                    return 3;
                }
            default:
                if(index > 0)
                {
                    return index + 3;
                }
                else
                {
                    return index;
                }
        }
    }

    /// <summary>
    /// Inverse of GetCustomCostumeTile: tiles 1 to 3 give values 3 to 5, tiles 4 and 5 give values
    /// 1 and 2, and tile 0 stays 0.
    /// </summary>
    private int GetCostumeIdx(int customCostumeTile)
    {
        if (customCostumeTile > 0)
        {
            switch (customCostumeTile)
            {
                case 1: // new year
                    return 3;
                case 2: // imlek
                    return 4;
                case 3: // birthday
                    return 5;
                default:
                    return customCostumeTile - 3; // XMas
            }
        }
        else
        {
            return customCostumeTile; // default costume
        }
    }

    private GameEnum.CostumeType GetCostumeType(int customCostumeTile)
    {
        return (GameEnum.CostumeType)GetCostumeIdx(customCostumeTile);
    }

    /// <summary>
    /// Accessory tiles and DragonAccType values are the same number; the switch has only a default
    /// case.
    /// </summary>
    private int GetCustomDragonAccTile(GameEnum.DragonAccType dragonAcc)
    {
        int index = (int)dragonAcc;

        switch (dragonAcc)
        {
            default:
                return index;
        }
    }

    private int GetDragonAccIdx(int customDragonAccTile)
    {
        switch (customDragonAccTile)
        {
            default:
                return customDragonAccTile;
        }
    }

    private GameEnum.DragonAccType GetDragonAccType(int customDragonAccTile)
    {
        return (GameEnum.DragonAccType)GetDragonAccIdx(customDragonAccTile);
    }

    /// <summary>
    /// Spends price in the given currency code: 0 coins, 2 to 5 the matching parts, and any other
    /// code, including 1, diamonds. Returns whether PersonalManager accepted the charge.
    /// </summary>
    private bool TryBuyStaff(int currency, int price)
    {
        switch (currency)
        {
            case 0: 
                return personalManager.UseCoins(price);
            case 2: 
                return personalManager.UsePart02(price);
            case 3: 
                return personalManager.UsePart03(price);
            case 4: 
                return personalManager.UsePart04(price);
            case 5:
                return personalManager.UsePart05(price);
            default: 
                return personalManager.UseDiamonds(price);
        }
    }

    /// <summary>
    /// Tries to buy the staff at the given tile. On failure with a part currency, it offers to pay
    /// the missing parts in coins; on failure with any other currency, it opens IAP.
    /// </summary>
    private bool TryBuyStaff(int customStaffIdx, int currency, int price)
    {
        bool success = TryBuyStaff(currency, price);

        if (success)
        {
            GameEnum.StaffType type = GetStaffType(customStaffIdx);

            OnBuyStaffSuccess(type);
        }
        else
        {
            // Only codes 2 to 5 are parts; the tables place them on tiles 1 to 4, which is the
            // range staffPartCoinPrices covers at tile - 1.
            if(currency >= 2 && currency <= 5)
            {
                int parts;
                int partsLeft;
                switch (currency)
                {
                    case 2:
                        parts = personalManager.GetPart02Count();
                        partsLeft = personalManager.GetPart02Left();
                        break;
                    case 3:
                        parts = personalManager.GetPart03Count();
                        partsLeft = personalManager.GetPart03Left();
                        break;
                    case 4:
                        parts = personalManager.GetPart04Count();
                        partsLeft = personalManager.GetPart04Left();
                        break;
                    default:
                        parts = personalManager.GetPart05Count();
                        partsLeft = personalManager.GetPart05Left();
                        break;
                }

                int coinTotalPrice = staffPartCoinPrices[customStaffIdx-1];
                // Coins per part are the tile's coin total divided by its part price, rounded up,
                // then multiplied by the parts still missing. Example: tile 1 costs 5 parts and
                // has 2500 coins, so 500 per part; 3 parts left gives 1500.
                altCoinCost = partsLeft * Mathf.CeilToInt(coinTotalPrice / (float)price);

                // Shows the parts the player holds, with the icon of this currency, next to the
                // coin offer.
                ShowAlternativeBuyPopup(currencyTextures[currency], parts, altCoinCost);
            }
            else
            {
                // show iap
                gui.ShowIAP(OnIAPClosed, true);
            }
        }

        return false;
    }

    /// <summary>
    /// Charges coinCost in coins. On success it spends the whole current count of the part that
    /// belongs to the staff type, closes the popup and unlocks and equips the staff; on failure it
    /// opens IAP.
    /// </summary>
    private void TryAltBuyStaff(GameEnum.StaffType type, int coinCost)
    {
        bool success = TryBuyStaff(0, coinCost);

        if(success)
        {
            // LEVEL2 to LEVEL4 use parts 02 to 04; every other type uses parts 05.
            switch(type)
            {
                case GameEnum.StaffType.LEVEL2:
                    personalManager.UsePart02(personalManager.GetPart02Count()); 
                    break;
                case GameEnum.StaffType.LEVEL3:
                    personalManager.UsePart03(personalManager.GetPart03Count()); 
                    break;
                case GameEnum.StaffType.LEVEL4:
                    personalManager.UsePart04(personalManager.GetPart04Count()); 
                    break;
                default:
                    personalManager.UsePart05(personalManager.GetPart05Count());
                    break;
            }

            showAltBuyPopup = false;
            OnBuyStaffSuccess(type);
        }
        else
        {
            gui.ShowIAP(OnIAPClosed, true);
        }
    }

    /// <summary>
    /// Shared finish for both staff purchase paths: unlock, swap the buttons, hide the price, show
    /// a message that refreshes the counters on close, and equip.
    /// </summary>
    private void OnBuyStaffSuccess(GameEnum.StaffType type)
    {
        personalManager.UnlockStaff(type);

        bool unlocked = personalManager.HasStaff(type);
        selectButton.Visible = unlocked;
        buyButton.Visible = !unlocked;
        priceLabel.Visible = !unlocked;

        gui.ShowMessage("Purchase Success!", UpdateCoinDiamondLabel);

        Select(currTile);
    }

    /// <summary>
    /// Indexes currencyTextures by currency code, so the code must be between 0 and 5.
    /// </summary>
    private static Texture GetCurrencyTexture(int currency)
    {
        return currencyTextures[currency];
    }

    /// <summary>
    /// Dragon missions offer only coins or diamonds, so the flag picks texture 0 or 1.
    /// </summary>
    private static Texture GetDragonCurrencyTexture(bool costCoin)
    {
        return GetCurrencyTexture(costCoin ? 0 : 1);
    }

    /*=== BUY PARTS ===*/

    private void InitAlternateBuyStaff()
    {
        // Builds the coin-for-parts popup once; ShowAlternativeBuyPopup calls it lazily and then
        // fills in its text and positions.
        Texture texture = GUIManager.LoadTextureNew("bg_popup_small");

        // Centres the popup on the point (240, 400) in GUI units.
        Rect rect = new Rect(
            240 - texture.width / 2,
            400 - texture.height / 2,
            texture.width,
            texture.height
            );
        altBuyPopup = new GBox(texture);
        altBuyPopup.SetBounding(rect);

        // top coin label
        texture = GUIManager.LoadTextureNew("label_angka");
        Rect rectCoin = new Rect(40, 40, texture.width, texture.height);

        GBox coinlabelBg = new GBox(texture);
        coinlabelBg.SetBounding(rectCoin);
        altBuyPopup.Add(coinlabelBg);

        altCoinLabel = new GImageLabel(
            currencyTextures[0],
            "0",
            GUIManager.DefaultLabelStyle2
            );
        altCoinLabel.SetBounding(6, 9, 114, 30);
        altCoinLabel.SetTextOffset(-1, 0);
        coinlabelBg.Add(altCoinLabel);

        // top buy coin button
        Texture buttonBg1 = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
        Texture buttonFill1 = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");

        altBuyCoinButton = new MenuButton(
            buttonBg1,
            GUIManager.LoadTextureNew("Buttons/btb_plus"),
            buttonFill1,
            null
            );
        altBuyCoinButton.SetBounding(
            15 + rectCoin.x + rectCoin.width - rectCoin.height,
            40,
            rectCoin.height,
            rectCoin.height
            );
        altBuyCoinButton.OnPressed = OnPressed;

        altBuyPopup.Add(altBuyCoinButton);

        // texts

        altHaveLabel = new GLabel("You only have", null);
        // The x of 0 is temporary; ShowAlternativeBuyPopup recentres this label for each text.
        altHaveLabel.SetBounding(0, 120, 200, 30);
        altBuyPopup.Add(altHaveLabel);

        // Its icon and count are filled in per currency when the popup is shown.
        altPartLabel = new GImageLabel(null, string.Empty, null);
        altPartLabel.SetBounding(0, 117, 200, 36);
        altPartLabel.SetTextOffset(2, 0);
        altBuyPopup.Add(altPartLabel);

        GUIStyle style = new GUIStyle(GUIManager.DefaultLabelStyle);
        style.alignment = TextAnchor.UpperCenter;

        altUnlockLabel = new GLabel("Do you want to unlock this rod", style);
        altUnlockLabel.SetBounding(60, 160, 350, 30);
        altBuyPopup.Add(altUnlockLabel);

        altForLabel = new GLabel("for", null);
        altForLabel.SetBounding(0, 195, 200, 30);
        altBuyPopup.Add(altForLabel);

        // Always shows the coin icon, because this line gives the coin price.
        altCoinCostLabel = new GImageLabel(currencyTextures[0], string.Empty, null);
        altCoinCostLabel.SetBounding(0, 192, 200, 36);
        altCoinCostLabel.SetTextOffset(2, 0);
        altBuyPopup.Add(altCoinCostLabel);

        // unlock button
        Texture buttonFill2 = GUIManager.LoadTextureNew("Buttons/gelembung_air_panjang");
        Texture buttonBg2 = GUIManager.LoadTextureNew("Buttons/base_button_panjang_biru");

        altBuyButton = new MenuButton(
            buttonBg2,
            GUIManager.LoadTextureNew("Buttons/btx_unlock"),
            buttonFill2,
            null
            );
        // Centred on x 235 inside the popup, the same centre that ShowAlternativeBuyPopup uses for
        // its text lines.
        altBuyButton.SetBounding(
            235 - buttonBg2.width / 2,
            260,
            buttonBg2.width,
            buttonBg2.height
            );
        altBuyButton.OnPressed = OnPressed;

        altBuyPopup.Add(altBuyButton);

        Texture buttonBg3 = GUIManager.LoadTextureNew("Buttons/base_button_bulat_merah");
        altCloseButton = new MenuButton(
            buttonBg3,
            GUIManager.LoadTextureNew("Buttons/btb_close"),
            buttonFill1,
            null
            );
        // Placed at the top-right corner, 10 units in from both edges.
        altCloseButton.SetBounding(
            rect.width - buttonBg3.width - 10,
            10,
            buttonBg3.width,
            buttonBg3.height
            );
        altCloseButton.OnPressed = OnPressed;

        altBuyPopup.Add(altCloseButton);
    }

    /// <summary>
    /// Reused for each width measurement in ShowAlternativeBuyPopup.
    /// </summary>
    private GUIContent altContent = new GUIContent();

    /// <summary>
    /// Fills the popup with the part icon, the part count, the coin cost and the player's coins,
    /// centres both text lines around x 235, and then shows it.
    /// </summary>
    private void ShowAlternativeBuyPopup(Texture partTex, int parts, int coinCost)
    {
        // Built on first use only.
        if (altBuyPopup == null)
        {
            InitAlternateBuyStaff();
        }

        string partText = GUIManager.FormatNumber(parts);
        string coinCostText = GUIManager.FormatNumber(coinCost);

        altPartLabel.Image = partTex;
        altPartLabel.Text = partText;
        altCoinCostLabel.Text = coinCostText;
        altCoinLabel.Text = GUIManager.FormatNumber2(personalManager.GetCoinsCount());

        GUIStyle style = GUIManager.DefaultLabelStyle;

        float minWidth, maxWidth;
        Rect coinLabelRect;

        altContent.text = "You only have mm " + partText;
        style.CalcMinMaxWidth(altContent, out minWidth, out maxWidth);
        // The whole line is measured with DefaultLabelStyle and centred; for example, a maximum
        // width of 300 starts it at 235 - 150 = 85.
        float coinLabelX = 235 - maxWidth / 2;

        coinLabelRect = altHaveLabel.GetBounding();
        coinLabelRect.x = coinLabelX;
        altHaveLabel.SetBounding(coinLabelRect);

        coinLabelRect = altPartLabel.GetBounding();
        // The part count and icon sit a fixed 170 units after the start of the line, so changing
        // the "You only have" text means changing this offset.
        coinLabelRect.x = coinLabelX + 170;
        altPartLabel.SetBounding(coinLabelRect);

        altContent.text = "for c " + coinCostText + " ?";
        style.CalcMinMaxWidth(altContent, out minWidth, out maxWidth);
        float coinCostLabelX = 235 - maxWidth / 2;

        coinLabelRect = altForLabel.GetBounding();
        coinLabelRect.x = coinCostLabelX;
        altForLabel.SetBounding(coinLabelRect);

        coinLabelRect = altCoinCostLabel.GetBounding();
        // The cost label sits a fixed 40 units after "for".
        coinLabelRect.x = coinCostLabelX + 40;
        altCoinCostLabel.SetBounding(coinLabelRect);

        // From here on, Draw greys out the main screen and OnBackPressed can close the popup.
        showAltBuyPopup = true;
    }
}

/*
 * Scrolling credits popup. Init stacks job and name labels in a scroll panel inside a popup box
 * and converts the panel's rectangle to screen pixels for touch tests. Enter resets the scroll,
 * subscribes the touch handlers and starts CRollCredits, which advances the scroll each frame and
 * wraps it; Exit unsubscribes and clears enabled, which ends that loop. A touch inside the panel
 * pauses the roll and drags the content, and the release hands a fling speed to CScrollY and
 * resumes the roll.
 */
using UnityEngine;
using System.Collections;

internal class CreditsScreen : IScreen
{
	private const int START_X = 20;
	private const int LABEL_WIDTH = 356;
	private const int JOB_HEIGHT = 33;
	private const int NAME_HEIGHT = 30;

	private const int SCROLL_WIDTH = 396;
	private const int SCROLL_HEIGHT = 577;
	/// <summary>
	/// Total scroll height; CRollCredits wraps once the scroll reaches 1907 - 577 = 1330.
	/// </summary>
	private const int CONTENT_HEIGHT = 1907;
	private const float DECELERATION = -200;
			
	GBox box;

	GImageLabel coinLabel;
	GScrollPanel itemPanel;

	GButton backButton;
	Rect scrollRect;

	GameGUI gui;

	GUIStyle jobStyle;
	GUIStyle nameStyle;

	float startTouchTime;
	float startPosY;
	float lastPosY;
	bool focusOnScroll;
	bool scrolling;
	float scrollY;
	float scrollSpeed;

	bool enabled;
	bool autoScrolling;
	
	public CreditsScreen(GameGUI guiScreen) {
		gui = guiScreen;
		Init();
	}

	void Init() {
		Texture texBackground = GUIManager.LoadTextureNew("bg_popup_large");
		Rect boundingBox = new Rect(5f, 5f, texBackground.width, texBackground.height);
		box = new GBox(texBackground);
		box.SetBounding(boundingBox);

		itemPanel = new GScrollPanel(new Vector2(SCROLL_WIDTH, CONTENT_HEIGHT));
		itemPanel.SetBounding(37f, 65f, SCROLL_WIDTH, SCROLL_HEIGHT);
		box.Add(itemPanel);

		nameStyle = new GUIStyle(GUIManager.DefaultLabelStyle);
		nameStyle.alignment = TextAnchor.UpperCenter;
		jobStyle = new GUIStyle(GUIManager.TitleLabelStyle);
		jobStyle.alignment = TextAnchor.UpperCenter;
		jobStyle.fontSize = NAME_HEIGHT;
		GLabel jobLabel;
		GLabel nameLabel = null;
		// Content starts one viewport height down, so the first label sits at y 577 below a blank
		// stretch.
		int y = SCROLL_HEIGHT;

		string[] job_texts = new string[] {"Project Manager &\nGame Design", 
													  "Level Designer", 
													  "Programmer", 
													  "3D Artist", 
													  "UI Designer", 
													  "Background Music", "Special Thanks" };

		string[] name_texts = new string[] {"Alden Morrow", 
													   "Bram Morrow", 
													    "Colin Vance", 
													    "Dario Fenwick", 
													    "Alden Morrow", 
													    "Ewan Holt",
													    "Finn Garrow\nGreta Lind\nHana Tessel"};

		for (int i = 0; i < job_texts.Length; i++)
		{
			jobLabel = CreateJobLabel(job_texts[i], y);
			nameLabel = CreateNameLabel(name_texts[i], y);
			itemPanel.Add(jobLabel);
			itemPanel.Add(nameLabel);
			// The first job text has two lines, so its label height is doubled to 66 and its name
			// moves to 577 + 66 = 643. The next pair starts 133 lower at 710, and later pairs are
			// 100 apart, so the last pair starts at 1210.
			if (i == 0)
			{
				Rect jobRect = jobLabel.GetBounding();
				jobRect.height = 2f * jobRect.height;
				jobLabel.SetBounding(jobRect);
				Rect nameRect = nameLabel.GetBounding();
				nameRect.y = jobRect.y + jobRect.height;
				nameLabel.SetBounding(nameRect);
				y += 100 + JOB_HEIGHT;
			}
			else
			{
				y += 100;
			}
		}

		if (nameLabel != null)
		{
			Rect nameRect = nameLabel.GetBounding();
			nameRect.height = nameRect.height * 3f;
			nameLabel.SetBounding(nameRect);
		}

		float uiScale = GameGUI.UIScale;
		Vector3 posOffset = GameGUI.PosOffset;

		// Converts the box-relative panel rectangle to screen pixels by adding the box and GUI
		// offsets and then scaling: x becomes (37 + 5 + PosOffset.x) * UIScale.
		scrollRect = itemPanel.GetBounding();
		scrollRect.x += boundingBox.x + posOffset.x;
		scrollRect.y += boundingBox.y + posOffset.y;
		scrollRect.x *= uiScale;
		scrollRect.y *= uiScale;
		scrollRect.width *= uiScale;
		scrollRect.height *= uiScale;
		float y1 = 730;
		Texture texBackOverlay = GUIManager.LoadTextureNew("Buttons/gelembung_air_bulat");
		Texture texBackBase = GUIManager.LoadTextureNew("Buttons/base_button_bulat");
		backButton = new MenuButton(texBackBase, GUIManager.LoadTextureNew("Buttons/btb_back"), texBackOverlay, null);
		backButton.SetBounding(20, y1, texBackBase.width, texBackBase.height);
		backButton.OnPressed = OnPressed;

	}

	GLabel CreateJobLabel(string jobText, int y) {
		var gLabel = new GLabel(jobText, jobStyle);
		gLabel.SetBounding(START_X, y, LABEL_WIDTH, JOB_HEIGHT);
	    return gLabel;
	}

	GLabel CreateNameLabel(string nameText, int y) {
		var gLabel = new GLabel(nameText, nameStyle);
		gLabel.SetBounding(START_X, y + JOB_HEIGHT, LABEL_WIDTH, NAME_HEIGHT);
		return gLabel;
	}

	private void OnPressed(GButton b)
	{
        // backing to main
		GUIManager.Instance.BackPressedOnMain();
	}

	#region Screen implementation
	public void Enter()
	{
	    itemPanel.SetScrollY(0);

		TouchManager.OnTouchBegan += OnTouchBegan;
		TouchManager.OnTouchMoved += OnTouchMoved;
		TouchManager.OnTouchEnded += OnTouchEnded;
		
		enabled = true;
	    gui.StartCoroutine(CRollCredits());
	}
	
	public void Draw()
	{
		box.Draw();
		backButton.Draw();

	}
	
	public void Exit()
	{
		enabled = false;
		TouchManager.OnTouchBegan -= OnTouchBegan;
		TouchManager.OnTouchMoved -= OnTouchMoved;
		TouchManager.OnTouchEnded -= OnTouchEnded;
	}
	
	public bool OnBackPressed()
	{
	    return false;
	}

	#endregion

	#region touch handlers

	void OnTouchBegan(Vector2 pos)
	{
		// Flips y from touch coordinates, whose origin is bottom-left, to GUI coordinates, whose
		// origin is top-left, so it can be tested against scrollRect.
		pos.y = Screen.height - pos.y;
		focusOnScroll = scrollRect.Contains(pos);
		if (focusOnScroll && itemPanel.Visible) {
		    // A touch during a fling stops it; clearing scrolling makes the running CScrollY loop
		    // exit on its next frame.
		    if (scrolling)
		    {
				scrolling = false;
		        scrollSpeed = 0f;
		    }
			startPosY = pos.y;
			lastPosY = startPosY;
			startTouchTime = Time.time;

			autoScrolling = false;
		}
	}

	void OnTouchEnded(Vector2 pos)
	{
		if (focusOnScroll && itemPanel.Visible) {
			pos.y = Screen.height - pos.y;

			focusOnScroll = false;
			// Speed is the distance since the last move event divided by five times the whole
			// touch duration. Example: a release 10 units above the last point after 0.4 s gives
			// 10 / 2 = 5 per frame.
			float touchTime = (Time.time - startTouchTime) * 5f;
			float speed = (lastPosY - pos.y) / touchTime;
			gui.StartCoroutine(CScrollY(speed));
			
			startPosY = 0f;
			lastPosY = startPosY;

			if (!autoScrolling)
			    autoScrolling = true;
		}
	}

	void OnTouchMoved(Vector2 pos)
	{
		if (focusOnScroll && itemPanel.Visible) {
			pos.y = Screen.height - pos.y;
			
			if (scrollRect.Contains(pos))
			{
				float touchMoved = lastPosY - pos.y;
				float itemPanelScrollY = itemPanel.GetScrollY();
				float itemPanelNextScrollY = itemPanelScrollY + touchMoved;
				itemPanel.SetScrollY(itemPanelNextScrollY);
				lastPosY = pos.y;
			}
			else
			{
				// Flips y back to touch coordinates, because OnTouchEnded flips it again.
				pos.y = Screen.height - pos.y;
				OnTouchEnded(pos);
			}
			
		}
	}
	#endregion 

	/// <summary>
	/// If a fling is already running, this call only swaps in the new position and speed for that
	/// loop and returns. A speed of 0.5 or less starts no motion.
	/// </summary>
	IEnumerator CScrollY(float speed)
	{
		scrollY = itemPanel.GetScrollY();
		scrollSpeed = speed;
		if (scrolling) yield break;
		
		scrolling = true;
		bool anyScroll = Mathf.Abs(scrollSpeed) > 0.5f;
	    while (scrolling && anyScroll)
	    {
			yield return null;

			bool negative = (scrollSpeed < 0);
			// The sign is flipped for negative speeds, so the speed always shrinks; at 60 fps it
			// loses about 3.3 per frame.
			float deceleration = DECELERATION * Time.deltaTime;
			if (negative) deceleration = -deceleration;
			scrollSpeed += deceleration;
			scrollY += scrollSpeed;
			itemPanel.SetScrollY(scrollY);
			if (negative)
			{
				// A stored scroll larger than the requested one means the panel did not move that
				// far this way, so the speed is zeroed; otherwise motion continues while the speed
				// stays below -0.5.
				if (scrollY < itemPanel.GetScrollY())
				{
					scrollSpeed = 0f;
				}
				else
				{
					anyScroll = scrollSpeed < -0.5f;
				}
			}
			else
			{
				if (scrollY > itemPanel.GetScrollY())
				{
					scrollSpeed = 0f;
				}
				else
				{
					anyScroll = scrollSpeed > 0.5f;
				}
			}
	    }
		scrolling = false;
	}
	
	IEnumerator CRollCredits() {
	    // Starting at 288 rather than 0 skips about half of the blank lead-in above the first
	    // label at 577.
	    itemPanel.SetScrollY(288);
	    autoScrolling = true;
	    // This local shadows the scrollY field used by CScrollY, so the two loops track separate
	    // positions.
	    float scrollY = itemPanel.GetScrollY();
		float endScrollY = itemPanel.GetContentSize().y - SCROLL_HEIGHT;
	    while (enabled)
		{
			do
			{
				yield return null;
				if (autoScrolling)
				{
					itemPanel.SetScrollY(scrollY + 1f);
				}
				scrollY = itemPanel.GetScrollY();
			}
			while (enabled && (scrollY < endScrollY));
			itemPanel.SetScrollY(0f);
			scrollY = 0;
		}
	}

}

/*
 * Builds and runs a swipeable, paged collection screen of player skins. Init spawns a view of
 * every skin prefab, lays the views out in grids of PageWidth by PageHeight per page, adds
 * pagination dots and locked-page panels, and sets up the swipe control. Each frame, Update turns
 * mouse swipes into page steps, places the pages and dots from the control's smoothed value, and
 * drives the two-phase animation that moves a newly unlocked skin into its grid slot. The inactive
 * flag, toggled by MakeInactive and MakeActive, gates swipes and button handlers while animations,
 * popups or the skin page are showing. Unload and OnBackClick tear the screen down and restore the
 * camera and game objects.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

using SmartLocalization;

public class UICollection : MonoBehaviour
{
    public Image img_everyplay_thumb;


    public Button btn_back;
	public Button btn_share;

	/// <summary>
	/// Background colour applied to the main camera while the collection is open; the previous
	/// colour is saved in prevCameraColor and put back by Unload.
	/// </summary>
	public Color cameraBgColor;

	public RectTransform counterPanel;
	public Text lbl_totalCount;
	public Text lbl_unlockedCount;
	private Color prevCameraColor;

	/// <summary>
	/// Spacing between page origins; InitSwipeControl also uses it as the swipe control's part
	/// width and to derive maxXPos.
	/// </summary>
	private float PageDistance = 4.8f;
	private float maxXPos = 30f;

	private bool initialized = false;
	/// <summary>
	/// pages, skins and pagination are filled by Init; pagination[i] is the dot for pages[i], and
	/// skins holds every spawned view in prefab order.
	/// </summary>
	private GameObject[]	pages;
	private Player[]		skins;
	private Image[]			pagination;
	private Color defaultPaginationColor;

	[Space(10)]
	public Transform Container;
	public SwipeControl swipeCtrl;
	private float minXPos;
	private float xDist;
	/// <summary>
	/// Set to 1 / swipeCtrl.maxValue, so (i - smoothValue) scaled by xDist gives each page's
	/// offset.
	/// </summary>
	private float swipeSmoothFactor = 1.0f;
	private float rememberYPos;

	public Button btn_gacha;

	public Material LockedSkinMat;
	public UILockedPagePanel lockedPagePanelPrefab;
	
	// Unlocking skin
	private bool isMovingUnlockingSkin = false;
	private Vector3 unlockStartPos;
	private Vector3 unlockTargetPos;
	private Vector3 unlockStartScale;
	private float t;
	public float unlockingSkinMoveSpeed = 1.0f;
	private Transform unlockingSkin;
	private UIPanelCrystals unlockingSkinCryPanel;
	private Transform lockingSkin;
	private Player initSkin;
	private bool isScalingBack = false;
	public ParticleSystem psUnlocking;
	/// <summary>
	///  PAGES
	/// </summary>
	private Vector2 startSwipePos;
	private bool isSwiping = false;
	public float swipeLen = 0;
	/// <summary>
	/// Set to +1 or -1 by DetectSwipe and added to the swipe control's current page.
	/// </summary>
	private float swipeDir = 0f;

	/// <summary>
	/// Page index treated as current; MakeInactive keeps this page visible while hiding the others.
	/// </summary>
	int SelectedIndex = -1;

	public AudioClip shakeSound;
	public UIPopup uiPopupPush;

	/// <summary>
	/// Holds the callback of the most recently shown dialog; the static close handler reports the
	/// result to it.
	/// </summary>
	static Action<bool> dialogCallback;

	bool isSelected = false;

	public AudioClip pageUnlockClip;

	public ScreenshotShare share;
	public UIPopupShare popupShare;


	/// <summary>
	/// Positions every page from the swipe control's smoothed value and grows and brightens the
	/// pagination dot nearest to it. Example with 3 pages: maxValue 2, factor 0.5, xDist 14.4, step
	/// 7.2; at smoothValue 1, page 0 sits at -7.2, page 1 at 0 and page 2 at 7.2. Dot 1 gets scale
	/// DefaultPaginationScale + 1 and alpha +0.5, while its neighbours get nothing. At smoothValue
	/// 0.5, dots 0 and 1 each get +0.5 scale and +0.25 alpha.
	/// </summary>
	private void SetSlideSkinsPositions()
	{
		// With zero or one page the factor would divide by a maxValue of 0, so the layout is left
		// alone.
		if (pages.Length <= 1) return;
		// set pages positions
		swipeSmoothFactor = 1.0f / swipeCtrl.maxValue;
		for (int i = 0; i < pages.Length; i++)
		{
			Vector3 pos = Vector3.zero;
			pos.x = minXPos + i * (xDist * swipeSmoothFactor) - swipeCtrl.smoothValue * (swipeSmoothFactor * xDist);
			pagination[i].transform.localScale = DefaultPaginationScale + Vector3.one * (1.0f - Mathf.Clamp(Mathf.Abs(i - swipeCtrl.smoothValue), 0.0f, 1.0f));
			Color paginationColor = defaultPaginationColor;
			paginationColor.a = defaultPaginationColor.a + ((1.0f - Mathf.Clamp(Mathf.Abs(i - swipeCtrl.smoothValue), 0.0f, 1.0f)) * 0.5f);
			pagination[i].color = paginationColor;
			pages[i].transform.localPosition = pos;
		}
	}

	/// <summary>
	/// Detects a swipe; the direction is stored in swipeDir.
	/// </summary>
	private bool DetectSwipe()
	{
		// Gated so that swipes cannot change page while the screen is inactive.
		if (inactive) return false;
		if (Input.GetMouseButtonDown(0))
		{
			startSwipePos = Input.mousePosition;
			swipeDir = 0f;
		}
		else
		   if (Input.GetMouseButtonUp(0))
		{
			// The length is a fraction of screen width, and dragging left gives a positive value,
			// which means the next page. Example: width 1080, press at x 800 and release at x 200
			// gives 0.556, so with swipeLen 0.1 swipeDir becomes +1.
			float len = (startSwipePos.x - Input.mousePosition.x) / Screen.width;
			if (Mathf.Abs(len) > swipeLen)
			{
				swipeDir = Mathf.Sign(len);
				return true;
			}
		}
		return false;
	}

	public void Update()
	{
		// Nothing runs until Init has built pages and skins.
		if (!initialized) return;

		if (Input.GetKeyDown(KeyCode.Escape))
        {
			// Escape goes back when the back button is usable and the share popup is closed; when
			// the back button is hidden, as during the unlock flow, Escape quits the application.
			if(btn_back.isActiveAndEnabled && btn_back.interactable && !popupShare.isActiveAndEnabled)
				OnBackClick();
            else if (!btn_back.isActiveAndEnabled && !popupShare.isActiveAndEnabled)
			{
				Application.Quit();
				return;
			}
        }

		if (DetectSwipe())
		{
			// The page is clamped to 0 to pages.Length - 1, so swiping past either end has no
			// effect.
			swipeCtrl.currentValue += (int)swipeDir;
			if (swipeCtrl.currentValue < 0)
				swipeCtrl.currentValue = 0;
			else
				if (swipeCtrl.currentValue >= pages.Length)
					swipeCtrl.currentValue = pages.Length - 1;
		}

		if (swipeCtrl.enabled)
		{
			SetSlideSkinsPositions();
			// A page counts as selected only when the smoothed value is within 0.33 of a whole
			// number. For example, 1.2 selects page 1, while 1.5 deselects. Re-selection after a
			// deselect is what lets Select start a pending page-unlock animation.
			if (Mathf.Abs(swipeCtrl.smoothValue - Mathf.Round(swipeCtrl.smoothValue)) < 0.33f)
			{
				SelectedIndex = Mathf.RoundToInt(swipeCtrl.smoothValue);
				SelectedIndex = Mathf.Clamp(SelectedIndex, 0, pages.Length - 1);
				Select();
			}
			else
			{
				Deselect();
			}
		}

		// Phase one, which takes 1 / unlockingSkinMoveSpeed seconds: the unlocked skin slides from
		// its start to the locked view's position while shrinking to 0.8, and the locked view
		// scales down to zero.
		if (isMovingUnlockingSkin)
		{
			t += Time.deltaTime * unlockingSkinMoveSpeed;
			unlockingSkin.transform.position = Vector3.Lerp(unlockStartPos, unlockTargetPos, t);
			unlockingSkin.transform.localScale = Vector3.Lerp(unlockStartScale, Vector3.one * 0.8f, t);
			lockingSkin.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, t);
			// On arrival, the positions are snapped, the particle burst plays at the target, and t
			// and the start scale are reset for phase two.
			if (t >= 1)
			{
				isMovingUnlockingSkin = false;
				unlockingSkin.transform.position = unlockTargetPos;
				lockingSkin.transform.localScale = Vector3.zero;

				psUnlocking.transform.position = unlockTargetPos;
				psUnlocking.Play();
				isScalingBack = true;
				t = 0;
				unlockStartScale = unlockingSkin.transform.localScale;
			}
		}
		if (isScalingBack)
		{
			// Phase two runs at half speed, so it takes twice as long as phase one, and grows the
			// skin back to full scale.
			t += Time.deltaTime * unlockingSkinMoveSpeed/2f;
			unlockingSkin.transform.localScale = Vector3.Lerp(unlockStartScale, Vector3.one, t);
			if (t >= 1)
			{
				unlockingSkin.transform.localScale = Vector3.one;
				isScalingBack = false;

				UIController.Instance.anim.Play("UICounterLabel", 0, 0);

				// The crystal panel, detached from the locked view during Init, is reparented to
				// the unlocked skin so it follows it from now on.
				unlockingSkinCryPanel.transform.SetParent(unlockingSkin.transform,true);
			}
		}
}

	/// <summary>
	/// Recomputes the unlocked count as total prefabs minus locked skins, zero-padded to two
	/// digits, so 7 shows as "07". This replaces the lowered value that Init shows during the
	/// unlock flow.
	/// </summary>
	public void IncLblUnlockedSkinsCount()
    {
		lbl_unlockedCount.text = (GameController.Instance.skinsController.playerPrefabs.Count - GameController.Instance.skinsController.LockedSkinsCount).ToString("D2");
	}

	/// <summary>
	/// Deferred by a frame: shakes the container for 0.5 s, changes the music track and reactivates
	/// the screen. MakeActive waits 0.1 s when a recording must first be stopped.
	/// </summary>
	public void OnCounterAnimEnded()
    {
		StartCoroutine(Timer.NextFrame(() =>
		{
			var animator = Container.GetComponent<Animator>();
			animator.enabled = true;
			animator.Play("UICollectionShacker", 0, 0f);

			SfxController.Instance.ChangeMusicTrack(false, true);
			StartCoroutine(Timer.Start(0.5f, false, () => { animator.enabled = false; }));

			if (Everyplay.IsRecording())
			{
				StartCoroutine(Timer.Start(0.1f, false, () => { MakeActive(); GameController.Instance.StopEveryplayRecording(true); }));
			}
			else
			{
				MakeActive();
			}

			
			// The rate dialog appears only after exactly 3 or 8 completed levels, with internet
			// available and no earlier rate click. Otherwise, if notification permission was never
			// requested and more than one level is done, the push popup is shown, and swipes stay
			// blocked until its callback runs.
			if (AdsController.HasInternetConnection && !RateTool.Instance.WasRateClicked && ( GameController.Instance.LevelsCompletedCount == 3 || GameController.Instance.LevelsCompletedCount == 8))
			 {
				StartCoroutine(Timer.Start(0.5f, false, () => {

					Debug.Log("ShowDialog " + RateTool.Instance.WasRateClicked + " " + GameController.Instance.LevelsCompletedCount);
								ShowDialog(string.Empty, "msgbox_rate_fun", "msgbox_yes", "msgbox_no", HavingFun);
				}));
			 }

			else if (!LocalNotificationsHelper.IsNotificationPermissionRequested && GameController.Instance.LevelsCompletedCount > 1){
				inactive=true;
				uiPopupPush.Show(()=>			
		   	{
					inactive = false;
					LocalNotificationsHelper.RequestNotificationsPermission();
				});
			}
		}));
	}



	/// <summary>
	/// Resolves the four keys through the localization manager and opens a two-button Android
	/// dialog. OnClose replaces any earlier stored callback, so only the latest dialog's callback
	/// is reachable.
	/// </summary>
	public static void ShowDialog(string titleKey, string contentKey, string okBtnKey, string noBtnKey, Action<bool> OnClose)
	{
		dialogCallback = OnClose;

		LanguageManager languageManager = LanguageManager.Instance;

		string title = languageManager.GetTextValue(titleKey);
		string content = languageManager.GetTextValue(contentKey);
		string okBtn = languageManager.GetTextValue(okBtnKey);
		string noBtn = languageManager.GetTextValue(noBtnKey);

		AndroidDialog dialog = AndroidDialog.Create(title, content, okBtn, noBtn);

		dialog.ActionComplete += OnDialogAndroidClose;
	}

	/// <summary>
	/// Results other than a positive or negative click are ignored and invoke no callback.
	/// </summary>
	static void OnDialogAndroidClose(AndroidDialogResult result)
	{
		switch (result)
		{
			case AndroidDialogResult.PositiveClick:
				dialogCallback.Invoke(true);
				break;
			case AndroidDialogResult.NegativeClick:
				dialogCallback.Invoke(false);
				break;
		}
	}

	/// <summary>
	/// Logs the answer to the first rate question; a yes chains into a second dialog whose answer
	/// goes to RateUs.
	/// </summary>
	void HavingFun(bool yes)
	{
		if (yes)
		{
			string eventName = "Having_fun";
			Dictionary<string, string> eventParameters = new Dictionary<string, string>();
			eventParameters.Add("Answer", "Yes");
			AnalyticsController.LogEvent(eventName, eventParameters);

			ShowDialog(string.Empty, "msgbox_rate_ask", "msgbox_ok", "msgbox_cancel", RateUs);
		}
		else
		{
			string eventName = "Having_fun";
			Dictionary<string, string> eventParameters = new Dictionary<string, string>();
			eventParameters.Add("Answer", "No");
			AnalyticsController.LogEvent(eventName, eventParameters);

			Debug.Log("HavingFun no");
		}
	}

	/// <summary>
	/// A yes opens the menu's rate action; either answer is logged under the same event name with a
	/// Yes or No parameter.
	/// </summary>
	void RateUs(bool yes)
	{
		if (yes)
		{
			UIController.Instance.uiMenu.OnRateClick();

			string eventName = "Ask to rate";
			Dictionary<string, string> eventParameters = new Dictionary<string, string>();
			eventParameters.Add("Answer", "Yes");
			AnalyticsController.LogEvent(eventName, eventParameters);
		}
		else
		{
			string eventName = "Ask to rate";
			Dictionary<string, string> eventParameters = new Dictionary<string, string>();
			eventParameters.Add("Answer", "No");
			AnalyticsController.LogEvent(eventName, eventParameters);
			Debug.Log("RateUs no");
		}
	}

	/// <summary>
	/// Marks the current page as selected and, when a page unlock is pending, starts its animation.
	/// Passing noTransition skips the early return and never starts the animation, which Init and
	/// instant scrolling rely on.
	/// </summary>
	void Select(bool noTransition = false)
	{
		if (isSelected && !noTransition) return;
		isSelected = true;
		if (isPageUnlocking && !noTransition)
			RunUnlockAnim();
	}

	/// <summary>
	/// After 1 s, restarts the page-unlock particles, hides the locked panel on the page at the
	/// current swipe value, clears the pending flag and reactivates the screen. MakeActive does not
	/// loop back here because PageUnlock has already reset LastUnlockedPageIndex to -1.
	/// </summary>
	void RunUnlockAnim()
	{
		StartCoroutine(Timer.Start(1.0f, () =>
		{
			pageUnlockPS.Stop();
			pageUnlockPS.Play();
			var curPage = pages[Mathf.RoundToInt(swipeCtrl.currentValue)];
			var panel = curPage.GetComponentInChildren<UILockedPagePanel>();
			if (panel)
				panel.gameObject.SetActive(false);
			isPageUnlocking = false;
			MakeActive();
			SfxController.PlaySound(pageUnlockClip);
		}));
	}

	void Deselect()
	{
		if (!isSelected) return;
		isSelected = false;
	}

	void OnSkinExpired(){
		btn_gacha.gameObject.SetActive(true);
	}

	/// <summary>
	/// Builds the whole screen, and a second call does nothing until Unload clears initialized.
	/// With _isUnlocking set, it also stages the animation that moves the newly won skin from the
	/// level-complete view into its slot, keeping input disabled meanwhile.
	/// </summary>
	public void Init(Player _initSkin, bool _isUnlocking = false)
	{


		if (initialized) return;
		isUnlocking = _isUnlocking;

		lockedPagePanelPrefab.gameObject.SetActive(false);
		uiPopupPush.gameObject.SetActive(false);

		// Derives the column count from the skins per page and PageHeight, so 12 skins per page
		// with height 4 gives 3 columns.
		PageWidth = GameController.Instance.skinsController.SkinsPerPage / PageHeight;

		GameController.Instance.LockedSkinMat = LockedSkinMat;
		
		// Subscribed once per Init; Unload removes the same handler.
		GameSession.Instance.OnSkinExpired += OnSkinExpired;
		
		initSkin = _initSkin;
		initialized = true;

		isMovingUnlockingSkin = isScalingBack = false;

		isSelected = false;
		inactive = false;

		prevScreen = UIController.Instance.Screen;

		popupShare.gameObject.SetActive(false);

		GameController.Instance.skinsController.LoadPlayerPrefabsFromFolder();
		GameController.Instance.HideAllGameobjects();
		GameController.Instance.mainCamera.enabled = false;

		// The current background colour is saved before overriding it so Unload can restore it.
		prevCameraColor = Camera.main.backgroundColor;
		Camera.main.backgroundColor = cameraBgColor;

		var prefabs = GameController.Instance.skinsController.playerPrefabs;
		skins = new Player[prefabs.Count];
		Player initSkinView = null;
		for (int i = 0; i < prefabs.Count; i++)
		{
			var prefab = prefabs[i];
			var player = UIController.Instance.SpawnSkinForUI(prefab, Container, false, false);

			// Each view gets a click detector that opens the skin page for its prefab; views on
			// pages that are not yet unlocked lose it again below.
			var cd = player.gameObject.AddComponent<ClickDetector>();
			cd.OnClick = null;
			cd.OnClick += (GameObject sender) => { OnSkinClick(prefab); };

			skins[i] = player;

			// The view matching initSkin by ID is kept for the unlock flow.
			if (player.ID == initSkin.ID)
			{
				initSkinView = player;
			}
		}

		// Pages:
		PageFirstSkinPos.x = -(PageWidth-1)*(SkinInPageDistance) / 2f;
		// Centres the grid on the page origin. Example: width 3, height 4 and spacing 1 give a
		// first slot at (-1, 1.5).
		PageFirstSkinPos.y = ((PageHeight-1)* SkinInPageDistance) / 2f;
		// Example: 25 skins with 12 per page gives ceil(2.08) = 3 pages, and the last page holds
		// one skin.
		int pagesCount = Mathf.CeilToInt((float)(skins.Length) / (PageWidth * PageHeight));
		pages = new GameObject[pagesCount];
		Vector3 curOriginPos = Vector3.zero;
		Vector3 pageDist = new Vector3(PageDistance, 0);
		int k = 0;

		// Pagination
		SelectedIndex = 0;
		// The panel's first child is reused as dot 0 and cloned for the other pages. On a repeated
		// Init, the clones from before are destroyed, and the array and default colour are kept
		// from the first run.
		var points = PaginationPanel.GetChild(0);
		if (pagination == null)
		{
			pagination = new Image[pagesCount];
			defaultPaginationColor = points.GetComponent<Image>().color;
		}
		else
		{
			for (int i = 1; i < pagination.Length; i++)
			{
				Destroy(pagination[i].gameObject);
			}
		}

		// Dot 0 is taken from the panel's first child and is not destroyed or recreated.
		pagination[0] = points.GetComponent<Image>();

		for (int i = 0; i < pagesCount; i++)
		{
			GameObject newPage = new GameObject("page" + i);
			newPage.transform.SetParent(Container);
			newPage.transform.localPosition = curOriginPos;
			newPage.transform.localRotation = Quaternion.identity;
			newPage.transform.localScale = Vector3.one;
			// Pages start PageDistance apart, and SetSlideSkinsPositions repositions them
			// afterwards.
			curOriginPos += pageDist;

			if(i>0) {
				var newPoint = Instantiate(points);
				newPoint.SetParent(PaginationPanel);
				newPoint.localScale = Vector3.one;
				newPoint.localRotation = Quaternion.identity;
				newPoint.localPosition = Vector3.zero;
				pagination[i] =  newPoint.GetComponent<Image>();
			}
			

			pages[i] = newPage;

			Vector3 pos = PageFirstSkinPos;
			// Fills rows top to bottom and columns left to right, with k running across all pages
			// until every skin is placed.
			for (int h = 0; h < PageHeight; h++)
			{

				pos.x = PageFirstSkinPos.x;
				bool shouldBreak = false;
				for (int w = 0; w < PageWidth; w++)
				{
					if (k >= skins.Length)
					{
						shouldBreak = false;
						break;
					}

					// The page holding the initial skin becomes the starting page for the swipe
					// control.
					if (initSkin != null && initSkin.ID == skins[k].ID)
					{
						SelectedIndex = i;
					}

					var curSkin = skins[k];
					curSkin.transform.SetParent(newPage.transform, true);
					curSkin.transform.localPosition = pos;
					pos += new Vector3(SkinInPageDistance, 0);

					// Crystal panels are added to unlocked skins and to the skin being unlocked in
					// this session.
					if (curSkin.IsUnlocked || (isUnlocking && curSkin.ID == _initSkin.ID))
					{
						var panel = Instantiate(crystalPanelPrefab);
						panel.transform.SetParent(curSkin.transform);
						panel.transform.localPosition = crystalPanelPrefab.transform.localPosition;
						panel.transform.rotation = newPage.transform.rotation;
						panel.transform.localScale = crystalPanelPrefab.transform.localScale;
						panel.Init(curSkin, true);
					}

					// Skins on pages outside UnlockedPages are not clickable, except those on the
					// page just unlocked.
					if (!GameController.Instance.skinsController.UnlockedPages.Contains(i) && i != SkinsManager.LastUnlockedPageIndex)
						Destroy(curSkin.gameObject.GetComponent<ClickDetector>());

					k += 1;
				}
				if (shouldBreak) break;
				pos += new Vector3(0, -SkinInPageDistance);
			}

			// locked skin panel
			if (GameController.Instance.skinsController.UnlockedPages.Contains(i) == false || (i > 0 && i == SkinsManager.LastUnlockedPageIndex))
			{
				var lockedPagePanel = Instantiate(lockedPagePanelPrefab);
				lockedPagePanel.gameObject.SetActive(true);
				lockedPagePanel.transform.SetParent(newPage.transform, false);

				lockedPagePanel.Init(i);
			}
		}

		InitSwipeControl(SelectedIndex);
		SetSlideSkinsPositions();
		Select(true);

		btn_back.gameObject.SetActive(!_isUnlocking);

		var isNeedEveryplay = _isUnlocking && Everyplay.IsRecording();
		img_everyplay_thumb.gameObject.SetActive(isNeedEveryplay);
		if (isNeedEveryplay)
			UIController.Instance.uiMenu.CreateEveryplayPreview(img_everyplay_thumb);
		counterPanel.gameObject.SetActive(true);
		lbl_totalCount.text = GameController.Instance.skinsController.playerPrefabs.Count.ToString("D2");
		// While unlocking, the new skin is not counted yet. For example, 40 prefabs with 10 locked
		// shows "29" until IncLblUnlockedSkinsCount raises it to "30".
		lbl_unlockedCount.text = (GameController.Instance.skinsController.playerPrefabs.Count - GameController.Instance.skinsController.LockedSkinsCount - (_isUnlocking ? 1 : 0)).ToString("D2");
		OnSkinExpired();

		PaginationPanel.gameObject.SetActive(true);
		if (_isUnlocking)
		{
			swipeCtrl.enabled = false;
			// The selected-skin container is moved onto the locked view, and the skin from the
			// level-complete screen is placed under its "Unlocked" child so the container's
			// animation can play on it.
			SelectedSkinContainer.transform.position = initSkinView.transform.position;
			initSkinView.SwitchVisualMode(true, true);

			var unlockedSkin = UIController.Instance.uiLevelComplete.CurSkinView;

			SelectedSkinContainer.Find("Unlocked").transform.position = unlockedSkin.transform.position;
			unlockedSkin.transform.SetParent(SelectedSkinContainer.Find("Unlocked"), true);


			unlockedSkin.IsUnlocked = true;
			initSkinView.IsUnlocked = true;

			var savedRot = unlockedSkin.transform.rotation;
			var unlockAnim = SelectedSkinContainer.GetComponent<Animator>();
			unlockAnim.enabled = true;
			unlockAnim.Play("UICollectionSkinUnlockContainer", 0, 0f);

			SfxController.PlaySound(shakeSound);

			unlockingSkin = unlockedSkin.transform;
			lockingSkin = initSkinView.transform;
			unlockingSkinCryPanel = lockingSkin.GetComponentInChildren<UIPanelCrystals>();
			// The locked view's crystal panel is moved onto the pages' parent so it does not
			// shrink with the locked view during phase one.
			unlockingSkinCryPanel.transform.SetParent(pages[0].transform.parent);

			t = 0.0f;

			unlockStartPos = unlockingSkin.position;
			unlockTargetPos = initSkinView.transform.position;

			var cd = unlockingSkin.gameObject.AddComponent<ClickDetector>();
			var unlockedSkinPrefab = GameController.Instance.skinsController.FindSkinByID(unlockedSkin.ID);
			cd.OnClick += (GameObject sender) => { OnSkinClick(unlockedSkinPrefab); };

			// After 0.5 s, the container animation stops, the skin's rotation is restored, and the
			// skin is reparented next to the locked view so phase one in Update can move it into
			// the grid.
			StartCoroutine(Timer.Start(0.5f, false, () =>
			{
				unlockedSkin.transform.rotation = savedRot;

				unlockAnim.enabled = false;
				isMovingUnlockingSkin = true;
				unlockingSkin.transform.SetParent(lockingSkin.transform.parent,true);
				unlockStartScale = unlockingSkin.transform.localScale;
			}));

			MakeInactive();
		}
		else
		{
			MakeActive();
		}
	}

	/// <summary>
	/// Configures the swipe control for one step per page, starting on startPos, with input
	/// accepted only below the top 15% of the screen.
	/// </summary>
	void InitSwipeControl(int startPos = 0)
	{
		swipeCtrl.enabled = true;
		swipeCtrl.allowInput = false;
		minXPos = 0.0f;
		maxXPos = pages.Length * PageDistance;
		xDist = maxXPos - minXPos;

		swipeCtrl.skipAutoSetup = true;
		swipeCtrl.clickEdgeToSwitch = false;
		swipeCtrl.SetMouseRect(new Rect(0, Screen.height * 0.15f, Screen.width, Screen.height * 1.0f));
		swipeCtrl.maxValue = pages.Length - 1;
		swipeCtrl.currentValue = startPos;
		swipeCtrl.startValue = startPos;
		swipeCtrl.partWidth = PageDistance;
		swipeSmoothFactor = 1.0f / swipeCtrl.maxValue;
		swipeCtrl.Setup();
	}

	/// <summary>
	/// Reverses Init: unsubscribes the expiry handler, destroys the pages along with the skin views
	/// parented under them, restores the camera colour and shown objects, and unloads prefabs.
	/// Calls made without a prior Init return immediately.
	/// </summary>
	public void Unload()
	{
		if (!initialized) return;
		initialized = false;

		UIController.Instance.uiSkinPage.Unload(false);

        GameSession.Instance.OnSkinExpired -= OnSkinExpired;

        for (int i = 0; i < skins.Length; i++)
		{
			skins[i] = null;

		}
		skins = null;

		for (int i = 0; i < pages.Length; i++)
		{
			Destroy(pages[i].gameObject);
		}
		pages = null;

		Camera.main.backgroundColor = prevCameraColor;

		GameController.Instance.ShowGameobjects();
		GameController.Instance.skinsController.UnloadPlayerPrefabs();

		swipeCtrl.enabled = false;
		// The crystal panel may still be parented outside the pages if the unlock animation did
		// not finish, so it is destroyed separately.
		if (unlockingSkinCryPanel)
		{
			Destroy(unlockingSkinCryPanel.gameObject);
			unlockingSkinCryPanel = null;
		}
	}

	/// <summary>
	/// Copies the settings panel's fields into the swipe control. TryParse writes 0 into a field
	/// when its text is not a number.
	/// </summary>
	public void OnApply()
	{
		if (dev_set && dev_set.gameObject.activeInHierarchy)
		{
			float.TryParse(dev_set.Find("ed_max_speed").GetComponent<InputField>().text, out swipeCtrl.maxSpeed);
			float.TryParse(dev_set.Find("ed_kLen").GetComponent<InputField>().text, out swipeCtrl.kLen);
			float.TryParse(dev_set.Find("ed_kVel").GetComponent<InputField>().text, out swipeCtrl.kVel);
			int.TryParse(dev_set.Find("ed_lastMouseDataSize").GetComponent<InputField>().text, out swipeCtrl.LastMouseDataSize);
		}
	}

	public Transform dev_set;
	private bool inactive;
	/// <summary>
	/// Fills the settings fields from the swipe control's current values, activating the panel
	/// briefly and then restoring its previous active state.
	/// </summary>
	public void OnDevSettingClick()
	{
		dev_set.gameObject.SetActive(!dev_set.gameObject.activeInHierarchy);
		if (dev_set)
		{
			var isActive = dev_set.gameObject.activeInHierarchy;
			dev_set.gameObject.SetActive(true);
			dev_set.Find("ed_max_speed").GetComponent<InputField>().text = swipeCtrl.maxSpeed.ToString();
			dev_set.Find("ed_kLen").GetComponent<InputField>().text = swipeCtrl.kLen.ToString();
			dev_set.Find("ed_kVel").GetComponent<InputField>().text = swipeCtrl.kVel.ToString();
			dev_set.Find("ed_lastMouseDataSize").GetComponent<InputField>().text = swipeCtrl.LastMouseDataSize.ToString();
			dev_set.gameObject.SetActive(isActive);
		}
	}

	/// <summary>
	/// Blocks swipes and clicks and disables the three buttons; when disablePages is true, only the
	/// page at SelectedIndex stays visible.
	/// </summary>
	public void MakeInactive(bool disablePages = true)
	{
		inactive = true;
		if (pages != null && disablePages)
		{
			for (int i = 0; i < pages.Length; i++)
			{
				if (i != SelectedIndex)
					pages[i].SetActive(false);
			}
		}

		btn_gacha.interactable = false;
		btn_share.interactable = false;
		btn_back.interactable = false;
	}

	/// <summary>
	/// Re-enables input, pages and buttons. If a page beyond the first was just unlocked, it goes
	/// inactive again without hiding pages and starts PageUnlock after 0.5 s.
	/// </summary>
	public void MakeActive()
	{
		inactive = false;
		swipeCtrl.enabled = true;
		if (pages != null)
		{
			for (int i = 0; i < pages.Length; i++)
			{
				pages[i].SetActive(true);
			}
		}
		btn_gacha.interactable = true;
		btn_share.interactable = true;
		btn_back.interactable = true;

		if (SkinsManager.LastUnlockedPageIndex >= 1)
		{
			MakeInactive(false);
			StartCoroutine(Timer.Start(0.5f, false, PageUnlock));
		}
	}

	

	/// <summary>
	/// Ignored while inactive or while the settings panel is open; otherwise it logs the click,
	/// blocks the collection and switches to the skin page for this prefab.
	/// </summary>
	public void OnSkinClick(Player skinPrefab, bool isMainSkin = false)
	{
		if (inactive || dev_set.gameObject.activeInHierarchy)
			return;

		SfxController.Instance.PlayButtonClick();
		var eventName = "Btn skin";
		var eventParameters = new Dictionary<string, string>()
		{
			{ AnalyticsParams.SCREEN, "COLLECTION" },
			{ "IsUnlocked", skinPrefab.IsUnlocked ? "True" : "False" },
		};
		AnalyticsController.LogEvent(eventName, eventParameters);
		MakeInactive();

		UISkinPage uiSkinPage = UIController.Instance.uiSkinPage;
		uiSkinPage.gameObject.SetActive(true);
		uiSkinPage.Init(skinPrefab, false);
		UIController.Instance.anim.Play("UICollectionToSkinPage", 0, 0f);

		UIController.Instance.Screen = "SKINPAGE";
	}

	string prevScreen;
	/// <summary>
	/// ignoreInactivity lets callers leave even while input is blocked. The menu restored depends
	/// on the screen recorded at Init, and the game restarts after unlocking, settings, pause or a
	/// finished game.
	/// </summary>
	public void OnBackClick(bool ignoreInactivity = false)
	{
		if (inactive && !ignoreInactivity)
			return;

		Unload();
		UIController.Instance.uiSkinPage.Unload(true);

		gameObject.SetActive(false);
		UIController.Instance.uiSkinPage.gameObject.SetActive(false);

		UIController.Instance.uiMenu.gameObject.SetActive(true);

		if (prevScreen == "GAME_OVER")
		{
			UIController.Instance.ui_levelProgress.gameObject.SetActive(true);
			UIController.Instance.ui_menu_gameover.gameObject.SetActive(true);
			UIController.Instance.ui_menu_main.gameObject.SetActive(false);

			UIController.Instance.anim.Play(UIController.Instance.IngameToGameoverClip.name, 0, 1000.0f);

			UIController.Instance.uiMenu.InitGameOver();
			UIController.Instance.Screen = "GAME_OVER";
		}
		else
		{
			if (isUnlocking || prevScreen == "SETTINGS" || GameController.Instance.IsGameOvered || prevScreen == "PAUSE")
				GameController.Instance.RestartGame();

			UIController.Instance.uiNewSkin.gameObject.SetActive(false);

			UIController.Instance.uiMenu.InitMain();
			UIController.Instance.ui_levelProgress.gameObject.SetActive(false);
			UIController.Instance.ui_menu_gameover.gameObject.SetActive(false);
			UIController.Instance.ui_menu_main.gameObject.SetActive(true);
			UIController.Instance.Screen = "MAIN";
		}

		Camera.main.backgroundColor = GameController.Instance.envController.CameraBgColorIngame;
	}

	/// <summary>
	/// Opens the skin machine when at least two locked skins are available, or when exactly one is
	/// and a new main skin is needed. With locked skins but fewer available, it scrolls to the
	/// first locked page; otherwise it returns to the menu's gacha action.
	/// </summary>
	public void OnRollClick()
	{
		if (inactive) return;

		var eventName = "Btn new pick";
		var eventParameters = new Dictionary<string, string>()
		{
			{ AnalyticsParams.SCREEN, "COLLECTION" },
			{ AnalyticsParams.SKIN_NAME, (GameSession.Instance.MainSkinPrefab) ? GameSession.Instance.MainSkinPrefab.name : string.Empty },
		};
		AnalyticsController.LogEvent(eventName, eventParameters);

		if ((GameSession.Instance.NeedsPickUpNewMainSkin || GameSession.IsTimeLeft) && GameController.Instance.skinsController.LockedSkinsCount > 0 )
		{
			if (GameController.Instance.skinsController.AvailableLockedSkinsCount > 1 || (GameSession.Instance.NeedsPickUpNewMainSkin && GameController.Instance.skinsController.AvailableLockedSkinsCount == 1))
			{
				Unload();
				gameObject.SetActive(false);
				GameController.Instance.uiController.uiSkinsMachineCotrnol.Init(true);
				GameController.Instance.uiController.uiSkinsMachineCotrnol.gameObject.SetActive(true);
			}
			else
			{
				ScrollToPage(GameController.Instance.skinsController.FirstLockedPageIndex, false);
			}
		}
		else
		{
			OnBackClick();
			UIController.Instance.uiMenu.OnGachaClick();
		}
	}

	public void OnShareClick()
	{
		if (inactive) return;
		// The share button is hidden, and the popup opens with the screenshot once the capture
		// callback fires.
		btn_share.gameObject.SetActive(false);
		share.Init();
		share.TakeShot(() =>
		{
			popupShare.Show(share.screenShot);
		});

		var eventName = "Btn share";
		var eventParameters = new Dictionary<string, string>()
		{
			{ AnalyticsParams.SCREEN, "COLLECTION" },
		};
		AnalyticsController.LogEvent(eventName, eventParameters);
	}

	bool isPageUnlocking = false;
	public ParticleSystem pageUnlockPS;
	/// <summary>
	/// Scrolls to the newly unlocked page and marks an unlock as pending. If the page is already
	/// current, the animation starts directly; otherwise Select starts it once the swipe settles
	/// there. Resetting the index stops MakeActive from scheduling this again.
	/// </summary>
	public void PageUnlock()
	{
		if (SkinsManager.LastUnlockedPageIndex < 1) return;
		isPageUnlocking = true;
		if (swipeCtrl.currentValue == SkinsManager.LastUnlockedPageIndex)
		{
			RunUnlockAnim();
		}
		swipeCtrl.currentValue = SkinsManager.LastUnlockedPageIndex;
		SkinsManager.LastUnlockedPageIndex = -1;
	}

	/// <summary>
	/// Clamps the index to the existing pages. The instant mode jumps the smoothed value as well
	/// and selects without starting any unlock animation.
	/// </summary>
	public void ScrollToPage(int pageIndex, bool instant = false)
	{
		pageIndex = Mathf.Clamp(pageIndex, 0, pages.Length - 1);
		swipeCtrl.currentValue = pageIndex;
		if (instant)
		{
			swipeCtrl.smoothValue = swipeCtrl.currentValue;
			Select(true);
		}
		SetSlideSkinsPositions();
	}

	public Vector3 DefaultPaginationScale = Vector3.one;
	public RectTransform PaginationPanel;
	private int PageWidth = 3;
	public int PageHeight = 4;

	public float SkinInPageDistance = 1.0f;
	public Vector3 PageFirstSkinPos;
    public Transform SelectedSkinContainer;
    public UIPanelCrystals crystalPanelPrefab;

	bool isUnlocking = false;
}

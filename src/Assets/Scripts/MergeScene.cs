/*
 * Drives the merge screen: it lays out the slot cells from a slot layout config, turns touch or
 * mouse drags into merge, move, swap or delete requests to the merge manager, and keeps labels,
 * buff timers and tutorial hands in step with game state. Start subscribes to dispatcher events
 * and builds the view, and OnDestroy removes the same listeners, stops merging and kills the
 * stored tweens. Update runs a five-second fly-gift check and a one-second buff and income tick,
 * then routes input unless a dialog is open. Drag state lives in selectedOriginalSlot and
 * lastSelectSlot, set in OnTouchStart and cleared in OnTouchEnd. Slot ids are 1-based and map to
 * slotList index id-1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using System;
using UnityEngine.U2D;

public class MergeScene : MonoBehaviour
{
	/// <summary>
	/// Horizontal margin in screen units for the flying gift: it starts at x = -10 -
	/// FLY_GIFT_MIN_X, and its waypoints sit this far in from each edge with 10-unit adjustments.
	/// With the default 80 on a 1080-wide screen, StartFlyGift moves it between x=1010 and x=70.
	/// </summary>
	public int FLY_GIFT_MIN_X = 80;
	/// <summary>
	/// Local y positions for the active buff info panels, in the order OnBufRefreshed collects
	/// them: the first goes to 420, the second to 370, the third to 320. OnBufRefreshed can collect
	/// at most three panels, which matches the three entries here.
	/// </summary>
	public int[] BuffPoss = new int[]{420,370, 320};

	public Text lblIncomeCoins;
	public Text lblCoins;
	public Text lblDiamonds;
	public Image sprCurrentSkin;
	public Image sprPurchaseSkin;
	public Text lblPurchaseCost;
	public GameObject ndMerge;
	public Image spTouchSkin;
	public GameObject ndDelete;
	public GameObject ndBuffMultiInfo;
	public GameObject ndDropStormInfo;
	public GameObject ndAutoMergeInfo;
	public Text lbBuffAccelerateInfo;

	public Text lbBuffMulti;
	public Text lbDropStorm;
	public Text lbAutoMerge;
	public GameObject ndFlyGift;
	public GameObject ndFlyGiftParent;
	public GameObject ndPurchase;
	public GameObject ndBufMulti2X;
	public Text lbBufMulti2X;
	public GameObject ndBufMulti4X;
	public Text lbBufMulti4X;
	public Image spBufMulti2XIcon;
	public Image spBufMulti4XIcon;
	public GameObject ndTopUI;
	public GameObject ndTopBallUI;
	public GameObject ndPlayButtonUI;
	public GameObject ndMergeAnim;
	public GameObject ndSetting;
	public Text lbLevelTitle;
	public GameObject ndStoreFree;
	public GameObject ndStartGame;
	public GameObject mergeRoot1;
	public GameObject mergeRoot2;
	public GameObject mergeRoot3;
	public GameObject mergeRoot4;
	public GameObject mergeRoot5;
	public Text lbAccelerate;
	public GameObject fps;

	/// <summary>
	/// Root UI container. Start shrinks it on notch screens, and it is the parent passed to guide
	/// overlays and to the delete hand.
	/// </summary>
	public GameObject gameContainer;

	/// <summary>
	/// elapsedTime at the last fly-gift check, so Update can retry ShowFlyGift every five seconds.
	/// </summary>
	private float lastUpdateTime = 0;
	/// <summary>
	/// Slot whose dropped box the open-box guide points at, or -1 when none. RefreshSlots
	/// re-anchors the guide to it after relayout, and OnPlayOpenBoxAnim clears it once that box
	/// opens.
	/// </summary>
	private int boxOpenGuideSlotId = -1;
	/// <summary>
	/// Guide hand for the first merge, created lazily under ndMerge and destroyed after the first
	/// successful merge together with its looping tween.
	/// </summary>
	private GameObject mergeHand = null;
	private Sequence mergeHandSequence = null;
	/// <summary>
	/// Guide hand for deleting. While it exists, ShowDeleteGuide returns early, so at most one
	/// delete hand is shown.
	/// </summary>
	private GameObject deleteHand = null;
	private Sequence deleteSequence = null;
	private GameObject rainCoins;
	/// <summary>
	/// Skin id currently shown on the purchase button. OnPurchaseSkinClicked buys this id, so
	/// RefreshPurchaseButton must have run before the button is used.
	/// </summary>
	private int recommendedSkinId;
	private bool highlightDeleted = false;
	/// <summary>
	/// Slot cells in slot-id order. RefreshSlots creates a cell only for an index not yet in the
	/// list and reuses the rest, so the list only grows.
	/// </summary>
	private List<GameObject> slotList = new List<GameObject>();
	/// <summary>
	/// Scene time accumulated from Time.deltaTime. The two Update timers compare against it.
	/// </summary>
	private float elapsedTime = 0;
	/// <summary>
	/// Re-entry guard for the purchase button. It is cleared at once after a direct purchase, or in
	/// the lack-coins popup's callback.
	/// </summary>
	private bool purchasing = false;

	private bool settingAniming = false;
	private bool settingShowed = false;
	/// <summary>
	/// Set once the flying gift has started, so the five-second check in Update does not restart
	/// its loop.
	/// </summary>
	private bool showedFlyGift = false;

	/// <summary>
	/// Drag source captured in OnTouchStart. A non-null value means a drag is in progress;
	/// OnTouchMove and OnTouchEnd do nothing otherwise.
	/// </summary>
	private GameObject selectedOriginalSlot;
	private int selectedOriginalSlotSkinId;
	private int selectedOriginalSlotId;
	/// <summary>
	/// Drop target highlighted during the current drag.
	/// </summary>
	private GameObject lastSelectSlot;
	/// <summary>
	/// Whether the left mouse button was held last frame. Update uses it to turn mouse input into
	/// start, move and end phases.
	/// </summary>
	private bool hasMouseLastPosition;
	/// <summary>
	/// elapsedTime at the last one-second tick.
	/// </summary>
	private float lastUpdateSecondTime;
	// Use this for initialization
	void Start()
	{
		// On notch screens the container moves down 25 units and becomes 50 units shorter. With a
		// centered pivot, this lowers the top edge by 50 and leaves the bottom edge in place.
		if (UnitySingleton<Utils>.Instance.IsNotchScreen()) {
			RectTransform containerRect = gameContainer.GetComponent<RectTransform>();
			Vector3 position = containerRect.anchoredPosition3D;
			position.y -= 25;
			// anchoredPosition is a Vector2, so the z of the Vector3 is dropped on assignment.
			containerRect.anchoredPosition = position;

			Vector2 size = containerRect.sizeDelta;
			size.y -= 50;
			containerRect.sizeDelta = size;
		}

		// OnDestroy has a matching removal for each of these thirteen listeners. A new event needs
		// both lines, or the dispatcher keeps a handler bound to a destroyed component.
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateSkin", OnUpdateSkin);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateCoins", OnUpdateCoins);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.UPDATE_SLOT_VIEW, OnSlotViewUpdated);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.REFRESH_SLOT, OnSlotRefreshed);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.REFRESH_SLOTS, OnSlotsRefreshed);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.REFRESH_BUF, OnBufRefreshed);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.MAX_SKIN_UPDATED, OnMaxSkinUpdated);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.PLAY_MERGE_ANIM, OnPlayMergeAnim);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.PLAY_DROP_BOX_ANIM, OnPlayDropBoxAnim);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.PLAY_OPEN_BOX_ANIM, OnPlayOpenBoxAnim);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.SKIN_GENERATED, OnSkinGenerated);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.PLAY_MERGE_PARTICLE, OnPlayMergeParticle);
		UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.REFRESH_PURCHASE_BUTTON, OnRefreshPurchaseButton);

		// The handlers accept a null event, so they are called directly here to paint the initial
		// state.
		OnUpdateSkin(null);

		// Deferred by 0.3 s. On the first launch the flag reads its default of 1, so no auto popup
		// is checked and the flag is set to 0. Later launches run the auto-popup check. firstEnter
		// is cleared in both cases, so later scene starts pass false.
		DOTween.Sequence().AppendInterval(0.3f).AppendCallback(
			() => {
				if (PlayerPrefs.GetInt("firstOpenGame", 1) == 0) {
					// 加入staymergescene的弹窗
					UnitySingleton<PopupMan>.Instance.CheckAutoPopup(UnitySingleton<GameMan>.Instance.firstEnter);
				} else {
					PlayerPrefs.SetInt("firstOpenGame", 0);
				}
				UnitySingleton<GameMan>.Instance.firstEnter = false;
			}
		);

        lbLevelTitle.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("level_num_title"), UnitySingleton<PlayerMan>.Instance.GetLevel());


		fps.SetActive(false);

		// The order matters: InitMerge builds the slot cells before the guides run, because the
		// guides look up cells through GetSlotNode. RefreshPurchaseButton sets recommendedSkinId
		// for the purchase button.
		InitBall();
		InitMerge();
		RefreshPurchaseButton();
		RefreshIncomeCoins();
		OnUpdateCoins(null);
		ShowFlyGift();
		ShowMergeSceneGuide();

		RefreshStoreFree();
		RefreshTaskReminder();
		RefreshChallengeCount();

		// Merging starts only after the slot cells exist, because the slot event handlers index
		// slotList.
		UnitySingleton<MergeMan>.Instance.StartMerge();
		UnitySingleton<AdsManager>.Instance.RemoveBannerAd("bottom");
	}

	public void OnDestroy()
	{
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.MAX_SKIN_UPDATED, OnMaxSkinUpdated);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateSkin", OnUpdateSkin);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateCoins", OnUpdateCoins);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.UPDATE_SLOT_VIEW, OnSlotViewUpdated);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.REFRESH_SLOT, OnSlotRefreshed);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.REFRESH_SLOTS, OnSlotsRefreshed);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.REFRESH_BUF, OnBufRefreshed);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.PLAY_MERGE_ANIM, OnPlayMergeAnim);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.PLAY_DROP_BOX_ANIM, OnPlayDropBoxAnim);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.PLAY_OPEN_BOX_ANIM, OnPlayOpenBoxAnim);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.SKIN_GENERATED, OnSkinGenerated);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.PLAY_MERGE_PARTICLE, OnPlayMergeParticle);
		UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.REFRESH_PURCHASE_BUTTON, OnRefreshPurchaseButton);

		UnitySingleton<MergeMan>.Instance.StopMerge();

		// These sequences hold callbacks that touch this scene's objects, and several loop with
		// SetLoops(-1). They are killed here so they stop with the scene.
		if (flyGiftSequence != null) {
			flyGiftSequence.Kill();
		}
		if (freeStoreSequence != null) {
			freeStoreSequence.Kill();
		}
		if (storeFreeSequence != null) {
			storeFreeSequence.Kill();
		}
		if (mergeHandSequence != null) {
			mergeHandSequence.Kill();
		}
		if (deleteSequence != null) {
			deleteSequence.Kill();
		}

		UnitySingleton<AudioPlayer>.Instance.ClearAll();

		UnitySingleton<DialogManager>.Instance.CloseAll();
	}

	public void InitBall()
	{
	}

	public void InitMerge()
	{
		// spTouchSkin is the floating sprite that follows a drag. It stays hidden until
		// OnTouchStart picks up a skin.
		spTouchSkin.gameObject.SetActive(false);

		RefreshSlots();
		// Passing null builds the buff panels and the multiplier label from current buff times.
		OnBufRefreshed(null);

		ndMergeAnim.SetActive(false);
	}

	/// <summary>
	/// The merge area is treated as a 4x4 grid unit: each config position is multiplied by a
	/// quarter of the area's width and height. For an 800x800 area, the entry (1.5, -0.5) gives the
	/// local position (300, -100).
	/// </summary>
	public void RefreshSlots()
	{
		int index = 1;
		Rect mergeRect = ndMerge.gameObject.GetComponent<RectTransform>().rect;
		float slotWidth = mergeRect.width / 4;
		float slotHeight = mergeRect.height / 4;

		// The slot count from MergeMan selects the layout config, and the config's own slotCount
		// drives the loop.
		int slotCount = UnitySingleton<MergeMan>.Instance.GetDisplaySlotCount();
		SlotConfig slotConfig = UnitySingleton<ConfigMan>.Instance.GetSlotConfig(slotCount);
		for (int i = 0; i < slotConfig.slotCount; i++) {
			List<float> posInfo = slotConfig.posList[i];

			float posx = slotWidth * posInfo[0];
			float posy = slotHeight * posInfo[1];

			GameObject item;
			GameObject mergeNode;
			GameObject mergeSkinCell;
			GameObject incomeCoins;
			GameObject mergeCellSkinId;

			// Cells that already exist are reused and only moved and re-initialised below.
			if (i < slotList.Count) {
				item = slotList[i];
				mergeSkinCell = item.GetComponent<MergeCell>().mergeSkinCell;
				mergeNode = item.GetComponent<MergeCell>().mergeCellIncome;
				incomeCoins = item.GetComponent<MergeCell>().mergeCellIncomeCoins;
				mergeCellSkinId = item.GetComponent<MergeCell>().mergeCellSkinId;
			} else {
				// Each slot is made of five objects: the base cell plus the skin, skin-id, income
				// and income-coin layers. Each layer goes under its own root, so the stacking of
				// the layers is set by the roots rather than per slot.
				item = Instantiate(Resources.Load<GameObject>("Prefabs/Merge/SkinMerge"), Vector3.zero, Quaternion.identity);
				mergeNode = Instantiate(Resources.Load<GameObject>("Prefabs/Merge/SkinMergeIncome"), Vector3.zero, Quaternion.identity);
				mergeSkinCell = Instantiate(Resources.Load<GameObject>("Prefabs/Merge/SkinMergeSkin"), Vector3.zero, Quaternion.identity);
				incomeCoins = Instantiate(Resources.Load<GameObject>("Prefabs/Merge/SkinMergeIncomeCoins"), Vector3.zero, Quaternion.identity);
				mergeCellSkinId = Instantiate(Resources.Load<GameObject>("Prefabs/Merge/SkinMergeSkinId"), Vector3.zero, Quaternion.identity);

				item.transform.SetParent(mergeRoot1.transform);
				item.transform.localScale = Vector3.one;
				mergeSkinCell.transform.SetParent(mergeRoot2.transform);
				mergeSkinCell.transform.localScale = Vector3.one;
				mergeCellSkinId.transform.SetParent(mergeRoot3.transform);
				mergeCellSkinId.transform.localScale = Vector3.one;
				mergeNode.transform.SetParent(mergeRoot4.transform);
				mergeNode.transform.localScale = Vector3.one;
				incomeCoins.transform.SetParent(mergeRoot5.transform);
				incomeCoins.transform.localScale = Vector3.one;

				item.GetComponent<RectTransform>().sizeDelta = new Vector2(slotWidth, slotHeight);

				// The base cell keeps references to its four layer objects, so later refresh and
				// animation calls reach them through MergeCell.
				item.GetComponent<MergeCell>().setMergeNode(mergeSkinCell, mergeNode, incomeCoins, mergeCellSkinId);

				slotList.Add(item);
			}


			// All five objects get the same local position inside their own roots.
			Vector2 pos = new Vector2(posx , posy );

			item.transform.localPosition = pos;
			mergeSkinCell.transform.localPosition = pos;
			mergeCellSkinId.transform.localPosition = pos;
			incomeCoins.transform.localPosition = pos;
			mergeNode.transform.localPosition = pos;

			// The cell gets a 1-based id equal to its list index plus one, which GetSlotNode
			// relies on.
			item.GetComponent<MergeCell>().initWith(index);
			// The income node resets its start position after being moved, so its animation starts
			// from the new place.
			mergeNode.GetComponent<MergeCellIncome>().ResetStartPos();

			index += 1;
		}

		// After a relayout the open-box guide is hidden and shown again at the slot's new
		// position, so only one guide is visible.
		if (boxOpenGuideSlotId > 0) {
			GameObject slot = GetSlotNode(boxOpenGuideSlotId);
			UnitySingleton<GuideMan>.Instance.Hide();
			UnitySingleton<GuideMan>.Instance.ShowGuide(slot.transform.position, false, false, gameContainer);
		}
	}

	public void RefreshStoreFree()
	{
		// From unlocked max skin 6, the free-store badge cycles: shown 20 s, hidden 60 s,
		// repeating. An existing cycle is restarted rather than rebuilt. Below 6, the cycle is
		// paused and the badge hidden.
		if (UnitySingleton<MergeMan>.Instance.GetUnlockedMaxSkinId() >= 6 ) {
			ndStoreFree.SetActive(true);

			if (freeStoreSequence != null) {
				freeStoreSequence.Restart();
				return;
			}
			freeStoreSequence = DOTween.Sequence().AppendCallback(
				() => {
					ndStoreFree.SetActive(true);
				}
			).AppendInterval(20).AppendCallback(
				() => {
					ndStoreFree.SetActive(false);
				}
			).AppendInterval(60).SetLoops(-1);
			return;
		}

		if (freeStoreSequence != null) {
			freeStoreSequence.Pause();
		}
		ndStoreFree.SetActive(false);
	}


	/// <summary>
	/// Maps a 1-based slot id to its cell. Zero, negative ids and ids past the count log an error
	/// and return null. With 12 cells, id 12 returns slotList[11] and id 13 returns null.
	/// </summary>
	public GameObject GetSlotNode(int slotId)
	{
		if (slotId >= 1 && slotId < slotList.Count + 1) {
			return slotList[slotId - 1];
		}
		Debug.LogError("slotId:" + slotId + ",totalSlotCount:" + slotList.Count);
		return null;
	}

	public void OnUpdateSkin(TTEvent e)
	{
		UnitySingleton<Utils>.Instance.UpdateSkin(sprCurrentSkin, UnitySingleton<PlayerMan>.Instance.GetCurrentSkinId(ItemType.SKIN));
	}

	public void OnUpdateTask(TTEvent e)
	{
		RefreshTaskReminder();
	}

	public void OnUpdateAchievement(TTEvent e)
	{
		RefreshTaskReminder();
	}

	public void RefreshTaskReminder()
	{

	}

	public void RefreshChallengeCount()
	{

	}

	public void OnMaxSkinUpdated(TTEvent e)
	{
		ShowStartGameGuide();
		ShowDeleteGuide();
	}

	private bool showedQuitGame = false;
	/// <summary>
	/// The flag stops repeated Escape presses from stacking quit dialogs. Both the quit and the
	/// cancel callbacks reset it.
	/// </summary>
	public void OnBackClicked()
	{
		if (showedQuitGame) return;

		showedQuitGame = true;
		NoticeComponent.CreateAndPopYesNo(I2.Loc.LocalizationManager.GetTranslation("quit_game_tips"), I2.Loc.LocalizationManager.GetTranslation("exit_title"), I2.Loc.LocalizationManager.GetTranslation("cancel_title"),
			()=>{
				UnitySingleton<LogicMan>.Instance.OnGameHide();
				Application.Quit();
				showedQuitGame = false;
			},
			()=>{
				showedQuitGame = false;
			});
	}

	public void ShowMergeSceneGuide()
	{
		// Each guide checks its own condition, so several can be requested in one pass. Later
		// ShowGuide calls come after earlier ones in this order.
		ShowPurchaseGuide();
		ShowMergeGuide();
		ShowDropBoxOpenGuide(); // 接着boxOpenCount的引导
		ShowBufGuide();
		ShowDeleteGuide();
		ShowStartGameGuide();
	}

	public void ShowPurchaseGuide()
	{
		if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.ClickPurchaseSkin)) {
			UnitySingleton<GuideMan>.Instance.ShowGuide(ndPurchase.transform.position, true, false, gameContainer);
		}
	}

	/// <summary>
	/// Until the merge step is finished, a hand loops from the first to the second slot of a
	/// combinable pair: it shows, jumps to the start, moves there in 1 s, then hides. The slot
	/// objects are captured when the loop is built. Each call, including each SKIN_GENERATED event,
	/// kills the old loop and retargets the hand.
	/// </summary>
	public void ShowMergeGuide()
	{
		if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.Merge)) {
			List<int> slotIds = UnitySingleton<MergeMan>.Instance.GetNeedCombineSlots();
			// A pair needs two ids. With fewer, or a null list, no hand is shown.
			if (slotIds != null && slotIds.Count >= 2) {
				GameObject startSlot = GetSlotNode(slotIds[0]);
				GameObject endSlot= GetSlotNode(slotIds[1]);
				if (!mergeHand) {
					var prefab = Resources.Load<GameObject>("Prefabs/Merge/GuideHand");
					mergeHand = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
					mergeHand.transform.SetParent(ndMerge.transform);
					mergeHand.transform.localScale = Vector3.one;
					mergeHand.transform.SetAsLastSibling();
				}

				if (mergeHandSequence != null) {
					mergeHandSequence.Kill();
				}
				mergeHandSequence = DOTween.Sequence().AppendCallback(
					() => {
						mergeHand.SetActive(true);
					}
				).AppendCallback(
					() => {
						mergeHand.transform.position = startSlot.transform.position;
					}
				)
				.Append(mergeHand.transform.DOMove(endSlot.transform.position, 1))
				.AppendCallback(
					() => {
						mergeHand.SetActive(false);
					}
				)
				.SetLoops(-1);
			}
		}
	}

	/// <summary>
	/// The 2X buff guide appears from unlocked max skin 5 until its step is finished.
	/// </summary>
	public void ShowBufGuide()
	{
        if (UnitySingleton<MergeMan>.Instance.GetUnlockedMaxSkinId() >= 5 && !UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.X2Buf)) {
			Vector3 pos = ndBufMulti2X.transform.position;
			UnitySingleton<GuideMan>.Instance.ShowGuide(pos, false, true, gameContainer);
		}
	}

	/// <summary>
	/// The slot id is remembered so that RefreshSlots can re-anchor this guide and
	/// OnPlayOpenBoxAnim can remove it.
	/// </summary>
	public void ShowDropBoxOpenGuide()
	{
		if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.OpenSkinBox)) {
			int slotId = UnitySingleton<MergeMan>.Instance.GetOpenBoxSlotId();
			if (slotId > 0) {
				boxOpenGuideSlotId = slotId;
				GameObject slot = GetSlotNode(slotId);
				UnitySingleton<GuideMan>.Instance.ShowGuide(slot.transform.position, false, false, gameContainer);
			}
		}
	}

	/// <summary>
	/// The delete hand appears only when max skin is at least 3, the delete step is unfinished, the
	/// region is full and no pair can merge. It then moves from the slot with the lowest skin to
	/// the delete area, looping each second.
	/// </summary>
	public void ShowDeleteGuide()
	{
		if (deleteHand) {
			// 已经显示了引导
			return;
		}
        if (UnitySingleton<MergeMan>.Instance.GetUnlockedMaxSkinId() >= 3 && !UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.Delete) && UnitySingleton<MergeMan>.Instance.IsFullRegion() && !UnitySingleton<MergeMan>.Instance.HasNeedMergedSlot()) {
			SlotInfo slotInfo = UnitySingleton<MergeMan>.Instance.GetMinSkinSlotId();

			// A slot id of 0 or less from GetMinSkinSlotId means there is nothing to suggest, so
			// no hand is created.
			if (slotInfo.slotId > 0) {
				GameObject startSlot = GetSlotNode(slotInfo.slotId);
				if (!startSlot) {
					Debug.Log("ShowDeleteGuide not found:" + slotInfo.slotId);
					return;
				}
				Vector3 endSlot = ndDelete.transform.position;
				if (!deleteHand) {
					var prefab = Resources.Load<GameObject>("Prefabs/Merge/GuideHand");
					deleteHand = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
					deleteHand.transform.SetParent(gameContainer.transform);
					deleteHand.transform.localScale = Vector3.one;
					deleteHand.transform.SetAsLastSibling();
				}
				if (deleteSequence != null) {
					deleteSequence.Restart();
					return;
				}
				deleteSequence = DOTween.Sequence().AppendCallback(
					() => {
						deleteHand.SetActive(true);
					}
				).AppendCallback(
					() => {
						deleteHand.transform.position = startSlot.transform.position;
					}
				)
				.Append(deleteHand.transform.DOMove(endSlot, 1))
				.AppendCallback(
					() => {
						deleteHand.SetActive(false);
					}
				)
				.SetLoops(-1);
			}
		}
	}

	/// <summary>
	/// The start-game guide appears from unlocked max skin 4 until its step is finished.
	/// </summary>
	public void ShowStartGameGuide()
	{
		if (UnitySingleton<MergeMan>.Instance.GetUnlockedMaxSkinId() >= 4 && !UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.StartGame)) {
			Vector3 pos = ndStartGame.transform.position;
			UnitySingleton<GuideMan>.Instance.ShowGuide(pos, false, false, gameContainer);
		}
	}

	public void OnSkinGenerated(TTEvent e)
	{
		ShowMergeGuide();

	}

	/// <summary>
	/// Called about once a second from Update: it updates the countdown labels and the income
	/// label.
	/// </summary>
	public void OnUpdateSecond()
	{
		OnUpdateBufInfo();
		RefreshIncomeCoins();
	}

	public void OnSlotsRefreshed(TTEvent e)
	{
		RefreshSlots();
	}

	/// <summary>
	/// The single merge particle node moves to the slot's particle container and gets the Merge
	/// trigger. It is made the last sibling so it draws above the slot cells.
	/// </summary>
	public void OnPlayMergeParticle(TTEvent e)
	{
		int slotId = (e.data as SlotEventData).slotId;
		ndMergeAnim.SetActive(true);
		Vector3 pos = GetSlotNode(slotId).GetComponent<MergeCell>().ndParticleContainer.transform.position;
		ndMergeAnim.transform.position = pos;
		ndMergeAnim.GetComponent<Animator>().SetTrigger("Merge");
		ndMergeAnim.transform.SetAsLastSibling();
	}

	/// <summary>
	/// Resets every buff widget to the no-buff baseline, then turns on what each active buff needs.
	/// The multiplier starts at 1, becomes 2 with 2X, becomes 4 with 4X, and doubles with
	/// accelerate. So 4X with accelerate shows 800, 2X alone shows 200, and no buff shows 100.
	/// </summary>
	public void OnBufRefreshed(TTEvent e)
	{
		ndBuffMultiInfo.SetActive(false);
		ndDropStormInfo.SetActive(false);
		ndAutoMergeInfo.SetActive(false);
		ndBufMulti2X.SetActive(true);
		ndBufMulti4X.SetActive(false);
		lbBufMulti2X.gameObject.SetActive(true);
		lbBufMulti4X.gameObject.SetActive(false);
		spBufMulti2XIcon.gameObject.SetActive(false);
		spBufMulti4XIcon.gameObject.SetActive(false);

		List<GameObject> activeBufs = new List<GameObject>();
		int multi = 1;
		long income2XLeftTime = UnitySingleton<MergeMan>.Instance.GetBufLeftTime(BufType.IncomeSpeedUp2X);
		// While 2X is active, the 2X button is swapped for the 4X button.
		if (income2XLeftTime > 0) {
			ndBuffMultiInfo.SetActive(true);
			spBufMulti2XIcon.gameObject.SetActive(true);
			lbBuffMulti.text = UnitySingleton<Utils>.Instance.GetFormatTime(income2XLeftTime);
			ndBufMulti2X.SetActive(false);
			lbBufMulti2X.gameObject.SetActive(false);
			ndBufMulti4X.SetActive(true);
			lbBufMulti4X.gameObject.SetActive(true);
			multi = 2;
		}

		long income4XLeftTime = UnitySingleton<MergeMan>.Instance.GetBufLeftTime(BufType.IncomeSpeedUp4X);
		// 4X is checked after 2X, so its time wins on the shared label and its multiplier of 4
		// replaces 2.
		if (income4XLeftTime > 0) {
			spBufMulti4XIcon.gameObject.SetActive(true);
			ndBuffMultiInfo.SetActive(true);
			lbBuffMulti.text = UnitySingleton<Utils>.Instance.GetFormatTime(income4XLeftTime);
			ShowCoinsRain();
			multi = 4;
		} else {
			DestroyCoinsRain();
		}
		// The shared 2X/4X panel joins the stacking list only if either buff turned it on above.
		if (ndBuffMultiInfo.gameObject.activeSelf) {
			activeBufs.Add(ndBuffMultiInfo);
		}

		long dropStormLeftTime = UnitySingleton<MergeMan>.Instance.GetBufLeftTime(BufType.DropSpeedUp);
		if (dropStormLeftTime > 0) {
			ndDropStormInfo.SetActive(true);
			lbDropStorm.text = UnitySingleton<Utils>.Instance.GetFormatTime(dropStormLeftTime);
			activeBufs.Add(ndDropStormInfo);
		}

		long autoMergeLeftTime = UnitySingleton<MergeMan>.Instance.GetBufLeftTime(BufType.AutoMerge);
		if (autoMergeLeftTime > 0) {
			ndAutoMergeInfo.SetActive(true);
			lbAutoMerge.text = UnitySingleton<Utils>.Instance.GetFormatTime(autoMergeLeftTime);
			activeBufs.Add(ndAutoMergeInfo);
		}

		// Active panels take BuffPoss slots in order. With only drop storm and auto merge active,
		// they go to y=420 and y=370.
		for (int i = 0; i < activeBufs.Count; i++)
        {
            Vector3 pos = activeBufs[i].transform.localPosition;
            pos.y = BuffPoss[i];
            activeBufs[i].transform.localPosition = pos;
        }

		// The income label is refreshed along with the buffs.
		RefreshIncomeCoins();

		long accelerateLeftTime = UnitySingleton<MergeMan>.Instance.GetBufLeftTime(BufType.IncomeAccelerate);
		if (accelerateLeftTime > 0) {
			multi *= 2;
		}

		lbBuffAccelerateInfo.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("income_percent"), multi* 100);
		
		if (accelerateLeftTime > 0) {
			lbAccelerate.text = UnitySingleton<Utils>.Instance.GetFormatTime(accelerateLeftTime);
		} else {
			lbAccelerate.text = I2.Loc.LocalizationManager.GetTranslation("accelerate_title");
		}
	}

	private void ShowCoinsRain()
	{
	}

	/// <summary>
	/// The reference is nulled after destroying, so a second call does nothing.
	/// </summary>
	private void DestroyCoinsRain()
	{
		if (rainCoins) {
			GameObject.Destroy(rainCoins);
			rainCoins = null;
		}
	}

	/// <summary>
	/// The per-second tick only rewrites countdown text while buffs run. When a visible panel's
	/// buff reaches zero, it calls OnBufRefreshed to rebuild panels and layout. 4X is preferred
	/// over 2X for the shared label, as in OnBufRefreshed. Each rebuild starts from scratch, so
	/// several expiries in one tick give the same result.
	/// </summary>
	private void OnUpdateBufInfo()
	{
		long income4XLeftTime = UnitySingleton<MergeMan>.Instance.GetBufLeftTime(BufType.IncomeSpeedUp4X);
		if (income4XLeftTime > 0) {
			lbBuffMulti.text = UnitySingleton<Utils>.Instance.GetFormatTime(income4XLeftTime);
		} else {
			long income2XLeftTime = UnitySingleton<MergeMan>.Instance.GetBufLeftTime(BufType.IncomeSpeedUp2X);
			if (income2XLeftTime > 0) {
				lbBuffMulti.text = UnitySingleton<Utils>.Instance.GetFormatTime(income2XLeftTime);
			} else {
				// 需要刷新buf
				if (ndBuffMultiInfo.activeSelf) {
					OnBufRefreshed(null);
				}
			}
		}

		long dropStormLeftTime = UnitySingleton<MergeMan>.Instance.GetBufLeftTime(BufType.DropSpeedUp);
		if (dropStormLeftTime > 0) {
			lbDropStorm.text = UnitySingleton<Utils>.Instance.GetFormatTime(dropStormLeftTime);
		} else {
			// 需要刷新buf
			if (ndDropStormInfo.activeSelf) {
				OnBufRefreshed(null);
			}
		}

		long autoMergeLeftTime = UnitySingleton<MergeMan>.Instance.GetBufLeftTime(BufType.AutoMerge);
		if (autoMergeLeftTime > 0) {
			lbAutoMerge.text = UnitySingleton<Utils>.Instance.GetFormatTime(autoMergeLeftTime);
		} else {
			// 需要刷新buf
			if (ndAutoMergeInfo.activeSelf) {
				OnBufRefreshed(null);
			}
		}

		long accelerateLeftTime = UnitySingleton<MergeMan>.Instance.GetBufLeftTime(BufType.IncomeAccelerate);
		if (accelerateLeftTime > 0) {
			lbAccelerate.text = UnitySingleton<Utils>.Instance.GetFormatTime(accelerateLeftTime);
		} else {
			lbAccelerate.text = I2.Loc.LocalizationManager.GetTranslation("accelerate_title");
		}
	}

	private void OnSlotViewUpdated(TTEvent e)
	{
		RefreshIncomeCoins();
		ShowDeleteGuide();
	}

	private void OnRefreshPurchaseButton(TTEvent e)
	{
		RefreshPurchaseButton();
	}

	/// <summary>
	/// Reads the recommended skin, updates the button's sprite and comma-formatted price, and
	/// stores the id for OnPurchaseSkinClicked.
	/// </summary>
	private void RefreshPurchaseButton()
	{
		int skinId = UnitySingleton<MergeMan>.Instance.GetRecommendedPurchaseSkinId();
		UnitySingleton<Utils>.Instance.UpdateSkin(sprPurchaseSkin, skinId);
		lblPurchaseCost.text = UnitySingleton<Utils>.Instance.GetCommaNum(UnitySingleton<MergeMan>.Instance.GetSkinPrice(skinId));

		recommendedSkinId = skinId;
	}

	private void RefreshIncomeCoins()
	{
		lblIncomeCoins.text = UnitySingleton<Utils>.Instance.GetCommaNum(UnitySingleton<MergeMan>.Instance.GetIncomeCoins()) + "/秒";
	}

	/// <summary>
	/// The coin label pulses to 1.2x scale and back, 0.1 s each way, only while income is positive.
	/// </summary>
	private void OnUpdateCoins(TTEvent e)
	{
		lblCoins.text = UnitySingleton<Utils>.Instance.GetCommaNum(UnitySingleton<PlayerMan>.Instance.GetCoins());
		if (UnitySingleton<MergeMan>.Instance.GetIncomeCoins() > 0) {
			DOTween.Sequence().Append(lblCoins.transform.DOScale(Vector3.one * 1.2f, 0.1f)).Append(lblCoins.transform.DOScale(Vector3.one * 1f, 0.1f));
		}
	}

	private void OnSlotRefreshed(TTEvent e)
	{
		// Slot events carry SlotEventData with the slot id. GetSlotNode logs and returns null for
		// an unknown id, and the null check then skips the call.
		int slotId = (e.data as SlotEventData).slotId;
		GameObject slot = GetSlotNode(slotId);
		if (slot) slot.GetComponent<MergeCell>().refresh();
	}

	private void OnPlayMergeAnim(TTEvent e)
	{
		int slotId = (e.data as SlotEventData).slotId;
		GameObject slot = GetSlotNode(slotId);
		if (slot) slot.GetComponent<MergeCell>().playMergeAnimation();
	}

	private void OnPlayDropBoxAnim(TTEvent e)
	{
		int slotId = (e.data as SlotEventData).slotId;
		GameObject slot = GetSlotNode(slotId);
		// When the drop animation ends, the open-box guide is requested again so it can point at
		// the newly dropped box.
		if (slot) slot.GetComponent<MergeCell>().playDropBoxAnimation(()=>{
			// 补一个新的引导
			ShowDropBoxOpenGuide();
		});
	}

	private void OnPlayOpenBoxAnim(TTEvent e)
	{
		int slotId = (e.data as SlotEventData).slotId;
		GameObject slot = GetSlotNode(slotId);
		if (slot) {
			slot.GetComponent<MergeCell>().playOpenBoxAnimation();

			// 删除引导
			if (boxOpenGuideSlotId == slotId) {
				UnitySingleton<GuideMan>.Instance.Hide();
				boxOpenGuideSlotId = -1;
			}
		}
	}

	/// <summary>
	/// Returns the first slot, in list order, whose rect contains the screen point; it does not
	/// compare distances. The null camera argument suits a screen-space overlay canvas. With opened
	/// true, a slot that is not opened gives null, so it cannot be a drop target.
	/// </summary>
	private GameObject GetClosestSlot(Vector2 worldLocation, bool opened)
	{
		GameObject foundSlot = null;
		for (int i = 0; i < slotList.Count; i++) {
			GameObject slot = slotList[i];
			if (RectTransformUtility.RectangleContainsScreenPoint(slot.GetComponent<RectTransform>(), worldLocation)) {
				foundSlot = slot;
				break;
			}
		}

		if (!foundSlot) return null;

		if (opened) {
			int slotId = foundSlot.GetComponent<MergeCell>().getSlotId();
			// 如果是未打开状态
			if (UnitySingleton<MergeMan>.Instance.IsSlotOpened(slotId)) {
				return foundSlot;
			} else {
				return null;
			}
		}

		return foundSlot;
	}

	/// <summary>
	/// A press on a slot has three outcomes: a skin starts a drag, a dropped box is opened, or a
	/// locked slot offers a reward video to unlock it. Presses over UI elements are ignored, so
	/// buttons over the grid do not start drags. It returns true only when a drag starts; Update
	/// ignores the result.
	/// </summary>
	private bool OnTouchStart(Vector2 touchLocation)
	{
		TryHideSetting();

		GameObject slotNode = GetClosestSlot(touchLocation, false);
		if (slotNode) {
			// The pointer-over check uses the finger id on touch devices and the mouse pointer
			// otherwise.
			if (Input.touchSupported && Input.touchCount > 0) {
                if (EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
                    return false;
            } else {
                if (EventSystem.current.IsPointerOverGameObject())
                    return false;
            }

			int slotId = slotNode.GetComponent<MergeCell>().getSlotId();

			// 动画的时候不要检查点击
			if (slotNode.GetComponent<MergeCell>().isAnimationing()) {
				return false;
			}

			SlotData slotData = UnitySingleton<MergeMan>.Instance.GetSlotData(slotId);
			int skinId = slotData.skinId;
			if (skinId > 0) {
				// The floating sprite shows the picked skin at the press point and is made last
				// sibling to draw on top.
				UnitySingleton<Utils>.Instance.UpdateSkin(spTouchSkin, skinId);
				spTouchSkin.gameObject.SetActive(true);
				spTouchSkin.transform.position = touchLocation;
				spTouchSkin.transform.SetAsLastSibling();
				selectedOriginalSlot = slotNode;
				selectedOriginalSlotId = slotId;
				selectedOriginalSlotSkinId = skinId;

				// fadeInSkin is called on the origin cell as the drag starts.
				slotNode.GetComponent<MergeCell>().fadeInSkin();

				// Other slots holding the same skin are highlighted as merge candidates.
				ShowSameSkinHighlight(skinId, slotId);
				return true;
			} else {
				// 如果有dropskin的话（拖动礼物出来
				if (slotData.dropSkinId > 0) {
					// Opening the box the guide points at completes the open-box step.
					if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.OpenSkinBox) && boxOpenGuideSlotId == slotId) {
						UnitySingleton<GuideMan>.Instance.SaveGuideCourse(GuideStep.OpenSkinBox);
						UnitySingleton<GuideMan>.Instance.Hide();
					}
					UnitySingleton<MergeMan>.Instance.OpenDropSkin(slotId);
				} else {
					// With no skin, no dropped box and a state other than "open", the slot is
					// locked. The success popup appears only if PurchaseSlot returns true after a
					// watched video. An empty open slot does nothing.
					if (slotData.state != "open") {
						UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("purchase_slot", (bool watched) => {
							if (watched) {
								if (UnitySingleton<MergeMan>.Instance.PurchaseSlot(slotId)) {
									Sprite soil = Resources.Load<SpriteAtlas>("UI").GetSprite("soil");
									GetItemComponent.CreateAndPop(soil, I2.Loc.LocalizationManager.GetTranslation("unlock_new_slot"), null);
								}
							}
						});
						
					}
				}
			}
		} else {
			// A press outside every slot clears the drag source, so the following move and end
			// events do nothing.
			selectedOriginalSlot = null;
		}
		return false;
	}

	/// <summary>
	/// During a drag the sprite follows the pointer. An opened slot under it becomes the
	/// highlighted target, and the previous target is unhighlighted when the pointer moves to a
	/// different slot. Otherwise the delete area's flag is set or cleared by whether it contains
	/// the point.
	/// </summary>
	private void OnTouchMove(Vector2 touchLocation)
	{
		if (selectedOriginalSlot) {
			spTouchSkin.transform.position = touchLocation;
			GameObject slotNode = GetClosestSlot(touchLocation, true);
			if (slotNode) {
				if (lastSelectSlot != null && lastSelectSlot != slotNode) {
					lastSelectSlot.GetComponent<MergeCell>().unhighlight();
				}
				UnhighlightDelete();
				slotNode.GetComponent<MergeCell>().highlight();
				lastSelectSlot = slotNode;
			} else {
				if (lastSelectSlot) {
					lastSelectSlot.GetComponent<MergeCell>().unhighlight();
				}

				if (RectTransformUtility.RectangleContainsScreenPoint(ndDelete.GetComponent<RectTransform>(), touchLocation)) {
					HighlightDelete();
				} else {
					UnhighlightDelete();
				}


			}
		}
	}

	/// <summary>
	/// Any press end first dismisses a visible delete hand and marks that step done. During a drag,
	/// dropping on a different opened slot asks MergeSlot to resolve it. Dropping on the origin
	/// sends nothing. Dropping on the delete area deletes the skin.
	/// </summary>
	private void OnTouchEnd(Vector2 touchLocation)
	{
		HideDeleteGuide();
		if (selectedOriginalSlot) {
			GameObject slotNode = GetClosestSlot(touchLocation, true);
			if (slotNode) {
				if (slotNode != selectedOriginalSlot) {
					GameObject originalSlot = selectedOriginalSlot;
					int fromSlotId = selectedOriginalSlot.GetComponent<MergeCell>().getSlotId();
					int toSlotId = slotNode.GetComponent<MergeCell>().getSlotId();
					// Merged, Moved and Exchanged all change two slots, so both cells refresh.
					// ReachMax refreshes nothing and only shows a notice.
					MergeResult mergeResult = UnitySingleton<MergeMan>.Instance.MergeSlot(fromSlotId, toSlotId);
					if (mergeResult == MergeResult.Merged) {
						originalSlot.GetComponent<MergeCell>().refresh();
						slotNode.GetComponent<MergeCell>().refresh();
						// The merge animation goes through the dispatcher, so OnPlayMergeAnim
						// plays it on the target cell.
						UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.PLAY_MERGE_ANIM, UnitySingleton<MergeMan>.Instance.GetSlotIdEvent(toSlotId));
						// The first successful merge completes the merge step and removes its hand
						// and loop.
						if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.Merge)) {
							UnitySingleton<GuideMan>.Instance.SaveGuideCourse(GuideStep.Merge);
							if (mergeHand) {
								if (mergeHandSequence != null) {
									mergeHandSequence.Pause();
									mergeHandSequence = null;
								}
								GameObject.Destroy(mergeHand);
								mergeHand = null;
							}
						}
					} else if (mergeResult == MergeResult.Moved) {
						slotNode.GetComponent<MergeCell>().refresh();
						originalSlot.GetComponent<MergeCell>().refresh();
					} else if (mergeResult == MergeResult.Exchanged) {
						slotNode.GetComponent<MergeCell>().refresh();
						originalSlot.GetComponent<MergeCell>().refresh();
					} else if (mergeResult == MergeResult.ReachMax) {
						NoticeComponent.CreateAndPopYes( I2.Loc.LocalizationManager.GetTranslation("skin_reach_max_level"));
					}
				}
			} else {
				// 检查一下，是不是拖动到丢弃区域
				if (RectTransformUtility.RectangleContainsScreenPoint(ndDelete.GetComponent<RectTransform>(), touchLocation)) {
					GameObject originalSlot = selectedOriginalSlot;
					int fromSlotId = selectedOriginalSlot.GetComponent<MergeCell>().getSlotId();
					UnitySingleton<MergeMan>.Instance.DeleteSlotSkin(fromSlotId);
					originalSlot.GetComponent<MergeCell>().refresh();
					UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("throw");

					if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.Delete)) {
						UnitySingleton<GuideMan>.Instance.SaveGuideCourse(GuideStep.Delete);
					}
				}
			}


			// This cleanup runs for every drop outcome, including a drop outside every target: the
			// sprite hides, the origin fades its skin out, and all highlights clear.
			spTouchSkin.gameObject.SetActive(false);
			if (selectedOriginalSlot) {
				selectedOriginalSlot.GetComponent<MergeCell>().fadeOutSkin();
				selectedOriginalSlot = null;
			}
			if (lastSelectSlot) {
				lastSelectSlot.GetComponent<MergeCell>().unhighlight();
			}

			UnhighlightDelete();
			HideSameSkinHighlight();
		}
	}

	/// <summary>
	/// Highlights every slot holding the same skin, except the dragged slot itself.
	/// </summary>
	private void ShowSameSkinHighlight(int skinId, int slotId)
	{
		for (int i = 0; i < slotList.Count; i++) {
			GameObject slot = slotList[i];
			int otherSlotId = slot.GetComponent<MergeCell>().getSlotId();
			SlotData otherSlotData = UnitySingleton<MergeMan>.Instance.GetSlotData(otherSlotId);
			if (otherSlotData.skinId == skinId && otherSlotId != slotId) {
				slot.GetComponent<MergeCell>().showSameSkinHighlight();
			}
		}
	}

	private void HideSameSkinHighlight()
	{
		for (int i = 0; i < slotList.Count; i++) {
			GameObject slot = slotList[i];
			slot.GetComponent<MergeCell>().stopSameSkinHighlight();
		}
	}

	/// <summary>
	/// Does nothing once the delete step is finished. Otherwise, if the hand exists, it stops the
	/// loop, destroys the hand, marks the step done and hides the guide.
	/// </summary>
	private void HideDeleteGuide()
	{
		if (UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.Delete)) {
			return;
		}

		if (deleteHand) {
			if (deleteSequence != null) {
				deleteSequence.Pause();
				deleteSequence = null;
			}
			GameObject.Destroy(deleteHand);
			deleteHand = null;

			UnitySingleton<GuideMan>.Instance.SaveGuideCourse(GuideStep.Delete);
			UnitySingleton<GuideMan>.Instance.Hide();
		}
	}

	/// <summary>
	/// Only the flag changes. The early return makes repeated calls during a move do nothing.
	/// </summary>
	private void HighlightDelete()
	{
		if (highlightDeleted) {
			return;
		}
		highlightDeleted = true;
	}

	private void UnhighlightDelete()
	{
		if (!highlightDeleted) {
			return;
		}
		highlightDeleted = false;
	}

	// Update is called once per frame
	void Update()
	{
		// Escape opens the quit dialog, and the flag in OnBackClicked blocks repeats.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			OnBackClicked();
		}

		elapsedTime += Time.deltaTime;

		// The strict > plus resetting to the current elapsedTime makes ticks drift later. With 0.3
		// s frames, the one-second tick fires at 1.2, 2.4, 3.6 s.
		if (elapsedTime - lastUpdateTime > 5) {
			lastUpdateTime = elapsedTime;
			ShowFlyGift();
		}

		if (elapsedTime - lastUpdateSecondTime > 1) {
			lastUpdateSecondTime = elapsedTime;
			OnUpdateSecond();
		}

		// The timers keep running while a dialog is open, but drag input is blocked.
		if (UnitySingleton<DialogManager>.Instance.HasDialog()) {
			return;
		}

		// Touch takes precedence over the mouse, and only the first touch is read. Ended and
		// Canceled both end the drag.
		if (Input.touchCount > 0) {
			Touch touch = Input.GetTouch(0);
			switch (touch.phase) {
				case TouchPhase.Began:
					OnTouchStart(touch.position);
					break;
				case TouchPhase.Moved:
					OnTouchMove(touch.position);
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					OnTouchEnd(touch.position);
					break;
			}
		} else {

			// Mouse emulation: the first held frame starts a drag, later held frames move it, and
			// the frame after release ends it.
			if (Input.GetMouseButton(0)) {
				if (!hasMouseLastPosition) {
					hasMouseLastPosition = true;
					OnTouchStart(Input.mousePosition);
				} else {
					OnTouchMove(Input.mousePosition);
				}
			} else if (hasMouseLastPosition) {
				OnTouchEnd(Input.mousePosition);
			}

			hasMouseLastPosition = Input.GetMouseButton(0);
		}
	}

	public void OnStartClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

		// 1. 关闭设置面板
		TryHideSetting();
		UnitySingleton<AnalyseManager>.Instance.TrackEvent("StartTimes");

		// Pressing start completes the start-game step and hides its guide before the scene change
		// is requested.
		if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.StartGame)) {
			UnitySingleton<GuideMan>.Instance.SaveGuideCourse(GuideStep.StartGame);
			UnitySingleton<GuideMan>.Instance.Hide();
		}

		UnitySingleton<GameMan>.Instance.CheckAndEnterGameScene();

		UnitySingleton<AnalyseManager>.Instance.TrackEvent("PlayTime");
	}

	public void OnChallengeClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
	}

	// 即购
	public void OnPurchaseSkinClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

		TryHideSetting();

		// A second press while a purchase is pending returns here.
		if (purchasing) {
			return;
		}
		purchasing = true;
		UnitySingleton<AnalyseManager>.Instance.TrackEvent("QuickTimes");

		// 包含引导
		if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.ClickPurchaseSkin)) {
			UnitySingleton<GuideMan>.Instance.SaveGuideCourse(GuideStep.ClickPurchaseSkin);
			UnitySingleton<GuideMan>.Instance.Hide();
		}

		Debug.Log("recommendedSkinId:" + recommendedSkinId);
		// With enough coins the skin is bought. PurchaseSkin returns the new slot id, or 0 or less
		// when no slot is free, which is shown as region full. Only that new cell is refreshed.
		if (UnitySingleton<MergeMan>.Instance.IsCoinsEnough(recommendedSkinId)) {
			int newSlotId = UnitySingleton<MergeMan>.Instance.PurchaseSkin(recommendedSkinId);
			if (newSlotId > 0) {
				// 刷新购买按钮显示
				RefreshPurchaseButton();
				// 刷新slot显示
				GameObject slot = GetSlotNode(newSlotId);
				if (slot) {
					slot.GetComponent<MergeCell>().refresh();
				}
			} else {
				UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("lack_coins");
				TipsComponent.CreateAndPop(I2.Loc.LocalizationManager.GetTranslation("slot_region_is_full"));
			}
			purchasing = false;
			return;
		}

		// Without enough coins, the lack-coins popup opens. purchasing is reset only in its
		// callback, so the button stays locked until the popup calls back.
		UnitySingleton<MergeMan>.Instance.PopupLackCoins(recommendedSkinId, ()=>{
			purchasing = false;
		});
	}


	private Sequence freeStoreSequence;
	private Sequence storeFreeSequence;
	/// <summary>
	/// Opening the store kills both badge sequences and hides the badge. The callback given to the
	/// store builds a one-shot sequence at max skin 6 or more: the badge is hidden for 60 s, then
	/// shown, then a 20 s interval ends it, with no loop.
	/// </summary>
	public void OnSkinStoreClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
		MergeStoreComponent.CreateAndPop(()=>{
			// 这个代码要手动触发一次显示逻辑
			if (UnitySingleton<MergeMan>.Instance.GetUnlockedMaxSkinId() >= 6 ) {
				storeFreeSequence = DOTween.Sequence().AppendCallback(
					() => {
						ndStoreFree.SetActive(false);
					}
				).AppendInterval(60).AppendCallback(
					() => {
						ndStoreFree.SetActive(true);
					}
				).AppendInterval(20);
			}
		});
		if (storeFreeSequence != null) {
			storeFreeSequence.Kill();
			storeFreeSequence = null;
		}
		if (freeStoreSequence != null) {
			freeStoreSequence.Kill();
			freeStoreSequence = null;
		}
		ndStoreFree.SetActive(false);
		TryHideSetting();
	}

	public void OnSelectSkinClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
		StoreComponent.CreateAndPop(ItemType.SKIN);
		TryHideSetting();
	}

	public void OnSettingClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
		SettingComponent.CreateAndPop();
	}

	public void OnTaskClicked()
	{
	}

	private void TryHideSetting()
	{
	}

	public void OnSettingInnerClicked()
	{
	}

	public void OnSettingAnimEnd()
	{
		settingAniming = false;
	}

	public void OnDailyBonusClicked()
	{
	}

	public void OnRemoveAdsClicked()
	{
	}

	public void OnCoinsMulti2XClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

		// Clicking the 2X button hides the buff guide, but only the guide is hidden; the X2Buf
		// step is not saved here.
		if (!UnitySingleton<GuideMan>.Instance.IsFinished(GuideStep.X2Buf)) {
			UnitySingleton<GuideMan>.Instance.Hide();
		}
		// 这两个buff都弹出buff详情
		BufDetailComponent.CreateAndPopBufDetail(BufType.IncomeSpeedUp2X);

		TryHideSetting();
	}

	public void OnCoinsMulti4XClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
		BufDetailComponent.CreateAndPopBufDetail(BufType.IncomeSpeedUp4X);
		TryHideSetting();
	}

	public void OnDropStormClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
		BufDetailComponent.CreateAndPopBufDetail(BufType.DropSpeedUp);
		TryHideSetting();
	}

	public void OnAutoMergeClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
		BufDetailComponent.CreateAndPopBufDetail(BufType.AutoMerge);
		TryHideSetting();
	}

	/// <summary>
	/// A watched reward video opens the wheel. If the wheel was spun, FlyAway moves the gift
	/// off-screen left and ScheduleFlyGift waits 30 s before it flies again.
	/// </summary>
	public void OnFlyGiftClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
		UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("merge_fly_gift", (bool rewarded) => {
			if (rewarded) {
				WheelComponent.CreateAndPop(WheelType.MERGE, null, (bool wheeled)=>{
					if (wheeled) {
						// 要保证每次都随机一个新的方向，所以需要创建对象后执行
						FlyAway();
						ScheduleFlyGift();
					}
				});
			}
		});

		TryHideSetting();
	}

	public void OnDiamondClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

		UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("merge_diamonds", (bool rewarded) => {
			if (rewarded) {
				ItemConfig item = new ItemConfig();
				item.type = ItemType.DIAMOND;
				item.count = Constant.WatchAdsDiamonds;
				item.image = "diamond";
				UnitySingleton<StoreMan>.Instance.PopupRewardItemDlg(item, "none");
			}
		});
	}

	public void OnCoinsClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
		UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("merge_coins", (bool rewarded) => {
			if (rewarded) {
				ItemConfig item = new ItemConfig();
				item.type = ItemType.COINS;
				// The reward is a fixed multiplier times the base income from MergeMan.
				item.count = Constant.WatchAdsCoinsMulti * UnitySingleton<MergeMan>.Instance.GetBaseIncomeCoins();
				item.image = "icon_coin_3";
				UnitySingleton<StoreMan>.Instance.PopupRewardItemDlg(item, "none");
			}
		});
	}

	public void OnAccelerateClicked()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
		BufDetailComponent.CreateAndPopBufDetail(BufType.IncomeAccelerate);
		TryHideSetting();
	}

	public void OnClear()
	{
		UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
		UnitySingleton<MergeMan>.Instance.Clear();
	}

	/// <summary>
	/// Starts the flying gift at most once per scene, and only once unlocked max skin reaches 6.
	/// Below that it hides the gift, and Update retries every five seconds.
	/// </summary>
	private void ShowFlyGift()
    {
        if (showedFlyGift) {
			return;
		}

		if (UnitySingleton<MergeMan>.Instance.GetUnlockedMaxSkinId() < 6) {
			ndFlyGift.SetActive(false);
			return;
		}

		ndFlyGift.SetActive(true);
		showedFlyGift = true;
		ndFlyGiftParent.transform.position = new Vector3(-Screen.width * 0.5f, -Screen.height * 0.5f, 0);

		ndFlyGift.SetActive(true);
		// The start is just left of the screen at a random height between 10% and 95% of the
		// screen; on a 1920-tall screen that is 192 to 1824.
		ndFlyGift.transform.position = new Vector3(-10 - FLY_GIFT_MIN_X, UnityEngine.Random.Range(Screen.height * 0.1f, Screen.height * 0.95f), 0);
		StartFlyGift();
	}

	/// <summary>
	/// One pass is four 8-second legs: to the right margin at firstYPos, the left margin at
	/// endYPos, the right margin again, then off the left edge. Then the gift hides, waits 30 s,
	/// and the method calls itself to pick new heights, so a cycle takes 62 s. On a 1080-wide
	/// screen with margin 80, the x targets are 1010, 70, 1010 and -60.
	/// </summary>
	private void StartFlyGift()
	{
		float firstYPos = UnityEngine.Random.Range(Screen.height * 0.1f, Screen.height * 0.95f);
		float endYPos = UnityEngine.Random.Range(Screen.height * 0.1f, Screen.height * 0.95f);
		if (flyGiftSequence != null) {
			flyGiftSequence.Kill();
			flyGiftSequence = null;
		}

		flyGiftSequence = DOTween.Sequence().AppendCallback(
			() => {
				ndFlyGift.SetActive(true);
			}
		)
		.Append(ndFlyGift.transform.DOMove(new Vector3(Screen.width - FLY_GIFT_MIN_X + 10, firstYPos, 0), 8))
		.Append(ndFlyGift.transform.DOMove(new Vector3(FLY_GIFT_MIN_X - 10, endYPos, 0), 8))
		.Append(ndFlyGift.transform.DOMove(new Vector3(Screen.width - FLY_GIFT_MIN_X + 10, firstYPos, 0), 8))
		.Append(ndFlyGift.transform.DOMove(new Vector3((-FLY_GIFT_MIN_X)*0.5f - 20, endYPos, 0), 8))
		.AppendCallback(
			() => {
				ndFlyGift.SetActive(false);
			}
		)
		.AppendInterval(30)
		.AppendCallback(StartFlyGift);
	}

	/// <summary>
	/// Stops the current flight and puts the gift back at a random height just off the left edge.
	/// </summary>
	private void FlyAway()
	{
		if (flyGiftSequence != null) {
			flyGiftSequence.Kill();
			flyGiftSequence = null;
		}
		ndFlyGift.transform.position = new Vector3(-10 - FLY_GIFT_MIN_X, UnityEngine.Random.Range(Screen.height * 0.1f, Screen.height * 0.95f), 0);
	}

	private Sequence flyGiftSequence;
	/// <summary>
	/// Replaces any running flight with a 30 s wait, then the gift shows and a new StartFlyGift
	/// loop begins.
	/// </summary>
	private void ScheduleFlyGift()
	{
		if (flyGiftSequence != null) {
			flyGiftSequence.Kill();
			flyGiftSequence = null;
		}
		flyGiftSequence = DOTween.Sequence().AppendInterval(30).AppendCallback(
			() => {
				ndFlyGift.SetActive(true);
			}
		).AppendCallback(StartFlyGift);
	}
}

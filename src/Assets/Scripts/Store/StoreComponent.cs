/*
 * Drives a store screen with three tabs, for bird, egg and wall skins, each shown as a
 * horizontally paged row of nine-config pages with dot indicators. CreateAndPop instantiates the
 * view, InitWith builds every page from ConfigMan's lists and picks the starting tab, and Popup
 * hands the view to DialogManager. Page changes, tab switches and diamond events all end in
 * OnUpdateBottomButton, which decides whether the random-unlock button or the free-diamonds button
 * pulses. A random unlock runs as a pair: DiamondGetSkinClicked locks scrolling and navigation and
 * starts the page's animation, and OnGetSkinCallback unlocks them and reports the purchase to
 * StoreMan.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public class StoreComponent : MonoBehaviour
{
    public GameObject spCurrentSkin;
    public Text lbGetSkinDiamonds;
    public Text lbFreeDiamonds;
    /// <summary>
    /// Page dots for the bird tab; dot i is active only while i equals currentPageIndex.
    /// </summary>
    public List<GameObject> indicators = new List<GameObject>();
    public Button btnRandomUnlock;
    public Image spRandomUnlockMask;
    public GameObject ndRandomUnlock;
    public GameObject ndFreeDiamonds;
    public GameObject ndRandomUnlockNormal;
    public GameObject ndRandomUnlockAllUnlocked;

    public GameObject currentSkinPageView;
    public GameObject skinPageContent;
    private int currentPageIndex = 0;
    public PageView pageView;
    /// <summary>
    /// Number of configs per page, and so the slice size each page takes from a config list.
    /// </summary>
    private int PageSkinCount = 9;
    private List<GameObject> skinPageViews = new List<GameObject>();

    public List<GameObject> eggIndicators = new List<GameObject>();
    public GameObject currentEggSkinPageView;
    public GameObject eggSkinPageContent;
    private int currentEggPageIndex = 0;
    public PageView eggPageView;
    private List<GameObject> eggSkinPageViews = new List<GameObject>();

    public List<GameObject> wallIndicators = new List<GameObject>();
    public GameObject currentWallSkinPageView;
    public GameObject wallSkinPageContent;
    private int currentWallPageIndex = 0;
    public PageView wallPageView;
    private List<GameObject> wallSkinPageViews = new List<GameObject>();

    public GameObject btnBirdOn;
    public GameObject btnBirdOff;
    public GameObject btnEggOn;
    public GameObject btnEggOff;

    public GameObject btnWallOn;
    public GameObject btnWallOff;

    public GameObject btnBack;

    public GameObject birdView;
    public GameObject eggView;
    public GameObject wallView;

    public GameObject bottomUnlock;
    public GameObject bottomBoxTips;
    public GameObject bottomBirdTips;

    /// <summary>
    /// Tab selector read by the page-view getters, the price lookup, the unlock check and the
    /// bottom tips.
    /// </summary>
    private ItemType currentType;

    /// <summary>
    /// Looping pulse tweens; after each OnUpdateBottomButton call only one of the two is left
    /// running.
    /// </summary>
    private Sequence freeDiamondSequence;
    private Sequence randomSequence;

    /// <summary>
    /// Registers the page-change callbacks and dispatcher listeners that OnDestroy later removes.
    /// </summary>
    void Start()
    {
        pageView.OnPageChanged = OnPageChanged;
        eggPageView.OnPageChanged = OnEggPageChanged;
        wallPageView.OnPageChanged = OnWallPageChanged;

        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateDiamonds", OnUpdateDiamonds);
        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateSkin", OnUpdateSkin);
    }

    /// <summary>
    /// Any type other than SKIN or WALL_SKIN falls through to the egg page.
    /// </summary>
    public GameObject GetCurrentSkinPageView()
    {
        if (currentType == ItemType.SKIN)
            return currentSkinPageView;
        else if (currentType == ItemType.WALL_SKIN)
            return currentWallSkinPageView;
        return currentEggSkinPageView;
    }

    public PageView GetCurrentPageView()
    {
        if (currentType == ItemType.SKIN)
            return pageView;
        else if (currentType == ItemType.WALL_SKIN)
            return wallPageView;

        return eggPageView;
    }

    /// <summary>
    /// Builds the pages for all three tabs, then activates the requested tab. Page counts use
    /// integer division, so 20 configs give 2 pages holding 18 configs. Each list needs at least
    /// nine configs, or indexing page 0 throws.
    /// </summary>
    void InitWith(ItemType type)
    {
        var skinConfigs = UnitySingleton<ConfigMan>.Instance.skinConfigs;
        int pageCount = skinConfigs.Count / PageSkinCount;
        var prefab = Resources.Load<GameObject>("Prefabs/SkinPageView");
        Vector2 initialPagePos = Vector2.zero;
        for (int i = 0; i < pageCount; i++)
        {
            var pageView = Instantiate(prefab, initialPagePos, Quaternion.identity);
            // Page i takes the configs from index 9i up to 9i+8, so page 1 gets indices 9 to 17.
            var skinCfgs = skinConfigs.GetRange(PageSkinCount * i, PageSkinCount);
            pageView.GetComponent<SkinPageComponent>().InitWith(skinCfgs);
            pageView.transform.SetParent(skinPageContent.transform);
            // Centres the row of pages on x = 0 with 700 units between them. With 3 pages, i = 0,
            // 1 and 2 land at -700, 0 and 700.
            pageView.GetComponent<RectTransform>().anchoredPosition = new Vector2((i - 0.5f * (pageCount - 1)) * 700f, 0);
            // Resets the scale after reparenting, because SetParent keeps the world scale by
            // default.
            pageView.transform.localScale = Vector3.one;
            skinPageViews.Add(pageView);
        }

        currentPageIndex = 0;
        currentSkinPageView = skinPageViews[0];

        // Refreshes the dots of all three tabs at once.
        UpdateIndicator();

        var eggConfigs = UnitySingleton<ConfigMan>.Instance.eggConfigs;
        pageCount = eggConfigs.Count / PageSkinCount;
        prefab = Resources.Load<GameObject>("Prefabs/EggSkinPageView");
        initialPagePos = Vector2.zero;
        for (int i = 0; i < pageCount; i++)
        {
            var pageView = Instantiate(prefab, initialPagePos, Quaternion.identity);
            var skinCfgs = eggConfigs.GetRange(PageSkinCount * i, PageSkinCount);
            pageView.GetComponent<SkinPageComponent>().InitWith(skinCfgs);
            pageView.transform.SetParent(eggSkinPageContent.transform);
            pageView.GetComponent<RectTransform>().anchoredPosition = new Vector2((i - 0.5f * (pageCount - 1)) * 700f, 0);
            pageView.transform.localScale = Vector3.one;
            eggSkinPageViews.Add(pageView);
        }

        currentEggPageIndex = 0;
        currentEggSkinPageView = eggSkinPageViews[0];

        var wallConfigs = UnitySingleton<ConfigMan>.Instance.wallConfigs;
        pageCount = wallConfigs.Count / PageSkinCount;
        prefab = Resources.Load<GameObject>("Prefabs/WallSkinPageView");
        initialPagePos = Vector2.zero;
        for (int i = 0; i < pageCount; i++)
        {
            var pageView = Instantiate(prefab, initialPagePos, Quaternion.identity);
            var skinCfgs = wallConfigs.GetRange(PageSkinCount* i, PageSkinCount);
            pageView.GetComponent<SkinPageComponent>().InitWith(skinCfgs);
            pageView.transform.SetParent(wallSkinPageContent.transform);
            pageView.GetComponent<RectTransform>().anchoredPosition = new Vector2((i - 0.5f * (pageCount - 1)) * 700f, 0);
            pageView.transform.localScale = Vector3.one;
            wallSkinPageViews.Add(pageView);
        }

        currentWallPageIndex = 0;
        currentWallSkinPageView = wallSkinPageViews[0];

        lbFreeDiamonds.text = "+" + Constant.WatchAdsDiamonds;

        // SetCurrentTab already refreshes the bottom buttons when the tab changes; this call
        // covers the case where it returns early.
        SetCurrentTab(type);
        OnUpdateBottomButton();
    }

    /// <summary>
    /// Does nothing if the type is already current. Otherwise it hides every tab's highlight and
    /// view, then shows only the chosen ones. Only the On buttons are toggled here.
    /// </summary>
    private void SetCurrentTab(ItemType type)
    {
        if (currentType == type)
            return;

        currentType = type;

        btnBirdOn.gameObject.SetActive(false);
        btnEggOn.gameObject.SetActive(false);
        eggView.gameObject.SetActive(false);
        birdView.gameObject.SetActive(false);
        btnWallOn.gameObject.SetActive(false);
        wallView.SetActive(false);

        switch (currentType)
        {
            case ItemType.SKIN:
                btnBirdOn.gameObject.SetActive(true);
                birdView.SetActive(true);
                break;
            case ItemType.EGG_SKIN:
                btnEggOn.gameObject.SetActive(true);
                eggView.SetActive(true);
                break;
            case ItemType.WALL_SKIN:
                btnWallOn.gameObject.SetActive(true);
                wallView.SetActive(true);
                break;
        }

        OnUpdateBottomButton();
    }

    /// <summary>
    /// Unregisters what Start registered and kills the infinitely looping pulse tweens so they stop
    /// driving transforms of a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        pageView.OnPageChanged = null;
        eggPageView.OnPageChanged = null;
        wallPageView.OnPageChanged = null;
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateSkin", OnUpdateSkin);
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateDiamonds", OnUpdateDiamonds);
        if (randomSequence != null) randomSequence.Kill();
        if (freeDiamondSequence != null) freeDiamondSequence.Kill();
    }

    /// <summary>
    /// PageView callback; index must be within skinPageViews or the lookup throws.
    /// </summary>
    private void OnPageChanged(int index)
    {
        currentPageIndex = index;
        currentSkinPageView = skinPageViews[index];

        UpdateIndicator();

        OnUpdateBottomButton();
    }

    private void OnEggPageChanged(int index)
    {
        currentEggPageIndex = index;
        currentEggSkinPageView = eggSkinPageViews[index];

        UpdateIndicator();

        OnUpdateBottomButton();
    }

    private void OnWallPageChanged(int index)
    {
        currentWallPageIndex = index;
        currentWallSkinPageView = wallSkinPageViews[index];

        UpdateIndicator();

        OnUpdateBottomButton();
    }

    private void OnUpdateDiamonds(TTEvent e)
    {
        OnUpdateBottomButton();
    }

    /// <summary>
    /// Bird pages use a per-page price from Constant.RandomUnlockDiamonds, falling back to entry 0
    /// when the page index runs past the array. Egg and wall tabs always use entry 0. For example,
    /// on bird page 2 with a five-entry array, the price is entry 2.
    /// </summary>
    private int GetRandomUnlockDiamonds()
    {
        if (currentType == ItemType.SKIN)
        {
            if (currentPageIndex < Constant.RandomUnlockDiamonds.Length)
                return Constant.RandomUnlockDiamonds[currentPageIndex];
            return Constant.RandomUnlockDiamonds[0];
        }

        return Constant.RandomUnlockDiamonds[0];
    }

    /// <summary>
    /// Enables the random unlock only if the player has at least the current price and the visible
    /// page still has locked skins. Otherwise it masks that button and pulses the free-diamonds
    /// button instead.
    /// </summary>
    public void OnUpdateBottomButton()
    {
        lbGetSkinDiamonds.text = GetRandomUnlockDiamonds() + "";
        // Both buttons rest at 0.8 scale. The pulse swings 5% above and below that in four 0.2 s
        // steps, a 0.8 s cycle that loops forever.
        var baseScale = Vector3.one * 0.8f;
        var isAllSkinUnlocked = IsAllSkinUnlocked();

        if (UnitySingleton<PlayerMan>.Instance.GetDiamonds() >= GetRandomUnlockDiamonds() && !isAllSkinUnlocked)
        {
            btnRandomUnlock.interactable = true;
            spRandomUnlockMask.gameObject.SetActive(false);

            if (randomSequence != null) randomSequence.Kill();
            randomSequence = DOTween.Sequence()
                .Append(ndRandomUnlock.transform.DOScale(baseScale * 1.05f, 0.2f))
                .Append(ndRandomUnlock.transform.DOScale(baseScale * 1f, 0.2f))
                .Append(ndRandomUnlock.transform.DOScale(baseScale * 0.95f, 0.2f))
                .Append(ndRandomUnlock.transform.DOScale(baseScale * 1f, 0.2f))
                .SetLoops(-1);

            if (freeDiamondSequence != null) freeDiamondSequence.Kill();
            // Resets the idle button to the rest scale, since killing a tween leaves the transform
            // wherever it was mid-pulse.
            ndFreeDiamonds.transform.localScale = baseScale;
            ndFreeDiamonds.SetActive(true);

            ndRandomUnlockNormal.SetActive(true);
            ndRandomUnlockAllUnlocked.SetActive(false);
        }
        else
        {
            btnRandomUnlock.interactable = false;
            spRandomUnlockMask.gameObject.SetActive(true);

            if (freeDiamondSequence != null) freeDiamondSequence.Kill();
            freeDiamondSequence = DOTween.Sequence()
                .Append(ndFreeDiamonds.transform.DOScale(baseScale * 1.05f, 0.2f))
                .Append(ndFreeDiamonds.transform.DOScale(baseScale * 1f, 0.2f))
                .Append(ndFreeDiamonds.transform.DOScale(baseScale * 0.95f, 0.2f))
                .Append(ndFreeDiamonds.transform.DOScale(baseScale * 1f, 0.2f))
                .SetLoops(-1);

            if (randomSequence != null) randomSequence.Kill();
            ndRandomUnlock.transform.localScale = baseScale;
            // Switches to the all-unlocked look only when the page has no locked skins left; a
            // player who only lacks diamonds keeps the normal look under the mask.
            if (isAllSkinUnlocked)
            {
                ndRandomUnlockNormal.SetActive(false);
                ndRandomUnlockAllUnlocked.SetActive(true);
            }
            else
            {
                ndRandomUnlockNormal.SetActive(true);
                ndRandomUnlockAllUnlocked.SetActive(false);
            }
        }

        // The bird tab shows the bird tips and the egg and wall tabs share the box tips;
        // bottomUnlock always stays hidden.
        bottomUnlock.SetActive(false);
        bottomBoxTips.SetActive(false);
        bottomBirdTips.SetActive(false);
        if (currentType == ItemType.SKIN)
            bottomBirdTips.SetActive(true);
        else
            bottomBoxTips.SetActive(true);
    }

    public void OnRefreshBottom()
    {

    }

    public void OnUpdateSkin(TTEvent e)
    {
    }

    /// <summary>
    /// Sets the dots of all three tabs whichever tab is active, so any page-change handler can make
    /// this one call.
    /// </summary>
    private void UpdateIndicator()
    {
        for (int i = 0; i < indicators.Count; i++)
        {
            indicators[i].SetActive(i == currentPageIndex);
        }
        for (int i = 0; i < eggIndicators.Count; i++)
        {
            eggIndicators[i].SetActive(i == currentEggPageIndex);
        }
        for (int i = 0; i < wallIndicators.Count; i++)
        {
            wallIndicators[i].SetActive(i == currentWallPageIndex);
        }
    }

    /// <summary>
    /// Starts a random unlock on the visible page. GameMan picks a config from that page for the
    /// current type, and the page animates it before invoking OnGetSkinCallback. Scrolling and
    /// every tab, back and unlock button stay disabled until that callback, so the page and tab
    /// cannot change mid-animation and the price charged later matches the page shown.
    /// </summary>
    public void DiamondGetSkinClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button", false);

        var scrollRect = GetCurrentPageView().GetComponent<ScrollRect>();
        scrollRect.horizontal = false;

        var skinComponent = GetCurrentSkinPageView().GetComponent<SkinPageComponent>();
        var skinCfgs = skinComponent.skinConfigs;
        var skinCfg = UnitySingleton<GameMan>.Instance.GetRandomSkinCfg(skinCfgs, currentType);
        skinComponent.ShowRandomSkinAnim(skinCfg, OnGetSkinCallback);
        btnRandomUnlock.interactable = false;
        btnBirdOff.GetComponent<Button>().interactable = false;
        btnBirdOn.GetComponent<Button>().interactable = false;
        btnEggOff.GetComponent<Button>().interactable = false;
        btnEggOn.GetComponent<Button>().interactable = false;
        btnWallOff.GetComponent<Button>().interactable = false;
        btnWallOn.GetComponent<Button>().interactable = false;
        btnBack.GetComponent<Button>().interactable = false;

        if (randomSequence != null) randomSequence.Kill();
        // Stops the pulse and parks the button at the 0.8 rest scale.
        ndRandomUnlock.transform.localScale = Vector3.one * 0.8f;
    }

    /// <summary>
    /// Checks only the nine configs on the visible page of the current tab, not the whole tab.
    /// </summary>
    public bool IsAllSkinUnlocked()
    {
        var skinComponent = GetCurrentSkinPageView().GetComponent<SkinPageComponent>();
        var skinCfgs = skinComponent.skinConfigs;
        return UnitySingleton<GameMan>.Instance.IsSkinAllUnlocked(skinCfgs, currentType);
    }

    /// <summary>
    /// Re-enables everything DiamondGetSkinClicked disabled, reports the skin and the current
    /// page's price to StoreMan, then recomputes the bottom buttons, which may disable the unlock
    /// button again.
    /// </summary>
    public void OnGetSkinCallback(SkinConfig skinCfg)
    {
        var scrollRect = GetCurrentPageView().GetComponent<ScrollRect>();
        scrollRect.horizontal = true;

        btnRandomUnlock.interactable = true;
        btnBirdOff.GetComponent<Button>().interactable = true;
        btnBirdOn.GetComponent<Button>().interactable = true;
        btnEggOff.GetComponent<Button>().interactable = true;
        btnEggOn.GetComponent<Button>().interactable = true;
        btnWallOff.GetComponent<Button>().interactable = true;
        btnWallOn.GetComponent<Button>().interactable = true;
        btnBack.GetComponent<Button>().interactable = true;
        UnitySingleton<StoreMan>.Instance.OnRandomSkinOwned(skinCfg, GetRandomUnlockDiamonds(), currentType);

        OnUpdateBottomButton();
        OnUpdateSkin(null);

        // Copies the tab type so the popup 0.2 s later loads the atlas of the tab the skin came
        // from, even if the tab changes meanwhile.
        ItemType type = currentType;
        DOTween.Sequence().AppendInterval(0.2f).AppendCallback(() => {
            GetItemComponent.CreateAndPop(Resources.Load<SpriteAtlas>(UnitySingleton<GameMan>.Instance.GetItemAtlasName(type)).GetSprite(skinCfg.image), "+" + 1, (b) => { });
        });
    }

    public void WatchAdsGetDiamondsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button", false);

        // Delegates the ad to StoreMan with the placement key "skin_store" and no callback.
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("skin_store", null);
    }

    public void EggTabClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button", false);

        SetCurrentTab(ItemType.EGG_SKIN);
    }

    public void BirdTabClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button", false);

        SetCurrentTab(ItemType.SKIN);
    }

    public void WallTabClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button", false);

        SetCurrentTab(ItemType.WALL_SKIN);
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button", false);

        Close();
    }

    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, new Dictionary<string, string>());
    }

    /// <summary>
    /// Closes the dialog first, then requests an interstitial ad at the Merge placement.
    /// </summary>
    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);

        UnitySingleton<AdsManager>.Instance.ShowInterstitial(AdsPlace.Merge);
    }

    /// <summary>
    /// InitWith must run before Popup so that the pages and the active tab exist when the dialog is
    /// shown.
    /// </summary>
    public static void CreateAndPop(ItemType type)
    {
        var storeComponent = Instantiate(Resources.Load<GameObject>("Prefabs/SkinView")).GetComponent<StoreComponent>();
        storeComponent.InitWith(type);
        storeComponent.Popup();
    }
}

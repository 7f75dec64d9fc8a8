/*
 * Runs one spin of a six-slot prize wheel inside a popup dialog. CreateAndPop instantiates the
 * prefab and calls InitWith, which chooses the slot list, draws every slot through RefreshWheel,
 * creates the Wheel child and spins at once through StartWheel. StartWheel draws a weighted random
 * slot and rotates toward it. OnRotateEnd waits one second, then OnShowReward opens the reward
 * dialog, whose callback re-rolls that slot and closes the view. Close passes wheeled to the
 * caller, reporting whether a reward dialog was reached.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using System.Linq;
using Newtonsoft.Json;

public class WheelComponent : MonoBehaviour
{
    /// <summary>
    /// Six slots of 60 degrees make one full turn. StartWheel adds (id − 1) × 60 degrees to three
    /// full turns to reach slot id.
    /// </summary>
    int WHEEL_TIME = 5;
    int WHEEL_ICON_TAG = 100;
    int WHEEL_NUM_TAG = 200;
    int WHEEL_COUNT = 6;
    int WHEEL_ITEM_ANGLE = 60;

    public GameObject ndWheel;
    public Button btnWatchSpin;
    public Button btnClose;

    private Wheel wheel;
    /// <summary>
    /// Indexed by a slot's position in wheelList, so both lists need at least as many entries as
    /// wheelList.
    /// </summary>
    public List<Image> wheelIcons;
    public List<Text> wheelNums;
    public UnityEngine.UIElements.Label lbCostDiamonds;

    public List<WheelConfig> wheelList;
    float updateTime;
    WheelType wheelType;
    Action startWheelCallback;
    Action<bool> closeCallback;
    float elapsedTime;
    WheelConfig wheelConfig;
    float wheelSpinTime;
    /// <summary>
    /// Set once the reward dialog opens and later passed to closeCallback.
    /// </summary>
    bool wheeled;

    void Start()
    {
        elapsedTime = 0;
        updateTime = 0;
        wheelSpinTime = 0;
    }

    /// <summary>
    /// Normal, daily bonus and box wheels work on a JSON round-trip copy of ConfigMan's wheel list,
    /// so RefreshWheel's edits to type, count and skinConfig stay local to this view. The merge
    /// wheel uses ConfigMan's list object itself, so those edits persist in mergeWheelConfigList;
    /// it also hides the watch-ad button. The Wheel child must exist before StartWheel runs at the
    /// end.
    /// </summary>
    public void InitWith(WheelType type, Action onStart, Action<bool> onClose)
    {
        wheelType = type;
        startWheelCallback = onStart;
        closeCallback = onClose;
        switch (type) {
            case WheelType.BOX:
            case WheelType.DAILY_BONUS:
            case WheelType.NORMAL:
                {
                    wheelList = JsonConvert.DeserializeObject<List<WheelConfig>>(JsonConvert.SerializeObject(UnitySingleton<ConfigMan>.Instance.wheelConfigList));
                }
                break;
            case WheelType.MERGE:
                {
                    wheelList = UnitySingleton<ConfigMan>.Instance.mergeWheelConfigList;
                    btnWatchSpin.gameObject.SetActive(false);
                }
                break;
        }
        InitWheelUI();
        UpdateWheelItems();

        GameObject wheelGO = new GameObject("wheel");
        wheelGO.transform.SetParent(transform);
        this.wheel = wheelGO.AddComponent<Wheel>();
        this.wheel.InitWith(ndWheel, WHEEL_ITEM_ANGLE);

        StartWheel();
    }

    void InitWheelUI()
    {
        List<WheelConfig> configList = wheelList;
        for (int i = 0; i < configList.Count; i++)
        {
            RefreshWheel(configList[i]);
        }
    }

    /// <summary>
    /// Finds the slot by reference in wheelList. Skin slots use the highest unlocked merge skin
    /// plus skinIdOffset, floored at 1: unlocked 5 with offset −2 gives skin 3, and offset −10
    /// gives 1. Egg and wall slots draw a random skin; when none is returned, the slot becomes 50
    /// diamonds. Coin slots set count to timeInSecond × the base income but display "x ???".
    /// </summary>
    void RefreshWheel(WheelConfig wheelCfg)
    {
        int idx = wheelList.IndexOf(wheelCfg);
        Image image = wheelIcons[idx];
        Text text = wheelNums[idx];
        string numText = null;
        switch (wheelCfg.type)
        {
            case ItemType.SKIN:
                {
                    int skinId = Math.Max(UnitySingleton<MergeMan>.Instance.GetMergeStorageData().unlockedMaxSkinId + wheelCfg.extra["skinIdOffset"], 1);
                    UnitySingleton<Utils>.Instance.UpdateSkin(image, skinId);
                    wheelCfg.skinConfig = UnitySingleton<ConfigMan>.Instance.GetSkinConfig(skinId, ItemType.SKIN);
                    image.transform.localScale = Vector3.one * 0.6f;
                    image.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 20);
                }
                break;
            case ItemType.EGG_SKIN:
                {
                    wheelCfg.skinConfig = UnitySingleton<GameMan>.Instance.GetRandomSkin(SkinType.Wheel, ItemType.EGG_SKIN);
                    if (wheelCfg.skinConfig == null)
                    {
                        wheelCfg.type = ItemType.DIAMOND;
                        wheelCfg.count = 50;
                        image.sprite = UnitySingleton<Utils>.Instance.GetSpriteFrame("UI", "diamond_2");
                        image.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        image.sprite = UnitySingleton<Utils>.Instance.GetSpriteFrame("EggsUI", wheelCfg.skinConfig.image);
                        image.transform.localScale = Vector3.one * 0.6f;
                        image.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 20);
                    }
                }
                break;
            case ItemType.WALL_SKIN:
                {
                    wheelCfg.skinConfig = UnitySingleton<GameMan>.Instance.GetRandomSkin(SkinType.Wheel, ItemType.WALL_SKIN);
                    if (wheelCfg.skinConfig == null)
                    {
                        wheelCfg.type = ItemType.DIAMOND;
                        wheelCfg.count = 50;
                        image.sprite = UnitySingleton<Utils>.Instance.GetSpriteFrame("UI", "diamond_2");
                        image.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        image.sprite = UnitySingleton<Utils>.Instance.GetSpriteFrame("WallsUI", wheelCfg.skinConfig.image);
                        image.transform.localScale = Vector3.one * 0.6f;
                        image.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 20);
                    }
                }
                break;
            case ItemType.DIAMOND:
                {
                    image.sprite = UnitySingleton<Utils>.Instance.GetSpriteFrame("UI", "diamond_2");
                    wheelCfg.image = "diamond_2";
                }
                break;
            case ItemType.COINS:
                {
                    numText = "x ???";
                    image.sprite = UnitySingleton<Utils>.Instance.GetSpriteFrame("UI", "icon_coin_2");
                    wheelCfg.image = "icon_coin_2";
                    wheelCfg.count = wheelCfg.extra["timeInSecond"] * UnitySingleton<MergeMan>.Instance.GetBaseIncomeCoins();
                }
                break;
            case ItemType.BOX:
                {
                    image.sprite = UnitySingleton<Utils>.Instance.GetSpriteFrame("UI", "box_green");
                    wheelCfg.image = "box_green";
                    image.transform.localScale = Vector3.one * 0.8f;
                    image.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 20);
                }
                break;

        }
        // Resizes the image rect to the new sprite; the per-type localScale set above applies on
        // top of that size.
        image.SetNativeSize();
        if (numText == null)
        {
            text.text = "x" + wheelCfg.count;
        }
        else
        {
            text.text = numText;
        }
    }

    bool IsRewardedVideoReady()
    {
        return UnitySingleton<AdsManager>.Instance.IsRewardVideoReady();
    }

    void Update()
    {
        elapsedTime += Time.deltaTime;
        if (elapsedTime - updateTime > 1)
        {
            updateTime = elapsedTime;
            UpdateWheelItems();
        }

        // Plays the tick sound at most once per second while the wheel turns.
        if(wheel.IsRotating() && elapsedTime - wheelSpinTime > 1) {
            wheelSpinTime = elapsedTime;
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("wheel_pin");
        }
    }

    void UpdateWheelItems()
    {
    }


    /// <summary>
    /// Integer Random.Range excludes 100, so the roll is 0–99 and the probabilities act as
    /// percentages. With weights 10, 20, 30, 40, a roll of 25 fails the first slot (10 &gt; 25 is
    /// false); then 10 + 20 = 30 &gt; 25 picks the second. If the weights sum to less than 100 and
    /// the roll lands past them, the first slot is returned.
    /// </summary>
    WheelConfig GetRandomWheel()
    {
        List<WheelConfig> configList = wheelList;
        int randomNum = UnityEngine.Random.Range(0, 100);
        Debug.Log("randomNum:" + randomNum);
        int total = 0;
        for (int i = 0; i < configList.Count; i++)
        {
            if (total + configList[i].probability > randomNum)
            {
                return configList[i];
            }
            total += configList[i].probability;
        }
        return configList[0];
    }

    /// <summary>
    /// Disables the spin and close buttons until the reward dialog is dismissed. The target angle
    /// is three full turns plus the slot offset: id 4 gives 1080 + 3 × 60 = 1260 degrees. Because
    /// id is used as a 1-based slot position, config ids must follow slot order.
    /// </summary>
    private void StartWheel()
    {
        btnWatchSpin.interactable = false;
        btnWatchSpin.gameObject.GetComponent<Animator>().enabled = false;
        if (startWheelCallback != null) {
            startWheelCallback();
        }
        UnitySingleton<AnalyseManager>.Instance.TrackEvent("Wheel", new Dictionary<string, string>());

        wheelConfig = GetRandomWheel();
        int id = wheelConfig.id;
        Debug.Log("random wheel id:" + id);
        wheel.Rotate(WHEEL_TIME, 360 * 3 + (id - 1) * WHEEL_ITEM_ANGLE, WHEEL_ITEM_ANGLE, OnRotateEnd);
        btnClose.interactable = false;
        UnitySingleton<AudioPlayer>.Instance.PlayMusicByKey("wheel_bg", true);
    }

    /// <summary>
    /// The one-second DOTween delay keeps the stopped wheel in view before the reward dialog opens.
    /// </summary>
    private void OnRotateEnd()
    {
        UnitySingleton<AudioPlayer>.Instance.StopMusic("wheel_bg");
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("wheel_stop");
        DOTween.Sequence().AppendInterval(1.0f).AppendCallback(OnShowReward);
    }

    /// <summary>
    /// The ItemConfig is built from the slot as it was when the wheel stopped. The dialog callback
    /// then re-enables the buttons and re-rolls that slot through RefreshWheel before closing.
    /// </summary>
    void OnShowReward()
    {
        wheeled = true;

        WheelConfig cfg = wheelConfig;
        UnitySingleton<StoreMan>.Instance.PopupRewardItemDlg(cfg.CreateItemCfg(), "wheel", () =>
        {
            btnClose.interactable = true;
            btnWatchSpin.interactable = true;
            btnWatchSpin.gameObject.GetComponent<Animator>().enabled = true;
            UpdateWheelItems();
            RefreshWheel(cfg);
            Close();
        });
    }

    /// <summary>
    /// Does nothing when no rewarded video is ready. A new spin starts only when the video callback
    /// reports true.
    /// </summary>
    public void RewardedVideoClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        if (IsRewardedVideoReady())
        {
            UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("wheel_video", delegate (bool b)
            {
                if (b)
                {
                    StartWheel();
                }
                UpdateWheelItems();
            });
        }
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, new Dictionary<string, string>());
    }

    /// <summary>
    /// Closing before any reward dialog passes false to closeCallback.
    /// </summary>
    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
        if (closeCallback != null) {
            closeCallback(wheeled);
        }
    }

    /// <summary>
    /// InitWith runs before Popup, so the spin has already started when the dialog is shown.
    /// </summary>
    public static void CreateAndPop(WheelType type, Action onStart, Action<bool> onClose)
    {
        GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/WheelView"));
        WheelComponent component = go.GetComponent<WheelComponent>();
        component.InitWith(type, onStart, onClose);
        component.Popup();
    }
}

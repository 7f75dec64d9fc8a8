/*
 * Builds a 3x3 chest room opened with keys. CreateAndPop instantiates the prefab and calls
 * InitWith before Popup. InitWith fetches reward configs from GameMan, writes them back there,
 * resets GameMan's unlockBoxCount, lays out the cells and refreshes the key panel. Each opened
 * cell dispatches "OpenKeyBox", which this component counts before refreshing the panel again. The
 * panel shows remaining keys, an ad button to refill keys, or an all-completed button once nine
 * chests are open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BoxComponent : MonoBehaviour
{
    /// <summary>
    /// Grid size; ShowTableView creates COL_COUNT*ROW_COUNT cells and reads that many configs by
    /// index.
    /// </summary>
    private int COL_COUNT = 3;
    private int ROW_COUNT = 3;
    public GameObject ndContainer;
    public GameObject ndWatchAds;
    public GameObject ndKey;
    public Image spTopReward;
    public GameObject ndAllCompleted;
    /// <summary>
    /// Keys granted per rewarded ad and also the number of key icons, so ndKeyNodes needs at least
    /// this many entries.
    /// </summary>
    private int KEY_COUNT = 3;
    public List<GameObject> ndKeyNodes;

    List<GameObject> cells = new List<GameObject>();
    private List<BoxConfig> configs;
    private BoxConfig superConfig;

    void Start()
    {
        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("OpenKeyBox", OnUpdateKeyBox);
    }

    void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("OpenKeyBox", OnUpdateKeyBox);
    }

    public void InitWith()
    {
        configs = UnitySingleton<GameMan>.Instance.GetBoxRewards();
        // The first config supplies the top-prize sprite; configs must hold at least nine entries
        // for the grid below.
        superConfig = configs[0];
        UnitySingleton<GameMan>.Instance.boxConfigs = configs;
        // Resets the shared counter so the all-completed check counts only chests opened in this
        // room.
        UnitySingleton<GameMan>.Instance.unlockBoxCount = 0;

        spTopReward.sprite = superConfig.CreateItemCfg().GetSprite();
        spTopReward.SetNativeSize();
        ShowTableView();
        UpdateKey();
    }

    private void UpdateKey()
    {
        ndWatchAds.SetActive(false);
        ndKey.SetActive(false);
        ndAllCompleted.SetActive(false);

        // Panels are mutually exclusive. Owning keys wins, then all opened, then the ad offer.
        if (UnitySingleton<PlayerMan>.Instance.player.currentKeyCount > 0)
        {
            ndKey.SetActive(true);
            int count = UnitySingleton<PlayerMan>.Instance.player.currentKeyCount;
            for (int i = 0; i < KEY_COUNT; i++)
            {
                // Shows one icon per key: a count of 2 lights icons 0 and 1 and hides icon 2.
                ndKeyNodes[i].SetActive(count > i);
            }

        }
        else
        {
            // Nine matches the 3x3 cell count.
            if (UnitySingleton<GameMan>.Instance.unlockBoxCount >= 9)
            {
                ndAllCompleted.SetActive(true);
            }
            else
            {
                ndWatchAds.SetActive(true);
            }

        }
    }

    void OnUpdateKeyBox(TTEvent e)
    {
        // Raised by each cell as it opens, so this counter tracks opened chests for the
        // all-completed check.
        UnitySingleton<GameMan>.Instance.unlockBoxCount += 1;
        UpdateKey();
    }

    private void ShowTableView()
    {
        var cellPrefab = Resources.Load<GameObject>("Prefabs/ChestItem");

        int configIdx = 0;
        for (int i = 0; i < COL_COUNT; i++)
        {
            for (int j = 0; j < ROW_COUNT; j++)
            {
                GameObject cell = Instantiate(cellPrefab, Vector3.zero, Quaternion.identity);
                cell.transform.SetParent(ndContainer.transform);
                // configIdx runs 0 to 8 across the nested loops and is passed as the cell's index.
                cell.GetComponent<BoxItemComponent>().InitWith(configs[configIdx], configIdx);

                // x steps are -319.5, -106.5 and 106.5 for i = 0..2, and y steps are -106.5, 106.5
                // and 319.5 for j = 0..2, 213 units apart.
                cell.transform.localPosition = new Vector2((i - 1.5f) * 213, 213 * (j - 0.5f));
                // SetParent keeps world position by default and can alter local scale, so the
                // scale is reset afterwards.
                cell.transform.localScale = Vector3.one;
                configIdx++;
                cells.Add(cell);
            }
        }
    }

    public void WatchAdsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("get_new_key", (b) =>
        {
            if (b)
            {
                // Only a successful ad acts. It sets the key count to KEY_COUNT rather than adding
                // to it.
                UnitySingleton<PlayerMan>.Instance.SetCurrentKeyCount(KEY_COUNT);
                UpdateKey();
            }
        });
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    public void AllCompletedClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, new Dictionary<string, string>());
    }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
    }

    public static void CreateAndPop()
    {
        GameObject prefab = Resources.Load<GameObject>("Prefabs/ChestRoom");
        GameObject clone = Instantiate(prefab);
        BoxComponent boxComponent = clone.GetComponent<BoxComponent>();
        // InitWith runs before Popup so the grid and panel are ready when shown.
        boxComponent.InitWith();
        boxComponent.Popup();
    }
}

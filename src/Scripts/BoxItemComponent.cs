/*
 * Handles one chest cell. A click spends a key, but only when a key remains and the cell is
 * unopened. Opening then draws a reward from GameMan.RandomBox, shows its sprite and amount,
 * dispatches "OpenKeyBox", claims the reward through StoreMan and plays "FlopAnim". The Animator
 * is disabled in Start so the flop only plays after opening.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BoxItemComponent : MonoBehaviour
{
    public GameObject ndItem;
    public GameObject ndBox;
    public Image sprItem;
    public Text lbCount;
    public GameObject bg;

    int idx;
    BoxConfig data;
    /// <summary>
    /// Set on opening; BoxClicked checks it so the same cell cannot consume a second key.
    /// </summary>
    bool opened;

    void Start()
    {
        gameObject.GetComponent<Animator>().enabled = false;
    }

    public void PlayFlyBoxAnim()
    {
        opened = true;
        ndItem.SetActive(true);
        // The reward is drawn here at open time; its config drives the sprite, label and claim
        // below.
        data = UnitySingleton<GameMan>.Instance.RandomBox();
        sprItem.sprite = data.CreateItemCfg().GetSprite();
        sprItem.SetNativeSize();

        // Default "X<count>" label; only COINS replaces it.
        string displayText = $"X{data.count}";
        switch (data.type)
        {
            case ItemType.SKIN:
                sprItem.gameObject.transform.localScale = Vector3.one * 0.8f;
                break;
            case ItemType.EGG_SKIN:
                sprItem.gameObject.transform.localScale = Vector3.one * 0.8f;
                break;
            case ItemType.WALL_SKIN:
                sprItem.gameObject.transform.localScale = Vector3.one * 0.8f;
                break;
            case ItemType.DIAMOND:
                sprItem.gameObject.transform.localScale = Vector3.one;
                break;
            case ItemType.COINS:
                // The multiplication is done as BigInteger so large coin products do not overflow.
                // For example, a count of 3 and a base income of 1000 give 3000 before formatting.
                displayText = $"X" + UnitySingleton<Utils>.Instance.GetCommaNum((System.Numerics.BigInteger)data.count * UnitySingleton<MergeMan>.Instance.GetBaseIncomeCoins());
                break;
        }
        lbCount.text = displayText;

        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("open_box");
        // Dispatched before the claim so the chest room updates its opened count and key panel.
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent("OpenKeyBox", null);
        UnitySingleton<StoreMan>.Instance.ClaimBoxReward(data);
        // Re-enabled here because Start disabled the Animator.
        gameObject.GetComponent<Animator>().enabled = true;
        gameObject.GetComponent<Animator>().Play("FlopAnim");
    }

    /// <summary>
    /// Puts the cell in its closed state: box visible, item hidden, not opened.
    /// </summary>
    public void InitWith(BoxConfig data, int index)
    {
        opened = false;
        idx = index;
        ndItem.SetActive(false);
        ndBox.SetActive(true);
    }

    public void BoxClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // The key is spent before opening, and only when both checks pass.
        if(UnitySingleton<PlayerMan>.Instance.player.currentKeyCount > 0 && !opened)
        {
            UnitySingleton<PlayerMan>.Instance.ReduceCurrentKeyCount();
            PlayFlyBoxAnim();
        }
    }
}

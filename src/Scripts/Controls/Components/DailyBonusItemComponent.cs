/*
 * Fills one day slot of the daily reward dialog from its config: icon, count, localized day title,
 * and the dim and claimed overlays, which both follow the claimed flag.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class DailyBonusItemComponent : MonoBehaviour
{
    public Image spBlack;
    public Image spItem;
    public Image spClaimed;
    public Text lblCount;
    public Text lblDay;

    private DailyBonusConfig dailyBonusCfg;

    public void InitWith(DailyBonusConfig data, int day, bool current, bool claimed)
    {
        dailyBonusCfg = data;

        spBlack.gameObject.SetActive(claimed);
        spItem.sprite = data.CreateItemCfg().GetSprite();

        // Skin rewards shrink to 0.6 scale; SetNativeSize below resizes the rect but keeps this
        // scale.
        switch(data.type) {
            case ItemType.SKIN:
                spItem.gameObject.transform.localScale = Vector3.one * 0.6f;
                break;
            case ItemType.EGG_SKIN:
                spItem.gameObject.transform.localScale = Vector3.one * 0.6f;
                break;
            case ItemType.WALL_SKIN:
                spItem.gameObject.transform.localScale = Vector3.one * 0.6f;
                break;
        }
                
        spItem.SetNativeSize();

        spClaimed.gameObject.SetActive(claimed);
        lblCount.text = "x" + data.count;
        // day is inserted into the localized day_title template as argument 0.
        lblDay.text = string.Format(LocalizationManager.GetTranslation("day_title"), day);
    }
}

/*
 * Keeps a diamond label in step with the player's balance: it is set at start and animated on each
 * UpdateDiamonds event. The listener is removed when the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class DiamondsComponent : MonoBehaviour
{
    public Text lblDiamond;

    private void Start()
    {
        lblDiamond.gameObject.AddComponent<NumberAnimation>().Init("");
        lblDiamond.text = "" + UnitySingleton<PlayerMan>.Instance.GetDiamonds();

        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateDiamonds", OnUpdateDiamonds);
    }

    private void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateDiamonds", OnUpdateDiamonds);
    }

    private void OnUpdateDiamonds(TTEvent e)
    {
        var diamondsUpdate = (DiamondsUpdate)e.data;
        int nowDiamonds = diamondsUpdate.diamonds;
        int delta = diamondsUpdate.delta;
        // Counts up from the previous balance; for example, diamonds 150 with delta 50 animates
        // from 100 to 150.
        lblDiamond.GetComponent<NumberAnimation>().PlayNumAnim(nowDiamonds - delta, nowDiamonds, () => { });
    }
}

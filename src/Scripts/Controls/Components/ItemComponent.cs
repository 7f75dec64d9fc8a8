/*
 * Shows an item's fixed diamond cost from Constant.ItemCostDiamonds, calls its update handler once
 * at start, and stays subscribed to UpdateItem until destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemComponent : MonoBehaviour
{
    public ItemType itemType;
    public Text lblItem;
    public GameObject diamondObject;
    public Text lblCostDiamond;

    private void Start()
    {
        lblCostDiamond.text = "" + Constant.ItemCostDiamonds;
        OnUpdateItem(null);

        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateItem", OnUpdateItem);
    }

    private void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateItem", OnUpdateItem);
    }

    private void OnUpdateItem(TTEvent e)
    {
    }
}

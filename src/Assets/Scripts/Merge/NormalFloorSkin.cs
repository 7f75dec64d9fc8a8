/*
 * Keeps this sprite renderer showing the current wall sprite, set once in Start and again on each
 * UpdateWallSkin event until the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class NormalFloorSkin : MonoBehaviour
{
    

    void Start()
    {
        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateWallSkin", OnUpdateSkin);
        OnUpdateSkin(null);
    }

    void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateWallSkin", OnUpdateSkin);
    }

    void OnUpdateSkin(TTEvent e)
    {
        GetComponent<SpriteRenderer>().sprite = UnitySingleton<Utils>.Instance.GetCurrentWallSprite();
    }
}

/*
 * Reward dialog that shows a 3D item with the given material and a +count label, plays a sound,
 * and calls an optional end action when OK is pressed. CreateAndPop loads the prefab, initializes
 * it and then shows it through the dialog manager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GetItem3DComponent : MonoBehaviour
{
    public Text itemCount;
    public GameObject itemImage;

    private System.Action endAction;

    public void InitWith(Material material, int count, System.Action action) {
        endAction = action;
        itemCount.text = "+" + count;

        Renderer itemRenderer = itemImage.GetComponent<Renderer>();
        // Replaces the renderer's whole material array with just this material.
        itemRenderer.materials = new Material[]{material};
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("get_items");
    }

    public void OkClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        // Close is requested before endAction runs.
        Close();
        if (endAction != null)
        {
            endAction();
        }
    }

    // basic stuff
    public void Popup()
    {
        var dict = new Dictionary<string, string> { };
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, dict);
    }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
    }

    public static void CreateAndPop(Material material, int count, System.Action endAction)
    {
        var prefab = Resources.Load<GameObject>("Prefabs/GetItem3DView");
        var go = Object.Instantiate(prefab);
        var component = go.GetComponent<GetItem3DComponent>();
        component.InitWith(material, count, endAction);
        component.Popup();
    }
}

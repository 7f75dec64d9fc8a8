/*
 * Shows a short text tip above the scene's Canvas. CreateAndPop instantiates the TipsView prefab,
 * sets its text and places it, and OnAnimEnd removes it by destroying the object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TipsComponent : MonoBehaviour
{
    public Text lbTips;

    Action closeAction;

    public void InitWith(string tips)
    {
        lbTips.text = tips;
    }

    public void OnAnimEnd()
    {
        Destroy(gameObject);
    }

    public void Popup()
    {
        var canvasGo = GameObject.Find("Canvas");
        this.transform.SetParent(canvasGo.transform);
        this.transform.localScale = Vector3.one;
        // Half the screen size in pixels gives the centre, e.g. (540, 960) on a 1080x1920 screen;
        // SetAsLastSibling draws the tip above the Canvas's other children.
        this.transform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
        this.transform.SetAsLastSibling();
    }

    public static void CreateAndPop(string tips, Action action = null)
    {
        var tipsComponent = Instantiate(Resources.Load<GameObject>("Prefabs/TipsView")).GetComponent<TipsComponent>();
        tipsComponent.InitWith(tips);
        tipsComponent.Popup();
    }
}

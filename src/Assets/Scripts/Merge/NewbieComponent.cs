/*
 * Steps through a three-page tutorial popup. Each page takes its picture "guide_N" from the UI
 * sprite atlas and its text from the localization key "newbie_N", and lights the matching
 * indicator. NextClicked advances a page and closes the popup after the last one.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public class NewbieComponent : MonoBehaviour
{
    public Image image;
    public Text text;
    public List<GameObject> indicators = new List<GameObject>();

    int MaxIndex = 3;
    /// <summary>
    /// 1-based page number, from 1 up to MaxIndex.
    /// </summary>
    int index = 1;

    public void Init()
    {
        UpdateGuide();
    }

    void UpdateGuide()
    {
        SpriteAtlas sheet = Resources.Load<SpriteAtlas>("UI");
        image.sprite = sheet.GetSprite("guide_" + index);
        text.text = LocalizationManager.GetTranslation("newbie_" + index);

        for (int i = 0; i < indicators.Count; i++) {
            // Indicator i lights for page i + 1, so indicators[0] marks page 1.
            indicators[i].SetActive(i + 1 == index);
        }


    }


    public void NextClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button", false);
        index++;
        // Next on page 3 makes index 4, which closes instead of loading a fourth page.
        if (index > MaxIndex)
        {
            Close();
            return;
        }
        UpdateGuide();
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
        var obj = Instantiate(Resources.Load<GameObject>("Prefabs/NewbieView"));
        NewbieComponent comp = obj.GetComponent<NewbieComponent>();
        comp.Init();
        comp.Popup();
    }
}

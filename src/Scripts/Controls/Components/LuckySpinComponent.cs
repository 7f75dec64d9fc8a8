/*
 * Slot-style dialog that flashes random multipliers and then settles on the one passed in.
 * InitWith stores the final multiplier, the display range and the end callback, and starts the
 * spin at once. Close closes the dialog and then runs the callback.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;

public class LuckySpinComponent : MonoBehaviour
{
    public Text lblMulti;

    private int multiNum = 1;
    private System.Action randomEndCallback;

    private int spinCount = 0;
    private int[] range;

    public void InitWith(int multi, int[] multiRange, System.Action endCallback)
    {
        multiNum = multi;
        range = multiRange;
        randomEndCallback = endCallback;
        StartSpinAnim();
    }

    private void StartSpinAnim()
    {
        // With 10 here, ShowRandomMulti shows 9 random values 0.3 s apart and the final value on
        // the tenth call, then closes 1 s later, about 3.7 s in all.
        spinCount = 10;
        ShowRandomMulti();
    }

    private void ShowRandomMulti()
    {
        spinCount--;
        if (spinCount <= 0)
        {
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("scatter_1");
            lblMulti.text = "X" + multiNum;
            DOTween.Sequence().AppendInterval(1.0f).AppendCallback(() => Close());
        } else
        {
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("scatter_1");
            // Integer Random.Range excludes range[1], so {2, 5} shows 2 to 4; range needs at least
            // two entries.
            var m = UnityEngine.Random.Range(range[0], range[1]);
            lblMulti.text = "X" + m;
            DOTween.Sequence().AppendInterval(0.3f).AppendCallback(() => ShowRandomMulti());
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
        if (randomEndCallback != null)
        {
            randomEndCallback();
        }
    }

    public static void CreateAndPop(int multi, int[] range, System.Action endCallback)
    {
        var prefab = Resources.Load<GameObject>("Prefabs/SlotView");
        var go = Object.Instantiate(prefab);
        var component = go.GetComponent<LuckySpinComponent>();
        component.InitWith(multi, range, endCallback);
        component.Popup();
    }
}

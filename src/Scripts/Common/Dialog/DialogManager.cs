/*
 * Keeps a stack of popup dialogs under the scene object named Canvas, with one shared dimming
 * overlay behind the top dialog. Popup creates the overlay on first use, moves the overlay and
 * then the dialog to the end of the sibling order and plays a short scale bounce unless
 * "withoutAnim" is passed. Close destroys a dialog, then either raises the overlay and the new top
 * dialog again or, once the stack is empty, destroys the overlay. CloseAll repeats Close from the
 * top down.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI



    ;

public class DialogManager : UnitySingleton<DialogManager> {
    private GameObject overLay;
    private List<GameObject> dialogStack = new List<GameObject>();
    private float _scaleFactor = 1.0f;

    public DialogManager() {
    }

    private void CreateOverlay() {
        overLay = new GameObject("OverLay");
        Image overLayImg = overLay.AddComponent<Image>();
        overLayImg.sprite = Resources.Load<UnityEngine.U2D.SpriteAtlas>("UI").GetSprite("white");
        overLayImg.type = Image.Type.Sliced;
        overLayImg.color = new Color(0f, 0f, 0f, 0.8f);
        overLay.GetComponent<RectTransform>().sizeDelta = new Vector2(1100, 1865);
        AttachScene(overLay);
    }

    public void Popup(GameObject dlg, Dictionary<string, string> param = null) {
        // Unity's bool test also treats a destroyed overlay as missing, so a new one is made.
        if(!overLay) {
            CreateOverlay();
        }

        overLay.transform.SetAsLastSibling();
        dlg.transform.SetAsLastSibling();
        dialogStack.Add(dlg);
        AttachScene(dlg);

        // Only the presence of the key matters; its value is ignored.
        if(param == null || !param.ContainsKey("withoutAnim")) {
            ShowDialogAnim(dlg);
        }
    }

    private void AttachScene(GameObject obj) {
        GameObject parent = GameObject.Find("Canvas");
        // Throws if no object named Canvas exists; position resets to the center and scale to 1.
        obj.transform.SetParent(parent.transform);
        obj.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
    }

    public void Close(GameObject dlg) {
        int position = 0;
        int stackSize = dialogStack.Count;

        // Searches from the top, so the most recent matching entry is removed; a dialog not in the
        // stack is neither destroyed nor affects the overlay.
        for(position = stackSize - 1; position >= 0; position--) {
            if(dlg == dialogStack[position]) {
                break;
            }
        }

        if(position >= 0) {
            dialogStack.RemoveAt(position);
            stackSize = dialogStack.Count;
            UnityEngine.Object.Destroy(dlg);
        } else {
            return;
        }

        if(stackSize == 0) {
            UnityEngine.Object.Destroy(overLay);
            overLay = null;
            return;
        }

        int index = stackSize - 1;

        if(index >= 0) {
            overLay.transform.SetAsLastSibling();
            dialogStack[index].transform.SetAsLastSibling();
        } else {
            UnityEngine.Object.Destroy(overLay);
            overLay = null;
            dialogStack.Clear();
        }
    }

    public void CloseAll() {
        int stackSize = dialogStack.Count;

        // Each Close shrinks the stack, so the loop ends, and the last Close destroys the overlay.
        while (stackSize != 0) {
            GameObject dlg = dialogStack[stackSize - 1];
            Close(dlg);
            stackSize = dialogStack.Count;
        }
    }

    public bool HasDialog() {
        return dialogStack.Count > 0;
    }


    private void ShowDialogAnim(GameObject panel) {
        Transform panelTransform = panel.transform;
        // Starts at 0.8, then steps to 1.05, 0.98 and 1 over 0.2 seconds in total.
        panelTransform.localScale = new Vector3(0.8f, 0.8f, 1);
        Sequence seq = DOTween.Sequence();
        seq.Append(panelTransform.DOScale(new Vector3(1.05f, 1.05f, 1), 0.066f).SetEase(Ease.OutElastic));
        seq.Append(panelTransform.DOScale(new Vector3(0.98f, 0.98f, 1), 0.05f).SetEase(Ease.OutElastic));
        seq.Append(panelTransform.DOScale(new Vector3(1f, 1f, 1), 0.084f).SetEase(Ease.OutElastic));
    }
}

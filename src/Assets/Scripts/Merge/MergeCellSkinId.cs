/*
 * Shows a skin id number as plain text in a label.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class MergeCellSkinId : MonoBehaviour
{
    public Text lbSkinId;

    public void SetSkinId(int skinId)
    {
        lbSkinId.text = skinId + "";
    }
}

/*
 * Sends the player on from loading to the level-one game scene or the merge scene, and clears
 * shared audio and dialogs when this object is destroyed.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class LoadingScene : MonoBehaviour
{
    void OnEnterGameScene()
    {
            // Generation starts before either scene loads, whichever level the player is on.
            UnitySingleton<MergeMan>.Instance.StartGenerate();
        if (UnitySingleton<PlayerMan>.Instance.GetLevel() == 1)
        {
            SceneManager.LoadScene("GameScene");
        }
        else
        {

                SceneManager.LoadScene("MergeScene");

        }
    }

    void OnDestroy()
    {
        UnitySingleton<AudioPlayer>.Instance.ClearAll();
        UnitySingleton<DialogManager>.Instance.CloseAll();
    }
}

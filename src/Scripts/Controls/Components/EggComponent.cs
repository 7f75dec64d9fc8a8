/*
 * Shows the sprite for the player's current egg skin, refreshing once at start and on each
 * UpdateEggSkin event. It also offers a short scale-up tween.
 */
using UnityEngine;
using DG.Tweening;

public class EggComponent : MonoBehaviour
{
    public SpriteRenderer sprite;

	private void Start()
	{
        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateEggSkin", OnUpdateSkin);

        // Init
        OnUpdateSkin(null);
    }

    private void OnDestroy() {
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateEggSkin", OnUpdateSkin);
    }

    public void OnUpdateSkin(TTEvent e) {
        // update the current egg skin
        var eggAtlas = Resources.Load<UnityEngine.U2D.SpriteAtlas>("EggsUI");
        // The sprite name is egg_ followed by the current skin id, for example egg_3 for id 3.
        sprite.sprite = eggAtlas.GetSprite("egg_" + UnitySingleton<PlayerMan>.Instance.GetCurrentSkinId(ItemType.EGG_SKIN));
    }

    public void PlayScaleAnim(Vector3 toScale) {
        // Starts at half of toScale and grows to it over 0.1 s.
        sprite.transform.localScale = toScale * 0.5f;
        sprite.transform.DOScale(toScale, 0.1f);
    }
}

/*
 * Keeps a sprite renderer showing the player's current skin. It applies the skin on start, then
 * again each time an "UpdateSkin" event fires, until the object is destroyed.
 */
using UnityEngine;
using UnityEngine.U2D;

public class BirdSkinComponent : MonoBehaviour
{
    public SpriteRenderer sprite;

    void Start()
    {
        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateSkin", OnUpdateSkin);
        // Applies the skin once now rather than waiting for an event; the handler ignores its
        // argument, so null is fine.
        OnUpdateSkin(null);
    }

    void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateSkin", OnUpdateSkin);
    }

    public void OnUpdateSkin(TTEvent e)
    {
        SpriteAtlas spriteAtlas = Resources.Load<SpriteAtlas>("SkinsUI");
        // Builds the atlas sprite name from the skin id, so id 3 gives "skin_3_d".
        sprite.sprite = spriteAtlas.GetSprite("skin_" + UnitySingleton<PlayerMan>.Instance.GetCurrentSkinId(ItemType.SKIN) + "_d");
    }
}

/*
 * One cell of a skin grid. Init binds a SkinConfig, and Refresh draws it from the atlas for
 * itemType: the skin with a selection frame when owned and current, a lock when not owned, plus a
 * Box or Wheel tag. The cell listens for the skin event that matches its itemType and redraws on
 * that event. SkinPageComponent drives its highlight through HideSelect and the two Select
 * animations.
 */
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

public class SkinItemComponent : MonoBehaviour
{
    public ItemType itemType;
    public Image spSelect;
    public Image spSkin;
    public Image spLock;
    public SkinConfig skinConfig;
    public GameObject spWheelTag;
    public GameObject spBoxTag;
    
    private int itemIndex;
    
    /// <summary>
    /// Only SKIN, EGG_SKIN and WALL_SKIN subscribe; OnDestroy picks the listener to remove with the
    /// same branches, so the two must stay matched.
    /// </summary>
    void Start()
    {
        if (itemType == ItemType.SKIN)
        {
            UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateSkin", OnUpdateSkin);
        }
        else if (itemType == ItemType.EGG_SKIN)
        {
            UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateEggSkin", OnUpdateSkin);
        }
        else if (itemType == ItemType.WALL_SKIN)
        {
            UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateWallSkin", OnUpdateSkin);
        }
    }

    void OnDestroy()
    {
        if (itemType == ItemType.SKIN)
        {
            UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateSkin", OnUpdateSkin);
        }
        else if (itemType == ItemType.EGG_SKIN)
        {
            UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateEggSkin", OnUpdateSkin);
        }
        else if (itemType == ItemType.WALL_SKIN)
        {
            UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateWallSkin", OnUpdateSkin);
        }
    }

    public void Init(SkinConfig config, int idx)
    {
        skinConfig = config;
        itemIndex = idx;
        Refresh();
    }
    
    void OnUpdateSkin(TTEvent e)
    {
        Refresh();
    }
    
    public bool IsOwned()
    {
        return UnitySingleton<PlayerMan>.Instance.HasSkin(skinConfig.id, itemType);
    }
    
    void Refresh()
    {
        // A cell whose Init has not run yet has no config and keeps the prefab's state.
        if (skinConfig == null) return;
        spSelect.gameObject.SetActive(false);
        var atlas = Resources.Load<SpriteAtlas>(UnitySingleton<GameMan>.Instance.GetItemAtlasName(itemType));

        Debug.Log("skinConfig.image:"+skinConfig.image);
        
        spSkin.sprite = atlas.GetSprite(skinConfig.image);
        
        if (IsOwned())
        {
            spSkin.gameObject.SetActive(true);
            if (itemType == ItemType.EGG_SKIN || itemType == ItemType.WALL_SKIN)
            {
                // Egg and wall skins take the sprite's native size; other types keep the prefab's
                // size.
                spSkin.SetNativeSize();
            }
            spLock.gameObject.SetActive(false);
            if (skinConfig.id == UnitySingleton<PlayerMan>.Instance.GetCurrentSkinId(itemType))
            {
                spSelect.gameObject.SetActive(true);
            }
        }
        else
        {
            spSkin.gameObject.SetActive(false);
            spLock.gameObject.SetActive(true);
        }

        spWheelTag.SetActive(false);
        spBoxTag.SetActive(false);
        // Tags are cleared first so a cell shows at most one tag; other SkinType values show none.
        switch (skinConfig.type)
        {
            case SkinType.Box:
                spBoxTag.SetActive(true);
                break;
            case SkinType.Wheel:
                spWheelTag.SetActive(true);
                break;
        }
    }

    public void SkinClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");

        // Tapping a locked skin only plays the sound, because ownership is checked again here.
        if (UnitySingleton<PlayerMan>.Instance.HasSkin(skinConfig.id, itemType))
        {
            UnitySingleton<PlayerMan>.Instance.SetCurrentSkinId(skinConfig.id, itemType);
        }
    }
    
    public void HideSelect()
    {
        spSelect.gameObject.SetActive(false);
    }
    
    public void ShowSelectedAnim()
    {
        // Refresh starts by hiding spSelect, so the frame remains only if this skin is owned and
        // is the current one.
        spSelect.gameObject.SetActive(true);
        Refresh();
    }

    /// <summary>
    /// Shows the frame for delayTime seconds, then hides it and calls callback, which must not be
    /// null.
    /// </summary>
    public void ShowSelectAnim(float delayTime, System.Action callback)
    {
        spSelect.gameObject.SetActive(true);
        DOTween.Sequence().AppendInterval(delayTime)
            .AppendCallback(HideSelect).AppendCallback(() =>  {callback();}).Play();
    }
}

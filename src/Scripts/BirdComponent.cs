/*
 * Animates the bird sprite. It loads the current skin's two frames from the "SkinsUI" atlas and
 * alternates between them about every 0.1 s while animating. It swaps to a "_d" sprite on death
 * and restores the animation on revive. From Start until OnDestroy it listens for "UpdateSkin" and
 * reloads the frames. It also sizes a progress-bar fill and plays a short squash-and-stretch tween
 * on the sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.U2D;

public class BirdComponent : MonoBehaviour
{
    public SpriteRenderer sprite;
    /// <summary>
    /// Full width of the progress fill, captured from topProgress in Start; UpdateProgress scales
    /// it by the progress fraction.
    /// </summary>
    float progressWidth = 1;
    public GameObject progress;
    public SpriteRenderer topProgress;
    List<Sprite> skinFrames = new List<Sprite> { };
    void Start()
    {
        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateSkin", OnUpdateSkin);
        progress.SetActive(false);
        // Read before any UpdateProgress call shrinks topProgress, so it holds the unshrunk width
        // used as the 100% reference.
        progressWidth = topProgress.size.x;
        // The event argument is ignored, so null is enough to load the initial frames.
        OnUpdateSkin(null);
        // Update only reads skinFrames while this is true, and the line above has just filled
        // them.
        animating = true;
    }

    void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateSkin", OnUpdateSkin);
    }

    bool animating = false;
    int animIndex = 0;
    float lastUpdateTime = 0f;
    float elapsedTime = 0f;

    void Update()
    {
        if (animating)
        {
            elapsedTime += Time.deltaTime;
            // Time accumulates in elapsedTime, and a frame swaps on the first update whose total
            // exceeds the last swap time by more than 0.1 s.
            if (elapsedTime - lastUpdateTime > 0.1f)
            {
                lastUpdateTime = elapsedTime;
                // The modulo cycles through the list: with two frames, animIndex 0,1,2,3 picks
                // frames 0,1,0,1.
                sprite.sprite = skinFrames[animIndex % skinFrames.Count];
                animIndex++;
            }
        }
    }

    /// <summary>
    /// Rebuilds the frame list as "skin_&lt;id&gt;" then "skin_&lt;id&gt;_2". The Clear keeps
    /// repeated events from growing the list.
    /// </summary>
    public void OnUpdateSkin(TTEvent e)
    {
        SpriteAtlas spriteAtlas = Resources.Load<SpriteAtlas>("SkinsUI");
        sprite.sprite = spriteAtlas.GetSprite("skin_" + UnitySingleton<PlayerMan>.Instance.GetCurrentSkinId(ItemType.SKIN));
        skinFrames.Clear();
        skinFrames.Add(spriteAtlas.GetSprite("skin_" + UnitySingleton<PlayerMan>.Instance.GetCurrentSkinId(ItemType.SKIN)));
        skinFrames.Add(spriteAtlas.GetSprite("skin_" + UnitySingleton<PlayerMan>.Instance.GetCurrentSkinId(ItemType.SKIN) + "_2"));
    }

    public void SwitchDead()
    {
        SpriteAtlas spriteAtlas = Resources.Load<SpriteAtlas>("SkinsUI");
        // Stopping the animation first keeps Update from overwriting the death sprite on its next
        // swap.
        animating = false;
        sprite.sprite = spriteAtlas.GetSprite("skin_" + UnitySingleton<PlayerMan>.Instance.GetCurrentSkinId(ItemType.SKIN) + "_d");
        // Lets physics rotate the body once dead; SwitchRevive refreezes it.
        GetComponent<Rigidbody2D>().freezeRotation = false;
    }

    public void SwitchRevive()
    {
        animating = true;
        // Rotation is reset before freezing, so the bird stays upright rather than locked at its
        // death angle.
        transform.rotation = Quaternion.identity;
        GetComponent<Rigidbody2D>().freezeRotation = true;
        progress.SetActive(false);
    }

    public void UpdateProgress(float progressValue)
    {
        // Zero or negative progress hides the bar entirely.
        if (progressValue > 0)
        {
            progress.SetActive(true);
            var width = progressWidth * progressValue;
            topProgress.size = new Vector2(width, topProgress.size.y);
            // Shifts the fill left so one edge stays put: progressWidth 2 and value 0.25 give
            // width 0.5 and x = -(2-0.5)*0.5 = -0.75. A centred fill then spans -1 to -0.5.
            topProgress.gameObject.transform.localPosition = new Vector3(-(progressWidth - width) * 0.5f, 0, 0);
            return;
        }
        progress.SetActive(false);
    }

    public void PlayScaleAnim()
    {
        Transform trans = sprite.transform;
        // Targets are relative to Vector3.one, not the current scale, so the tween always settles
        // at exactly 1. It runs three 0.05 s steps: wide and flat, then narrow and tall, then back
        // to normal.
        Vector3 oldScale = Vector3.one;
        Sequence sequence = DOTween.Sequence();
        sequence.Append(trans.DOScale(new Vector3(oldScale.x * 1.1f, oldScale.y * 0.9f, oldScale.z * 1), 0.05f).SetEase(Ease.OutElastic));
        sequence.Append(trans.DOScale(new Vector3(oldScale.x * 0.95f, oldScale.y * 1.05f, oldScale.z * 1), 0.05f).SetEase(Ease.OutElastic));
        sequence.Append(trans.DOScale(new Vector3(oldScale.x * 1f, oldScale.y * 1f, oldScale.z * 1), 0.05f).SetEase(Ease.OutElastic));
    }
}

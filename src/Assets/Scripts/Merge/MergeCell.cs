/*
 * Drives one board slot's visuals: a lock, a placed skin with its income and id label, or a
 * dropped gift box in one of three sizes. initWith records the slot id, gives each gift sprite a
 * GiftData holding its rest position and current tween, wires the skin and income children, and
 * calls refresh. refresh reads the slot from MergeMan and shows at most one of these states. A
 * drop plays a fall-and-squash tween and then hands over to an endless idle bounce, while a flag
 * blocks overlapping drops and feeds isAnimationing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GiftData : MonoBehaviour
{
    public Vector3 startPos;
    public Sequence sequence;
}

public class MergeCell : MonoBehaviour
{
    public GameObject ndSkin;
    public GameObject ndGift;
    public GameObject ndLock;

    public Image spGift1, spGift2, spGift3;

    public GameObject ndParticleContainer;

    public Image spPanel;
    public Image spPanelLight;

    public Image spSkinBg;

    public GameObject mergeSkinCell;
    public GameObject mergeCellIncome;
    public GameObject mergeCellIncomeCoins;
    public GameObject mergeCellSkinId;

    public GameObject mergeHighlightAnimation;


    /// <summary>
    /// Stays -1 until initWith; each MergeMan lookup in this class uses it.
    /// </summary>
    private int slotId = -1;

    /// <summary>
    /// True from the start of a drop until the idle loop begins or refresh runs.
    /// </summary>
    private bool dropBoxAnimationing = false;

    public void setMergeNode(GameObject mergeSkinCell, GameObject mergeCellIncome, GameObject mergeCellIncomeCoins, GameObject mergeCellSkinId){
        this.mergeSkinCell = mergeSkinCell;
        this.mergeCellIncome = mergeCellIncome;
        this.mergeCellIncomeCoins = mergeCellIncomeCoins;
        this.mergeCellSkinId = mergeCellSkinId;
    }

    public void initWith(int slotId)
    {
        spGift1.gameObject.AddComponent<GiftData>().startPos = spGift1.gameObject.transform.localPosition;
        spGift2.gameObject.AddComponent<GiftData>().startPos = spGift2.gameObject.transform.localPosition;
        spGift3.gameObject.AddComponent<GiftData>().startPos = spGift3.gameObject.transform.localPosition;

        this.slotId = slotId;

        mergeSkinCell.GetComponent<MergeCellSkin>().initWith(slotId);

        mergeCellIncome.GetComponent<MergeCellIncome>().InitWith(slotId, mergeCellIncomeCoins, mergeSkinCell);

        mergeHighlightAnimation.SetActive(false);
        spPanelLight.gameObject.SetActive(false);
        refresh();
    }

    public int getSlotId()
    {
        return this.slotId;
    }

    public void refresh()
    {
        // Everything is hidden first, so each branch below enables only its own state; a null slot
        // leaves the cell blank, and clearing the flag ends a drop as far as isAnimationing is
        // concerned.
        dropBoxAnimationing = false;

        ndSkin.SetActive(false);
        mergeSkinCell.GetComponent<MergeCellSkin>().refresh();
        mergeCellIncome.SetActive(false);
        mergeCellIncomeCoins.SetActive(false);

        mergeCellSkinId.SetActive(false);

        ndGift.SetActive(false);
        ndLock.SetActive(false);

        var slotData = UnitySingleton<MergeMan>.Instance.GetSlotData(slotId);

        if (slotData != null)
        {
            // Any state other than "open" counts as locked. An open slot shows the skin when
            // skinId > 0, otherwise the gift when dropSkinId > 0, otherwise nothing.
            if (slotData.state != "open")
            {
                ndLock.SetActive(true);
            }
            else
            {
                if (slotData.skinId > 0)
                {
                    ndSkin.SetActive(true);

                    mergeCellIncome.SetActive(true);

                    mergeCellSkinId.SetActive(true);
                    mergeCellSkinId.GetComponent<MergeCellSkinId>().SetSkinId(slotData.skinId);
                }
                else if (slotData.dropSkinId > 0)
                {
                    ndGift.SetActive(true);

                    // All three gift sprites are stopped, hidden and returned to their rest
                    // positions. Only then is the sprite for the current box level shown at unit
                    // scale, so a tween or sprite from an earlier level does not stay on screen.
                    spGift1.gameObject.SetActive(false);
                    var seq1 = spGift1.gameObject.GetComponent<GiftData>().sequence;
                    if (seq1 != null)
                    {
                        seq1.Kill();
                        spGift1.gameObject.GetComponent<GiftData>().sequence = null;
                    }
                    spGift1.gameObject.transform.localPosition = spGift1.gameObject.GetComponent<GiftData>().startPos;

                    spGift2.gameObject.SetActive(false);
                    var seq2 = spGift2.gameObject.GetComponent<GiftData>().sequence;
                    if (seq2 != null)
                    {
                        seq2.Kill();
                        spGift2.gameObject.GetComponent<GiftData>().sequence = null;
                    }
                    spGift2.gameObject.transform.localPosition = spGift2.gameObject.GetComponent<GiftData>().startPos;

                    spGift3.gameObject.SetActive(false);
                    var seq3 = spGift3.gameObject.GetComponent<GiftData>().sequence;
                    if (seq3 != null)
                    {
                        seq3.Kill();
                        spGift3.gameObject.GetComponent<GiftData>().sequence = null;
                    }
                    spGift3.gameObject.transform.localPosition = spGift3.gameObject.GetComponent<GiftData>().startPos;

                    getGiftSprite().gameObject.SetActive(true);
                    getGiftSprite().gameObject.transform.localScale = Vector3.one;
                }
            }
        }
    }

    public void highlight()
    {
        spPanelLight.gameObject.SetActive(true);
        spPanel.gameObject.SetActive(false);
    }

    public void unhighlight()
    {
        spPanelLight.gameObject.SetActive(false);
        spPanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sets the panel, the skin-id text (first child of mergeCellSkinId) and the skin background to
    /// 30% alpha and unhighlights the skin; fadeOutSkin restores all of them to full alpha.
    /// </summary>
    public void fadeInSkin()
    {
        var c = spPanel.color;
        c.a = 0.3f;
        spPanel.color = c;

        var txtSkinId = mergeCellSkinId.transform.GetChild(0).GetComponent<Text>();
        c = txtSkinId.color;
        c.a = 0.3f;
        txtSkinId.color = c;

        c = spSkinBg.color;
        c.a = 0.3f;
        spSkinBg.color = c;

        mergeSkinCell.GetComponent<MergeCellSkin>().Unhighlight();
    }

    public void fadeOutSkin()
    {
        var c = spPanel.color;
        c.a = 1;
        spPanel.color = c;

        var txtSkinId = mergeCellSkinId.transform.GetChild(0).GetComponent<Text>();
        c = txtSkinId.color;
        c.a = 1;
        txtSkinId.color = c;

        c = spSkinBg.color;
        c.a = 1;
        spSkinBg.color = c;

        mergeSkinCell.GetComponent<MergeCellSkin>().Highlight();
    }

    public void showSameSkinHighlight()
    {
        mergeHighlightAnimation.SetActive(true);
        mergeHighlightAnimation.GetComponent<Animator>().SetTrigger("WhiteFrame");
    }

    public void stopSameSkinHighlight()
    {
        mergeHighlightAnimation.SetActive(false);
    }

    /// <summary>
    /// Maps Normal, Medium and High to spGift1, spGift2 and spGift3; any other level returns null.
    /// </summary>
    public Image getGiftSprite()
    {
        var dropBoxLevel = UnitySingleton<MergeMan>.Instance.GetSlotData(slotId).dropBoxLevel;

        if(dropBoxLevel == DropBoxLevel.Normal)
        {
            return spGift1;
        }
        else if (dropBoxLevel == DropBoxLevel.Medium)
        {
            return spGift2;
        }
        else if (dropBoxLevel == DropBoxLevel.High)
        {
            return spGift3;
        }

        return null;
    }

    public void playDropBoxAnimation(Action dropEnd)
    {
        // A call made while a drop is running is ignored, and its dropEnd is never invoked.
        if (this.dropBoxAnimationing)
            return;

        this.dropBoxAnimationing = true;

        var spGift = getGiftSprite();

        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("drop_box");

        // Scale targets are multiples of the current x scale; after refresh that is 1, so the box
        // squashes to 1.5 by 0.5, stretches to 0.8 by 1.1, then settles at 1.
        var scale = spGift.gameObject.transform.localScale.x;

        var startPos = spGift.gameObject.GetComponent<GiftData>().startPos;
        // The box starts 200 units above its rest position and falls back in 0.3 s, followed by
        // three 0.1 s scale steps, about 0.6 s in all.
        spGift.gameObject.transform.localPosition = startPos + new Vector3(0, 200, 0);

        var trans = spGift.transform;

        // Killing the previous tween, such as an idle loop, keeps two sequences from driving the
        // same transform.
        if (spGift.GetComponent<GiftData>().sequence != null)
		{
            spGift.GetComponent<GiftData>().sequence.Kill();
		}

        // The sequence switches to the idle loop first and calls dropEnd after that.
        spGift.gameObject.GetComponent<GiftData>().sequence =
        DOTween.Sequence()
            .Append(trans.DOLocalMove(startPos, 0.3f))
            .Append(trans.DOScale(new Vector3(1.5f * scale, 0.5f * scale), 0.1f))
            .Append(trans.DOScale(new Vector3(0.8f * scale, 1.1f * scale), 0.1f))
            .Append(trans.DOScale(new Vector3(1 * scale, 1 * scale), 0.1f)).AppendCallback(onEnterLoopDropBoxAnimation)
            .AppendCallback(() =>
            {
                dropEnd.Invoke();
            });
    }

    public void onEnterLoopDropBoxAnimation()
    {
        var spGift = getGiftSprite();

        var scale = spGift.gameObject.transform.localScale.x;

        var trans = spGift.transform;

        if (spGift.GetComponent<GiftData>().sequence != null)
		{
            // This runs from a callback of the drop sequence itself; that sequence is paused, and
            // its GiftData reference is then replaced by the loop.
            spGift.GetComponent<GiftData>().sequence.Pause();
		}

        // Endless loop of a 2 s rest followed by a 0.6 s squash and stretch, so the box bounces
        // every 2.6 s until refresh or a new drop kills it.
        spGift.GetComponent<GiftData>().sequence =
        DOTween.Sequence()
            .AppendInterval(2f)
            .Append(trans.DOScale(new Vector3(1.5f * scale, 0.5f * scale), 0.2f))
            .Append(trans.DOScale(new Vector3(0.7f * scale, 1.3f * scale), 0.2f))
            .Append(trans.DOScale(new Vector3(1 * scale, 1 * scale), 0.2f)).SetLoops(-1);

        // With the flag cleared, the idle bounce does not count as animating.
        this.dropBoxAnimationing = false;
    }

    public void playMergeAnimation()
    {
        mergeSkinCell.GetComponent<MergeCellSkin>().playMergeAnimation();
    }

    public void playOpenBoxAnimation()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("open_skin_box");

        // The particles are not played here; the cell broadcasts PLAY_MERGE_PARTICLE with
        // MergeMan's event object for its slot.
        var slotIdEvent = UnitySingleton<MergeMan>.Instance.GetSlotIdEvent(slotId);
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.PLAY_MERGE_PARTICLE, slotIdEvent);
    }

    public bool isAnimationing()
    {
        return mergeSkinCell.GetComponent<MergeCellSkin>().isAnimationing() || dropBoxAnimationing;
    }
}

/*
 * Draws the skin sitting in one merge slot and plays its jump and merge animations. initWith
 * records the resting positions of the main sprite and of the two merge sprites, each kept in a
 * GiftData added to that sprite, then refresh hides the cell unless the slot holds a skin.
 * playMergeAnimation hides the main sprite and shows two sprites of the level below, which move to
 * opposite sides and cross over; sound and particles fire a quarter second in, and onMergeAnimEnd
 * brings the main sprite back. mergeAnimationing blocks new jump and merge animations while a
 * merge runs.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MergeCellSkin : MonoBehaviour
{
    public Image spSkin;
    public GameObject ndSkinAnim;
    public Image spSkinAnim1;
    public Image spSkinAnim2;

    /// <summary>
    /// Stays -1 until initWith assigns the slot.
    /// </summary>
    public int slotId = -1;

    /// <summary>
    /// True from playMergeAnimation until onMergeAnimEnd; refresh also clears it.
    /// </summary>
    bool mergeAnimationing = false;

    /// <summary>
    /// Rest position of spSkin, captured in initWith; the jump uses absolute targets from it so
    /// repeated jumps end back at rest.
    /// </summary>
    Vector3 startSkinPos;

    // Start is called before the first frame update
    void Start()
    {

    }


    /// <summary>
    /// Must run before refresh or any animation, since those read the GiftData components added
    /// here.
    /// </summary>
    public void initWith(int slotId) {
        spSkinAnim1.gameObject.AddComponent<GiftData>().startPos = spSkinAnim1.gameObject.transform.localPosition;
        spSkinAnim2.gameObject.AddComponent<GiftData>().startPos = spSkinAnim2.gameObject.transform.localPosition;
        startSkinPos = spSkin.transform.localPosition;
        this.slotId = slotId;
        refresh();
    }

    public void refresh()
    {
        ndSkinAnim.active = false;
        spSkin.gameObject.active = true;
        mergeAnimationing = false;
        // Hidden by default and shown again below only when the slot holds a skin id above zero,
        // so an empty slot with skinId 0 leaves the cell inactive.
        gameObject.active = false;

        ndSkinAnim.active = false;
        spSkin.gameObject.active = true;

        SlotData slotData = UnitySingleton<MergeMan>.Instance.GetSlotData(slotId);
        if (slotData != null && slotData.skinId > 0)
        {
            gameObject.active = true;
            UnitySingleton<Utils>.Instance.UpdateSkin(spSkin, slotData.skinId);

          
            // Stops any merge sequence still attached and puts the merge sprite back at its
            // recorded start, so a refresh during a merge leaves no sprite off center.
            var twAnim1 = spSkinAnim1.gameObject.GetComponent<GiftData>().sequence;
            if(twAnim1!= null)
            {
                twAnim1.Pause();
                spSkinAnim1.gameObject.GetComponent<GiftData>().sequence = null;
            }
            spSkinAnim1.gameObject.transform.localPosition = spSkinAnim1.gameObject.GetComponent<GiftData>().startPos;

            var twAnim2 = spSkinAnim2.gameObject.GetComponent<GiftData>().sequence;
            if (twAnim2 != null)
            {
                twAnim2.Pause();
                spSkinAnim2.gameObject.GetComponent<GiftData>().sequence = null;
            }
            spSkinAnim2.gameObject.transform.localPosition = spSkinAnim2.gameObject.GetComponent<GiftData>().startPos;
        }
    }

    public void playJumpAnimation()
    {
        if (mergeAnimationing)
        {
            return;
        }

        // Skipped while the main sprite is hidden, as it is during a merge.
        if (!spSkin.gameObject.activeSelf)
        {
            return;
        }

        // Up 20 units in 0.1 s and back in 0.1 s.
        DOTween.Sequence().Append(spSkin.transform.DOLocalMove(startSkinPos + new Vector3(0, 20), 0.1f))
            .Append(spSkin.transform.DOLocalMove(startSkinPos, 0.1f));
    }

    // anim2 => start right focus left
    // anim1 => start left focus right
    public void playMergeAnimation()
    {

        if (mergeAnimationing)
        {
            return;
        }

        
        mergeAnimationing = true;
        ndSkinAnim.active = true;
        spSkin.gameObject.active = false;
        var slotData = UnitySingleton<MergeMan>.Instance.GetSlotData(slotId);
        // Both merge sprites show the level below the slot's skin; a slot now at skin 5 animates
        // two skin 4 sprites before the skin 5 sprite reappears.
        UnitySingleton<Utils>.Instance.UpdateSkin(spSkinAnim1, slotData.skinId - 1);
        UnitySingleton<Utils>.Instance.UpdateSkin(spSkinAnim2, slotData.skinId - 1);


        var twAnim1 = spSkinAnim1.gameObject.GetComponent<GiftData>().sequence;
        if (twAnim1 != null)
        {
            twAnim1.Pause();
            spSkinAnim1.gameObject.GetComponent<GiftData>().sequence = null;
        }
        spSkinAnim1.transform.localPosition = spSkinAnim1.GetComponent<GiftData>().startPos;
        Vector3 startAnimPos1 = spSkinAnim1.transform.localPosition;


      
        // Sprite 1 moves 80 left of its start in 0.2 s, then 80 right in 0.2 s, and at 0.4 s calls
        // onMergeAnimEnd; sprite 2 mirrors it without a callback, so only this sequence ends the
        // merge.
        spSkinAnim1.GetComponent<GiftData>().sequence = DOTween.Sequence().AppendCallback(() =>
        {
            spSkinAnim1.gameObject.SetActive(true);

        })
            .Append(spSkinAnim1.gameObject.transform.DOLocalMove(new Vector3(-80f, 0, 0) + startAnimPos1, 0.2f))
            .Append(spSkinAnim1.gameObject.transform.DOLocalMove(new Vector3(80f, 0, 0) + startAnimPos1, 0.2f))
            .AppendCallback(onMergeAnimEnd);
        // Sound and particles fire at 0.25 s, just after the sprites start crossing back.
        DOTween.Sequence().AppendInterval(0.25f).AppendCallback(onShowMergeAnim);

        var twAnim2 = spSkinAnim2.gameObject.GetComponent<GiftData>().sequence;
        if (twAnim2 != null)
        {
            twAnim2.Pause();
            spSkinAnim2.gameObject.GetComponent<GiftData>().sequence = null;
        }
        spSkinAnim2.transform.localPosition = spSkinAnim2.GetComponent<GiftData>().startPos;
        Vector3 startAnimPos2 = spSkinAnim2.transform.localPosition;
        spSkinAnim2.GetComponent<GiftData>().sequence = DOTween.Sequence().AppendCallback(() =>
        {
            spSkinAnim2.gameObject.SetActive(true);

        })
            .Append(spSkinAnim2.gameObject.transform.DOLocalMove(new Vector3(80f, 0, 0) + startAnimPos2, 0.2f))
            .Append(spSkinAnim2.gameObject.transform.DOLocalMove(new Vector3(-80f, 0, 0) + startAnimPos2, 0.2f));
    }

    public void onShowMergeAnim()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("merge");
        // The particle event carries the event object MergeMan builds for this slot id.
        UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent(Constant.PLAY_MERGE_PARTICLE, UnitySingleton<MergeMan>.Instance.GetSlotIdEvent(slotId));
    }

    public void onMergeAnimEnd()
    {
        
        ndSkinAnim.active = false;
        spSkin.gameObject.active = true;
        mergeAnimationing = false;
    }

    public void Unhighlight()
    {
        // Unhighlight drops alpha to 0.3 and Highlight restores 1; the other colour channels are
        // kept.
        var color = spSkin.color;
        color.a = 0.3f;
        spSkin.color = color;
    }

    public void Highlight()
    {
        var color = spSkin.color;
        color.a = 1f;
        spSkin.color = color;
    }

    public bool isAnimationing()
    {
        return mergeAnimationing;
    }
}

/*
 * Periodically pops a floating income label and coin icon above a slot's skin and makes the skin
 * jump. A stop flag and a timer in Update fire onShowIncome every currentSecond seconds: 5 by
 * default, or 2.5 when IncomeAccelerate is active at Start or is later refreshed. Each show
 * recomputes the amount for the slot from MergeMan, replays rise-and-fade tweens from captured
 * start positions, and triggers the jump on the skin cell.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using BigInteger = System.Numerics.BigInteger;

public class MergeCellIncome : MonoBehaviour
{
    public float currentSecond = 5;

    public Text lbIncome;

    public GameObject mergeCellIncomeCoins;
    public GameObject mergeSkinCell;

    private Sequence timeoutSequence;
    private Sequence intervalSequence;

    private int slotId;

    private Vector3 coinsStartPos = Vector3.zero;

    private Vector3 startPos = Vector3.zero;

    private float elapsedTime = 0;
    private float lastElapsedTime = 0;

    private float randomNum = 0;

    private bool stopped = true;

    // Start is called before the first frame update
    void Start()
    {
        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener(Constant.REFRESH_BUF, onBufRefreshed);

        if (UnitySingleton<MergeMan>.Instance.HasBuf(BufType.IncomeAccelerate))
        {
            ScheduleShowIncome(2.5f);
        }
        else
        {
            ScheduleShowIncome(5f);
        }
    }

    void ScheduleShowIncome(float timeSec)
    {
        currentSecond = timeSec;
        stopped = false;
    }

    void UnscheduleShowIncome()
    {
        stopped = true;
    }

    private void OnDestroy()
    {
        UnscheduleShowIncome();

        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener(Constant.REFRESH_BUF, onBufRefreshed);
    }

    private void onBufRefreshed(TTEvent e)
    {
        var eventData = (BufEventData)e.data;
        // Only an IncomeAccelerate refresh changes the interval, and only to 2.5 s; other buff
        // refreshes are ignored.
        if (eventData.bufType == BufType.IncomeAccelerate)
        {
            UnscheduleShowIncome();
            ScheduleShowIncome(2.5f);
        }
    }

    public void InitWith(int slotId, GameObject mergeCellIncomeCoins, GameObject mergeSkinCell)
    {
        this.slotId = slotId;
        this.mergeCellIncomeCoins = mergeCellIncomeCoins;
        this.mergeSkinCell = mergeSkinCell;

        this.mergeCellIncomeCoins.gameObject.SetActive(false);
        this.lbIncome.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (stopped)
            return;

        elapsedTime += Time.deltaTime;

        // Fires at most once per frame. lastElapsedTime jumps to the current time, so any
        // overshoot is dropped; with a 5 s interval the next show comes slightly over 5 s later.
        if(elapsedTime - lastElapsedTime > currentSecond)
        {
            lastElapsedTime = elapsedTime;
            onShowIncome();
        }
    }

    public void ResetStartPos()
    {
        this.coinsStartPos = mergeCellIncomeCoins.transform.localPosition;
    }

    void onShowIncome()
    {
        // activeSelf checks only this object, not its parents.
        if (!gameObject.activeSelf)
            return;

        // Vector3.zero marks a position not yet captured, so positions are read on the first show;
        // ResetStartPos re-reads the coin position on demand.
        if (startPos == Vector3.zero)
        {
            startPos = lbIncome.gameObject.transform.localPosition;
        }

        if (coinsStartPos == Vector3.zero)
        {
            coinsStartPos = mergeCellIncomeCoins.transform.localPosition;
        }

        // Amount is slot income times the interval, kept to one decimal in BigInteger: at 2.5 s
        // and income 7 it is 7 * 25 / 10 = 17, since the division truncates.
        lbIncome.text =
            "+" +
            UnitySingleton<Utils>.Instance.GetCommaNum(
                UnitySingleton<MergeMan>.Instance.GetIncomeCoinsWithSlot(slotId) * (BigInteger)((int)(currentSecond * 10)) / 10,
                false);
        lbIncome.gameObject.SetActive(true);
        var c = lbIncome.color;
        c.a = 1;
        lbIncome.color = c;

        // The label snaps back to its start, rises 60 units over 0.4 s, then fades out in 0.1 s;
        // the coin icon below follows the same path with its image.
        DOTween.Sequence().Append(
            DOTween.Sequence().AppendCallback(() =>
            {
                lbIncome.transform.localPosition = startPos;
            }).Append(lbIncome.transform.DOLocalMove(startPos + new Vector3(0, 60, 0), 0.4f))).Append(
             lbIncome.DOFade(0, 0.1f));

        mergeCellIncomeCoins.gameObject.SetActive(true);

        var image = mergeCellIncomeCoins.transform.GetChild(0).GetComponent<Image>();
        c = image.color;
        c.a = 1;
        image.color = c;

        DOTween.Sequence().Append(
           DOTween.Sequence().AppendCallback(() =>
           {
               mergeCellIncomeCoins.transform.localPosition = coinsStartPos;
           }).Append(mergeCellIncomeCoins.transform.DOLocalMove(coinsStartPos + new Vector3(0, 60, 0), 0.4f))).Append(
            image.DOFade(0, 0.1f));

        mergeSkinCell.GetComponent<MergeCellSkin>().playJumpAnimation();
    }
}

/*
 * Shows one reward card with a front and a back face. Faces can be set instantly or flipped with a
 * two-phase horizontal scale: 0.4 s squash to zero width, swap faces, then 0.4 s expand. A face-up
 * reveal tells the parent through showCardCallback as it starts. After it finishes, the reveal
 * plays a diamond effect, adds cardData.count diamonds and calls animEndCallback, unless
 * stopClaimed is set.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CardItemComponent : MonoBehaviour
{
    public Text lblCount;
    public Image spDiamond;
    public GameObject ndCardBack;
    public GameObject ndCardFront;
    public GameObject endEffect;

    private CardConfig cardData;
    private float ANIM_TIME = 0.4f;

    public Vector3 startPos;
    public bool enabledClick;
    public bool stopClaimed;
    /// <summary>
    /// Makes the face-up reveal one-shot per card; nothing here resets it.
    /// </summary>
    public bool clicked;
    System.Action showCardCallback;
    System.Action animEndCallback;

    /// <summary>
    /// Called twice by CardComponent, first with null callbacks for the preview and then with real
    /// ones, so the latest call wins.
    /// </summary>
    public void InitWith(CardConfig data, System.Action onShowCard, System.Action onAnimEnd)
    {
        cardData = data;
        lblCount.text = "x" + data.count;
        showCardCallback = onShowCard;
        animEndCallback = onAnimEnd;
    }

    public void OnCardClicked()
    {
        if (!enabledClick)
            return;

        ShowCardFrontAnim();
    }

    public void ShowCardBack()
    {
        ndCardBack.SetActive(true);
        ndCardFront.SetActive(false);
        ndCardBack.transform.localScale = new Vector3(1, 1, 1);
    }

    public void ShowCardFront()
    {
        ndCardBack.SetActive(false);
        ndCardFront.SetActive(true);
        ndCardFront.transform.localScale = new Vector3(1, 1, 1);
    }

    public void ShowCardFrontAnim()
    {
        if (clicked)
            return;

        clicked = true;

        // Notifies the parent before the animation so it can lock the other cards at once.
        if (showCardCallback != null)
            showCardCallback();

        // The reveal always starts from the back at full scale, whatever was showing before.
        ndCardBack.SetActive(true);
        ndCardFront.SetActive(false);
        ndCardBack.transform.localScale = new Vector3(1, 1, 1);
        
        DOTween.Sequence()
        .Append(ndCardBack.transform.DOScale(new Vector3(0, 1, 1), ANIM_TIME))
        .AppendCallback(() => OnCardFrontShowed());
    }

    public void OnCardFrontShowed()
    {
        ndCardFront.SetActive(true);
        ndCardBack.SetActive(false);
        // The front starts at zero width so the scale-up below completes the flip.
        ndCardFront.transform.localScale = new Vector3(0, 1, 1);
        
        DOTween.Sequence()
        .Append(ndCardFront.transform.DOScale(new Vector3(1, 1, 1), ANIM_TIME))
        .AppendCallback(() => OnCardShowed());
    }

    public void OnCardShowed()
    {
        // Cards revealed at the end are marked stopClaimed and grant nothing.
        if (stopClaimed)
            return;
        
        var prefab = Resources.Load<GameObject>("Prefabs/DiamondView");
        // The effect calls back with a stage value: 0 adds cardData.count diamonds and 1 reports
        // the end to the parent.
        UnitySingleton<EffectMan>.Instance.Play(EffectType.DAILY_COINS, prefab, spDiamond.transform.position, endEffect.transform.position, 10, (n) =>{
            if (n == 0)
            {
                UnitySingleton<PlayerMan>.Instance.AddDiamonds(cardData.count, "card_flip");
            }else if (n == 1)
            {
                if (animEndCallback != null)
                    animEndCallback();
            }
        });
    }

    /// <summary>
    /// Reverse flip used in the preview, turning the face-up card to its back.
    /// </summary>
    public void ShowCardBackAnim()
    {
        ndCardBack.SetActive(false);
        ndCardFront.SetActive(true);
        ndCardFront.transform.localScale = new Vector3(1, 1, 1);
        
        DOTween.Sequence()
        .Append(ndCardFront.transform.DOScale(new Vector3(0, 1, 1), ANIM_TIME))
        .AppendCallback(() => OnCardBackShowed());
    }

    public void OnCardBackShowed()
    {
        ndCardFront.SetActive(false);
        ndCardBack.SetActive(true);
        ndCardBack.transform.localScale = new Vector3(0, 1, 1);
        
        DOTween.Sequence()
        .Append(ndCardBack.transform.DOScale(new Vector3(1, 1, 1), ANIM_TIME))
        .AppendCallback(() => OnCardBacked());
    }

    public void OnCardBacked()
    {
    }
}

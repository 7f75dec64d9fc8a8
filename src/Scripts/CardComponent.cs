/*
 * Runs a card-flip reward dialog. InitWith rolls each CardConfig's count within its range,
 * shuffles the list and starts a staggered sequence per card node. The cards fly out face up, flip
 * to their backs, gather at the centre, shake and return. OnShuffled then reshuffles the
 * assignments and enables clicks. The player flips two cards: OnShowCardCallback locks every card
 * after the second flip. OnCardAnimEndCallback waits for both reward effects, then reveals the
 * rest without rewards and shows the Watch and Close buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class CardComponent : MonoBehaviour
{
    public GameObject ndWatch;
    public GameObject ndClose;
    public GameObject endEffect;
    private List<CardConfig> cardList;
    public List<GameObject> cardNodes;
    public GameObject cardTipsText;

    /// <summary>
    /// cardCount counts flips started; cardAnimCount counts reward effects finished.
    /// </summary>
    int cardCount = 0;
    int cardAnimCount = 0;
    Action closeCallback;

    /// <summary>
    /// Every card's sequence calls the three handlers below, and these flags let each handler act
    /// only on its first call.
    /// </summary>
    bool showedShuffleAudio = false;
    bool endShuffleAudio = false;
    bool shuffled = false;

    public void InitWith(Action onClose)
    {
        closeCallback = onClose;
        // The list is assigned by reference, so the counts and order set below change ConfigMan's
        // shared list.
        cardList = UnitySingleton<ConfigMan>.Instance.cardConfigList;
        for (int i = 0; i < cardList.Count; i++)
        {
            CardConfig cfg = cardList[i];
            // The integer Random.Range excludes its max, so end+1 includes end: start 5 and end 10
            // give 5 to 10.
            cfg.count = UnityEngine.Random.Range(cfg.start, cfg.end + 1);
        }
        UnitySingleton<Utils>.Instance.Shuffle<CardConfig>(cardList);
        PlayShuffleAnim();
        ndWatch.SetActive(false);
        ndClose.SetActive(false);
        cardTipsText.gameObject.SetActive(false);
    }

    void PlayShuffleAnim()
    {
        float animTime = 0.5f;
        int doAnimLength = 70;

        // cardList must have at least as many entries as cardNodes.
        for (int i = 0; i < cardNodes.Count; i++)
        {
            GameObject node = cardNodes[i];
            CardItemComponent comp = node.GetComponent<CardItemComponent>();
            // Null callbacks during the preview, so tapping or revealing grants nothing yet.
            comp.InitWith(cardList[i], null, null);
            // The layout position is captured before the node is moved to the centre and is used
            // as each fly-out target.
            comp.startPos = node.transform.localPosition;
            comp.endEffect = endEffect;
            comp.ShowCardFront();
            comp.enabledClick = false;
            node.transform.localPosition = Vector3.zero;

            // Even and odd cards shake in opposite directions.
            int direction = (i % 2 == 0) ? 1 : -1;
            float showCardBackDelayTime = 2.5f;

            // The intervals make every card flip at the same moment. Card 0 waits 0.5, moves 0.5
            // and waits 2.0, while card 2 waits 1.5, moves 0.5 and waits 1.0, both reaching 3.0 s.
            // A 1 s pause follows, then a 0.5 s gather, eight 0.1 s shake moves and a 0.5 s
            // return.
            DOTween.Sequence()
            .AppendInterval(i * 0.5f + 0.5f)
            .AppendCallback(() => {
                UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("card_turn");
            })
            .Append(node.transform.DOLocalMove(comp.startPos, animTime))
            .AppendInterval(showCardBackDelayTime - i * 0.5f - 0.5f)
            .AppendCallback(comp.ShowCardBackAnim)
            .AppendInterval(1f)
            .Append(node.transform.DOLocalMove(Vector3.zero, animTime))
            .AppendCallback(() => OnShowShuffleAudio())
            .Append(node.transform.DOLocalMove(new Vector3(direction * doAnimLength, 0, 0), animTime * 0.2f))
            .Append(node.transform.DOLocalMove(new Vector3(0, 0, 0), animTime * 0.2f))
            .Append(node.transform.DOLocalMove(new Vector3(-direction * doAnimLength, 0, 0), animTime * 0.2f))
            .Append(node.transform.DOLocalMove(new Vector3(0, 0, 0), animTime * 0.2f))
            .Append(node.transform.DOLocalMove(new Vector3(direction * doAnimLength, 0, 0), animTime * 0.2f))
            .Append(node.transform.DOLocalMove(new Vector3(0, 0, 0), animTime * 0.2f))
            .Append(node.transform.DOLocalMove(new Vector3(-direction * doAnimLength, 0, 0), animTime * 0.2f))
            .Append(node.transform.DOLocalMove(new Vector3(0, 0, 0), animTime * 0.2f))
            .AppendCallback(() => OnEndShuffleAudio())
            .Append(node.transform.DOLocalMove(comp.startPos, animTime))
            .AppendCallback(() => OnShuffled());
        }
    }

    private void OnShowShuffleAudio()
    {
        if (showedShuffleAudio)
        {
            return;
        }
        showedShuffleAudio = true;
        // Started once across all cards with the extra true argument, and stopped in
        // OnEndShuffleAudio.
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("card_turn", true);
    }

    private void OnEndShuffleAudio()
    {
        if (endShuffleAudio)
        {
            return;
        }
        endShuffleAudio = true;
        UnitySingleton<AudioPlayer>.Instance.StopEffectByKey("card_turn");
    }

    void OnShuffled()
    {
        if (shuffled)
        {
            return;
        }
        shuffled = true;

        // Reshuffles after the preview so the face-down layout no longer matches what was shown.
        // The re-InitWith below relabels each card and wires the real callbacks.
        UnitySingleton<Utils>.Instance.Shuffle<CardConfig>(cardList);
        cardTipsText.gameObject.SetActive(true);
        for (int i = 0; i < cardNodes.Count; i++)
        {
            GameObject node = cardNodes[i];
            CardItemComponent comp = node.GetComponent<CardItemComponent>();
            comp.enabledClick = true;
            comp.InitWith(cardList[i], OnShowCardCallback, OnCardAnimEndCallback);
        }
    }

    void OnShowCardCallback()
    {
        cardCount++;
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("card_turn");
        // After the second flip starts, every card stops taking clicks.
        if (cardCount >= 2)
        {
            for (int i = 0; i < cardNodes.Count; i++)
            {
                GameObject node = cardNodes[i];
                CardItemComponent comp = node.GetComponent<CardItemComponent>();
                comp.enabledClick = false;
            }
        }
    }

    void OnCardAnimEndCallback()
    {
        cardAnimCount++;
        // Once both reward effects end, all cards are set to stopClaimed and revealed, so they
        // show values without granting diamonds. Cards already flipped return early from
        // ShowCardFrontAnim.
        if (cardAnimCount >= 2)
        {
            UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("card_turn");
            for (int i = 0; i < cardNodes.Count; i++)
            {
                GameObject node = cardNodes[i];
                CardItemComponent comp = node.GetComponent<CardItemComponent>();
                comp.stopClaimed = true;
                comp.ShowCardFrontAnim();
            }
            ndWatch.SetActive(true);
            ndClose.SetActive(true);
        }
    }

    public void WatchAdsClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        UnitySingleton<StoreMan>.Instance.CheckAndShowRewardVideo("flip_card_again", (b) =>
        {
            if (b)
            {
                // On a successful ad, this dialog closes, which runs its callback, and a fresh one
                // opens with no callback so the callback is not run twice.
                Close();
                CreateAndPop(null);
            }
        });
    }

    public void CloseClicked()
    {
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("button");
        Close();
    }

    public void Popup()
    {
        UnitySingleton<DialogManager>.Instance.Popup(gameObject, new Dictionary<string, string>());
    }

    public void Close()
    {
        UnitySingleton<DialogManager>.Instance.Close(gameObject);
        // The caller's callback runs after DialogManager closes the dialog.
        if (closeCallback != null)
            closeCallback();
    }

    public static void CreateAndPop(Action closeCallback)
    {
        GameObject prefab = Resources.Load<GameObject>("Prefabs/CardView");
        GameObject clone = Instantiate(prefab);
        CardComponent cardComponent = clone.GetComponent<CardComponent>();
        // InitWith runs before Popup so the preview sequence is already queued when shown.
        cardComponent.InitWith(closeCallback);
        cardComponent.Popup();
    }
}

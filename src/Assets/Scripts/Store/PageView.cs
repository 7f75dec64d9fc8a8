/*
 * When a drag ends, snaps the ScrollRect on this object to the nearest page, counting each content
 * child as one page, and reports that page.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// 挂在 ScrollRect 上：拖动结束时停到最近的一页，并通知页号
public class PageView : MonoBehaviour, IEndDragHandler
{
    public Action<int> OnPageChanged;

    public void OnEndDrag(PointerEventData eventData)
    {
        ScrollRect scrollRect = GetComponent<ScrollRect>();
        int pageCount = scrollRect.content.childCount;
        if (pageCount <= 0)
        {
            return;
        }
        int lastPage = pageCount - 1;
        // With 5 pages at position 0.6, 0.6 × 4 = 2.4 rounds to page 2, which snaps to 0.5.
        int page = Mathf.Clamp(Mathf.RoundToInt(scrollRect.horizontalNormalizedPosition * lastPage), 0, lastPage);
        scrollRect.horizontalNormalizedPosition = lastPage > 0 ? (float)page / lastPage : 0;
        OnPageChanged?.Invoke(page);
    }
}

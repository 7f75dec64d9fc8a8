// Stand-in for SuperScrollView (LoopListView2, LoopListViewItem2, ItemPrefabConfData): a plain list that makes every row at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SuperScrollView
{
    [Serializable]
    public class ItemPrefabConfData
    {
        public GameObject mItemPrefab;
    }

    public class LoopListViewItem2 : MonoBehaviour
    {
        public bool IsInitHandlerCalled { get; set; }
    }

    public class LoopListView2 : MonoBehaviour
    {
        // the row prefabs; NewListViewItem picks one by its name
        public List<ItemPrefabConfData> ItemPrefabDataList = new List<ItemPrefabConfData>();

        private Transform mContent;
        private readonly List<LoopListViewItem2> mItemList = new List<LoopListViewItem2>();

        // Makes every row 0..itemTotalCount-1 at once, one under the other in the child "Content".
        public void InitListView(int itemTotalCount, Func<LoopListView2, int, LoopListViewItem2> onGetItemByIndex)
        {
            mItemList.Clear();
            float y = 0;
            // SuperScrollView instead creates only the rows in view and reuses them as the list
            // scrolls. It also takes a negative itemTotalCount as an endless list, but here a
            // negative count makes no rows.
            for (int i = 0; i < itemTotalCount; i++) {
                LoopListViewItem2 item = onGetItemByIndex(this, i);
                if (item == null) {
                    break;
                }
                item.transform.localPosition = new Vector3(0, y, 0);
                RectTransform rt = item.transform as RectTransform;
                if (rt != null) {
                    y -= rt.sizeDelta.y;
                }
                mItemList.Add(item);
            }
        }

        public LoopListViewItem2 NewListViewItem(string itemPrefabName)
        {
            foreach (ItemPrefabConfData data in ItemPrefabDataList) {
                if (data == null || data.mItemPrefab == null || data.mItemPrefab.name != itemPrefabName) {
                    continue;
                }
                GameObject go = Instantiate(data.mItemPrefab);
                go.transform.SetParent(GetContent());
                go.transform.localScale = Vector3.one;
                go.SetActive(true);
                LoopListViewItem2 item = go.GetComponent<LoopListViewItem2>();
                if (item == null) {
                    item = go.AddComponent<LoopListViewItem2>();
                }
                return item;
            }
            Console.Error.WriteLine("LoopListView2: no item prefab named " + itemPrefabName + " in " + name);
            return null;
        }

        // Scrolls the content so that the row itemIndex is at the top (plus offset).
        public void MovePanelToItemIndex(int itemIndex, float offset)
        {
            if (mItemList.Count == 0) {
                return;
            }
            itemIndex = Math.Max(0, Math.Min(itemIndex, mItemList.Count - 1));
            Transform content = GetContent();
            Vector3 pos = content.localPosition;
            content.localPosition = new Vector3(pos.x, -mItemList[itemIndex].transform.localPosition.y + offset, pos.z);
        }

        private Transform GetContent()
        {
            if (mContent == null) {
                for (int i = 0; i < transform.childCount; i++) {
                    if (transform.GetChild(i).name == "Content") {
                        mContent = transform.GetChild(i);
                    }
                }
                if (mContent == null) {
                    mContent = new GameObject("Content").transform;
                    mContent.SetParent(transform);
                    mContent.localPosition = Vector3.zero;
                    mContent.localScale = Vector3.one;
                }
            }
            return mContent;
        }
    }
}

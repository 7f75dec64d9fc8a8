/*
 * Manages one guide hand, created lazily from the GuideHand prefab and reused until released.
 * ShowGuide parents the hand to the given object or to the Canvas, mirrors it by scale, moves it
 * to pos and fires its Move animation. Guide steps are saved through PlayerMan unless already
 * recorded. An active AutoMerge buff makes every step count as finished, so nothing is saved while
 * it lasts.
 */
using UnityEngine;

//场景中只会出现一个新手手势
public class GuideMan : UnitySingleton<GuideMan>
{
    private GameObject _arrowNode;

    public void Stop()
    {
        ReleaseArrow();
    }

    public void Hide()
    {
        HideArrow();
    }

	public void ShowGuide(Vector3 pos, bool onTop = false, bool onLeft = false, GameObject parent = null)
	{
        if (parent != null)
			GetArrow().transform.SetParent(parent.transform);
		else
		{
            // Find returns null when there is no object named Canvas, and the next line then
            // throws.
            GameObject root = GameObject.Find("Canvas");
            GetArrow().transform.SetParent(root.transform);
        }
		// Negative scale mirrors the arrow: onLeft flips x and onTop flips y, so both true give
		// (-1, -1, 1).
		int onLeftMul = onLeft ? -1 : 1;
		int onTopMul = onTop ? -1 : 1;
		GetArrow().transform.localScale = new Vector3(onLeftMul, onTopMul, 1f);
        // push the arrow to top
        GetArrow().transform.SetAsLastSibling();
        {
            GetArrow().SetActive(true);
            GetArrow().transform.position = pos;
            GetArrow().GetComponent<Animator>().SetTrigger("Move");
        }
    }
    public void ResetArrowZIndex()
    {
    }
    public void HideArrow()
    {
        if (_arrowNode)
            _arrowNode.SetActive(false);
    }

    public void ReleaseArrow()
    {
        if (_arrowNode)
        {
            Object.Destroy(_arrowNode);
            _arrowNode = null;
        }
    }

    public GameObject GetArrow()
    {
        // Unity's overloaded check also treats a destroyed arrow as missing, so it is rebuilt from
        // the prefab.
        if (!_arrowNode)
        {
            GameObject arrowPrefab = Resources.Load<GameObject>("Prefabs/Merge/GuideHand");
            _arrowNode = GameObject.Instantiate(arrowPrefab, Vector3.zero,Quaternion.identity);
            _arrowNode.transform.localScale = Vector3.one;
        }
        return _arrowNode;
    }

    public void SaveGuideCourse(GuideStep guideCourse){
        if(!IsFinished(guideCourse)){
            UnitySingleton<PlayerMan>.Instance.SaveGuideCourse(guideCourse);
        }
    }

    public bool IsFinished(GuideStep guideCourse){
        var merge = UnitySingleton<MergeMan>.Instance;
        if(merge.HasBuf(BufType.AutoMerge)){
            return true;
        }
        return UnitySingleton<PlayerMan>.Instance.player.guideCourseArray.Contains(guideCourse);

    }
}

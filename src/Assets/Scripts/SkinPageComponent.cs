/*
 * Builds a 3x3 grid of SkinItemComponent cells and plays a roulette-style pick over it.
 * ShowRandomSkinAnim collects the locked cells. ShowCellAnim then highlights a random locked cell
 * for currentDelayTime and passes itself as that cell's callback, so each step schedules the next.
 * Once the summed time passes 3 seconds, the cell holding the target config gets its final
 * highlight and endAction receives the config.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinPageComponent : MonoBehaviour
{
    public GameObject            skinItemPrefab;
    public GameObject            skinContainer;
    public List<SkinConfig>      skinConfigs;
    
    private SkinConfig           skinConfig;
    private System.Action<SkinConfig> endAction;
    
    private int COL_COUNT                = 3;
    private int ROW_COUNT                = 3;
    
    private List<GameObject> cells       = new List<GameObject>();
    private List<GameObject> lockedCells = new List<GameObject>();
    private float totalAnimTime;

    private float currentDelayTime;
    /// <summary>
    /// Needs at least ROW_COUNT*COL_COUNT (9) configs. Cell (row i, column j) is placed at (213*j,
    /// -213*i), so row 1, column 2 sits at (426, -213).
    /// </summary>
    public void InitWith(List<SkinConfig> configs)
    {
        skinConfigs = configs;
        int idx = 0;
        for (int i = 0; i < ROW_COUNT; i++)
        {
            for (int j = 0; j < COL_COUNT; j++)
            {
                var newSkinItem = Instantiate(skinItemPrefab);
                newSkinItem.GetComponent<SkinItemComponent>().Init(skinConfigs[idx], idx);
                newSkinItem.transform.SetParent(skinContainer.transform);
                newSkinItem.GetComponent<RectTransform>().anchoredPosition =
                    new Vector2(j * 213, -i * 213);
                newSkinItem.transform.localScale = Vector3.one;
                idx++;
                cells.Add(newSkinItem);
            }
        }
        
    }

    public void ShowRandomSkinAnim(SkinConfig config, System.Action<SkinConfig> callback)
    {
        skinConfig = config;
        endAction = callback;
        totalAnimTime = 0f;
        for (int i = 0; i < cells.Count; i++)
        {
            cells[i].GetComponent<SkinItemComponent>().HideSelect();
        }
        
        // Locked cells are gathered once per run, so the highlight only lands on skins that were
        // not owned when the animation started.
        lockedCells = GetLockedCells(cells);
        
        currentDelayTime = 0.1f;
        ShowCellAnim();
    }

    public List<GameObject> GetLockedCells(List<GameObject> totalCells)
    {
        List<GameObject> lockedCells = new List<GameObject>();
        for (int i = 0; i < totalCells.Count; i++)
        {
            var cell = totalCells[i];
            if (!cell.GetComponent<SkinItemComponent>().IsOwned())
            {
                lockedCells.Add(cell);
            }
        }

        return lockedCells;
    }
    
    /// <summary>
    /// Matches by skin id; with no match, the last cell checked is returned, or null when there are
    /// no cells.
    /// </summary>
    public GameObject GetSelectedCell()
    {
        GameObject cell = null;
        for (int i = 0; i < cells.Count; i++)
        {
            cell = cells[i];
            if (cell.GetComponent<SkinItemComponent>().skinConfig.id == skinConfig.id)
            {
                return cell;
            }
        }

        return cell;
    }

    public void ShowCellAnim()
    {
        // With the fixed 0.1 s step, about 30 highlights run before the total passes 3 seconds.
        totalAnimTime += currentDelayTime;
        
        if (totalAnimTime > 3f)
        {
            GetSelectedCell().GetComponent<SkinItemComponent>().ShowSelectedAnim();
            if (endAction != null) endAction(skinConfig);
            return;
        }
        
        UnitySingleton<AudioPlayer>.Instance.PlayEffectByKey("scatter_1");
        
        int idx = UnityEngine.Random.Range(0, lockedCells.Count);
        lockedCells[idx].GetComponent<SkinItemComponent>().ShowSelectAnim(currentDelayTime,
            ShowCellAnim);
            
    }
}

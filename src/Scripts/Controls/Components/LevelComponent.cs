/*
 * Sets up a level at start: nudges the bird left, refreshes the floor and final tilemaps, and
 * refreshes them again whenever UpdateWallSkin fires. If this level's key is not yet collected, a
 * 70% roll reveals one random key among the centerFloors children. It also answers two queries:
 * the center of the success collider, and a revive spot after the bird dies.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class LevelComponent : MonoBehaviour
{
    public GameObject bird;
    public Rigidbody2D gameView;
    public GameObject success;
    public GameObject centerFloors;
    public GameObject dangers;
    public UnityEngine.Tilemaps.Tilemap floorTileMap;
    public UnityEngine.Tilemaps.Tilemap finalTileMap;
	private void Start()
	{
        bird.transform.Translate(new Vector3(-0.5f, 0.0f, 0.0f));

        UnitySingleton<TTEventDispatcher>.Instance.AddEventListener("UpdateWallSkin", OnUpdateSkin);
        RefreshFloorTileMap();

        if (UnitySingleton<PlayerMan>.Instance.IsKeyCollected(UnitySingleton<GameMan>.Instance.level))
        {
            return;
        }
        
        // Integer Random.Range excludes the top value, so 0 to 69 pass, giving 70 chances in 100.
        if (UnityEngine.Random.Range(0, 100) < 70)
        {
            RefreshKey();

        }
    }

    private void RefreshKey()
    {
        // random show key
        List<GameObject> list = new List<GameObject>();
        foreach (Transform child in centerFloors.transform)
        {
            if (child.gameObject.GetComponent<KeyComponent>())
            {
                list.Add(child.gameObject);
            }
        }

        if (list.Count == 0)
        {
            return;
        }

        var randomIndex = UnityEngine.Random.Range(0, list.Count);
        var randomGo = list[randomIndex];
        // showKey is set before activation because KeyComponent.Start applies showKey when the
        // object first becomes active, and could otherwise hide it again.
        randomGo.GetComponent<KeyComponent>().ShowKey();
        randomGo.SetActive(true);
    }

    private void OnDestroy()
    {
        UnitySingleton<TTEventDispatcher>.Instance.RemoveEventListener("UpdateWallSkin", OnUpdateSkin);
    }

    private void OnUpdateSkin(TTEvent e)
    {
        RefreshFloorTileMap();
    }

    private void RefreshFloorTileMap()
    {

        if (floorTileMap != null)
        {
            floorTileMap.RefreshAllTiles();
        }


        if (finalTileMap != null)
        {
            finalTileMap.RefreshAllTiles();
        }
    }



    public Vector3 GetSuccessPosition()
    {
        var composite = success.GetComponent<CompositeCollider2D>();
        return composite.bounds.center;
    }

    /// <summary>
    /// Grid lookups keyed by exact localPosition, cleared and rebuilt on every FindRevivePosition
    /// call.
    /// </summary>
    Dictionary<Vector3, GameObject> floorMap = new Dictionary<Vector3, GameObject>();
    Dictionary<Vector3, GameObject> dangerMap = new Dictionary<Vector3, GameObject>();
    /// <summary>
    /// Scans eight columns starting two cells past the death column, each from y 13.5 down to 5.5.
    /// It returns the first cell that is free of floor and danger, has no danger just left of it,
    /// stands on floor (the bottom row is accepted without floor), and has three free cells to its
    /// right. For example, dying at x 3.7 gives base 3.5 and columns 5.5 to 12.5. Keys are left out
    /// of the floor map. Returns Vector3.zero if no cell fits.
    /// </summary>
    public Vector3 FindRevivePosition(Vector3 diePosition)
    {
        // not include side
        floorMap.Clear();
        foreach(Transform child in centerFloors.transform) {
            if (!child.GetComponent<KeyComponent>()) {
                floorMap[child.transform.localPosition] = child.gameObject;
            }
        }

        dangerMap.Clear();
        foreach(Transform child in dangers.transform) {
            dangerMap[child.transform.localPosition] = child.gameObject;
        }

        var basePosX = (float)Math.Floor(diePosition.x) + 0.5f;
        for (float x = basePosX + 2.0f; x < basePosX + 10.0f; x += 1.0f) {
            for (float y = 13.5f; y >= 5.5f; y -= 1.0f) {
                var pos = new Vector3(x,y,0.0f);
                if (!floorMap.ContainsKey(pos) && !dangerMap.ContainsKey(pos) && !dangerMap.ContainsKey(pos + Vector3.left))
                {
                    var floorPos = pos + Vector3.down; 
                    if (!floorMap.ContainsKey(floorPos) && y > 5.5f) {
                        continue;
                    }

                    bool isFound = true;

                    for (int searchIndex = 1; searchIndex <= 3; ++searchIndex)
                    {
                        var searchPos = pos + Vector3.right * searchIndex;
                        if (floorMap.ContainsKey(searchPos) || dangerMap.ContainsKey(searchPos)) {
                            isFound = false;
                            break;
                        }
                    }

                    if (isFound) {
                        return pos;
                    }
                }
            }
        }

        return Vector3.zero;
    }
}

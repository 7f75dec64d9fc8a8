/*
 * Fires count copies of a prefab from one point to another under the scene's Canvas, each starting
 * 0.05 s after the previous one. Travel time is distance divided by moveSpeed, so every copy moves
 * at the same speed whatever the distance. One arrival counter shared by all copies drives the
 * callback.
 */
using System;
using DG.Tweening;
using UnityEngine;

public enum EffectType
{
    DAILY_COINS,
}

// 飞钻石/金币：count 个 prefab 从 from 飞到 to，第一个到达回调 0，最后一个到达回调 1
public class EffectMan : UnitySingleton<EffectMan>
{
    public float moveSpeed = 1500;

    private float interval = 0.05f;

    public void Play(EffectType type, GameObject prefab, Vector3 from, Vector3 to, int count, Action<int> callback)
    {
        GameObject canvas = GameObject.Find("Canvas");
        // A distance of 750 at 1500 per second gives 0.5 s of flight for each copy.
        float moveTime = Vector3.Distance(from, to) / moveSpeed;
        // Captured by every copy's closure, so it counts arrivals across the whole batch.
        int arrived = 0;
        for (int i = 0; i < count; i++)
        {
            GameObject go = Instantiate(prefab, from, Quaternion.identity);
            // Without an active object named Canvas, the copies stay at the root.
            if (canvas)
            {
                go.transform.SetParent(canvas.transform);
            }
            // Set again after reparenting so each copy starts exactly at from.
            go.transform.position = from;
            DOTween.Sequence().AppendInterval(i * interval).Append(go.transform.DOMove(to, moveTime)).AppendCallback(() =>
            {
                Destroy(go);
                arrived++;
                // With count 1, the first arrival is also the last, so 0 and then 1 are both
                // reported; with count 0 no copy is made and the callback never runs.
                if (arrived == 1)
                {
                    callback?.Invoke(0);
                }
                if (arrived == count)
                {
                    callback?.Invoke(1);
                }
            });
        }
    }
}

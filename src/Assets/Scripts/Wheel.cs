/*
 * Turns a node's z rotation from wherever it stands to a target angle over a given time, advancing
 * once per frame in Update along an ease-out curve and invoking the callback once on arrival.
 * InitWith must give the node before Rotate is called, and a new Rotate restarts the motion from
 * the current angle.
 */
using System;
using UnityEngine;

// 转盘：在 time 秒内把转盘节点转到 angle 度（先快后慢），停下后回调
public class Wheel : MonoBehaviour
{
    private GameObject wheelNode;
    private float rotateTime;
    private float startAngle;
    private float endAngle;
    private float elapsedTime;
    private bool rotating;
    private Action endAction;

    public void InitWith(GameObject node, float itemAngle)
    {
        wheelNode = node;
    }

    public void Rotate(float time, float angle, float itemAngle, Action onEnd)
    {
        rotateTime = time;
        // The target is an absolute angle, not an offset: from 30 degrees, an angle of 1110 spins
        // three full turns and stops back at 30.
        startAngle = wheelNode.transform.localEulerAngles.z;
        endAngle = angle;
        elapsedTime = 0;
        endAction = onEnd;
        rotating = true;
    }

    public bool IsRotating()
    {
        return rotating;
    }

    void Update()
    {
        if (!rotating)
        {
            return;
        }
        elapsedTime += Time.deltaTime;
        // The clamp makes a long last frame land exactly on the target rather than overshoot.
        float t = Mathf.Min(elapsedTime / rotateTime, 1f);
        // Ease-out quad: halfway through the time, k = 1 - 0.25 = 0.75 of the angle is covered, so
        // the wheel slows toward the end.
        float k = 1 - (1 - t) * (1 - t);
        wheelNode.transform.localEulerAngles = new Vector3(0, 0, startAngle + (endAngle - startAngle) * k);
        if (t >= 1f)
        {
            // Cleared before the callback, so the callback may start a new Rotate.
            rotating = false;
            endAction?.Invoke();
        }
    }
}

/*
 * A danger that waits until the bird comes within triggerGridCount units on x, then starts one
 * DOTween move. LateUpdate sets canMove, the next Update calls StartMove, and stopped then keeps
 * both idle from then on. A zero moveOffset sets stopped at start, so the danger never moves.
 * FlyerDangerInfo carries the start position for the warning event.
 */
using UnityEngine;
using DG.Tweening;
using System;

public class FlyerDangerInfo : ITTEventData {
    public Vector3 worldPosition;
    public FlyerDangerInfo(Vector3 position) {
        worldPosition = position;
    }
}

public class FlyDangerComponent : DangerComponent
{
    public Vector2 moveOffset;
    public float moveTime = 0.4f;
    public float triggerGridCount = 12f;


    private bool entered;
    private bool canMove;
    private bool stopped;

	private void Start()
	{
        if (moveOffset == Vector2.zero)
        {
            stopped = true;
        }
	}

	private void Update()
    {
        if (stopped)
        {
            return;
        }

        if (!UnitySingleton<GameMan>.Instance.gaming)
        {
            return;
        }

        if (canMove)
        {
            StartMove();
        }
    }

    private void LateUpdate()
    {
        if (stopped)
        {
            return;
        }

        if (!UnitySingleton<GameMan>.Instance.gaming)
        {
            return;
        }

        // With the default value, this is true whenever the flyer is less than 12 units ahead of
        // the bird, including once it is behind.
        if (!canMove && transform.position.x - UnitySingleton<GameMan>.Instance.GetBirdPosition().x < triggerGridCount)
        {
            canMove = true;
        }
    }

    private void StartMove()
    {
        var startPos = transform.position;
        bool diagonal = false;
        // Any vertical offset makes the flyer swing out and back forever, 0.4 s each way by
        // default, with no warning. A purely horizontal move dispatches ShowDangerWarn and runs
        // once.
        if (Math.Abs(moveOffset.y) > 0.0f) {
            diagonal = true;
        } else {
            UnitySingleton<TTEventDispatcher>.Instance.DispatchEvent("ShowDangerWarn", new FlyerDangerInfo(startPos));
        }

        if (diagonal) {
             DOTween.Sequence()
                    .Append(transform.DOMove(startPos + new Vector3(moveOffset.x, moveOffset.y, 0.0f), moveTime))
                    .Append(transform.DOMove(startPos, moveTime))
                    .SetLoops(-1, LoopType.Restart);
        } else {
            transform.DOMove(startPos + new Vector3(moveOffset.x, moveOffset.y, 0.0f), moveTime);
        }

        stopped = true;
    }
}

/*
 * A floor that adds num to GameMan's perfect count on its first collision, and that can slide by
 * the inherited moveOffset once the bird comes near. LateUpdate detects the bird within
 * floorTriggerGridCount units and publishes moveGroup to GameMan. Update then starts the tween on
 * every floor whose group GameMan reports as movable.
 */
using UnityEngine;
using DG.Tweening;

public class PerfectFloorComponent : FloorComponent
{
    public int   num;
    public int   moveGroup;
    
    public float floorMoveTime = 0.6f;
    
    private bool  entered;

    public float floorTriggerGridCount = 6;
    
    private bool  canMove;
    private bool  stopped;
    
    void Start()
    {
        // A zero offset means the floor never moves, so both update loops return at once.
        if (moveOffset == Vector2.zero)
        {
            stopped = true;
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (num <= 0) return;
        if (entered) return;
        // This is set before the tag check, so any first collision, bird or not, uses up the
        // single chance.
        entered = true;
        if (other.gameObject.CompareTag("Bird"))
        {
            //蛋高过地板才行
            if(other.gameObject.transform.position.y > gameObject.transform.position.y + 0.6f)
            {
                UnitySingleton<GameMan>.Instance.AddPerfectCount(num);
            }
        }
    }

    void Update()
    {
        if (stopped) return;
        if (!UnitySingleton<GameMan>.Instance.gaming) return;
        if (UnitySingleton<GameMan>.Instance.CanMoveByGroup(moveGroup))
        {
            canMove = true;
            StartMove();
        }
    }

    void LateUpdate()
    {
        if (stopped) return;
        if (!UnitySingleton<GameMan>.Instance.gaming) return;
        if (canMove) return;
        
        // Example: with the default of 6, a floor at x=20 triggers once the bird passes x=14.
        if (transform.position.x - UnitySingleton<GameMan>.Instance.GetBirdPosition().x < floorTriggerGridCount)
        {
            canMove = true;
            UnitySingleton<GameMan>.Instance.SetMoveGroup(moveGroup);
        }
    }

    void StartMove()
    {
        transform.DOMove(transform.position + new Vector3(moveOffset.x, moveOffset.y, 0), floorMoveTime);
        stopped = true;
    }
}

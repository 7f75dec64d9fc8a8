/*
 * Reports success to GameMan whenever a collider tagged Bird enters this trigger.
 */
using UnityEngine;

public class SuccessComponent : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Bird"))
        {
            UnitySingleton<GameMan>.Instance.OnEnterSuccess();
        }
    }
}

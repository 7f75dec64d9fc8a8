/*
 * Trigger zone that ends the run when the bird enters it and removes any egg that enters; the bird
 * check comes first.
 */
using UnityEngine;

public class DangerComponent : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Bird"))
        {
            UnitySingleton<GameMan>.Instance.OnEnterEnd();
            return;
        }
        if (other.gameObject.CompareTag("Egg"))
        {
            UnitySingleton<GameMan>.Instance.RemoveEgg(other.gameObject);
            return;
        }
    }
}

/*
 * Removes any egg that physically collides with this object, using collisions rather than
 * triggers.
 */
using UnityEngine;

public class FinalComponent : MonoBehaviour
{
    private void OnCollisionEnter2D(Collision2D other) {
        if (other.gameObject.CompareTag("Egg")) {
            UnitySingleton<GameMan>.Instance.RemoveEgg(other.gameObject);
        }
    }
}

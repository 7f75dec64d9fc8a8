/*
 * Destroys any Bullet-tagged object that hits this stone; the stone stays.
 */
using UnityEngine;

public class StoneComponent : MonoBehaviour
{
    private void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.CompareTag("Bullet"))
        {
            Destroy(other.gameObject);
        }
    }
}

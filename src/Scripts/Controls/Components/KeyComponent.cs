/*
 * Level key that is hidden at start unless showKey is set, and is collected once by the bird or an
 * egg.
 */
using UnityEngine;

public class KeyComponent : MonoBehaviour
{
    public bool showKey;

    private bool collected;

    private void Start()
    {
        gameObject.SetActive(showKey);
    }

    public void ShowKey()
    {
        showKey = true;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Bird") || other.gameObject.CompareTag("Egg"))
        {
            // Stops the key from being counted twice when several colliders enter.
            if (collected)
            {
                return;
            }

            collected = true;
            UnitySingleton<GameMan>.Instance.CollectKey(gameObject);
            UnitySingleton<PlayerMan>.Instance.AddCurrentKeyCount();
        }
    }
}

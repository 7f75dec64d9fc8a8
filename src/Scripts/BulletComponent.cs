/*
 * Runs a projectile that removes itself after 1.2 seconds or on its first trigger contact with a
 * listed tag. Floor, Danger, Triangle, Snake and Eagle contacts go to GameMan.DestroyWall with
 * their tag, while Stone only stops the bullet.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class BulletComponent : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        string tags = other.gameObject.tag;
        // Objects with any other tag are passed through and left untouched.
        if (tags == "Floor" || tags == "Danger" || tags == "Triangle" || tags == "Snake" || tags == "Eagle")
        {
            UnitySingleton<GameMan>.Instance.DestroyWall(other.gameObject, tags);
            DestroySelf();
        }
        else if (other.gameObject.CompareTag("Stone"))
        {
            DestroySelf();
        }
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }

    void Start()
    {
        StartCoroutine(DelayDestroy());
    }

    IEnumerator DelayDestroy()
    {
        yield return new WaitForSeconds(1.2f);
        Destroy(this.gameObject);
    }
}

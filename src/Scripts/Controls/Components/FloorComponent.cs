/*
 * Holds only a serialized movement offset for a floor; it has no behavior.
 */
using UnityEngine;

public class FloorComponent : MonoBehaviour
{
    public Vector2 moveOffset;
}

/*
 * Plain pairing of a slot id with a skin id.
 */
using UnityEngine;

public class SlotInfo
{
    public int slotId;
    public int skinId;
}

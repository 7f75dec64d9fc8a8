/*
 * Event data holding the id of the slot an event concerns.
 */
using UnityEngine;

public class SlotEventData : ITTEventData
{
    public int slotId;
}

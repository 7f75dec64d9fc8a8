/*
 * Event payload naming the buff type that an event refers to.
 */
using UnityEngine;

public class BufEventData : ITTEventData
{
    public BufType bufType;
}

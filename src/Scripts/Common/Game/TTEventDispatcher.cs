/*
 * Keeps listeners per event name and, on dispatch, calls them in the order added with one shared
 * TTEvent. Names are matched exactly and need no registration before use.
 */
using System;
using System.Collections.Generic;

public class TTEventDispatcher : UnitySingleton<TTEventDispatcher>
{
    private Dictionary<string, List<Action<TTEvent>>> listeners = new Dictionary<string, List<Action<TTEvent>>>();

    public void AddEventListener(string name, Action<TTEvent> listener)
    {
        if (!listeners.ContainsKey(name))
        {
            listeners[name] = new List<Action<TTEvent>>();
        }
        // Duplicates are kept: a listener added twice is called twice, and each Remove takes away
        // one occurrence.
        listeners[name].Add(listener);
    }

    public void RemoveEventListener(string name, Action<TTEvent> listener)
    {
        if (listeners.ContainsKey(name))
        {
            listeners[name].Remove(listener);
        }
    }

    public void DispatchEvent(string name, ITTEventData data)
    {
        if (!listeners.ContainsKey(name))
        {
            // A name nobody listens to builds no event and calls nothing.
            return;
        }
        TTEvent e = new TTEvent(data);
        // 回调里可能增删监听，遍历副本
        foreach (Action<TTEvent> listener in new List<Action<TTEvent>>(listeners[name]))
        {
            listener(e);
        }
    }
}

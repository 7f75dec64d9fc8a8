// Stand-in for UnityEngine (Unity engine): Animator (keeps the last state played and the parameters set)
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public float speed = 1f;

        // the stand-in's clip: an animation event sent to the object when the clip that starts on enable ends
        public string endEvent;
        public float length = 1f;

        // last state given to Play, and the parameters as set (tests read them)
        public string currentState;
        public readonly List<string> triggers = new List<string>();
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public readonly Dictionary<string, int> integers = new Dictionary<string, int>();
        public readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        void OnEnable()
        {
            if (!string.IsNullOrEmpty(endEvent))
                Engine.After(length, () => { if (isActiveAndEnabled) gameObject.SendMessage(endEvent); }, this);
        }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { currentState = stateName; }

        public void SetTrigger(string name) { if (!triggers.Contains(name)) triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }

        public void SetInteger(string name, int value) { integers[name] = value; }
        public int GetInteger(string name) { return integers.TryGetValue(name, out int v) ? v : 0; }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
    }
}

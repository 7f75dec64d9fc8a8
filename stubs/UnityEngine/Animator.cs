// Stand-in for UnityEngine (Unity engine): Animator (no clips are played; an optional end event stands in for an animation event)
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // the stand-in's clip: an animation event sent to the object when the clip that starts on enable ends
        public string endEvent;
        public float length = 1f;

        void OnEnable()
        {
            if (!string.IsNullOrEmpty(endEvent))
                Engine.After(length, () => { if (isActiveAndEnabled) gameObject.SendMessage(endEvent); }, this);
        }

        // no states or parameters are kept: nothing reads them
        public void Play(string stateName) { }
        public void SetTrigger(string name) { }
    }
}

// Stand-in for UnityEngine.EventSystems (Unity UI events): UIBehaviour, EventSystem, PointerEventData, pointer/drag handlers
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        // the scene's EventSystem; one is made when the scene has none
        public static EventSystem current {
            get {
                if (s_Current == null) s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
        }

        void OnEnable() { s_Current = this; }

        // The stand-in has no UI raycaster: the pointer is never taken to be over a blocking UI object.
        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

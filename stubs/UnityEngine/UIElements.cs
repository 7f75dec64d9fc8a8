// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): Label
namespace UnityEngine.UIElements
{
    public class Label { }
}

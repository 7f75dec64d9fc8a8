// Stand-in for UnityEngine.UIElements (Unity UI Toolkit): Label
namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        public string name;
    }

    public class TextElement : VisualElement
    {
        public string text = "";
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text; }
    }
}

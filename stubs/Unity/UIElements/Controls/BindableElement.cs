// Stand-in for the Unity engine: BindableElement, the base of the UI toolkit's elements that show a value.
namespace UnityEngine.UIElements
{
    public class BindableElement : VisualElement
    {
    }
}

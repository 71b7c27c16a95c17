// Stand-in for the Unity engine: the value-change interface of the UI toolkit's fields and its callback helpers.
namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }

    public static class INotifyValueChangedExtensions
    {
        public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
        {
            var handler = control as CallbackEventHandler;
            if (handler == null) {
                return false;
            }
            handler.RegisterCallback(callback);
            return true;
        }
    }
}

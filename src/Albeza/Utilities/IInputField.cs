/*
 * Text field exposing value-changed and end-edit events, each passing the text string.
 */
namespace Albeza.Utilities
{
    public interface IInputField : IText
    {
        event UnityEngine.Events.UnityAction<string> onValueChanged;
        event UnityEngine.Events.UnityAction<string> onEndEdit;
    }
}

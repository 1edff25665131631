using Albeza.Utilities;

namespace Beltato.Hub
{
    /// <summary>
    /// Each state matches one of the setters on IBeltatoInputField.
    /// </summary>
    public enum InputFieldState
    {
        ENABLED,
        LOCKED,
        INVALID,
        VALIDATED
    }

    public interface IBeltatoInputField : IInputField, IText
    {
        /// <summary>
        /// Each setter puts the field into the InputFieldState of the same name.
        /// </summary>
        void SetEnabled();
        void SetInvalid(string p_invalidText);
        void SetLocked();
        void SetValidated();
    }
}

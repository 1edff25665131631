/*
 * Option objects passed to the generic popups' Show methods: an empty abstract base, to which
 * Popup<T> constrains its type parameter, and one subclass per popup kind carrying what that popup
 * reads.
 */
namespace Beltato.Static.Popup
{ 
    public abstract class PopupOpenOptions
    {
        /// <summary>
        /// Protected, so only subclasses can be created.
        /// </summary>
        protected PopupOpenOptions()
        {
        }
    }
    
    /// <summary>
    /// Each constructor sets errorType and at most one of message, statusCode and onClickHyperlink,
    /// and leaves the rest null.
    /// </summary>
    public class ErrorPopupOpenOptions : PopupOpenOptions
    {
        public ErrorType errorType;
        /// <summary>
        /// Nullable so the constructors without a status code can leave it unset; only
        /// INTERNAL_SERVER_ERROR puts it into the text.
        /// </summary>
        public int? statusCode;
        /// <summary>
        /// Read only for INVALID_FIELD_VALUE, where it becomes the popup's message text.
        /// </summary>
        public string message;
        /// <summary>
        /// Only shown as a button for CURRENT_BELTATO_VERSION_INCORRECT, where it is the popup's
        /// only control.
        /// </summary>
        public System.Action onClickHyperlink;

        public ErrorPopupOpenOptions(ErrorType p_errorType)
        {
            errorType = p_errorType;
            message = null;
            statusCode = null;
            onClickHyperlink = null;
        }
        
        public ErrorPopupOpenOptions(ErrorType p_errorType, string p_message)
        {
            errorType = p_errorType;
            message = p_message;
            statusCode = null;
            onClickHyperlink = null;
            
        }

        /// <summary>
        /// Pair this overload with CURRENT_BELTATO_VERSION_INCORRECT. Other types hide the link
        /// button, so the callback is never reachable.
        /// </summary>
        public ErrorPopupOpenOptions(ErrorType p_errorType, System.Action p_callbackHyperlink)
        {
            errorType = p_errorType;
            message = null;
            statusCode = null;
            onClickHyperlink = p_callbackHyperlink;
        }

        /// <summary>
        /// Pair this overload with INTERNAL_SERVER_ERROR, the only type whose text includes
        /// statusCode.
        /// </summary>
        public ErrorPopupOpenOptions(ErrorType p_errorType, int p_statusCode)
        {
            errorType = p_errorType;
            message = null;
            statusCode = p_statusCode;
            onClickHyperlink = null;
        }
    }
    
    public class InstructionPopupOpenOptions : PopupOpenOptions
    {
        public StrategyType StrategyType { get; private set; }
        /// <summary>
        /// InstructionsPopup compares Level against 1, 2 and 3; other values leave its level texts
        /// unchanged. It defaults to 1.
        /// </summary>
        public int Level { get; private set; }

        public InstructionPopupOpenOptions(StrategyType p_strategyType, int p_level = 1)
        {
            StrategyType = p_strategyType;
            Level = p_level;
        }
    }
    
    public class AskPopupOpenOptions : PopupOpenOptions
    {
        /// <summary>
        /// The type and the optional callback are fixed at construction; the callback defaults to
        /// null.
        /// </summary>
        public AskType AskType { get; private set; }
        public System.Action CallbackClickNO { get; private set; }

        public AskPopupOpenOptions(AskType p_askType, System.Action p_callbackNO = null)
        {
            AskType = p_askType;
            CallbackClickNO = p_callbackNO;
        }
    }
}

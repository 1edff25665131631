/*
 * Declares the two popup enums: AskType names the questions the popup can put to the user, and
 * ErrorType the errors and notices it can show. Neither sets explicit numbers, so each member's
 * value is its position in the list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Beltato.Static.Popup
{
    /// <summary>
    /// CONTINUE_ON_TUTORIAL is 0 and the default; there is no NONE member, so an unset AskType
    /// still names a real question.
    /// </summary>
    public enum AskType
    {
        CONTINUE_ON_TUTORIAL,
        CONTINUE_ON_STRATEGY,
        CONTINUE_ON_COMPETE_STRATEGY,
        EDIT_HISTORICAL_DATA,
        EDIT_WHEN_MARKET_IS_OPEN,
        STRATEGY_HAS_GROUPS,
        PORTFOLIO_HAS_TRANSACTION_PAIRS,
        PORTFOLIO_HAS_TRANSACTION_GROUP,
        PORTFOLIO_CLOSE_WHEN_MARKET_IS_OPEN,
        DATE_MISMATCH_ERROR,
        EDIT_CLOSED_PORTFOLIO,
        EDIT_BLACKBOX_PORTFOLIO,
        GRIDVIEW_DROPDOWN_FILTER_LOCKED,
        CURRENT_BELTATO_VERSION_INCORRECT,
        ENVIRONMENT_CHANGED,
        CONFIRM_STRATEGY_CHANGE,
        CONTINUE_ON_LOST_PROGRESS,
        TRANSACTION_GREATER_THAN_TAXLOTS_VALUE,
        TRANSACTION_DIRECTION_MISMATCH,
        TAXLOT_ALREADY_ADDED,
        EXIT_COMPETE,
        LS_ALREADY_TRADED,
        PAIRS_TRADING_ALREADY_TRADED
    }

    /// <summary>
    /// Shares names with AskType and RequestErrorType but not numbers.
    /// CURRENT_BELTATO_VERSION_INCORRECT is 26 here and 13 in AskType, and CONNECTION_REFUSED is
    /// 25 here and 4 in RequestErrorType. Convert between them by name, never by casting.
    /// </summary>
    public enum ErrorType
    {
        NONE,
        COMPETITION,
        LECTURE,
        LOGIN,
        LOGIN_TRIPLE_FAIL,
        CONNECTION_TIMED_OUT,
        SERVER_NOT_FOUND,
        FACEBOOK_DESKTOP_CODE,
        ASK_CONFIRM_EMAIL,
        REQUEST_CONFIRM_EMAIL,
        FORGET_PASSWORD,
        EMAIL_ALREADY_REGISTERED,
        SUBSCRIPTION_EXPIRED,
        PURCHASE_NOT_VALIDATED,
        REGISTRATION_CODE_NOT_VALIDATED,
        IN_APP_PURCHASE_NOT_INITIALIZED,
        PURCHASES_NOT_ADDED_TO_SERVER,
        PURCHASES_NOT_RESTORED_TO_SERVER,
        FAILED_TO_DOWNLOAD_FEATURES_FROM_API,
        PURCHASE_SUCCESSFUL,
        REGISTRATION_SUCCESSFUL,
        FACEBOOK_LOGIN_ERROR,
        APPLE_LOGIN_ERROR,
        NO_CHANGES_ALLOWED,
        NO_PORTFOLIO_FOUND,
        CONNECTION_REFUSED,
        CURRENT_BELTATO_VERSION_INCORRECT,
        /// <summary>
        /// RequestErrorType's ABORTED, TIMED_OUT and FORBIDDEN_ERROR have no member of the same
        /// name here, so a name-based conversion such as Enum.TryParse fails for them; this member
        /// is TIME_OUT.
        /// </summary>
        TIME_OUT,
        ERROR,
        INTERNAL_SERVER_ERROR,
        INVALID_FIELD_VALUE,
        COMPETE_NO_CONNECTION,
        NO_CONNECTION,
        /// <summary>
        /// Add new members at the end, because inserting one earlier shifts every later value; a
        /// new member placed before CONNECTION_REFUSED would turn it from 25 into 26.
        /// </summary>
        SUBSCRIPTION_REGION_NOT_AVAILABLE
    }
}

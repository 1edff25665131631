/*
 * Result codes for the web API calls, plus RequestProcessType, which IRequestAbortController takes
 * when aborting. An alias shares its target's number, so the two compare equal, ToString may print
 * either name, and they cannot both be switch labels.
 */
namespace Beltato.Backend.Connector
{
    public enum AutoLogInResponseType
    {       
        SUCCESS,
        NO_MATCHING_USER_PROFILE,
        NO_LAST_LOGGED_IN_EMAIL,
        USER_EXPIRED
    }

    public enum ChangePasswordResponse
    {
        NONE,
        USER_UPDATED,
        EMPTY_VALUES,
        INVALID_PASSWORD,
        USER_NOT_FOUND
    }

    public enum CheckEmailResponse
    {
        NONE,
        INVALID_EMAIL,
        VALID_EMAIL,
        EMAIL_REGISTERED,
        CHANGE_PASSWORD,
        INACTIVE_USER,
        FACEBOOK_REGISTERED,
        APPLE_REGISTERED,
        SUBSCRIPTION_EXPIRED,
        DEFINE_PASSWORD,
        EMAIL_NOT_REGISTERED = VALID_EMAIL // "Valid E-mail": valid and not yet registered
    }

    public enum CheckUserIDResponse
    {
        NONE,
        USERID_REGISTRED,
        USERID_NOT_REGISTRED,
        /// <summary>
        /// USERID_UNKNOWN is 0, like NONE, so an unset CheckUserIDResponse already reads as
        /// unknown.
        /// </summary>
        USERID_UNKNOWN = NONE // the request failed
    }

    public enum ForgetPasswordResponse
    {
        EMAIL_SENT,
        EMAIL_NOT_SENT,
        /// <summary>
        /// UNKNOWN is 0, like EMAIL_SENT, so a default ForgetPasswordResponse compares equal to
        /// EMAIL_SENT.
        /// </summary>
        UNKNOWN = EMAIL_SENT // "E-mail sent": the instructions went out
    }

    /// <summary>
    /// NONE is not the first member, so the default is EMAIL_EMPTY, not a neutral state.
    /// </summary>
    public enum LoginResponse
    {
        EMAIL_EMPTY,
        LOGIN_FAIL,
        EXPIRED,
        SUCCESS,
        NO_CONNECTION,
        LOGIN_ERROR,
        NONE
    }

    /// <summary>
    /// NONE is 0, so a default RegisterResponse is NONE.
    /// </summary>
    public enum RegisterResponse
    {
        NONE,
        REGISTRY_CREATED,
        INVALID_PASSWORD,
        USERID_NOT_PROVIDED,
        USERID_ALREADY_REGISTERED,
        WRONG_REGISTRATION_CODE,
        TEAM_MISSING_TEMPLATE_ID,
        USER_MISSING_REGISTER_CODE
    }

    public enum FacebookRegisterResponse
    {
        NONE,
        MISSING_PARAMETERS,
        REGISTRY_CREATED
    }

    public enum RequestProcessType
    {
        USER_GET,
        USER_SAVE,
        REQUIRED,
        PARALLEL
    }
}

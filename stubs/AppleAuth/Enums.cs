// Stand-in for the Sign in with Apple plug-in (AppleAuth): its enums.
using System;

namespace AppleAuth.Enums
{
    public enum CredentialState
    {
        Revoked,
        Authorized,
        NotFound
    }

    [Flags]
    public enum LoginOptions
    {
        None = 0,
        IncludeFullName = 1,
        IncludeEmail = 2
    }

    public enum AuthorizationErrorCode
    {
        Unknown,
        Canceled
    }
}

// Stand-in for the Sign in with Apple plug-in (AppleAuth): what a sign-in gives back.
using AppleAuth.Enums;

namespace AppleAuth.Interfaces
{
    public interface ICredential
    {
        string User { get; }
    }

    public interface IPersonName
    {
        string ToLocalizedString();
    }

    public interface IAppleIDCredential : ICredential
    {
        /// <summary>The JWT, as UTF-8 bytes.</summary>
        byte[] IdentityToken { get; }
        byte[] AuthorizationCode { get; }
        CredentialState State { get; }
        string[] AuthorizedScopes { get; }
        /// <summary>Given only at the first authorization; null otherwise.</summary>
        IPersonName FullName { get; }
        /// <summary>Given only at the first authorization; null otherwise.</summary>
        string Email { get; }
    }

    public interface IAppleError
    {
        AuthorizationErrorCode GetAuthorizationErrorCode();
    }
}

using AppleAuth.Enums;

namespace Beltato.Backend
{
    /// <summary>
    /// The account data that Sign in with Apple gives; AppleSignInConnector fills it field by
    /// field, and an empty one stands for no account.
    /// </summary>
    public class AppleAccountObject
    {
        public string AppleId;
        public string Email;
        public string FirstName;
        public string LastName;
        public CredentialState CredentialState;
        public string IdentityToken;
        public string AuthorizationCode;
        public string[] AuthorizationScopes;
    }
}

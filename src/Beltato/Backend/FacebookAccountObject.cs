namespace Beltato.Backend
{
    /// <summary>
    /// The account data that a Facebook sign-in gives: the Facebook id, e-mail and split name.
    /// </summary>
    public class FacebookAccountObject
    {
        public FacebookAccountObject(string p_firstName, string p_lastName, string p_email, string p_facebookId)
        {
            FirstName = p_firstName;
            LastName = p_lastName;
            Email = p_email;
            FacebookId = p_facebookId;
        }

        public string FacebookId { get; private set; }

        public string Email { get; private set; }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }
    }
}

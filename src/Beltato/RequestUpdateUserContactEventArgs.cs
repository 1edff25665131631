namespace Beltato
{
    /// <summary>
    /// Event args class for requesting an update in the user contacts
    /// </summary>
    public class RequestUpdateUserContactEventArgs
    {
        /// <summary>
        /// Identifies the user whose contact is to be changed.
        /// </summary>
        public string email;
        public string contact;

        /// <summary>
        /// Initializes the class variables
        /// </summary>
        /// <param name="p_email">User email</param>
        /// <param name="p_contact">New user contact</param>
        public RequestUpdateUserContactEventArgs(string p_email, string p_contact)
        {
            this.email = p_email;
            this.contact = p_contact;
        }
    }
}

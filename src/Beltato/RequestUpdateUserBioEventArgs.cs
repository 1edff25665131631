namespace Beltato
{
    /// <summary>
    /// Event args class for requesting an update in the user bio
    /// </summary>
    public class RequestUpdateUserBioEventArgs
    {
        /// <summary>
        /// Identifies the user whose bio is to be changed.
        /// </summary>
        public string email;
        public string bio;

        /// <summary>
        /// Initializes the class variables
        /// </summary>
        /// <param name="p_email">User email</param>
        /// <param name="p_bio">New user bio</param>
        public RequestUpdateUserBioEventArgs(string p_email, string p_bio)
        {
            this.email = p_email;
            this.bio = p_bio;
        }
    }
}

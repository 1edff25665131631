namespace Beltato.Backend.Cache
{
    /// <summary>
    /// Holds the signed-in player's profile. IsLogged is true only after Set, and is false again
    /// after Clear.
    /// </summary>
    public class UserCache : ICache
    {
        /// <summary>
        /// User is logged
        /// </summary>
        public bool IsLogged { get; private set; }

        /// <summary>
        /// User information
        /// </summary>
        public UserProfileVO UserProfileVO { get; private set; }

        /// <summary>
        /// Sets the value of the user logged and stores the user information
        /// </summary>
        /// <param name="p_user">The logged user</param>
        public void Set(UserProfileVO p_user)
        {
            // Set(null) still marks the user as logged in.
            IsLogged = true;
            UserProfileVO = p_user;
        }

        public void Clear()
        {
            IsLogged = false;
            UserProfileVO = null;
        }
    }
}

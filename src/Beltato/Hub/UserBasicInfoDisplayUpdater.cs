/*
 * Copies the current user's full name and email from the info provider into two text fields each
 * time Update is called.
 */
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class UserBasicInfoDisplayUpdater : IUserInfoDisplayUpdater
    {
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IText _textUserName;
        private readonly IText _textUserEmail;

        public UserBasicInfoDisplayUpdater(IUserInfoProvider p_userInfoProvider, IText p_textUserName, IText p_textUserEmail)
        {
            this._userInfoProvider = p_userInfoProvider;
            this._textUserName = p_textUserName;
            this._textUserEmail = p_textUserEmail;
        }

        public void Update()
        {
            // The names are joined with one space. A null part renders as empty, so "Ana" with a
            // null last name gives "Ana ".
            this._textUserName.text = string.Format("{0} {1}", _userInfoProvider.User.firstName, _userInfoProvider.User.lastName);
            this._textUserEmail.text = _userInfoProvider.User.email;
        }
    }
}

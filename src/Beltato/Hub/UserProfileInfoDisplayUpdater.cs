/*
 * Fills the profile screen's phone, LinkedIn, city and bio fields from the current user. It wraps
 * another display updater and runs that one first, adding these fields on top, so several updaters
 * can be chained. The phone and LinkedIn input fields are also put back into the enabled state,
 * the same state the save controller sets once a field passes validation.
 */
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class UserProfileInfoDisplayUpdater : IUserInfoDisplayUpdater
    {
        private readonly IUserInfoDisplayUpdater _base;
        private readonly IUserInfoProvider _userInfoProvider;
        
        private readonly IBeltatoInputField _textMobileNumber;
        private readonly IBeltatoInputField _textLinkedInProfile;
        private readonly IText _textCity;
        private readonly IText _textBio;

        public UserProfileInfoDisplayUpdater(IUserInfoDisplayUpdater p_base,
                                             IUserInfoProvider p_userInfoProvider,
                                             IBeltatoInputField  p_textMobileNumber,
                                             IBeltatoInputField  p_textLinkedInProfile,
                                             IText p_textCity,
                                             IText p_textBio)
        {
            _base = p_base;
            _userInfoProvider = p_userInfoProvider;

            _textMobileNumber  = p_textMobileNumber;
            _textLinkedInProfile = p_textLinkedInProfile;
            _textCity = p_textCity;
            _textBio = p_textBio;
        }

        public void Update()
        {
            // The wrapped updater runs first; these assignments come after it, so they win if both
            // touch the same element.
            _base.Update();

            _textMobileNumber.text = _userInfoProvider.User.phone;
            // Resets the field after filling it, so a message set by an earlier failed validation
            // does not linger over fresh data.
            _textMobileNumber.SetEnabled();
            
            _textLinkedInProfile.text = _userInfoProvider.User.linkedInID;
            _textLinkedInProfile.SetEnabled();

            // City and bio are plain text targets here, so they only receive their values and no
            // state reset.
            _textCity.text = _userInfoProvider.User.city;
            _textBio.text = _userInfoProvider.User.bio;
        }
    }
}

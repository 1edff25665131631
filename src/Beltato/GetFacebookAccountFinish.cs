/*
 * Event arguments reporting whether fetching a Facebook account succeeded, carrying the resulting
 * account object; both values are fixed at construction.
 */
using System;
using Beltato.Backend;

namespace Beltato
{
    public class GetFacebookAccountFinish : EventArgs
    {
        public GetFacebookAccountFinish(bool p_isSuccess, FacebookAccountObject p_facebookAccount)
        {
            IsSuccess = p_isSuccess;
            FacebookAccount = p_facebookAccount;
        }

        public bool IsSuccess { get; private set; }
        public FacebookAccountObject FacebookAccount { get; private set; }
    }
}

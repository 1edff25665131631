/*
 * Event arguments reporting whether fetching an Apple account succeeded, carrying the resulting
 * account object; both values are fixed at construction.
 */
using System;
using Beltato.Backend;

namespace Beltato
{
    public class GetAppleAccountFinish : EventArgs
    {
        public GetAppleAccountFinish(bool p_isSuccess, AppleAccountObject p_AppleAccount)
        {
            IsSuccess = p_isSuccess;
            AppleAccount = p_AppleAccount;
        }

        public bool IsSuccess { get; private set; }
        public AppleAccountObject AppleAccount { get; private set; }
    }
}

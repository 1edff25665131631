/*
 * View for one product: it takes info, a mode and a best-value display flag, and
 * onPurchaseButtonClick passes a string to listeners.
 */
using Beltato.Backend.Internal;
using System;

namespace Beltato.Hub
{
    public interface ISubscriptionProductView
    {
        event Action<string> onPurchaseButtonClick; 

        void SetBestValueDisplay(bool p_enabled);

        void SetInfo(SubscriptionProductInfo p_info);

        void SetMode(ModeType p_mode);
    }
}

/*
 * Shows an error popup from options or from a plain message, with an optional callback that
 * defaults to null.
 */
using System;

namespace Beltato.Static.Popup
{
    public interface IErrorPopup
    {
        void Show(ErrorPopupOpenOptions p_openOptions, Action p_callbackFinish = null);
        void Show(string p_message, Action p_callbackFinish = null);
    }
}

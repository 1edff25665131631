/*
 * Show and Hide with optional null-default callbacks, plus isShowing and an onBack event.
 */
using System;
using UnityEngine.EventSystems;

namespace Beltato.Hub
{
    public interface IUserPanelController
    {
        event Action onBack;
        bool isShowing { get; }

        void Show(Action p_callback = null);
        void Hide(Action p_callback = null);
    }
}

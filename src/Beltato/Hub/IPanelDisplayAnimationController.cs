/*
 * Show and Hide each take an optional callback that defaults to null.
 */
using System;

namespace Beltato.Hub
{
    public interface IPanelDisplayAnimationController
    {
        void Show(Action p_callback = null);
        void Hide(Action p_callback = null);
    }
}

/*
 * Enable and disable contract for input-driven frame rate control.
 */
using UnityEngine;

namespace Beltato.Optimization.Render
{
    public interface IInputRenderFrameRateController
    {
        void Disable();
        void Enable();
    }
}

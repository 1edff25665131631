/*
 * Contract for a debug tool that can be switched on and off, reports IsActive and is driven by an
 * Update call.
 */
using UnityEngine;

namespace Beltato.ABDebug
{

    public interface IDebug
    {
        bool IsActive { get; }

        void Update();
        void Enable();
        void Disable();
    }
}

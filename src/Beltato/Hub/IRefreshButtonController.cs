/*
 * Refresh button contract with one Enable, while animation and input are disabled by separate
 * calls.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Beltato.Hub
{
    public interface IRefreshButtonController
    {
        void DisableAnimation();
        void DisableInput();
        void Enable();
    }
}

using System;
using UnityEngine;

namespace Albeza.Utilities
{
    /// <summary>
    /// Raises the left mouse button's down, hold (each frame it stays down) and up events.
    /// </summary>
    public class MouseClickEventListener : MonoBehaviour, IMouseClickEventListener
    {
        public event Action onButtonDown;
        public event Action onButtonHold;
        public event Action onButtonUp;

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                onButtonDown?.Invoke();
            }
            if (Input.GetMouseButton(0))
            {
                onButtonHold?.Invoke();
            }
            if (Input.GetMouseButtonUp(0))
            {
                onButtonUp?.Invoke();
            }
        }
    }
}

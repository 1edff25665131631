/*
 * Wraps Unity's static Canvas.ForceUpdateCanvases call behind an injectable service interface.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public class CanvasService : ICanvasService
    {
        public void ForceUpdateCanvases()
        {
            Canvas.ForceUpdateCanvases();
        }
    }
}

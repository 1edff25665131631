using UnityEngine;
using UnityEngine.UI;

namespace Albeza.Utilities
{
    /// <summary>
    /// Rebuilds the layout of its RectTransform at once, so sizes read right after a change are
    /// already up to date.
    /// </summary>
    public class UILayoutComponent : MonoBehaviour, IUILayout
    {
        public void ForceRebuildLayoutImmediate()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }
    }
}

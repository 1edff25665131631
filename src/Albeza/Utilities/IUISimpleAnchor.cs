/*
 * Text anchor that can be read but changed only through SetAnchor.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IUISimpleAnchor
    {
        TextAnchor anchor { get; }
        void SetAnchor(TextAnchor p_anchor);
    }
}

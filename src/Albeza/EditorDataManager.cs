using System;

namespace Albeza
{
    /// <summary>
    /// Values that a developer sets by name in the Unity editor (a field such as
    /// "simulateMarketOpen"). GetField calls back only for a field that is set. Outside the editor
    /// none is, so it never calls back and the callers keep their own values.
    /// </summary>
    public static class EditorDataManager
    {
        public static void GetField<T>(string p_fieldName, Action<T> p_callback)
        {
        }
    }
}

/*
 * Serializable enabled states DISABLED, ENABLED_EDITOR, ENABLED_BUILD or ALWAYS_ENABLED, with
 * DISABLED as the default.
 */
using System;

namespace CalraRia
{
    [Serializable]
    public enum FieldDataEnabledState
    {
        DISABLED,
        ENABLED_EDITOR,
        ENABLED_BUILD,
        ALWAYS_ENABLED,
    }
}

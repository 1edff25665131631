/*
 * Serializable editor tab categories, with DEFAULT as the zero value.
 */
using System;

namespace CalraRia
{
    [Serializable]
    public enum EditorTabType
    {
        DEFAULT,
        DEBUG,
        DATABASE,
        GAME,
        LOGIN
    }
}

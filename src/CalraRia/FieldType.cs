/*
 * Serializable field value kinds named after Unity and C# types, with BOOL as the zero value.
 */
using System;

namespace CalraRia
{
    [Serializable]
    public enum FieldType
    {
        BOOL,
        COLOR,
        ENUM,
        FLOAT,
        INT,
        RECT,
        STRING,
        VECTOR_2,
        VECTOR_3,
        KEYCODE,
        ANIMATION_CURVE
    }
}

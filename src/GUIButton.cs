/*
 * Extends Unity's UI Button but adds only a five-value state enum and no behaviour.
 */
using Beltato;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class GUIButton : Button
{
    public enum ButtonState
    {
        DEACTIVATED,
        ACTIVATED_DISABLED,
        ACTIVATED_ENABLED,
        OFF,
        TEMPORALY_DISABLED,
    }
}

/*
 * Names a card after a date and, when enabled, subscribes to finger hover on its gesture listener.
 * Each hover is written to the debug log.
 */
using System;
using UnityEngine;

public class GraphLineCard : MonoBehaviour
{
    public FingerGestureListener gestureListener;
    public void AInitialize(DateTime p_date)
    {
        gameObject.name = "GraphLineCard_" + p_date.ToShortDateString();
        AOnEnable();
    }

    public void AOnEnable()
    {
        ListenEvents();
    }

    private void ListenEvents()
    {
        // Each AOnEnable call adds another subscription, and none is ever removed here.
        gestureListener.onFingerHover += HandlerHover;
    }

    private void HandlerHover(FingerHoverEvent p_hoverEvent)
    {
        Debug.Log("Hover " + name);
    }
}

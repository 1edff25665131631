/*
 * Abstract base for the overlays an Equity spawns on its shape. It covers setup with a starting
 * alpha and loosely typed arguments, refresh, fading in and out, and alpha control. A subclass
 * that does not override the type getter reports NONE.
 */
using System;
using UnityEngine;

namespace Beltato
{
    public abstract class EquityGraphicComplement : MonoBehaviour
    {
        public abstract void AInitialize(float p_startingAlpha, params object[] p_graphicComponentArgs);

        public abstract void UpdateGraphicComponent(params object[] p_graphicComponentArgs);
        
        public abstract void Show();

        public abstract void Hide(Action p_callbackHideGraphicComplement);

        public abstract void SetAlpha(float p_alpha);

        public virtual Card.EquityGraphicComplementType GetEquityGraphicComplementType()
        {
            return Card.EquityGraphicComplementType.NONE;
        }
    }
}

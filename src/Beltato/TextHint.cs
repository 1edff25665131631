using System;
using UnityEngine;
using UnityEngine.UI;
using Albeza;


namespace Beltato
{
    /// <summary>
    /// Class Id: TextHint
    /// Every hint that uses text extends from this class
    /// </summary>
    public class TextHint : Hint
    {
        /// <summary>
        /// Only hintText is serialized; the other fields are runtime state and are reset on each
        /// load.
        /// </summary>
        [NonSerialized] public string currentState;
        public Text hintText;
        /// <summary>
        /// Runtime state for the text animation, set by the code that drives it.
        /// </summary>
        [NonSerialized] public int animationNoduleKey;
        [NonSerialized] public float animationTextTime = 0.0f;
        [NonSerialized] public bool animateText = false;
    }
}

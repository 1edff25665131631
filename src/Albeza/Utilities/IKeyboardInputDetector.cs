/*
 * Registers callbacks per key; stopping takes the same key and callback pair.
 */
using System;

using UnityEngine;

namespace Albeza.Utilities
{
    public interface IKeyboardInputDetector
    {
        void ListenToKey(KeyCode p_key, Action p_callback);
        void StopListeningToKey(KeyCode p_key, Action p_callback);
    }
}

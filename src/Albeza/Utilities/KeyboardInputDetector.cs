/*
 * Keeps one combined delegate per key and checks every listened key each frame, firing its
 * callbacks when the key goes down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Albeza.Utilities
{
    /// <summary>
    /// Calls back when a listened key goes down; KeyCode.None listens to any typed key.
    /// </summary>
    public class KeyboardInputDetector : MonoBehaviour, IKeyboardInputDetector
    {
        private readonly Dictionary<KeyCode, Action> _dictKeyCallbacks = new Dictionary<KeyCode, Action>();

        public void ListenToKey(KeyCode p_key, Action p_callback)
        {
            _dictKeyCallbacks.TryGetValue(p_key, out Action __callbacks);
            // A missing key yields null, and null plus the callback is just the callback; adding
            // the same callback twice makes it run twice.
            _dictKeyCallbacks[p_key] = __callbacks + p_callback;
        }

        public void StopListeningToKey(KeyCode p_key, Action p_callback)
        {
            if (_dictKeyCallbacks.TryGetValue(p_key, out Action __callbacks))
            {
                // Removing the last callback leaves a null entry in the dictionary, which the
                // null-conditional invoke in Update skips.
                _dictKeyCallbacks[p_key] = __callbacks - p_callback;
            }
        }

        private void Update()
        {
            // The copy lets callbacks start or stop listening while the loop runs.
            foreach (KeyValuePair<KeyCode, Action> __pair in new List<KeyValuePair<KeyCode, Action>>(_dictKeyCallbacks))
            {
                if (__pair.Key == KeyCode.None ? Input.inputString.Length > 0 : Input.GetKeyDown(__pair.Key))
                {
                    __pair.Value?.Invoke();
                }
            }
        }
    }
}

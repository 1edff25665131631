/*
 * Value type that pairs a named callback with the key codes that trigger it, as InputService
 * stores it.
 */
using System;
using UnityEngine;

namespace Beltato.InputHandling {
    public struct InputAction : IEquatable<InputAction> {
        public string name;
        public Action action;
        public KeyCode[] keys;

        public InputAction(string p_name, Action p_action, KeyCode[] p_keys) {
            this.name = p_name;
            this.action = p_action;
            this.keys = p_keys;
        }

        public InputAction(string p_name, Action p_action, KeyCode p_key) {
            this.name = p_name;
            this.action = p_action;
            this.keys = new KeyCode[] { p_key };
        }

        /// <summary>
        /// Equality looks only at name, so two actions with different keys or callbacks but the
        /// same name compare equal.
        /// </summary>
        public bool Equals(InputAction other) {
            return other.name == this.name;
        }
    }
}

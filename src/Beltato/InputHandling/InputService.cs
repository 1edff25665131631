/*
 * Maps Unity key codes to named callbacks and, each time AUpdate is called, runs the callback of
 * every bound key pressed down that frame. The table is created on the first bind. A key belongs
 * to at most one action, so binding it again hands it to the newer action. Removal by name drops
 * only the keys still held by that action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato.InputHandling {
    public class InputService : IUpdatable {

        /// <summary>
        /// Keyed by the KeyCode's integer value; each key of an action stores its own copy of the
        /// same record.
        /// </summary>
        private Dictionary<int, InputAction> _dictActions;

        public void BindAction(InputAction p_newAction) {
            BindAction(p_newAction.name, p_newAction.action, p_newAction.keys);
        }

        //Shorthand for using with one keycode
        public void BindAction(string p_actionName, Action p_action, KeyCode p_key) {
            BindAction(p_actionName, p_action, new KeyCode[] { p_key });
        }

        public void BindAction(string p_actionName, Action p_action, KeyCode[] p_keys) {
            if (_dictActions == null) {
                _dictActions = new Dictionary<int, InputAction>();
            }

            InputAction newAction = new InputAction() {
                name = p_actionName,
                action = p_action,
                keys = p_keys,
            };

            for (int i = 0; i < p_keys.Length; i++) {
                int key = (int)p_keys[i];
                if (_dictActions.ContainsKey(key)) {
                    _dictActions[key] = newAction;
                }
                else {
                    _dictActions.Add(key, newAction);
                }
            }
        }

        public void RemoveAction(string p_actionName) {
            if (_dictActions != null) {
                // Copies the values and takes the first record with that name. With no match, Find
                // returns a default struct whose keys is null, so nothing is removed.
                InputAction _action = (new List<InputAction>(_dictActions.Values)).Find(action => action.name == p_actionName);

                if (_action.keys != null) {

                    for (int i = 0; i < _action.keys.Length; i++) {
                        // Removes each key listed for the action that is still bound to it; a key
                        // since rebound to another action is kept.
                        InputAction bound;
                        if (_dictActions.TryGetValue((int)_action.keys[i], out bound) && bound.name == p_actionName) {
                            _dictActions.Remove((int)_action.keys[i]);
                        }
                    }
                }
            }
        }

        public void AUpdate() {
            if (_dictActions != null) {
                // Iterates a snapshot of the keys so a callback may bind or remove actions
                // mid-loop; TryGetValue then skips a key that an earlier callback in the same pass
                // removed.
                foreach (int key in new List<int>(_dictActions.Keys)) {
                    InputAction bound;
                    if (Input.GetKeyDown((KeyCode)key) && _dictActions.TryGetValue(key, out bound)) {
                        bound.action?.Invoke();
                    }
                }
            }
        }
    }

}

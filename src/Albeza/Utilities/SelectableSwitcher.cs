/*
 * Moves UI focus with the Tab key through a fixed array of selectables, skipping those that are
 * not interactable. Enable and Disable attach and detach the Tab handler. On each press, the
 * handler selects the first interactable entry if nothing is selected, and otherwise the next
 * interactable entry after the last one this class selected, wrapping to the start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Albeza.Utilities
{
    [RequireComponent(typeof(InputField))]
    public class SelectableSwitcher
    {
        private readonly IEventSystem _eventSystem;
        private readonly IKeyboardInputDetector _inputDetector;
        private readonly ISelectable[] _selectables;
        /// <summary>
        /// Records only the last index this class selected, not whatever the event system currently
        /// has selected.
        /// </summary>
        private int _selectedIndex;

        public SelectableSwitcher(IEventSystem p_eventSystem, IKeyboardInputDetector p_inputDetector, params ISelectable[] p_selectables)
        {
            _eventSystem = p_eventSystem;
            _inputDetector = p_inputDetector;
            _selectables = p_selectables;
        }

        public void Enable()
        {
            // Removing the handler first keeps a repeated Enable call from adding a second
            // listener, provided StopListeningToKey removes the earlier one.
            _inputDetector.StopListeningToKey(KeyCode.Tab, HandleOnTapPressed);

            _inputDetector.ListenToKey(KeyCode.Tab, HandleOnTapPressed);
        }

        public void Disable()
        {
            _inputDetector.StopListeningToKey(KeyCode.Tab, HandleOnTapPressed);
        }

        private void HandleOnTapPressed()
        {
            if (_eventSystem.hasSelection)
            {
                SelectNextInList();
            }
            else
            {
                SelectFirst();
            }
        }

        private void SelectFirst()
        {
            int firstIndex = TryFindSelectableIndex(0);
            if (firstIndex > -1)
            {
                SelectAtIndex(firstIndex);
            }
        }

        private void SelectNextInList()
        {
            int nextIndex = TryFindSelectableIndex(_selectedIndex + 1);
            // At the end of the list, for example _selectedIndex 3 in four entries, the search
            // starts at 4 and returns -1, so it retries from 0.
            if (nextIndex == -1)
            {
                nextIndex = TryFindSelectableIndex(0);
            }

            // If no entry is interactable, the current selection stays as it is.
            if (nextIndex > -1)
            {
                SelectAtIndex(nextIndex);
            }
        }

        /// <summary>
        /// Returns the first interactable index at or after p_startIndex, or -1 if there is none.
        /// After index 0, with entry 1 disabled, the next index found is 2.
        /// </summary>
        private int TryFindSelectableIndex(int p_startIndex)
        {
            for (int i = p_startIndex; i < _selectables.Length; i++)
            {
                bool isInteractable = _selectables[i].IsInteractable();
                if (isInteractable)
                {
                    return i;
                }
            }
            return -1;
        }

        private void SelectAtIndex(int p_index)
        {
            // Clearing the selection first means only the newly chosen entry remains selected.
            _eventSystem.DeselectAll();
            _selectables[p_index].Select();
            _selectedIndex = p_index;
        }
    }
}

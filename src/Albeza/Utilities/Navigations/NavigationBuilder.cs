/*
 * Collects navigable UI elements and wires them into a vertical loop of explicit up and down
 * links. Elements come from the constructor or AddElement. Build sorts them from highest y to
 * lowest and links each element to its neighbours, wrapping from bottom back to top. Clear empties
 * the list so a new set can be built.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace Albeza.Utilities.Navigations
{
    public class NavigationBuilder : INavigationBuilder
    {
        /// <summary>
        /// Starts empty, so AddElement and Build work even when the constructor received no array.
        /// </summary>
        private List<IUIElementNavigation> _navigationElements = new List<IUIElementNavigation>();

        public NavigationBuilder(IUIElementNavigation[] p_navigationElements = null)
        {
            if (p_navigationElements != null)
            {
                _navigationElements = p_navigationElements.ToList();
            }
        }

        public void AddElement(IUIElementNavigation p_element)
        {
            _navigationElements.Add(p_element);
        }

        public void Build()
        {
            BuildVerticalLoop();
        }

        public void Clear()
        {
            _navigationElements.Clear();
        }

        private void BuildVerticalLoop()
        {
            // With zero or one element, Build leaves every element untouched.
            if (_navigationElements.Count > 1)
            {
                // Negating the comparison sorts by descending y, so the element with the greatest
                // y comes first.
                _navigationElements.Sort((a, b) => a.y.CompareTo(b.y) * -1);
                for (int i = 0; i < _navigationElements.Count; i++)
                {
                    _navigationElements[i].mode = Navigation.Mode.Explicit;
                    if (i == 0)
                    {
                        // The first element wraps upward to the last. For sorted y values 300,
                        // 200, 100, element A's up link is C and its down link is B, while C's
                        // down link wraps to A.
                        _navigationElements[i].selectOnUp = _navigationElements[_navigationElements.Count - 1];
                        // With exactly two elements, up and down both point at the other element.
                        _navigationElements[i].selectOnDown = _navigationElements[i + 1];
                    }
                    else if (i == _navigationElements.Count - 1)
                    {
                        _navigationElements[i].selectOnUp = _navigationElements[i - 1];
                        _navigationElements[i].selectOnDown = _navigationElements[0];
                    }
                    else
                    {
                        _navigationElements[i].selectOnUp = _navigationElements[i - 1];
                        _navigationElements[i].selectOnDown = _navigationElements[i + 1];
                    }
                }
            }
        }
    }
}

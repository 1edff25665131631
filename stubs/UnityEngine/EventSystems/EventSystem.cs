// Stand-in for the Unity engine: EventSystem and UIBehaviour of UnityEngine.EventSystems.
// The event system keeps the selected object and tells the old and the new one of a change of selection.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();

        private GameObject _currentSelected;

        /// <summary>The first enabled event system; a scene that has none gets one, as every UI scene has.</summary>
        public static EventSystem current
        {
            get
            {
                s_systems.RemoveAll(s => s == null);
                if (s_systems.Count == 0)
                {
                    var __system = new GameObject("EventSystem").AddComponent<EventSystem>();
                    if (!s_systems.Contains(__system))
                        s_systems.Add(__system);
                }
                return s_systems[0];
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return _currentSelected; }
        }

        public bool alreadySelecting { get; private set; }

        private void OnEnable()
        {
            if (!s_systems.Contains(this))
                s_systems.Add(this);
        }

        private void OnDisable()
        {
            s_systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>Deselects the old object and selects the new one, calling their handlers; a call made while one runs is ignored.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting || selected == _currentSelected)
                return;

            alreadySelecting = true;
            try
            {
                if (_currentSelected != null)
                    foreach (var __handler in _currentSelected.GetComponents<IDeselectHandler>())
                        __handler.OnDeselect(pointer);

                _currentSelected = selected;

                if (_currentSelected != null)
                    foreach (var __handler in _currentSelected.GetComponents<ISelectHandler>())
                        __handler.OnSelect(pointer);
            }
            finally
            {
                alreadySelecting = false;
            }
        }
    }
}

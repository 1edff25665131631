/*
 * Wraps one mode tab's toggle, coloring its image and text by its on state and reporting user
 * clicks as this tab's mode. _isOn records whether the tab was already active, so clicks on the
 * active tab are not reported again.
 */
#region Includes

using System;
using UnityEngine;
using UnityEngine.UI;
using Albeza.Utilities;

#endregion

namespace Beltato {
    public class MenuTabToggle : MonoBehaviour
    {
        #region Private Vars

        [SerializeField]
        private Image _image;
        [SerializeField]
        private Text _text;
        [SerializeField]
        private DefaultUIToggle _toggle;
        
        [SerializeField]
        private ModeType _menuTabType;
        
        private bool _isOn;
        #endregion
        
        #region Events

        public Action<ModeType> onClick;

        #endregion
        
        #region Public Properties
        public bool interactable
        {
            get { return _toggle.interactable; }
            set { _toggle.interactable = value; }
        }

        public ModeType ModeType
        {
            get { return _menuTabType; }
        }
        
        #endregion

        #region Public Methods

        public void Init(ModeType p_currentMenuTab)
        {
            UpdateRender(p_currentMenuTab);
            
            // Clearing before adding means repeated Init calls leave exactly one handler of each
            // kind on the toggle.
            _toggle.onValueChanged.RemoveAllListeners();
            _toggle.onValueChanged.AddListener(Toggle_OnValueChanged);
            _toggle.onToggleClick -= Toggle_OnClick;
            _toggle.onToggleClick += Toggle_OnClick;
        }

        private void Toggle_OnValueChanged(bool p_isOn)
        {
            // Only turning off is recorded here. When another tab takes the selection, this tab's
            // next click is reported again.
            if (!p_isOn)
                _isOn = p_isOn;
        }

        public void Select()
        {
            _toggle.isOn = true;
        }

        public void UpdateRender(ModeType p_menuTabType)
        {
            _image.color = _toggle.isOn ? Colors.ui_header_toggle_highlight(p_menuTabType) : Colors.ui_header_toggle(p_menuTabType);
            _text.color = _toggle.isOn ? Colors.ui_header_toggle_highlight(p_menuTabType) : Colors.ui_header_toggle(p_menuTabType);
        }
        #endregion
        
        #region Event Handler
        
        private void Toggle_OnClick(bool p_isOn)
        {
            // Reports the click only if the tab was not already on, then stores the new state. A
            // click on an off tab raises onClick; another click while the tab stays on raises
            // nothing.
            if(!_isOn)
                onClick?.Invoke(this.ModeType);

            _isOn = p_isOn;
        }

        #endregion
    }
}

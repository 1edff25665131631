/*
 * Draws the menu's header bar: the signed-in user's email, a user icon button and one toggle per
 * mode tab, all colored for the current mode. onClickUserIcon must be assigned before Init. Tab
 * clicks are forwarded through onSelectMenuTab, which is read at click time. SetMenuTab and
 * ChangeTab select a tab from code and recolor the whole header.
 */
#region Includes

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Beltato
{
    public class MenuHeader : MonoBehaviour
    {
        #region Public Vars

        public Action onClickUserIcon;

        #endregion

        #region Private Vars

        [Header("Buttons")] [SerializeField] private Button _buttonUserIcon;

        [Header("Text")] [SerializeField] private Text _textUserEmail;

        [Header("Images")] [SerializeField] private Image _background;

        [SerializeField] private Image _lineSeparator;

        [Header("Sprites")] [SerializeField] private Sprite _muteSprite;

        [SerializeField] private Sprite _unmuteSprite;

        /// <summary>
        /// Tabs are matched to modes by each toggle's ModeType; SetMenuTab selects the first match.
        /// </summary>
        [SerializeField] private List<MenuTabToggle> _listMenuToggleHeader;
        #endregion

        #region Events

        /// <summary>
        /// Raised with the mode of a clicked tab, as reported by that tab's MenuTabToggle.onClick.
        /// </summary>
        public Action<ModeType> onSelectMenuTab;

        #endregion

        #region Public Methods

        public void Init(ModeType p_menuTabType)
        {
            _textUserEmail.gameObject.SetActive(true);
            _textUserEmail.text = BeltatoBackend.instance.UserManager.User.email;

            InitButtons();
            InitToggles(p_menuTabType);
        }

        public void ChangeTab(ModeType p_modeType)
        {
            SetMenuTab(p_modeType);
            UpdateRender(p_modeType);
        }
        
        public void SetMenuTab(ModeType p_modeType)
        {
            for (int i = 0; i < _listMenuToggleHeader.Count; i++)
            {
                if (_listMenuToggleHeader[i].ModeType == p_modeType)
                {
                    _listMenuToggleHeader[i].Select();

                    break;
                }
            }
            
            // Recoloring after Select lets each toggle read its new on state. A mode with no
            // matching tab still recolors the header.
            UpdateRender(p_modeType);
        }

        public void EnableInputs(bool p_value)
        {
            _listMenuToggleHeader.ForEach((x)=> x.interactable = p_value);
        }

        #endregion
        
        #region Private Methods

        private void InitButtons()
        {
            _buttonUserIcon.gameObject.SetActive(true);
            // Binds the delegate held in onClickUserIcon at this moment. It must therefore be
            // assigned before Init, and later reassignments are not seen by the button.
            _buttonUserIcon.onClick.AddListener(onClickUserIcon.Invoke);
        }

        private void InitToggles(ModeType p_modeType)
        {
            foreach (MenuTabToggle toggle in _listMenuToggleHeader)
            {
                toggle.Init(p_modeType);
                toggle.onClick = Toggle_OnClick;

                // Only the toggle whose mode matches the initial mode is selected, and every
                // toggle is colored for that mode first.
                if (toggle.ModeType == p_modeType)
                    toggle.Select();
            }
        }

        private void UpdateRender( ModeType p_modeType)
        {
            _background.color = Colors.ui_background(p_modeType);
            _buttonUserIcon.image.color = Colors.ui_header_button(p_modeType);
            _textUserEmail.color = Colors.ui_header_text(p_modeType);
            _listMenuToggleHeader.ForEach((x) => x.UpdateRender(p_modeType));
            _lineSeparator.color = Colors.ui_header_toggle_highlight(p_modeType);
        }
        #endregion
        
        #region Event Handler

        private void Toggle_OnClick(ModeType p_menuTabType)
        {
            onSelectMenuTab?.Invoke(p_menuTabType);
        }

        #endregion
    }
}

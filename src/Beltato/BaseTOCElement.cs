/*
 * Drives one row of a table of contents. It binds a BaseTOCElementData record to a toggle, two
 * text fields, a background and an optional icon, and forwards clicks upward through onClick.
 * Initialize must run first: it wires the toggle, builds lookup dictionaries from the serialized
 * sprite and icon-layout lists, renders the row, and hooks the data's onUpdate so later data edits
 * call OnDataChanged. The row's state (LOCKED, STATS or a subclass-chosen type) picks the icon and
 * its layout, while the selection and lock flags pick the text and background colors. Subclasses
 * supply the click payload and the specific state by overriding two virtual methods.
 */
namespace Beltato {
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Albeza;
    using Albeza.Utilities;

    public class BaseTOCElement : MonoBehaviour {
        #region Constants
        /// <summary>
        /// Full row width at zero hierarchy offset; a deeper row gets this minus its left offset.
        /// </summary>
        private const float DEFAULT_TOC_WIDTH = 625;
        #endregion
        #region Events
        /// <summary>
        /// Raised on a toggle click, carrying the payload built by GenerateOnClickTOCElementArgs.
        /// </summary>
        public EventHandler<OnClickTOCElementArgs> onClick;
        #endregion

        public enum IconSettingsType {
            SMALL,
            LARGE_INDENT
        }
        /// <summary>
        /// Template rectangles for one icon layout. The icon copies iconTransform's anchored
        /// position and size; the message text copies textTransform's size, and textTransform's x
        /// position becomes the layout group's left padding.
        /// </summary>
        [Serializable]
        public class IconSettingsData {
            [SerializeField] public IconSettingsType iconSettings;
            [SerializeField] public RectTransform iconTransform;
            [SerializeField] public RectTransform textTransform;
        }


        public enum TOCElementType {
            NONE,
            EMPTY,
            LOCKED,
            COMPLETED,
            DIAMOND,
            SQUARE,
            ADD_PORTFOLIO,
            STATS
        }
        /// <summary>
        /// Maps a row state to its sprite and to the icon layout that places it; a state with no
        /// entry gets no icon.
        /// </summary>
        [Serializable]
        public class SpriteData {
            [SerializeField] public TOCElementType tocType;
            [SerializeField] public IconSettingsType iconSettings;
            [SerializeField] public Sprite sprite;
        }

        #region Editor Fields
        [SerializeField] protected List<SpriteData> _listSpriteData;
        [SerializeField] protected List<IconSettingsData> _listIconSettingsData;
        [SerializeField] protected DefaultUIToggle _toggle;
        [SerializeField] protected Text _textMessage;
        [SerializeField] protected Text _textSideNote;
        [SerializeField] protected Image _imageBackground;
        [SerializeField] protected Image _imageIcon;
        [SerializeField] protected RectTransform _rectTransform;
        #endregion
        #region Fields
        protected VerticalLayoutGroup _layoutGroup;
        /// <summary>
        /// Rebuilt from the serialized lists on each Initialize; keys must be unique or
        /// Dictionary.Add throws.
        /// </summary>
        protected Dictionary<TOCElementType, SpriteData> _dictSpriteData = new Dictionary<TOCElementType, SpriteData>();
        protected Dictionary<IconSettingsType, IconSettingsData> _dictIconSettingsData = new Dictionary<IconSettingsType, IconSettingsData>();
		private bool _showLockedText = false;
		#endregion
		#region Properties
		public ModeType CurrentMenuTab { get; protected set;}
        public BaseTOCElementData Data { get; protected set; }
        #endregion

        public virtual void Initialize (ModeType p_currentTab, BaseTOCElementData p_data, ToggleGroup p_toggleGroup) {
            CurrentMenuTab = p_currentTab;
            Data = p_data;
            _layoutGroup = GetComponent<VerticalLayoutGroup>();
            // Parents stay clickable even when locked; any other row is clickable only while
            // unlocked.
            _toggle.interactable = p_data.isParent ? true : !p_data.isLocked;
            _toggle.group = p_toggleGroup;
            // After this, clicks reach the row through onToggleClick rather than value-changed
            // listeners.
            _toggle.onValueChanged.RemoveAllListeners();
            // Removing before adding keeps a single subscription when a reused row is initialized
            // again.
            _toggle.onToggleClick -= Toggle_OnClick;
            _toggle.onToggleClick += Toggle_OnClick;
            // Selection only recolors text and background, so it can run before the dictionaries
            // below are built.
            if (Data.isSelected) { Select(); } else { Deselect(); }
            // Both dictionaries must be filled before UpdateImageIcon, because HideIcon and
            // ShowIconForTOCElementType index them; HideIcon also needs a SMALL entry in
            // _listIconSettingsData.
            _dictSpriteData = new Dictionary<TOCElementType, SpriteData>();
            _listSpriteData.ForEach((x) => {
                _dictSpriteData.Add(x.tocType, x);
            });
            _dictIconSettingsData = new Dictionary<IconSettingsType, IconSettingsData>();
            _listIconSettingsData.ForEach((x) => {
                _dictIconSettingsData.Add(x.iconSettings, x);
            });
            UpdateData(Data);
            UpdateHierarchyOffset();
            UpdateImageIcon(GetTOCElementState());
            // Replaces any earlier onUpdate handler on this data object, so a later data change
            // re-renders this row.
            p_data.onUpdate = OnDataChanged;
        }

        public virtual void OnUpdate () { }

        #region Renderer & Selection
        public void Select() {
            _toggle.isOn = Data.isSelected = true;
            UpdateRenderer(CurrentMenuTab, true);
        }

        public void Deselect() {
            _toggle.isOn = Data.isSelected = false;
            UpdateRenderer(CurrentMenuTab, false);
        }

        /// <summary>
        /// Locked rows use the highlight or locked color, other valid rows the highlight or normal
        /// color, and anything else stays grey; both texts share the result.
        /// </summary>
        public void UpdateRenderer (ModeType p_menuTab, bool p_isOn) {
			UnityEngine.Color _tocColor = UnityEngine.Color.grey;
			bool isLockedTOC = Data.isChild && Data.isLocked;
			if (Data.isLocked) {
				_tocColor = p_isOn ? Colors.ui_body_element_text_highlight(p_menuTab, isLockedTOC) : Colors.ui_body_element_text_locked(isLockedTOC);
			} else if (Data.isValid) {
				_tocColor = p_isOn ? Colors.ui_body_element_text_highlight(p_menuTab, isLockedTOC) : Colors.ui_body_element_text(p_menuTab, isLockedTOC);
			}
			_textMessage.color = _tocColor;
			_textSideNote.color = _tocColor;
			// A locked child row keeps its text color but gets a fully transparent icon: an alpha
			// of 1 becomes 0.
			_tocColor.a = isLockedTOC ? 0 : _tocColor.a;
			_imageIcon.color = _tocColor;

			// Element background colors apply only when CanShowHighlightBackground allows them;
			// otherwise the row takes the tab's plain background.
			if (CanShowHighlightBackground(p_isOn)) {
				_imageBackground.color = p_isOn ? Colors.ui_body_element_background_highlight(p_menuTab) : Colors.ui_body_element_background(p_menuTab);
            } else {
                _imageBackground.color = Colors.ui_background(p_menuTab);
            }
        }

        /// <summary>
        /// A row with a children list keeps the element background even when unselected; a row
        /// without one shows it only while selected.
        /// </summary>
        protected virtual bool CanShowHighlightBackground (bool p_isOn) {
            return p_isOn || Data.listChildren != null;
        }
        #endregion

        public virtual void EnableInputs(bool p_isInteractable) {
            if (_toggle.interactable != p_isInteractable) {
                _toggle.interactable = p_isInteractable;
            }
        }

		#region Image Icon
		/// <summary>
		/// LOCKED hides the icon and sets the locked-text flag. Any other state shows its
		/// configured sprite or, with no SpriteData entry, falls back to the icon-less layout.
		/// </summary>
		protected virtual void UpdateImageIcon (TOCElementType p_TOCElementType) {
			
			if(p_TOCElementType != TOCElementType.LOCKED){
				_showLockedText = false;
				if (_dictSpriteData.ContainsKey(p_TOCElementType)) {
					ShowIconForTOCElementType(p_TOCElementType);
				} else {
					HideIcon();
				}
			}
			else{
				_showLockedText = true;
				HideIcon();
			}
        }

		/// <summary>
		/// The icon-less layout borrows the SMALL template's text position and size; padding.left
		/// is an int, so the x position goes through xRoundToInt.
		/// </summary>
		private void HideIcon () {
			_imageIcon.enabled = false;
			_layoutGroup.padding.left = _dictIconSettingsData[IconSettingsType.SMALL].textTransform.anchoredPosition.x.xRoundToInt();
			_textMessage.rectTransform.sizeDelta = _dictIconSettingsData[IconSettingsType.SMALL].textTransform.sizeDelta;
		}

		/// <summary>
		/// For example, a COMPLETED entry set to LARGE_INDENT copies that template's icon position
		/// and size, then indents and sizes the text from the same template.
		/// </summary>
		private void ShowIconForTOCElementType (TOCElementType p_TOCElementType) {
			IconSettingsType settingType = _dictSpriteData[p_TOCElementType].iconSettings;
			_imageIcon.enabled = true;
			_imageIcon.sprite = _dictSpriteData[p_TOCElementType].sprite;
			_imageIcon.rectTransform.anchoredPosition = _dictIconSettingsData[settingType].iconTransform.anchoredPosition;
			_imageIcon.rectTransform.sizeDelta = _dictIconSettingsData[settingType].iconTransform.sizeDelta;
			_layoutGroup.padding.left = _dictIconSettingsData[settingType].textTransform.anchoredPosition.x.xRoundToInt();
			_textMessage.rectTransform.sizeDelta = _dictIconSettingsData[settingType].textTransform.sizeDelta;
		}
		#endregion

		protected virtual void Toggle_OnValueChanged(bool p_isOn) {
			Data.isSelected = p_isOn;
			UpdateRenderer(CurrentMenuTab, p_isOn);
		}

        /// <summary>
        /// Records the selection on the data and raises onClick with the subclass-built payload;
        /// this method itself does not recolor the row.
        /// </summary>
        private void Toggle_OnClick(bool p_isOn) {
            Data.isSelected = p_isOn;
            onClick?.Invoke(this, GenerateOnClickTOCElementArgs());
        }

        #region Helper methods
        /// <summary>
        /// The lock check comes first, so a locked STATS row reports LOCKED. Only unlocked,
        /// non-STATS rows defer to GetSpecificTOCElementState.
        /// </summary>
        protected TOCElementType GetTOCElementState () {
			if (Data.isLocked) {
				return TOCElementType.LOCKED;
			} else if (Data.contentType == ContentType.STATS) {
				return TOCElementType.STATS;
			}
			return GetSpecificTOCElementState();
		}
        /// <summary>
        /// Default for rows with no more specific state; EMPTY shows a sprite only if
        /// _listSpriteData configures one.
        /// </summary>
        protected virtual TOCElementType GetSpecificTOCElementState() {
            return TOCElementType.EMPTY;
        }
        /// <summary>
        /// The base payload carries no response, so listeners see a null response.
        /// </summary>
        protected virtual OnClickTOCElementArgs GenerateOnClickTOCElementArgs () {
			return new OnClickTOCElementArgs(CurrentMenuTab, null);
		}
		#endregion

		#region Data
		private void UpdateData (BaseTOCElementData p_data) {
			_textMessage.text = p_data.textMessage;
            // COMPETE rows show the side note abbreviated as a portfolio value; other modes show
            // it verbatim.
            _textSideNote.text = p_data.modeType == ModeType.COMPETE ? AdaptPortfolioValueForTOCElement(p_data.textSideNote) : p_data.textSideNote;
		}

		/// <summary>
		/// Re-applies the lock, icon and color rules after the data changes, keeping the toggle's
		/// current on state.
		/// </summary>
		private void OnDataChanged () {
			_toggle.interactable = Data.isParent ? true : !Data.isLocked;
			if (_dictSpriteData != null) {
				UpdateImageIcon(GetTOCElementState());
			}
			UpdateRenderer(CurrentMenuTab, _toggle.isOn);
		}
		#endregion

		#region UI Utility
		private void UpdateHierarchyOffset () {
			// Example: with a left offset of 50, the row becomes 575 wide; its height is left
			// unchanged.
			SetWidth(DEFAULT_TOC_WIDTH - Data.GetLeftOffset());
		}

		private void SetWidth(float p_width) {
			_rectTransform.sizeDelta = new Vector2(p_width, _rectTransform.sizeDelta.y);
        }
        /// <summary>
        /// Drops everything from the last dot onward, then abbreviates. "999.9" becomes 999 and
        /// prints "999", "12345" prints "12K", and "1234567.89" becomes 1234567 and prints "1.23M".
        /// Null or empty input yields an empty string.
        /// </summary>
        private string AdaptPortfolioValueForTOCElement (string p_portfolioValue) {
            if (string.IsNullOrEmpty(p_portfolioValue)) {
                return string.Empty;
            }

            var index = p_portfolioValue.LastIndexOf(".");
            float value = float.Parse(index == -1 ? p_portfolioValue : p_portfolioValue.Substring(0, index));
            var adaptedValue = string.Empty;

            if (value < 1000) {
                adaptedValue = value.ToString("0.");
            } else if (value < 1000000) {
                adaptedValue = (value / 1000).ToString("0.") + "K";
            } else {
                adaptedValue = (value / 1000000).ToString("0.00") + "M";
            }
            return adaptedValue;
        }
        #endregion
    }
}

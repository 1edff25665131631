/*
 * A Unity UI toggle for a leaderboards screen that restyles itself on every value change and
 * re-raises the change as its own event. Initialize must be called first: it hooks
 * HandleToggleValueChanged to the wrapped Toggle and paints the initial look. Header toggles also
 * track a sort direction, which picks the arrow sprite and travels in the event args. Changes made
 * through SetIsOn restyle the toggle but skip the outward event, using the shared _isUserInput
 * flag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Beltato
{
    public class LeaderboardsToggle : MonoBehaviour
    {
        #region VARIABLES

        /// <summary>
        /// Raised only while _isUserInput is true, so changes made through SetIsOn are not reported
        /// here.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> onValueChanged;

        public enum ToggleType
        {
            NORMAL,
            HEADER
        }

        public enum ToggleStateType
        {
            NONE,
            DESCENDING,
            ASCENDING
        }

        [Header("Elements")]
        [SerializeField]
        protected ToggleSprites _toggleSprites;
        [SerializeField]
        protected ToggleFonts _toggleFonts;
        [SerializeField]
        protected Image _imageBackground;
        [SerializeField]
        protected Image _imageArrow;
        [SerializeField]
        protected Image _imageSprite;
        [SerializeField]
        protected Text _label;
        [Header("Configs")]
        [SerializeField]
        protected ToggleType _toggleType;
        [SerializeField]
        protected LeaderboardsToggleValueType _toggleValueType;
        [SerializeField]
        protected Toggle _toggle;
        /// <summary>
        /// Sort direction; only the HEADER branch of the value handler changes it, so normal
        /// toggles keep NONE.
        /// </summary>
        protected ToggleStateType _toggleStateType = ToggleStateType.NONE;

        /// <summary>
        /// SetIsOn clears this around its isOn assignment, because the Toggle's callback runs
        /// during that assignment and reads the flag.
        /// </summary>
        protected bool _isUserInput = true;

        #endregion

        #region METHODS

        public ToggleType LeaderboardsToggleType
        {
            get
            {
                return _toggleType;
            }
        }

        public LeaderboardsToggleValueType LeaderboardsToggleValueType
        {
            get
            {
                return _toggleValueType;
            }
        }

        public ToggleStateType LeaderboardsToggleStateType
        {
            get
            {
                return _toggleStateType;
            }
        }

        public void Initialize()
        {
            ListenEvents();
            SetFieldToggleSpriteAndColorByValue(_toggle.isOn, _toggleStateType);
        }

        public void SetLabelText(string p_textLabel)
        {
            _label.text = p_textLabel;
            // The text is assigned first so TruncateText works on the new string, then its
            // shortened result replaces it.
            _label.text = _label.TruncateText();
        }

        public void SetIsOn(bool p_isOn)
        {
            _isUserInput = false;
            _toggle.isOn = p_isOn;
            _isUserInput = true;
        }

        public void SetActive(bool p_isActive)
        {
            gameObject.SetActive(p_isActive);
        }

        public void SetInteractable(bool p_isInteractable)
        {
            _toggle.interactable = p_isInteractable;
        }

        protected void ListenEvents()
        {
            // Removing runtime listeners first keeps repeated Initialize calls from stacking
            // duplicate handlers.
            _toggle.onValueChanged.RemoveAllListeners();
            _toggle.onValueChanged.AddListener(HandleToggleValueChanged);
        }

        protected virtual void HandleToggleValueChanged(bool p_value)
        {
            // For headers, a false value resets the direction to NONE. A true value moves NONE or
            // DESCENDING to ASCENDING and ASCENDING to DESCENDING. For example, switching a header
            // on from NONE gives ASCENDING.
            if (LeaderboardsToggleType == ToggleType.HEADER)
            {
                if (!p_value)
                {
                    _toggleStateType = ToggleStateType.NONE;
                }
                else
                {
                    switch (LeaderboardsToggleStateType)
                    {
                        case ToggleStateType.NONE:
                        case ToggleStateType.DESCENDING:
                            _toggleStateType = ToggleStateType.ASCENDING;
                            break;
                        case ToggleStateType.ASCENDING:
                            _toggleStateType = ToggleStateType.DESCENDING;
                            break;
                    }
                }
            }

            // Restyling runs for every change, programmatic or not, so SetIsOn still updates the
            // visuals.
            SetFieldToggleSpriteAndColorByValue(p_value, _toggleStateType);
            if (_isUserInput)
            {
                onValueChanged?.Invoke(this, new ValueChangedEventArgs(LeaderboardsToggleValueType, p_value, _toggleStateType));
            }
        }

        /// <summary>
        /// The label and the sprite image are optional and skipped when unassigned. The background
        /// image is always written.
        /// </summary>
        protected void SetFieldToggleSpriteAndColorByValue(bool p_value, ToggleStateType p_toggleStateType)
        {
            if (_label != null)
            {
                _label.font = (p_value) ? _toggleFonts.bold : _toggleFonts.regular;
                _label.color = LeaderboardsColors.GetToggleLabelColor(p_value);
            }
            if (_imageSprite != null)
            {
                _imageSprite.sprite = (p_value) ? _toggleSprites.spriteOn : _toggleSprites.spriteOff;
                _imageSprite.color = LeaderboardsColors.GetToggleLabelColor(p_value);
            }
            _imageBackground.sprite = (p_value) ? _toggleSprites.spriteBackgroundOn : _toggleSprites.spriteBackgroundOff;
            if (_toggleType == ToggleType.HEADER)
            {
                if (_imageArrow != null)
                {
                    // The arrow is visible only while the header is on.
                    _imageArrow.gameObject.SetActive(p_value);
                    if (p_value)
                    {
                        switch (p_toggleStateType)
                        {
                            // NONE falls through to DESCENDING and shows the down arrow.
                            case ToggleStateType.NONE:
                            case ToggleStateType.DESCENDING:
                                _imageArrow.sprite = _toggleSprites.arrowDown;
                                break;
                            case ToggleStateType.ASCENDING:
                                _imageArrow.sprite = _toggleSprites.arrowUp;
                                break;
                        }
                    }
                }
            }
            // Normal toggles always get the "on" background color whatever their value. Only
            // header backgrounds follow the current value.
            _imageBackground.color = (_toggleType == ToggleType.NORMAL) ? LeaderboardsColors.GetToggleColor(true) : LeaderboardsColors.GetToggleHeaderColor(p_value);
        }

        #endregion

        #region EVENTS

        public class ValueChangedEventArgs : EventArgs
        {
            public LeaderboardsToggleValueType toggleValueType;
            public ToggleStateType toggleStateType;
            public bool isOn;

            /// <summary>
            /// The protected parameterless constructor lets subclasses create args and fill the
            /// public fields themselves.
            /// </summary>
            protected ValueChangedEventArgs() { }

            public ValueChangedEventArgs(LeaderboardsToggleValueType p_toggleType, bool p_value, ToggleStateType p_toggleStateType)
            {
                toggleValueType = p_toggleType;
                isOn = p_value;
                toggleStateType = p_toggleStateType;
            }
        }

        #endregion
    }
}

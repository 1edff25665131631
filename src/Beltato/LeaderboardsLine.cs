/*
 * Presents one leaderboard row as typed properties over eight LeaderboardsLineField components and
 * the row's own RectTransform, all assigned in the Unity inspector. Most properties forward
 * straight to a field's label, rankLabel, rectRank, Width or label color, so a read returns what
 * the UI currently shows rather than a cached copy. Initialize must run before the row is used: it
 * initializes every field and subscribes to the name field's click, which is re-raised as
 * onClickButtonName with this row as sender. SetHighlight and the BackgroundColor setter pass one
 * value to all eight fields, while the position and highlight methods move or resize only the
 * row's RectTransform.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    /// <summary>
    /// All serialized references default to null, so each must be set in the inspector; an
    /// unassigned field throws on the first property access or on Initialize.
    /// </summary>
    public class LeaderboardsLine : MonoBehaviour
    {

        /// <summary>
        /// Resized by SetHighlight and moved by SetLocalPosition and SetAnchoredPosition; callers
        /// can read it through RectTransform.
        /// </summary>
        [SerializeField]
        protected RectTransform _rectTransform = null;

        [SerializeField]
        protected LeaderboardsLineField _nameField = null;
        [SerializeField]
        protected LeaderboardsLineField _rankField = null;
        [SerializeField]
        protected LeaderboardsLineField _returnField = null;
        [SerializeField]
        protected LeaderboardsLineField _riskField = null;
        [SerializeField]
        protected LeaderboardsLineField _sharpeRatioField = null;
        [SerializeField]
        protected LeaderboardsLineField _mrapField = null;
        [SerializeField]
        protected LeaderboardsLineField _alphaField = null;
        [SerializeField]
        protected LeaderboardsLineField _betaField = null;

        /// <summary>
        /// Row height used by SetHighlight when the highlight is off. With the defaults, turning
        /// the highlight on grows the row from 86 to 134 units, a difference of 48.
        /// </summary>
        [SerializeField]
        protected float _hightlightOffSize = 86f;

        [SerializeField]
        protected float _hightlightOnSize = 134f;

        /// <summary>
        /// Raised with this row as sender and null event args for each click the name field
        /// reports, so subscribers must identify the row from the sender and not from the args.
        /// </summary>
        public event EventHandler onClickButtonName = null;

        /// <summary>
        /// Holds the last value passed to SetHighlight; it stays false until SetHighlight is first
        /// called.
        /// </summary>
        public bool IsHighlighted { get; private set; }

        /// <summary>
        /// Maps to the name field's main label, while NameField below maps to its secondLabel.
        /// </summary>
        public string NameFieldRank
        {
            get
            {
                return _nameField.label.text;
            }
            set
            {
                _nameField.label.text = value;
            }
        }

        public string NameField
        {
            get
            {
                return _nameField.secondLabel.text;
            }
            set
            {
                _nameField.secondLabel.text = value;
                // The raw value is written first so that TruncateText works on the new text, and
                // its result is then stored back. Reading NameField afterwards returns the
                // truncated text, not the string that was assigned.
                _nameField.secondLabel.text = _nameField.secondLabel.TruncateText();
            }
        }
        public float NameFieldWidth
        {
            get
            {
                return _nameField.Width;
            }
        }
        /// <summary>
        /// Maps to the rank field's main label; the same field's rankLabel is reached through
        /// BeltatoNumberRankField.
        /// </summary>
        public string BeltatoNumberField
        {
            get
            {
                return _rankField.label.text;
            }
            set
            {
                _rankField.label.text = value;
            }
        }
        public string BeltatoNumberRankField
        {
            get
            {
                return _rankField.rankLabel.text;
            }
            set
            {
                _rankField.rankLabel.text = value;
            }
        }
        /// <summary>
        /// Reads the current rect of the rank field's rectRank. The private setter is empty, so the
        /// property is effectively read-only. The other RankRect properties follow the same
        /// pattern.
        /// </summary>
        public Rect BeltatoNumberRankRect
        {
            get
            {
                return _rankField.rectRank.rect;
            }
            private set { }
        }
        /// <summary>
        /// Returns the live Text component rather than its string, so callers can change the
        /// label's font, size or color directly. The other RankText properties work the same way.
        /// </summary>
        public Text BeltatoNumberRankText
        {
            get
            {
                return _rankField.rankLabel;
            }
            private set { }
        }
        /// <summary>
        /// Reads the field's own Width; the row stores no widths of its own.
        /// </summary>
        public float BeltatoNumberWidth
        {
            get
            {
                return _rankField.Width;
            }
        }
        public string ReturnField
        {
            get
            {
                return _returnField.label.text;
            }
            set
            {
                _returnField.label.text = value;
            }
        }
        public string ReturnRankField
        {
            get
            {
                return _returnField.rankLabel.text;
            }
            set
            {
                _returnField.rankLabel.text = value;
            }
        }
        public Rect ReturnFieldRankRect
        {
            get
            {
                return _returnField.rectRank.rect;
            }
            private set { }
        }
        public Text ReturnRankText
        {
            get
            {
                return _returnField.rankLabel;
            }
            private set { }
        }
        public float ReturnFieldWidth
        {
            get
            {
                return _returnField.Width;
            }
        }
        /// <summary>
        /// Sets the color of the value label only; the field's rankLabel and background are not
        /// touched.
        /// </summary>
        public Color ReturnColor
        {
            get
            {
                return _returnField.label.color;
            }
            set
            {
                _returnField.label.color = value;
            }
        }
        public string RiskField
        {
            get
            {
                return _riskField.label.text;
            }
            set
            {
                _riskField.label.text = value;
            }
        }
        public string RiskRankField
        {
            get
            {
                return _riskField.rankLabel.text;
            }
            set
            {
                _riskField.rankLabel.text = value;
            }
        }
        public Rect RiskRankRect
        {
            get
            {
                return _riskField.rectRank.rect;
            }
            private set { }
        }
        public Text RiskRankText
        {
            get
            {
                return _riskField.rankLabel;
            }
            private set { }
        }
        public float RiskFieldWidth
        {
            get
            {
                return _riskField.Width;
            }
        }
        public Color RiskColor
        {
            get
            {
                return _riskField.label.color;
            }
            set
            {
                _riskField.label.color = value;
            }
        }
        public string SharpeRatioField
        {
            get
            {
                return _sharpeRatioField.label.text;
            }
            set
            {
                _sharpeRatioField.label.text = value;
            }
        }
        public string SharpeRatioRankField
        {
            get
            {
                return _sharpeRatioField.rankLabel.text;
            }
            set
            {
                _sharpeRatioField.rankLabel.text = value;
            }
        }
        public Rect SharpeRankRect
        {
            get
            {
                return _sharpeRatioField.rectRank.rect;
            }
            private set { }
        }
        public Text SharpeRankText
        {
            get
            {
                return _sharpeRatioField.rankLabel;
            }
            private set { }
        }
        public float SharpeRatioFieldWidth
        {
            get
            {
                return _sharpeRatioField.Width;
            }
        }
        public Color SharpeRatioColor
        {
            get
            {
                return _sharpeRatioField.label.color;
            }
            set
            {
                _sharpeRatioField.label.color = value;
            }
        }
        public string AlphaField
        {
            get
            {
                return _alphaField.label.text;
            }
            set
            {
                _alphaField.label.text = value;
            }
        }
        /// <summary>
        /// Unlike its name suggests, this uses the same rankLabel slot that the other metrics use
        /// for their rank text.
        /// </summary>
        public string AlphaPercentileField
        {
            get
            {
                return _alphaField.rankLabel.text;
            }
            set
            {
                _alphaField.rankLabel.text = value;
            }
        }
        public Rect AlphaRankRect
        {
            get
            {
                return _alphaField.rectRank.rect;
            }
            private set { }
        }
        public Text AlphaRankText
        {
            get
            {
                return _alphaField.rankLabel;
            }
            private set { }
        }
        public float AlphaFieldWidth
        {
            get
            {
                return _alphaField.Width;
            }
        }
        public Color AlphaColor
        {
            get
            {
                return _alphaField.label.color;
            }
            set
            {
                _alphaField.label.color = value;
            }
        }
        public string MrapField
        {
            get
            {
                return _mrapField.label.text;
            }
            set
            {
                _mrapField.label.text = value;
            }
        }
        public string MrapRankField
        {
            get
            {
                return _mrapField.rankLabel.text;
            }
            set
            {
                _mrapField.rankLabel.text = value;
            }
        }
        public Rect MrapRankRect
        {
            get
            {
                return _mrapField.rectRank.rect;
            }
            private set { }
        }
        public Text MrapRankText
        {
            get
            {
                return _mrapField.rankLabel;
            }
            private set { }
        }
        public float MrapFieldWidth
        {
            get
            {
                return _mrapField.Width;
            }
        }
        public Color MrapColor
        {
            get
            {
                return _mrapField.label.color;
            }
            set
            {
                _mrapField.label.color = value;
            }
        }
        public string BetaField
        {
            get
            {
                return _betaField.label.text;
            }
            set
            {
                _betaField.label.text = value;
            }
        }
        public string BetaRankField
        {
            get
            {
                return _betaField.rankLabel.text;
            }
            set
            {
                _betaField.rankLabel.text = value;
            }
        }
        public Rect BetaRankRect
        {
            get
            {
                return _betaField.rectRank.rect;
            }
            private set { }
        }
        public Text BetaRankText
        {
            get
            {
                return _betaField.rankLabel;
            }
            private set { }
        }
        public float BetaFieldWidth
        {
            get
            {
                return _betaField.Width;
            }
        }
        public Color BetaColor
        {
            get
            {
                return _betaField.label.color;
            }
            set
            {
                _betaField.label.color = value;
            }
        }
        /// <summary>
        /// The getter reads only the rank field's background. It matches all eight fields only
        /// while every background color is changed through this setter.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return GetBackgroundColor();
            }
            set
            {
                SetBackgroundColor(value);
            }
        }
        public RectTransform RectTransform
        {
            get
            {
                return _rectTransform;
            }
        }

        /// <summary>
        /// The fields are initialized before ListenEvents, so the name field is ready before its
        /// click is subscribed. The method is virtual; an override that skips the base call also
        /// skips the click wiring.
        /// </summary>
        public virtual void Initialize()
        {
            _nameField.Initialize();
            _rankField.Initialize();
            _returnField.Initialize();
            _riskField.Initialize();
            _sharpeRatioField.Initialize();
            _mrapField.Initialize();
            _alphaField.Initialize();
            _betaField.Initialize();

            ListenEvents();
        }

        private void ListenEvents()
        {
            // Removing the handler before adding it keeps a single subscription, so calling
            // Initialize twice does not make one click raise onClickButtonName twice. Removing a
            // handler that was never added has no effect.
            _nameField.onFieldClicked -= HandleOnNameFieldClicked;
            _nameField.onFieldClicked += HandleOnNameFieldClicked;
        }

        private void HandleOnNameFieldClicked(object p_sender, EventArgs p_eventArgs)
        {
            // The null-conditional call skips raising the event when nothing has subscribed.
            onClickButtonName?.Invoke(this, null);
        }

        /// <summary>
        /// Only forwards to each field in a fixed order; the row's own RectTransform is not changed
        /// here.
        /// </summary>
        public void UpdateLineRectTransformForCurrentCameraPerspective()
        {
            _nameField.UpdateLineRectTransformForCurrentCameraPerspective();
            _rankField.UpdateLineRectTransformForCurrentCameraPerspective();
            _returnField.UpdateLineRectTransformForCurrentCameraPerspective();
            _riskField.UpdateLineRectTransformForCurrentCameraPerspective();
            _sharpeRatioField.UpdateLineRectTransformForCurrentCameraPerspective();
            _mrapField.UpdateLineRectTransformForCurrentCameraPerspective();
            _alphaField.UpdateLineRectTransformForCurrentCameraPerspective();
            _betaField.UpdateLineRectTransformForCurrentCameraPerspective();
        }

        public virtual void SetActive(bool p_isActive)
        {
            // Toggles the whole GameObject, so all fields and the name click go inactive or active
            // together. IsHighlighted and the label texts are not reset.
            gameObject.SetActive(p_isActive);
        }

        public virtual void SetLocalPosition(Vector3 p_localPosition)
        {
            // localPosition places the pivot relative to the parent and ignores the anchors.
            _rectTransform.localPosition = p_localPosition;
        }

        public virtual void SetAnchoredPosition(Vector2 p_anchoredPosition)
        {
            // anchoredPosition is measured from the anchor reference point, so it is the right
            // call when the parent lays rows out by anchors.
            _rectTransform.anchoredPosition = p_anchoredPosition;
        }

        public virtual void SetHighlight(bool p_isActive)
        {
            // The flag is stored first so that the height below and every field read the same
            // value.
            IsHighlighted = p_isActive;

            // Only the height of sizeDelta changes and the current width is kept. For example, a
            // row sized 900 by 86 becomes 900 by 134 when highlighted with the default sizes.
            _rectTransform.sizeDelta = new Vector2(_rectTransform.sizeDelta.x, IsHighlighted ? _hightlightOnSize : _hightlightOffSize);

            // All eight fields receive the same flag, so the row's cells switch together with the
            // row height.
            _nameField.SetHiglight(IsHighlighted);
            _rankField.SetHiglight(IsHighlighted);
            _returnField.SetHiglight(IsHighlighted);
            _riskField.SetHiglight(IsHighlighted);
            _sharpeRatioField.SetHiglight(IsHighlighted);
            _mrapField.SetHiglight(IsHighlighted);
            _alphaField.SetHiglight(IsHighlighted);
            _betaField.SetHiglight(IsHighlighted);
        }

        private Color GetBackgroundColor()
        {
            // Only the rank field is read, on the assumption that all backgrounds were set
            // together by SetBackgroundColor.
            return _rankField.background.color;
        }

        private void SetBackgroundColor(Color p_color)
        {
            // The rank field is written first, and it is also the field GetBackgroundColor reads.
            // All eight backgrounds get the same color, so the row looks uniform.
            _rankField.background.color = p_color;
            _nameField.background.color = p_color;
            _returnField.background.color = p_color;
            _riskField.background.color = p_color;
            _sharpeRatioField.background.color = p_color;
            _mrapField.background.color = p_color;
            _alphaField.background.color = p_color;
            _betaField.background.color = p_color;
        }
    }
}

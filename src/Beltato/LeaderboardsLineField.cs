/*
 * Drives one cell of a leaderboard row: its texts, background and optional button. Initialize
 * rewires the button so that a click raises onFieldClicked. SetHiglight switches between a normal
 * and a highlighted layout by showing or hiding the rank and ordinal texts and moving the texts'
 * vertical anchors. Width picks one of two serialized widths from the camera's aspect ratio, and
 * UpdateLineRectTransformForCurrentCameraPerspective applies it. Optional references are
 * null-checked, so a cell without a rank, ordinal or second text still works.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    public class LeaderboardsLineField :MonoBehaviour
    {
        /// <summary>
        /// Used for both anchorMin.y and anchorMax.y of every text when the cell is not
        /// highlighted.
        /// </summary>
        [Header("Highlight Off")]
        [SerializeField] private float text_anchor = 0.5f;

        /// <summary>
        /// As fractions of the parent's height, highlighted main and second texts sit above centre
        /// at 0.65, and the ordinal text sits below centre at 0.35.
        /// </summary>
        [Header("Highlight On")]
        [SerializeField] private float hightlight_text_anchor = 0.65f;
        [SerializeField] private float hightlight_ordinal_rank_text_anchor = 0.35f;

        /// <summary>
        /// The defaults are equal, so the values set in the inspector decide whether the aspect
        /// switch changes anything.
        /// </summary>
        [Header("Dimensions")]
        [SerializeField] private float width4_3 = 233.3f;
        [SerializeField] private float width16_9 = 233.3f;

        [Header("Percentile Box")]
        public float percentile_box_width = 0f;

        public UnityEngine.UI.Text label;
        public UnityEngine.UI.Text secondLabel;
        public UnityEngine.UI.Text rankLabel;
        public UnityEngine.UI.Text ordinalNumberLabel;

        public RectTransform rect;
        public RectTransform rectText;
        public RectTransform rectSecondText;
        public RectTransform ordinalText;
        public RectTransform rectRank;

        public UnityEngine.UI.Image background;
        public UnityEngine.UI.Button button;

        public event EventHandler onFieldClicked;

        public float Width
        {
            get
            {
                // At 16:9 (about 1.78) the width16_9 value is used, while 4:3 (about 1.33) and
                // 16:10 (1.6) fall back to width4_3.
                if (CameraManager.instance.GetCurrentAspectRatio() >= 1.7)
                    return width16_9;

                return width4_3;
            }
        }


        public void Initialize()
        {
            if (button != null)
            {
                // Clearing the listeners first means repeated Initialize calls leave one handler
                // instead of stacking one per call.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    // The sender is this field and the event args are null.
                    onFieldClicked?.Invoke(this, null);
                });
            }
        }

        public void SetHiglight(bool p_isActive)
        {
            // The highlighted layout needs a rank label. A cell without one gets the normal layout
            // even when p_isActive is true.
            if (p_isActive && rankLabel != null)
            {
                rankLabel?.gameObject.SetActive(true);
                if (ordinalText != null)
                    ordinalText.gameObject.SetActive(true);

                SetTextAnchorVertical(hightlight_text_anchor);
                SetSecondTextAnchorVertical(hightlight_text_anchor);
                SetOrdinalTextAnchorVertical(hightlight_ordinal_rank_text_anchor);
            }
            else
            {
                rankLabel?.gameObject.SetActive(false);
                if (ordinalText != null)
                    ordinalText.gameObject.SetActive(false);

                SetTextAnchorVertical(text_anchor);
                SetSecondTextAnchorVertical(text_anchor);
                SetOrdinalTextAnchorVertical(text_anchor);
            }
        }

        public void SetBackgroudColor(Color p_color)
        {
            background.color = p_color;
        }

        public void UpdateLineRectTransformForCurrentCameraPerspective()
        {
            SetWidth(Width);
        }

        /// <summary>
        /// Only the width changes, and the current height is kept.
        /// </summary>
        private void SetWidth(float p_width)
        {
            rect.sizeDelta = new Vector2(p_width, rect.sizeDelta.y);
        }

        private void SetAnchorHorizontal(float p_minAnchor, float p_maxAnchor)
        {
            Vector2 min = rect.anchorMin;
            Vector2 max = rect.anchorMax;

            min.x = p_minAnchor;
            max.x = p_maxAnchor;

            rect.anchorMin = min;
            rect.anchorMax = max;
        }

        private void SetTextAnchorHorizontal(float p_anchor)
        {
            if (label == null)
                return;

            Vector2 min = rectText.anchorMin;
            Vector2 max = rectText.anchorMax;

            min.x = p_anchor;
            max.x = p_anchor;

            rectText.anchorMin = min;
            rectText.anchorMax = max;
        }

        private void SetTextAnchorVertical(float p_anchor)
        {
            // The guard tests label, not rectText, so rectText must be assigned whenever label is.
            if (label == null)
                return;

            // anchorMin and anchorMax are struct copies, so they are edited locally and written
            // back. Setting both to the same y pins the text to one height instead of stretching
            // it.
            Vector2 min = rectText.anchorMin;
            Vector2 max = rectText.anchorMax;

            min.y = p_anchor;
            max.y = p_anchor;

            rectText.anchorMin = min;
            rectText.anchorMax = max;
        }

        private void SetSecondTextAnchorHorizontal(float p_anchor)
        {
            if (secondLabel == null)
                return;

            Vector2 min = rectSecondText.anchorMin;
            Vector2 max = rectSecondText.anchorMax;

            min.x = p_anchor;
            max.x = p_anchor;

            rectSecondText.anchorMin = min;
            rectSecondText.anchorMax = max;
        }
        
        private void SetSecondTextAnchorVertical(float p_anchor)
        {
            if (secondLabel == null)
                return;

            Vector2 min = rectSecondText.anchorMin;
            Vector2 max = rectSecondText.anchorMax;

            min.y = p_anchor;
            max.y = p_anchor;

            rectSecondText.anchorMin = min;
            rectSecondText.anchorMax = max;
        }

        private void SetOrdinalTextAnchorVertical(float p_anchor)
        {
            // The ordinal text is guarded by its own RectTransform, since it has no separate label
            // check.
            if (ordinalText == null)
                return;

            Vector2 min = ordinalText.anchorMin;
            Vector2 max = ordinalText.anchorMax;

            min.y = p_anchor;
            max.y = p_anchor;

            ordinalText.anchorMin = min;
            ordinalText.anchorMax = max;
        }
    }
}

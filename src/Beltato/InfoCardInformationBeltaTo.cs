/*
 * Drives one line of an info card that shows Alpha, Beta and an optional MRAP label-value pair,
 * each over its own tinted background. InitializeBeltaTo fills the value texts, caches every label
 * and value string, applies the colors from the panel's struct and activates the object.
 * DoTypeTextAnimation later truncates those cached strings to reveal the text letter by letter,
 * and the Set...Value methods keep the displayed text and the cache in step. Initialization,
 * coloring, fading and animation touch the MRAP parts only when they are assigned. The alpha
 * setters change only transparency, so fades keep the current tint.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Beltato
{
    public class InfoCardInformationBeltaTo : MonoBehaviour
    {
        //Backgrounds
        //---------------------------------------------
        [SerializeField]
        private Renderer _alphaBackground;
        [SerializeField]
        private Renderer _betaBackground;
        [SerializeField]
        private Renderer _MRAPBackground;
        
        //Texts
        //---------------------------------------------
        [SerializeField]
        private TextMeshPro _alphaText;
        [SerializeField]
        private TextMeshPro _betaText;
        [SerializeField]
        private TextMeshPro _MRAPText;

        [SerializeField]
        private TextMeshPro _alphaValueText;
        [SerializeField]
        private TextMeshPro _betaValueText;
        [SerializeField]
        private TextMeshPro _MRAPValueText;

        //Strings
        //---------------------------------------------
        private string _alphaString;
        private string _betaString;
        private string _MRAPString;

        private string _alphaValueString;
        private string _betaValueString;
        private string _MRAPValueString;

        /// <summary>
        /// Null values become empty strings, so each cached value string has a Length for
        /// DoTypeTextAnimation and a null shows as a blank field. The value caches are read back
        /// from the texts so they hold exactly what is displayed.
        /// </summary>
        public void InitializeBeltaTo(string p_alphaValue, string p_betaValue, string p_MRAPValue, InfoCardInformationPanel.BeltaToColorsStruct p_colors)
        {
            _alphaString = "Alpha";
            _betaString = "Beta";

            _alphaValueText.text = p_alphaValue ?? string.Empty;
            _betaValueText.text = p_betaValue ?? string.Empty;

            _alphaValueString = _alphaValueText.text;
            _betaValueString = _betaValueText.text;

            // With no MRAP value text assigned, _MRAPString and _MRAPValueString stay unset. The
            // animation and color methods use the same null check, so they do not read them in
            // that case.
            if (_MRAPValueText != null)
            {
                _MRAPString = "MRAP";

                _MRAPValueText.text = p_MRAPValue ?? string.Empty;

                _MRAPValueString = _MRAPValueText.text;
            }

            SetTextColor(p_colors.colorText);
            SetBackgroundColor(p_colors.colorBackground);

            // The line is shown only after its texts and colors are in place.
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Updates both the displayed text and the cache. Writing only the TextMeshPro text would
        /// be overwritten by the old cached string on the next DoTypeTextAnimation call.
        /// </summary>
        public void SetAlphaValue(string p_alpha)
        {
            _alphaValueText.text = p_alpha;
            _alphaValueString = p_alpha;
        }

        public void SetBetaValue(string p_beta)
        {
            _betaValueText.text = p_beta;
            _betaValueString = p_beta;
        }

        public void SetMRAPValue(string p_MRAP)
        {
            _MRAPValueText.text = p_MRAP;
            _MRAPValueString = p_MRAP;
        }

        /// <summary>
        /// Assigns the whole color including its alpha, so it replaces any fade applied by
        /// SetTextsAlpha; call SetTextsAlpha afterwards to keep a fade.
        /// </summary>
        public void SetTextColor(Color p_colorText)
        {
            _alphaText.color = p_colorText;
            _betaText.color = p_colorText;

            _alphaValueText.color = p_colorText;
            _betaValueText.color = p_colorText;

            if (_MRAPValueText != null)
            {
                _MRAPText.color = p_colorText;

                _MRAPValueText.color = p_colorText;
            }
        }

        /// <summary>
        /// Renderer.material gives each renderer its own material instance, so this tint stays on
        /// this line rather than spreading to every object sharing the material asset.
        /// </summary>
        public void SetBackgroundColor(Color p_colorBackground)
        {
            _alphaBackground.material.color = p_colorBackground;
            _betaBackground.material.color = p_colorBackground;

            if (_MRAPBackground != null)
            {
                _MRAPBackground.material.color = p_colorBackground;
            }
        }

        /// <summary>
        /// Reapplies both colors from the struct, for example when the panel recolors an already
        /// initialized line.
        /// </summary>
        public void SetLineColors(InfoCardInformationPanel.BeltaToColorsStruct p_colors)
        {
            SetTextColor(p_colors.colorText);
            SetBackgroundColor(p_colors.colorBackground);
        }

        public void SetWorldPosition(Vector3 p_position)
        {
            transform.position = p_position;
        }

        public void SetLocalPosition(Vector3 p_position)
        {
            transform.localPosition = p_position;
        }

        /// <summary>
        /// Returns the world-space height of the Alpha background's bounds, so it includes the
        /// line's scale and rotation; the other backgrounds are not measured.
        /// </summary>
        public float GetLineHeight()
        {
            return _alphaBackground.bounds.size.y;
        }

        /// <summary>
        /// p_progress runs from 0 (nothing shown) to 1 (everything shown). Each string is scaled by
        /// its own length, so all of them finish together. Example: "Alpha" at 0.5 gives floor(2.5)
        /// = 2, showing "Al". A negative p_progress makes Remove throw. InitializeBeltaTo must
        /// run first so the strings are set.
        /// </summary>
        public void DoTypeTextAnimation(float p_progress)
        {
            int l_currentLength;

            // The length check also covers p_progress above 1, which would otherwise make Remove
            // throw. For example, 1.5 × 5 = 7 is not below 5, so "Alpha" shows in full.
            l_currentLength = Mathf.FloorToInt(p_progress * _alphaString.Length);
            _alphaText.text = l_currentLength < _alphaString.Length ? _alphaString.Remove(l_currentLength) : _alphaString;

            l_currentLength = Mathf.FloorToInt(p_progress * _betaString.Length);
            _betaText.text = l_currentLength < _betaString.Length ? _betaString.Remove(l_currentLength) : _betaString;


            l_currentLength = Mathf.FloorToInt(p_progress * _alphaValueString.Length);
            _alphaValueText.text = l_currentLength < _alphaValueString.Length ? _alphaValueString.Remove(l_currentLength) : _alphaValueString;

            l_currentLength = Mathf.FloorToInt(p_progress * _betaValueString.Length);
            _betaValueText.text = l_currentLength < _betaValueString.Length ? _betaValueString.Remove(l_currentLength) : _betaValueString;

            if(_MRAPValueText != null)
            {
                // MRAP label and value animate only when the MRAP value text exists, matching
                // InitializeBeltaTo.
                l_currentLength = Mathf.FloorToInt(p_progress * _MRAPString.Length);
                _MRAPText.text = l_currentLength < _MRAPString.Length ? _MRAPString.Remove(l_currentLength) : _MRAPString;

                l_currentLength = Mathf.FloorToInt(p_progress * _MRAPValueString.Length);
                _MRAPValueText.text = l_currentLength < _MRAPValueString.Length ? _MRAPValueString.Remove(l_currentLength) : _MRAPValueString;
            }    
        }

        /// <summary>
        /// Keeps each text's current RGB and replaces only alpha, so a fade does not lose the color
        /// set by SetTextColor. Example: color (1, 0.5, 0, 1) with p_alpha 0.25 becomes (1, 0.5, 0,
        /// 0.25).
        /// </summary>
        public void SetTextsAlpha(float p_alpha)
        {
            _alphaText.color = new Color(_alphaText.color.r, _alphaText.color.g, _alphaText.color.b, p_alpha);
            _betaText.color = new Color(_betaText.color.r, _betaText.color.g, _betaText.color.b, p_alpha);

            _alphaValueText.color = new Color(_alphaValueText.color.r, _alphaValueText.color.g, _alphaValueText.color.b, p_alpha);
            _betaValueText.color = new Color(_betaValueText.color.r, _betaValueText.color.g, _betaValueText.color.b, p_alpha);

            if (_MRAPValueText != null)
            {
                _MRAPText.color = new Color(_MRAPText.color.r, _MRAPText.color.g, _MRAPText.color.b, p_alpha);
                _MRAPValueText.color = new Color(_MRAPValueText.color.r, _MRAPValueText.color.g, _MRAPValueText.color.b, p_alpha);
            }
        }

        /// <summary>
        /// Changes only the alpha of each background's material tint, through the same per-renderer
        /// material as SetBackgroundColor.
        /// </summary>
        public void SetBackgroundAlpha(float p_alpha)
        {
            _alphaBackground.material.color = new Color(_alphaBackground.material.color.r, _alphaBackground.material.color.g, _alphaBackground.material.color.b, p_alpha);
            _betaBackground.material.color = new Color(_betaBackground.material.color.r, _betaBackground.material.color.g, _betaBackground.material.color.b, p_alpha);

            if (_MRAPBackground != null)
            {
                _MRAPBackground.material.color = new Color(_MRAPBackground.material.color.r, _MRAPBackground.material.color.g, _MRAPBackground.material.color.b, p_alpha);
            }
        }
    }
}

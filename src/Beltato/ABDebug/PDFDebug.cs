/*
 * Draws an immediate-mode debug panel that shows a PDF processing stage and a quality value from 0
 * to 1, which can be nudged in steps of 0.05. The To* methods only change the stage shown,
 * starting from DOWNLOADING. Update must run inside an OnGUI pass, as DebugManager calls it.
 * SetQuality clamps the value and reports it through onChangeQuality.
 */
namespace Beltato.ABDebug
{
    using UnityEngine;
    public class PDFDebug : BaseDebug
    {
        public System.Action<float> onChangeQuality;

        private float _qualityPercent = 1.0f;
        private DebugPdfType _pdfState;
        private GUIStyle _pdfBoxStyle;
        private GUIStyle _fontStyle;

        public PDFDebug()
        {
            ToDownloadState();
            _pdfBoxStyle = new GUIStyle();
            // A 2x2 solid green texture that the box style stretches across the panel background.
            _pdfBoxStyle.normal.background = MakeTex(2, 2, new Color(0.0f, 0.75f, 0.0f));
            _fontStyle = new GUIStyle();
            _fontStyle.normal.textColor = Color.white;
            _fontStyle.fontSize = 16;
            _fontStyle.alignment = TextAnchor.MiddleCenter;
        }

        public override void Update()
        {
            if (!IsActive)
            {
                return;
            }

            // The panel is 30% of screen width and 10% of its height, centred at 70% of the width.
            // On 1920x1080 it spans x 1056 to 1632 and is 108 high. The left half holds the state
            // label, and the right half starts at 1344 with 96-wide buttons at 1344 and 1536.
            Vector2 l_areaSize = new Vector2(Screen.width * 0.3f, Screen.height * 0.1f);
            Rect l_pdfAreaRect = new Rect(Screen.width * 0.7f - (l_areaSize.x / 2), 0, l_areaSize.x, l_areaSize.y);
            Rect l_pdfStateRect = new Rect(l_pdfAreaRect.x, l_pdfAreaRect.y, l_pdfAreaRect.width / 2, l_pdfAreaRect.height);
            Rect l_pdfQualityRect = new Rect(l_pdfAreaRect.x + l_areaSize.x / 2, l_pdfAreaRect.y, l_pdfAreaRect.width / 2, l_pdfAreaRect.height);
            Rect l_buttonDownRect = new Rect(l_pdfQualityRect.x, l_pdfQualityRect.y, l_pdfQualityRect.width / 3, l_pdfQualityRect.height);
            Rect l_buttonUpRect = new Rect(l_pdfQualityRect.x + l_buttonDownRect.width * 2, l_pdfQualityRect.y, l_pdfQualityRect.width / 3, l_pdfQualityRect.height);
            GUI.Box(l_pdfAreaRect, string.Empty, _pdfBoxStyle);
            GUI.Label(l_pdfStateRect, _pdfState.ToString(), _fontStyle);
            // Because of the else-if, at most one button acts per pass. The quality label is drawn
            // afterwards across the whole right half, and its centred text falls between the
            // buttons.
            if (GUI.Button(l_buttonDownRect, " ( -0.05 ) "))
            {
                SetQuality(_qualityPercent - 0.05f);
            }
            else if (GUI.Button(l_buttonUpRect, " ( +0.05 ) "))
            {
                SetQuality(_qualityPercent + 0.05f);
            }
            GUI.Label(l_pdfQualityRect, "Paper\nQuality\n" + _qualityPercent.ToString("F2"), _fontStyle);
        }

        /// <summary>
        /// Clamping keeps repeated presses in range: at 0.97 the plus button gives 1.02, which is
        /// stored and reported as 1.0. Listeners are invoked on every call, even when the value is
        /// unchanged.
        /// </summary>
        public void SetQuality(float p_quality)
        {
            _qualityPercent = Mathf.Clamp(p_quality, 0.0f, 1.0f);
            onChangeQuality?.Invoke(_qualityPercent);
        }

        public void ToDownloadState()
        {
            _pdfState = DebugPdfType.DOWNLOADING;
        }

        public void ToConverting()
        {
            _pdfState = DebugPdfType.CONVERTING;
        }

        public void ToConvertingFailed()
        {
            _pdfState = DebugPdfType.CONVERTION_FAILED;
        }

        public void ToGeneratingThumbnails()
        {
            _pdfState = DebugPdfType.GENERATING_THUMBNAILS;
        }

        public void ToGeneratingPages()
        {
            _pdfState = DebugPdfType.GENERATING_PAGES;
        }

        public void ToDone()
        {
            _pdfState = DebugPdfType.DONE;
        }
    }
}

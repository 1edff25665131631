/*
 * Builds and drives a stacked panel with a header row, a variable set of pooled detail lines keyed
 * by line type, and a BeltaTo block at the bottom. Initialize resolves the colors for a mode and
 * passes them to CreateInfoLines. The first call spawns and stacks the lines downward, and later
 * calls only recolor them. Afterwards the animation and alpha methods pass one value to the
 * header, each line and the BeltaTo block in that order, while GetLine and the Update methods
 * reach single parts.
 */
using Beltato.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato {

    public class InfoCardInformationPanel : MonoBehaviour {

        /// <summary>
        /// Content of one detail row; lineType also becomes its dictionary key, so each type may
        /// appear only once in the list given to Initialize.
        /// </summary>
        public struct LineDataStruct {
            public InfoCardInformationLine.LineType lineType;
            public string label;
            public string firstValue;
            public string secondValue;
        }

        public struct LineColorsStruct {
            public Color colorText;
            public Color colorLabel;
            public Color colorFirstValue;
            public Color colorSecondValue;
        }

        public struct BeltaToColorsStruct {
            public Color colorText;
            public Color colorBackground;
        }

        /// <summary>
        /// Chooses both the gap constant and the pool prefab type used when CreateInfoLines stacks
        /// the detail lines.
        /// </summary>
        public enum LinesHeightType {
            NORMAL,
            COMPACT,
        }

        /// <summary>
        /// Vertical gap between consecutive detail lines in NORMAL mode; the BeltaTo block is
        /// separated by three times this gap.
        /// </summary>
        private const float _LinesOffsetNormal = 0.025f;

        /// <summary>
        /// Gap used in COMPACT mode, paired with the compact pooled line prefab.
        /// </summary>
        private const float _LinesOffsetCompact = 0.0299663f;

        [SerializeField]
        private LinesHeightType             _linesHeightType;

        [SerializeField]
        private InfoCardInformationHeader   _header;

        [SerializeField]
        private InfoCardInformationBeltaTo _beltaTo;

        /// <summary>
        /// Stays null until the first CreateInfoLines call; that null check is what separates the
        /// first build from a later recolor, so Initialize must run before the animation and alpha
        /// methods iterate it.
        /// </summary>
        private Dictionary<InfoCardInformationLine.LineType, InfoCardInformationLine> _dictLines;

        #region Public methods

        /// <summary>
        /// On a repeat call only colors change; the texts and line list passed are ignored, so
        /// values must be changed through the Update methods.
        /// </summary>
        public void Initialize(string p_firstCollum, string p_secondCollum, List<LineDataStruct> p_listLineData, string p_alphaValue, string p_betaValue, string p_MRAPValue, ModeType p_colorsModeType) {

            CreateInfoLines(p_firstCollum,
                            p_secondCollum,
                            p_alphaValue,
                            p_betaValue,
                            p_MRAPValue,
                            p_listLineData, 
                            GetLineColorsByMode(p_colorsModeType),
                            GetBeltaToColorsByMode(p_colorsModeType));
        }

        /// <summary>
        /// Same as the other overload but passes string.Empty as the MRAP value to the BeltaTo
        /// block.
        /// </summary>
        public void Initialize(string p_firstCollum, string p_secondCollum, List<LineDataStruct> p_listLineData, string p_alphaValue, string p_betaValue, ModeType p_colorsModeType) {

            CreateInfoLines(p_firstCollum, 
                            p_secondCollum, 
                            p_alphaValue, 
                            p_betaValue, 
                            string.Empty, 
                            p_listLineData, 
                            GetLineColorsByMode(p_colorsModeType),
                            GetBeltaToColorsByMode(p_colorsModeType));
        }

        /// <summary> Does animation depending on progress [0-1] </summary>
        public void DoTextAnimation(float p_progress) {
            // The same progress drives both typing and alpha, so each text fades in while it
            // types.
            _header.DoTypeTextAnimation(p_progress);
            _header.SetTextsAlpha(p_progress);

            foreach (KeyValuePair<InfoCardInformationLine.LineType, InfoCardInformationLine> keyValue in _dictLines) {
                keyValue.Value.DoTypeTextAnimation(p_progress);
                keyValue.Value.SetTextsAlpha(p_progress);
            }
            _beltaTo.DoTypeTextAnimation(p_progress);
            _beltaTo.SetTextsAlpha(p_progress);
        }

        /// <summary>
        /// Same fan-out as DoTextAnimation but sets alpha directly, without the typing effect.
        /// </summary>
        public void SetTextAlpha(float p_alpha) {
            _header.SetTextsAlpha(p_alpha);

            foreach (KeyValuePair<InfoCardInformationLine.LineType, InfoCardInformationLine> keyValue in _dictLines) {
                keyValue.Value.SetTextsAlpha(p_alpha);
            }
            _beltaTo.SetTextsAlpha(p_alpha);
        }

        public void SetBackgroundAlpha(float p_alpha) {
            _header.SetBackgroundAlpha(p_alpha);

            foreach (KeyValuePair<InfoCardInformationLine.LineType, InfoCardInformationLine> keyValue in _dictLines) {
                keyValue.Value.SetBackgroundAlpha(p_alpha);
            }
            _beltaTo.SetBackgroundAlpha(p_alpha);
        }

        /// <summary>
        /// Returns null both before the lines are built and when no line of that type was in the
        /// data.
        /// </summary>
        public InfoCardInformationLine GetLine(InfoCardInformationLine.LineType p_lineType) {
            if (_dictLines != null && _dictLines.ContainsKey(p_lineType)) {
                return _dictLines[p_lineType];
            }

            return null;
        }

        public void UpdateBeltaToMRAPText(string p_alphaValue, string p_betaValue, string p_MRAPValue) {
            _beltaTo.SetAlphaValue(p_alphaValue);
            _beltaTo.SetBetaValue(p_betaValue);
            _beltaTo.SetMRAPValue(p_MRAPValue);
        }

        /// <summary>
        /// Leaves the MRAP value as it was.
        /// </summary>
        public void UpdateBeltaToText(string p_alphaValue, string p_betaValue) {
            _beltaTo.SetAlphaValue(p_alphaValue);
            _beltaTo.SetBetaValue(p_betaValue);
        }

        #endregion

        #region Private methods

        private void CreateInfoLines(string                 p_firstCollum, 
                                     string                 p_secondCollum, 
                                     string                 p_alphaValue,
                                     string                 p_betaValue,
                                     string                 p_MRAPValue,
                                     List<LineDataStruct>   p_listLineData,
                                     LineColorsStruct       p_lineColors,
                                     BeltaToColorsStruct  p_beltaToColors) {

            // NORMAL values are the defaults, so a height type outside the switch falls back to
            // normal spacing and prefab.
            Static.PoolManager.PoolType poolType    = Static.PoolManager.PoolType.INFORMATION_LINE;
            float                       linesOffset = _LinesOffsetNormal;

            switch (_linesHeightType) {
                case LinesHeightType.NORMAL:
                    linesOffset = _LinesOffsetNormal;
                    poolType    = Static.PoolManager.PoolType.INFORMATION_LINE;

                    break;
                case LinesHeightType.COMPACT:
                    linesOffset = _LinesOffsetCompact;
                    poolType    = Static.PoolManager.PoolType.INFORMATION_LINE_COMPACT;

                    break;
            }

            if (_dictLines == null) {
                _dictLines = new Dictionary<InfoCardInformationLine.LineType, InfoCardInformationLine>();

                _header.InitializeLine(p_firstCollum, p_secondCollum, p_lineColors);
                // Places the header one line height below the panel origin; with a height of 0.2
                // the header sits at y = -0.2 and the next line starts from -0.2 - 0.1 = -0.3.
                _header.SetLocalPosition(new Vector3(0, -_header.GetLineHeight(), 0));

                float nextLinePositionHeight = _header.transform.localPosition.y - _header.GetLineHeight() / 2;

                for (int i = 0; i < p_listLineData.Count; i++) {
                    LineDataStruct lineData = p_listLineData[i];

                    // Reparenting under the panel makes the positions below relative to it.
                    InfoCardInformationLine infoCardLine = Static.PoolManager.Instance.Spawn(poolType, null, false, true).GetComponent<InfoCardInformationLine>();
                    infoCardLine.transform.SetParent(transform);

                    infoCardLine.InitializeLine(lineData, p_lineColors);

                    // Centers the line half its height plus the gap below the previous edge, then
                    // uses the y returned by SetLocalPosition to find its lower edge: from -0.3
                    // with gap 0.025 and height 0.1 the center is -0.375 and the next edge -0.425.
                    nextLinePositionHeight = infoCardLine.SetLocalPosition(new Vector3(0, nextLinePositionHeight - linesOffset - infoCardLine.GetLineHeight() / 2, 0)).y - infoCardLine.GetLineHeight() / 2;

                    // A duplicate lineType throws here, after its line has already been spawned
                    // and positioned.
                    _dictLines.Add(lineData.lineType, infoCardLine);
                }

                _beltaTo.InitializeBeltaTo(p_alphaValue, p_betaValue, p_MRAPValue, p_beltaToColors);
                // With an empty line list the block is measured from the header's lower edge.
                _beltaTo.SetLocalPosition(new Vector3(0, nextLinePositionHeight - linesOffset * 3 - _beltaTo.GetLineHeight() / 2, 0));
            } else {
                // Reset colors of all exising lines

                foreach (InfoCardInformationLine infoCardLine in _dictLines.Values) {
                    // Texts, line set and positions stay as first built; only colors follow the
                    // new mode.
                    infoCardLine.SetLineColors(p_lineColors);
                }
                _beltaTo.SetLineColors(p_beltaToColors);
                _header.SetLineColors(p_lineColors);
            }
        }

        /// <summary>
        /// Both color helpers only forward to InformationPanelColors with the same mode.
        /// </summary>
        private LineColorsStruct GetLineColorsByMode(ModeType p_colorsModeType) {
            return InformationPanelColors.GetLineColorsByMode(p_colorsModeType);
        }

        private BeltaToColorsStruct GetBeltaToColorsByMode(ModeType p_colorsModeType) {
            return InformationPanelColors.GetBeltaToColorsByMode(p_colorsModeType);
        }

        #endregion
    }
}

/*
 * Reads the hints for a region from the local Hint table and turns each row into a HintVO, keyed
 * by its state value. The query runs through the base class's async select, and the conversion
 * happens in the finish callback.
 */
using System;
using System.Collections.Generic;
using Albeza;
using Albeza.DataGateway;

namespace Beltato.Models
{
    public class HintModel : BaseModelProvider
    {
        private string _tableName;
        private string[] _arraySelectKeys;

        #region Public Functions
        public override void AInitialize()
        {
            base.AInitialize();

            _tableName = "Hint";
            // These columns are requested. Rows come back keyed by these names, which the
            // converters switch on.
            _arraySelectKeys = new string[] { "state", "initialDelay", "type", "mobileText", "standaloneText", "endConditionType", "finalDelay", "mode", "strategy" };
        }

        /// <summary>
        /// Matching rows are converted only after the async select finishes, so the callback is the
        /// only way to get the results.
        /// </summary>
        public void LoadAllHints(string p_region, Action<Dictionary<string, HintVO>> p_callbackFinish = null)
        {
            SqliteSelect getHintsFromRegion = new SqliteSelect(_tableName);
            getHintsFromRegion.AddSqliteKey(SelectType.NONE, _arraySelectKeys);
            getHintsFromRegion.AddSqliteWhere("region", p_region, WhereType.EQUAL);

            SelectDataFromTableAsync(getHintsFromRegion, (p_listResults) =>
            {
                Dictionary<string, HintVO> __dictResults = ConvertHintDataToDictHintVO(p_listResults);

                if (p_callbackFinish != null)
                {
                    p_callbackFinish(__dictResults);
                }
            });
        }
        #endregion

        #region Private Functions
        private HintVO ConvertHintDataToHintVO(Dictionary<string, string> p_dictHint)
        {
            HintVO __hintConverted = new HintVO();

            foreach (KeyValuePair<string, string> dictData in p_dictHint)
            {
                switch (dictData.Key)
                {
                    case "state":
                        __hintConverted.state = dictData.Value;
                        break;
                    case "initialDelay":
                        __hintConverted.initialDelay = int.Parse(dictData.Value);
                        break;
                    case "type":
                        __hintConverted.type = dictData.Value;
                        break;
                    case "mobileText":
                        __hintConverted.hintText = dictData.Value;
                        break;
                    case "endConditionType":
                        __hintConverted.endConditionType = dictData.Value;
                        break;
                    case "finalDelay":
                        __hintConverted.finalDelay = int.Parse(dictData.Value);
                        break;
                    case "mode":
                        __hintConverted.mode = (ModeType)Enum.Parse(typeof(ModeType), dictData.Value);
                        break;
                    case "strategy":
                        __hintConverted.strategy = (StrategyType)Enum.Parse(typeof(StrategyType), dictData.Value);
                        break;
                }
            }

            return __hintConverted;
        }

        /// <summary>
        /// A null list gives an empty dictionary. Each row becomes one HintVO stored under its
        /// state value.
        /// </summary>
        private Dictionary<string, HintVO> ConvertHintDataToDictHintVO(List<Dictionary<string, string>> p_listHints)
        {
            Dictionary<string, HintVO> __dictHintConverted = new Dictionary<string, HintVO>();

            if (p_listHints != null)
            {
                for (int i = 0; i < p_listHints.Count; i++)
                {
                    Dictionary<string, string> __dictHintNotData = p_listHints[i];

                    HintVO __hintConverted = new HintVO();

                    // Columns not named in the switch are ignored, so mobileText is selected but
                    // has no effect here.
                    foreach (KeyValuePair<string, string> dictData in __dictHintNotData)
                    {
                        switch (dictData.Key)
                        {
                            case "state":
                                __hintConverted.state = dictData.Value;
                                break;
                            case "initialDelay":
                                // int.Parse throws on empty or non-numeric text, and that
                                // exception ends the whole conversion.
                                __hintConverted.initialDelay = int.Parse(dictData.Value);
                                break;
                            case "type":
                                __hintConverted.type = dictData.Value;
                                break;
                            // In this path the standalone text becomes hintText.
                            case "standaloneText":
                                __hintConverted.hintText = dictData.Value;
                                break;
                            case "endConditionType":
                                __hintConverted.endConditionType = dictData.Value;
                                break;
                            case "finalDelay":
                                __hintConverted.finalDelay = int.Parse(dictData.Value);
                                break;
                            case "mode":
                                // Enum.Parse matches member names case-sensitively and throws on
                                // an unknown value.
                                __hintConverted.mode = (ModeType)Enum.Parse(typeof(ModeType), dictData.Value);
                                break;
                            case "strategy":
                                __hintConverted.strategy = (StrategyType)Enum.Parse(typeof(StrategyType), dictData.Value);
                                break;
                        }
                    }

                    // Dictionary.Add throws if two rows share a state, or if a row has no state
                    // value.
                    __dictHintConverted.Add(__hintConverted.state, __hintConverted);
                }
            }

            return __dictHintConverted;
        }
        #endregion
    }
}

/*
 * Shows a reusable briefing dialog. Its header names a trading strategy, and its level label and
 * message describe that strategy's experiment steps at a given level. Show copies the strategy and
 * level from the options into three Text fields and points the single confirm button at Hide with
 * the caller's callback. It then starts the shared fade-in from Popup<T>. The instance is created
 * on first access and kept, so every Show overwrites the text and listener left by the previous
 * one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.Static.Popup
{
    public class InstructionsPopup : Popup<InstructionPopupOpenOptions>
    {
        /// <summary>
        /// Resources path of the prefab that Instance loads; it must hold an InstructionsPopup
        /// component.
        /// </summary>
        const string RESOURCE_PATH = "Beltato/Static/InstructionsPopup";
       
        private static InstructionsPopup _instance;
        /// <summary>
        /// Instantiates the prefab under PopupManager's transform on first access, or again after
        /// the previous instance was destroyed, and otherwise returns the cached object. The new
        /// object is not deactivated here, so it keeps the active state the prefab was saved with
        /// until Show or Hide runs.
        /// </summary>
        public static InstructionsPopup Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = (UnityEngine.Object.Instantiate(Resources.Load(RESOURCE_PATH),
                            PopupManager.instance.transform) as GameObject)
                        .GetComponent<InstructionsPopup>();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Only SetInstructionsPopupText writes these: the header gets the strategy name, the level
        /// field "Level N" and the message the numbered steps.
        /// </summary>
        [UnityEngine.Header("Instructions Popup")]
        [SerializeField] private Text _textHeader;
        [SerializeField] private Text _textMessage;
        [SerializeField] private Text _textLevel;

        /// <summary>
        /// The only control; clicking it starts the close fade.
        /// </summary>
        [SerializeField] private Button _buttonConfirm;

        /// <summary>
        /// There is no IsHidden check here, so a call while the popup is open rewrites the text and
        /// restarts the open fade from the current alpha.
        /// </summary>
        public override void Show(InstructionPopupOpenOptions p_openOptions, Action p_callbackFinish = null)
        {
            // The text is set before base.Show activates the object, so the first visible frame
            // already shows the new content.
            SetInstructionsPopupText(p_openOptions.StrategyType, p_openOptions.Level);
            
            // Removing old listeners keeps a reused instance from invoking the callbacks of
            // earlier Show calls on one click.
            _buttonConfirm.onClick.RemoveAllListeners();
            // The finish callback goes to Hide, not to base.Show, so it runs only after the close
            // fade completes.
            _buttonConfirm.onClick.AddListener(() => Hide(p_callbackFinish));
            base.Show(p_openOptions, p_callbackFinish);
        }

        /// <summary>
        /// The header depends only on the strategy. The level label and message are written only
        /// for levels the strategy has text for, so any other level (0, 4, negative) leaves both as
        /// the previous Show wrote them. A strategy with no case leaves all three fields unchanged.
        /// The default level of 1 applies only to direct calls; Show always passes the options'
        /// Level.
        /// </summary>
        private void SetInstructionsPopupText(StrategyType p_strategy, int p_level = 1)
        {
            switch (p_strategy)
            {
                // MOMENTUM covers levels 1 to 3; for example, level 2 sets "Level 2" and the
                // four-step message that begins with choosing the analysis start date.
                case StrategyType.MOMENTUM:
                    _textHeader.text = "MOMENTUM";
                    if (p_level == 1)
                    {
                        _textLevel.text = "Level 1";
                        _textMessage.text = "In this experiment, you will:\n\n" +
                                            "1. Watch 2 stocks over a 52-weeks analysis period\n\n" +
                                            "2. Calculate the momentum (slope) and its reliability (goodness of fit)\n\n" +
                                            "3. Take long and/or short positions based on momentum direction\n\n" +
                                            "4. Hold the positions till the end of a 26-week trading period";
                    }
                    else if (p_level == 2)
                    {
                        _textLevel.text = "Level 2";
                        _textMessage.text = "In this experiment, you will:\n\n" +
                                            "1. Choose the analysis start date - understand the importance of a reliable data set\n\n" +
                                            "2. Watch 4 stocks over a 52-weeks analysis period and calculate momentum\n\n" +
                                            "3. Take positions based on momentum direction, reliability and market neutrality\n\n" +
                                            "4. Hint: Sector neutrality is being equally long and short within same industry";
                    }
                    else if (p_level == 3)
                    {
                        _textLevel.text = "Level 3";
                        _textMessage.text = "In this experiment, you will:\n\n" +
                                            "1. Observe analysis period with more stocks\n\n" +
                                            "2. Group stocks into baskets and trade on the baskets\n\n" +
                                            "3. Hint: Watch what happens to portfolio risk with more stocks";

                    }
                    break;
                // PAIRS_TRADING also covers levels 1 to 3, with the same level-label pattern.
                case StrategyType.PAIRS_TRADING:
                    _textHeader.text = "PAIRS TRADING";

                    if (p_level == 1)
                    {
                        _textLevel.text = "Level 1";
                        _textMessage.text = "In this experiment, you will:\n\n" +
                                            "1. Watch 4 stocks over a 52-weeks analysis period\n\n" +
                                            "2. Create pairs between stocks in the same industry\n\n" +
                                            "3. In the trading period, take positions when the pairs deviate close to 2-sigma\n\n" +
                                            "4. Close positions when the pairs close back to 0-sigma";
                    }
                    else if (p_level == 2)
                    {
                        _textLevel.text = "Level 2";
                        _textMessage.text = "In this experiment, you will:\n\n" +
                                            "1. Repeat with more stocks\n\n" +
                                            "2. Choose the analysis start date\n\n" +
                                            "3. Hint: See what happens when you relax pairing and trading rule\n\n";
                    }
                    else if (p_level == 3)
                    {
                        _textLevel.text = "Level 3";
                        _textMessage.text = "In this experiment, you will repeat:\n\n" +
                                            "1. Repeat with even more stocks\n\n" +
                                            "2. See how quickly pair combinations multiply with larger sets";
                    }
                    break;
                // The header shows "VALUE" rather than the full enum name; levels 1 to 3 have
                // text.
                case StrategyType.VALUE_INVESTING:
                    _textHeader.text = "VALUE";

                    if (p_level == 1)
                    {
                        _textLevel.text = "Level 1";
                        _textMessage.text = "In this experiment, you will:\n\n" +
                                            "1. Get your first experience with accounting attributes\n\n" +
                                            "2. Create the book to market ratio for the entire universe\n\n" +
                                            "3. Observe if high B/M stocks outperform low B/M groups";
                    }
                    else if (p_level == 2)
                    {
                        _textLevel.text = "Level 2";
                        _textMessage.text = "In this experiment, you will:\n\n" +
                                            "1. Create the earnings to price ratio for the entire universe\n\n" +
                                            "2. Observe if high E/P groups outperform low E/P groups";
                    }
                    else if (p_level == 3)
                    {
                        _textLevel.text = "Level 3";
                        _textMessage.text = "In this experiment, you will:\n\n" +
                                            "1. Create both B/M and E/P ratios\n\n" +
                                            "2. Observe if high B/M & E/P  group combinations outperform low B/M &E/P group combinations";
                    }
                    break;
                // ACCRUAL has text for level 1 only; levels 2 and 3 change the header but keep the
                // previous level label and message.
                case StrategyType.ACCRUAL:

                    _textHeader.text = "ACCRUAL";

                    if (p_level == 1)
                    {
                        _textLevel.text = "Level 1";
                        _textMessage.text = "In this experiment, you will:\n\n" +
                                            "1. Create E/P and Accrual/Total Asset ratios\n\n" +
                                            "2. Observe if high E/P and low Accr/TA groups outperform low E/P and high Accr/TA groups";
                    }
                    break;
                // F_SCORE sets only the header, so the level label and message always remain from
                // the previous Show.
                case StrategyType.F_SCORE:

                    _textHeader.text = "F-Score";

                    break;
            }
        }
    }

}

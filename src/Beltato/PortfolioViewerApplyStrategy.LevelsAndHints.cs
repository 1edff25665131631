/*
 * Copies business objects out of a card into pooled instances and returns those copies to their
 * pools, builds the competition breadcrumb levels on the front view, maps a date to a time range,
 * and builds the strategy steps. It also stores whether each hint sequence should show, in
 * PlayerPrefs, and runs those hint sequences one tap at a time. Each stage shows its hints and
 * stores a closure in the shared _onTapAnywhere. CheckHideHintsOnClick runs that closure on a
 * mouse press; it hides the stage and, often after a 0.5 second timer kept in
 * _hintShowDelayNodule, shows the next stage or calls the finish callback. StepStart reveals the
 * front view and then picks the latest-date or earlier-date step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beltato.Static;
using Albeza;


namespace Beltato
{
    public partial class PortfolioViewerApplyStrategy : ApplyStrategy
    {
        /// <summary>
        /// Builds a free-standing copy of p_businessObject drawn at the same place as the original
        /// inside p_card. A pooled instance of the matching kind is spawned and initialized with a
        /// Clone of the source's serialized data, so the copy gets its own data object. The copy is
        /// then positioned, made opaque and given no collider. With p_removeFromCard left at its
        /// default of true, the original is taken off the card only after the copy has been
        /// positioned, because the position is read from the card.
        /// </summary>
        private BusinessObject CreateBusinessObjectCopy(BusinessObject p_businessObject, Card p_card, bool p_removeFromCard = true)
        {
            BusinessObject newBusinessObject = null;

            // The pool chosen here must match the one RemoveBusinessObjectCopies picks, so objects
            // go back to the pool they came from. For example, an ETF comes from PoolType.ETF and
            // returns to PoolType.ETF.
            switch (p_businessObject.GetBusinessObjectType())
            {
                case BusinessObject.BusinessObjectType.PORTFOLIO:
                    newBusinessObject = PoolManager.Instance.Spawn(PoolManager.PoolType.PORTFOLIO).GetComponent<Portfolio>();
                    newBusinessObject.AInitialize((PortfolioSerializedData)((p_businessObject.GetBusinessObjectData() as PortfolioSerializedData).Clone()));
                    break;
                case BusinessObject.BusinessObjectType.POSITION:
                    newBusinessObject = PoolManager.Instance.Spawn(PoolManager.PoolType.POSITION).GetComponent<Position>();
                    newBusinessObject.AInitialize((PositionSerializedData)((p_businessObject.GetBusinessObjectData() as PositionSerializedData).Clone()));
                    break;
                case BusinessObject.BusinessObjectType.SECURITY:
                    // Securities are split further by security type, because groups, equities,
                    // ETFs and mutual funds each have their own pool and serialized data class.
                    // ETFs and mutual funds share the PredefinedSecurity component but come from
                    // different pools.
                    if ((p_businessObject as Security).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                    {
                        newBusinessObject = PoolManager.Instance.Spawn(PoolManager.PoolType.SECURITY_GROUP).GetComponent<SecurityGroup>();
                        newBusinessObject.AInitialize((SecurityGroupSerializedData)((p_businessObject.GetBusinessObjectData() as SecurityGroupSerializedData).Clone()));
                    }
                    else if ((p_businessObject as Security).GetSecurityType() == Security.SecurityType.EQUITY)
                    {
                        newBusinessObject = PoolManager.Instance.Spawn(PoolManager.PoolType.EQUITY).GetComponent<Equity>();
                        newBusinessObject.AInitialize((EquitySerializedData)((p_businessObject.GetBusinessObjectData() as EquitySerializedData).Clone()));
                    }
                    else if ((p_businessObject as Security).GetSecurityType() == Security.SecurityType.ETF)
                    {
                        newBusinessObject = PoolManager.Instance.Spawn(PoolManager.PoolType.ETF).GetComponent<PredefinedSecurity>();
                        newBusinessObject.AInitialize((PredefinedSecuritySerializedData)((p_businessObject.GetBusinessObjectData() as PredefinedSecuritySerializedData).Clone()));
                    }
                    else if ((p_businessObject as Security).GetSecurityType() == Security.SecurityType.MUTUAL_FUNDS)
                    {
                        newBusinessObject = PoolManager.Instance.Spawn(PoolManager.PoolType.MUTUAL_FUND).GetComponent<PredefinedSecurity>();
                        newBusinessObject.AInitialize((PredefinedSecuritySerializedData)((p_businessObject.GetBusinessObjectData() as PredefinedSecuritySerializedData).Clone()));
                    }
                    break;
                case BusinessObject.BusinessObjectType.CASH:
                    newBusinessObject = PoolManager.Instance.Spawn(PoolManager.PoolType.CASH).GetComponent<Cash>();
                    newBusinessObject.AInitialize((CashSerializedData)((p_businessObject.GetBusinessObjectData() as CashSerializedData).Clone()));
                    break;
                case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
                    newBusinessObject = PoolManager.Instance.Spawn(PoolManager.PoolType.COMPOSITE_INDEX).GetComponent<CompositeIndex>();
                    newBusinessObject.AInitialize((CompositeIndexSerializedData)((p_businessObject.GetBusinessObjectData() as CompositeIndexSerializedData).Clone()));
                    break;
                default:
                    // Kinds of business object without a case here are rejected before any
                    // positioning happens.
                    throw new ArgumentException(string.Format("{0} not supported", p_businessObject.GetBusinessObjectType()));
            }

            // The position is the object's offset inside the card plus the card's own position.
            // GetCardData(true) is read here, before the original is removed further down.
            newBusinessObject.transform.localPosition = p_card.GetBusinessObjectPositionInsideCard(newBusinessObject) + p_card.GetCardData(true).cardPosition;
            newBusinessObject.SetAlpha(1);
            // The collider is turned off so the copy does not react to taps or physics.
            newBusinessObject.SetColliderEnabled(false);
            // The copy is sized to the card's current size, so it matches the original that it
            // overlays.
            newBusinessObject.UpdateGraphicsRendering(p_card.GetCardSize());

            if (p_removeFromCard)
                p_card.RemoveBusinessObject(p_businessObject);            

            return newBusinessObject;
        }

        /// <summary>
        /// Despawns every copy in p_listBusinessObjects and empties the list. Each object's events
        /// are cleared first, so a reused pooled instance does not carry old handlers.
        /// </summary>
        private void RemoveBusinessObjectCopies(List<BusinessObject> p_listBusinessObjects)
        {
            for (int i = 0; i < p_listBusinessObjects.Count; ++i)
            {
                var businessObject = p_listBusinessObjects[i];

                // The item is removed and i is stepped back, so every pass reads index 0 again.
                // For example, with three items the loop takes item 0 three times and ends with
                // Count at 0 and i at 0.
                p_listBusinessObjects.RemoveAt(i);
                i--;

                businessObject.ClearEvents();

                PoolManager.PoolType poolType;
                switch (businessObject.GetBusinessObjectType())
                {
                    case BusinessObject.BusinessObjectType.CASH:
                        poolType = PoolManager.PoolType.CASH;
                        break;
                    case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
                        poolType = PoolManager.PoolType.COMPOSITE_INDEX;
                        break;
                    case BusinessObject.BusinessObjectType.PORTFOLIO:
                        poolType = PoolManager.PoolType.PORTFOLIO;
                        break;
                    case BusinessObject.BusinessObjectType.POSITION:
                        poolType = PoolManager.PoolType.POSITION;
                        break;
                    case BusinessObject.BusinessObjectType.SECURITY:
                        // Any security type that is not a group, mutual fund or ETF is treated as
                        // an Equity and returned to the EQUITY pool. The symbol text is shown
                        // again on predefined securities and equities before they go back to the
                        // pool.
                        switch ((businessObject as Security).GetSecurityType())
                        {
                            case Security.SecurityType.SECURITY_GROUP:
                                poolType = PoolManager.PoolType.SECURITY_GROUP;
                                break;
                            case Security.SecurityType.MUTUAL_FUNDS:
                                poolType = PoolManager.PoolType.MUTUAL_FUND;
                                (businessObject as PredefinedSecurity).ShowSymbolText();
                                break;
                            case Security.SecurityType.ETF:
                                poolType = PoolManager.PoolType.ETF;
                                (businessObject as PredefinedSecurity).ShowSymbolText();
                                break;

                            default:
                                poolType = PoolManager.PoolType.EQUITY;
                                (businessObject as Equity).ShowSymbolText();
                                break;
                        }
                        break;
                    default:
                        throw new ArgumentException(string.Format("{0} not supported", businessObject.GetBusinessObjectType()));
                }
                PoolManager.Instance.Despawn(poolType, businessObject.gameObject);
            }
        }
        
        /// <summary>
        /// Adds a breadcrumb level for a master portfolio. It is labelled "Home" when the ID equals
        /// the signed-in user's ID and "Master" otherwise. Unlike the other overloads, this one
        /// calls AddLevelAtLeftToCompetition.
        /// </summary>
        private void AddLevelToCompetitionRightToLeft(string p_portfolioOrUserID, bool p_isCurrentLevel)
        {
            if (p_portfolioOrUserID == BeltatoBackend.instance.UserManager.User.userID)
            {
                ((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).AddLevelAtLeftToCompetition("Home", p_portfolioOrUserID, p_isCurrentLevel);
            }
            else
            {
                ((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).AddLevelAtLeftToCompetition("Master", p_portfolioOrUserID, p_isCurrentLevel);
            }            
        }

        /// <summary>
        /// Adds a level labelled with the strategy's display name from
        /// BeltatoBackend.GetStrategyName. Only the five listed strategy types are handled; any
        /// other type only logs an error, and no level is added.
        /// </summary>
        private void AddLevelToCompetitionRightToLeft(string p_portfolioOrUserID, StrategyType p_strategyType, bool p_isCurrentLevel)
        {
            switch(p_strategyType)
            {                
                case StrategyType.MINVOL:
                case StrategyType.MAXVOL:
                case StrategyType.BUILTIN:
                case StrategyType.DIVIDEND:
                case StrategyType.LINTNERHEURISTIC:
                    ((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).AddLevelToCompetitionRightToLeft(BeltatoBackend.GetStrategyName(p_strategyType), p_portfolioOrUserID, p_isCurrentLevel);
                    break;
                default:
                    Debug.LogError(p_strategyType + " case not implemented.");
                    break;
            }
        }

        /// <summary>
        /// Dispatches on portfolio type. MASTER uses the user-or-portfolio overload and STRATEGY
        /// uses the strategy-name overload. STRATEGY_SUB must go through the int overload with a
        /// subportfolio number, so here it only logs an error and adds nothing.
        /// </summary>
        private void AddLevelToCompetitionRightToLeft(string p_portfolioOrUserID, PortfolioType p_portfolioType, StrategyType p_strategyType, bool p_isCurrentLevel)
        {
            switch(p_portfolioType)
            {
                case PortfolioType.MASTER:
                    AddLevelToCompetitionRightToLeft(p_portfolioOrUserID, p_isCurrentLevel);
                    break;
                case PortfolioType.STRATEGY:
                    AddLevelToCompetitionRightToLeft(p_portfolioOrUserID, p_strategyType, p_isCurrentLevel);
                    break;
                case PortfolioType.STRATEGY_SUB:
                    Debug.LogError("Wrong overload used!");
                    break;
                default:
                    Debug.LogError(p_portfolioType + " case not implemented.");
                    break;
            }
        }

        /// <summary>
        /// Labels the level "Subportfolio " followed by the number. For example, 2 gives
        /// "Subportfolio 2".
        /// </summary>
        private void AddLevelToCompetitionRightToLeft(string p_portfolioOrUserID, int p_subportfolioNumber, bool p_isCurrentLevel)
        {
            ((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).AddLevelToCompetitionRightToLeft("Subportfolio " + p_subportfolioNumber, p_portfolioOrUserID, p_isCurrentLevel);
        }


        private TimePerspectiveView.SliderModeType _timeViewSliderModeType = TimePerspectiveView.SliderModeType.SELECT_DATE;

        /// <summary>
        /// Returns the smallest range, counted back from p_latestDate, that still contains p_date.
        /// The checks compare ticks from the narrowest range to the widest, and each bound is
        /// inclusive. For example, a date two months before the latest fails the one-month check,
        /// passes the three-month check and returns THREE_MONTHS. A date equal to the latest
        /// returns ONE_MONTH.
        /// </summary>
        private CompetitionHUDManager.TimeRangeType GetMinorTimeRangeForDate(DateTime p_date, DateTime p_latestDate)
        {
            CompetitionHUDManager.TimeRangeType timeRange = CompetitionHUDManager.TimeRangeType.NONE;

            // A date after the latest date has no range, so it throws instead of returning a
            // value.
            if (p_date > p_latestDate)
                throw new ArgumentOutOfRangeException(p_date + " cannot be greater than latest date: " + p_latestDate);

            // AddMonths keeps the time of day of p_latestDate, so a date exactly one month earlier
            // at the same time still counts as ONE_MONTH.
            if (p_date.Ticks >= p_latestDate.AddMonths(-1).Ticks)
                timeRange = CompetitionHUDManager.TimeRangeType.ONE_MONTH;
            else if (p_date.Ticks >= p_latestDate.AddMonths(-3).Ticks)
                timeRange = CompetitionHUDManager.TimeRangeType.THREE_MONTHS;
            else if (p_date.Ticks >= p_latestDate.AddMonths(-6).Ticks)
                timeRange = CompetitionHUDManager.TimeRangeType.SIX_MONTHS;
            else if (p_date.Ticks >= p_latestDate.AddYears(-1).Ticks)
                timeRange = CompetitionHUDManager.TimeRangeType.ONE_YEAR;
            else
                timeRange = CompetitionHUDManager.TimeRangeType.ONE_YEAR;

            return timeRange;
        }

        /// <summary>
        /// Returns a new step object for each step type this strategy defines. Any other type goes
        /// to the base strategy's factory. Each call builds a fresh instance, so no step state is
        /// carried over between activations.
        /// </summary>
        protected override Strategy.StrategyStep CreateStep(Strategy.StepType p_step)
        {
            switch (p_step)
            {
                case Strategy.StepType.START:
                    {
                        return new StepStart();
                    }
                case Strategy.StepType.FRONTVIEW_LATEST_DATE:
                    {
                        return new StepFrontViewLatestDate();
                    }
                case Strategy.StepType.FRONTVIEW_EARLIER_DATE:
                    {
                        return new StepFrontViewEarlierDate();
                    }
                case Strategy.StepType.FRONTVIEW_PLAYBACK:
                    {
                        return new StepFrontViewPlayback();
                    }
                case Strategy.StepType.TIMEVIEW_SELECT_CARD:
                    {
                        return new StepTimeViewSelectCard();
                    }
                case Strategy.StepType.SANDBOX_CREATE_GROUPS:
                    {
                        return new StepSandboxCreateGroups();
                    }
                case Strategy.StepType.SANDBOX_CREATE_PAIRS:
                    {
                        return new StepSandboxCreatePairs();
                    }
                case Strategy.StepType.SANDBOX_TO_FRONTVIEW:
                    {
                        return new StepSandboxToFrontView();
                    }
                case Strategy.StepType.SELECT_EQUITIES:
                    {
                        return new StepSelectEquities();
                    }
                default:
                    {
                        return base.CreateStep(p_step);
                    }
            }
        }

        /// <summary>
        /// PlayerPrefs.GetInt returns 0 for a key that has never been set, so each hint shows until
        /// its Block method stores -1. Any stored nonzero value hides the hint. Each Get and Block
        /// pair must use the same key string.
        /// </summary>
        protected bool GetShowCompeteMasterHints()
        {
            return (PlayerPrefs.GetInt("showCompeteMasterHints") == 0);
        }

        protected bool GetShowCompeteFreeformHints()
        {
            return (PlayerPrefs.GetInt("showCompeteFreeformHints") == 0);
        }

        protected bool GetShowCreateStrategyPortfolioHints()
        {
            // The key used here carries a "Compete" prefix that the method name does not.
            // BlockCompeteCreateStrategyPortfolioHints writes to the same key.
            return (PlayerPrefs.GetInt("showCompeteCreateStrategyPortfolioHints") == 0);
        }

        protected bool GetShowGridViewHint()
        {
            return (PlayerPrefs.GetInt("showCompeteGridViewHints") == 0);
        }

        protected bool GetShowSubPortfolioHint()
        {
            return (PlayerPrefs.GetInt("showCompeteSubPortfolioHints") == 0);
        }

        protected void BlockCompeteMasterHints()
        {
            // Stores -1, which makes the matching Get method return false from now on, including
            // in later sessions.
            PlayerPrefs.SetInt("showCompeteMasterHints", -1);
        }

        protected void BlockCompeteFreeformHints()
        {
            PlayerPrefs.SetInt("showCompeteFreeformHints", -1);
        }

        protected void BlockCompeteCreateStrategyPortfolioHints()
        {
            PlayerPrefs.SetInt("showCompeteCreateStrategyPortfolioHints", -1);
        }

        protected void BlockCompeteGridViewHints()
        {
            PlayerPrefs.SetInt("showCompeteGridViewHints", -1);
        }

        protected void BlockCompeteSubPortfolioHints()
        {
            PlayerPrefs.SetInt("showCompeteSubPortfolioHints", -1);
        }

        /// <summary>
        /// Starts the two-stage master-portfolio hint sequence. Lateral trigger gestures on the
        /// front view are turned off first, so swipes cannot change the level while the hints are
        /// on screen. Stage 2 turns them back on.
        /// </summary>
        protected void ShowCompeteMasterHints(Vector3 p_masterPortfolioPosition, Action p_callbackFinish)
        {
            TryEnableLateralTriggerGestures(_dictViews[View.ViewType.FRONT_VIEW] as FrontView, false);

            ShowCompeteMasterHints_1(p_masterPortfolioPosition, p_callbackFinish);
        }

        /// <summary>
        /// Stage 1 shows a centered message in the middle of the screen. The first tap hides it
        /// and, after 0.5 seconds, shows stage 2.
        /// </summary>
        private void ShowCompeteMasterHints_1(Vector3 p_masterPortfolioPosition, Action p_callbackFinish)
        {
            HintOptions l_hintOptions1 = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            HintManager.instance.ShowNewRectangleHintAtScreenPosition("COMPETE_MASTER_PORTFOLIO", false, 900, new Vector2((float)CameraManager.instance.screenWidth / 2f, (float)CameraManager.instance.screenHeight / 2f), l_hintOptions1);

            _onTapAnywhere = () =>
            {
                // The handler clears itself first, so further taps during the 0.5 second delay do
                // nothing.
                _onTapAnywhere = null;

                HintManager.instance.HideTargetHint("COMPETE_MASTER_PORTFOLIO", HintManager.HintTransitionType.NONE);

                _hintShowDelayNodule = Timer.WaitSeconds(0.5f, () =>
                {
                    ShowCompeteMasterHints_2(p_masterPortfolioPosition, p_callbackFinish);
                });

                return;
            };
        }

        /// <summary>
        /// Stage 2 puts an arrow hint beside the master portfolio, on the side facing the screen
        /// center. For x &gt;= 0 the pivot is LEFT, the anchor is moved 1 unit toward negative x
        /// and the direction passed is Vector2.right. For example, a portfolio at x = 2 gets its
        /// hint anchored at x = 1. For x &lt; 0 everything is mirrored.
        /// </summary>
        private void ShowCompeteMasterHints_2(Vector3 p_masterPortfolioPosition, Action p_callbackFinish)
        {
            HintManager.PivotType l_pivotType = HintManager.PivotType.RIGHT;
            float l_arrowDirectionSignal = 1.0f;
            Vector2 l_force = Vector2.left;
            if(p_masterPortfolioPosition.x >= 0)
            {
                l_pivotType = HintManager.PivotType.LEFT;
                l_arrowDirectionSignal = -1.0f;
                l_force = Vector2.right;
            }

            HintOptions l_hintOptions2 = new HintOptions(l_pivotType, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            HintManager.instance.ShowNewRectangleArrowHintAtWorldPosition("COMPETE_MASTER_PORTFOLIO_ACTION", l_force, 900, p_masterPortfolioPosition + new Vector3(l_arrowDirectionSignal, 0.0f, 0.0f), l_hintOptions2);

            _onTapAnywhere = () =>
            {
                _onTapAnywhere = null;

                // Gestures stay off while data for a date is still downloading. Otherwise, turning
                // them back on here could let the user change level in the middle of a load.
                if (_isDownloadingDataForDate == false)
                    TryEnableLateralTriggerGestures(_dictViews[View.ViewType.FRONT_VIEW] as FrontView, true);

                HintManager.instance.HideTargetHint("COMPETE_MASTER_PORTFOLIO_ACTION", HintManager.HintTransitionType.NONE);                        

                if (p_callbackFinish != null)
                    p_callbackFinish.Invoke();
            };
        }

        /// <summary>
        /// Shows the freeform hint at 70% of the screen height. After a tap and a 0.5 second delay,
        /// it moves on to the grid-view hint, which calls p_callbackFinish.
        /// </summary>
        protected void ShowFreeformHints(Action p_callbackFinish = null)
        {
            HintOptions l_hintOptions1 = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            HintManager.instance.ShowNewRectangleHintAtScreenPosition("COMPETE_FREEFORM", false, 900, new Vector2((float)CameraManager.instance.screenWidth / 2f, (float)CameraManager.instance.screenHeight * 0.7f), l_hintOptions1);

            _onTapAnywhere = () =>
            {
                HintManager.instance.HideTargetHint("COMPETE_FREEFORM", HintManager.HintTransitionType.NONE);                

                _hintShowDelayNodule = Timer.WaitSeconds(0.5f, () =>
                {
                    // Here the tap handler is cleared inside the delayed callback, not at the
                    // start of the tap as in the other stages. ShowMarketGridViewHints_1 then
                    // installs its own handler.
                    _onTapAnywhere = null;

                    ShowMarketGridViewHints_1(p_callbackFinish);
                });

                return;
            };
        }

        /// <summary>
        /// Points an arrow toward the lower-right corner of the screen, at 90% of the width and 5%
        /// of the height. The next tap hides it and calls p_callbackFinish, if one was given.
        /// </summary>
        private void ShowMarketGridViewHints_1(Action p_callbackFinish)
        {
            HintOptions l_hintOptions = new HintOptions(HintManager.PivotType.LEFT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            HintManager.instance.ShowNewRectangleArrowHintAtScreenPosition("COMPETE_GRID_VIEW_ACTION", Vector2.right, 850, new Vector2((float)CameraManager.instance.screenWidth * 0.9f, (float)CameraManager.instance.screenHeight * 0.05f), l_hintOptions);

            _onTapAnywhere = () =>
            {
                HintManager.instance.HideTargetHint("COMPETE_GRID_VIEW_ACTION", HintManager.HintTransitionType.NONE);

                _onTapAnywhere = null;

                if (p_callbackFinish != null)
                    p_callbackFinish.Invoke();
            };
        }

        /// <summary>
        /// Runs the hint stages for the master-portfolio info card. The card's inputs are turned
        /// off here, so taps only advance the hints, and stage 4 turns them back on.
        /// </summary>
        protected void ShowMasterPortfolioHints(CompeteMasterPortfolioInfoCard p_infoCard)
        {
            p_infoCard.EnableInputs(false, true);

            ShowMasterPortfolioHints_1(p_infoCard);

            return;
        }

        /// <summary>
        /// Stage 1 outlines the portfolio preview and anchors the text hint to that outline by its
        /// key. The outline must therefore be shown first, and both keys are hidden together on the
        /// tap.
        /// </summary>
        private void ShowMasterPortfolioHints_1(CompeteMasterPortfolioInfoCard p_infoCard)
        {
            HintOptions l_hintOptions1 = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            // The outline size is converted into hint-canvas units, while its position stays in
            // world space.
            HintManager.instance.ShowNewRectangleOutlineHintAtWorldPosition("RECTANGLE_OUTLINE", HintManager.instance.ConvertDimensionToHintCanvasDimensions(p_infoCard.GetPortfolioPreviewOutlineDimension()), p_infoCard.GetPortfolioPreviewPosition(), l_hintOptions1);

            HintOptions l_hintOptions2 = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            HintManager.instance.ShowNewRectangleHintAtHint("COMPETE_MASTER_PORTFOLIO_CONTENTS_PRESENTATION", "RECTANGLE_OUTLINE", false, 900, HintManager.AlignmentType.NONE, l_hintOptions2);

            _onTapAnywhere = () =>
            {
                _onTapAnywhere = null;

                HintManager.instance.HideTargetHint("RECTANGLE_OUTLINE", HintManager.HintTransitionType.NONE);
                HintManager.instance.HideTargetHint("COMPETE_MASTER_PORTFOLIO_CONTENTS_PRESENTATION", HintManager.HintTransitionType.NONE);

                _hintShowDelayNodule = Timer.WaitSeconds(0.5f, () =>
                {
                    ShowMasterPortfolioHints_2(p_infoCard);
                });

                return;
            };
        }

        /// <summary>
        /// Stage 2 outlines the create-portfolio buttons and puts its text hint at the card's world
        /// position, with the same centered options.
        /// </summary>
        private void ShowMasterPortfolioHints_2(CompeteMasterPortfolioInfoCard p_infoCard)
        {
            HintOptions l_hintOptions1 = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            HintManager.instance.ShowNewRectangleOutlineHintAtWorldPosition("RECTANGLE_OUTLINE_1", HintManager.instance.ConvertDimensionToHintCanvasDimensions(p_infoCard.GetCreatePortfolioButtonsOutlineDimension()), p_infoCard.GetCreatePortfolioButtonsOutlinePosition(), l_hintOptions1);

            HintManager.instance.ShowNewRectangleHintAtWorldPosition("COMPETE_CREATE_SUBPORTFOLIO", false, 900, p_infoCard.transform.position, l_hintOptions1);

            _onTapAnywhere = () =>
            {
                _onTapAnywhere = null;

                HintManager.instance.HideTargetHint("RECTANGLE_OUTLINE_1", HintManager.HintTransitionType.NONE);
                HintManager.instance.HideTargetHint("COMPETE_CREATE_SUBPORTFOLIO", HintManager.HintTransitionType.NONE);

                _hintShowDelayNodule = Timer.WaitSeconds(0.5f, () =>
                {
                    ShowMasterPortfolioHints_3(p_infoCard);
                });

                return;
            };
        }

        /// <summary>
        /// Stage 3 outlines the freeform button. On the tap it goes straight to stage 4, with no
        /// 0.5 second delay.
        /// </summary>
        private void ShowMasterPortfolioHints_3(CompeteMasterPortfolioInfoCard p_infoCard)
        {
            HintOptions l_hintOptions1 = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            HintManager.instance.ShowNewRectangleOutlineHintAtWorldPosition("RECTANGLE_OUTLINE_2", HintManager.instance.ConvertDimensionToHintCanvasDimensions(p_infoCard.GetFreeformButtonOutlineDimension()), p_infoCard.GetFreeformButtonOutlinePosition(), l_hintOptions1);

            HintManager.instance.ShowNewRectangleHintAtWorldPosition("COMPETE_FREEFORM_POSITIONS_VIEW", false, 900, p_infoCard.transform.position, l_hintOptions1);

            _onTapAnywhere = () =>
            {
                _onTapAnywhere = null;

                HintManager.instance.HideTargetHint("RECTANGLE_OUTLINE_2", HintManager.HintTransitionType.NONE);
                HintManager.instance.HideTargetHint("COMPETE_FREEFORM_POSITIONS_VIEW", HintManager.HintTransitionType.NONE);

                ShowMasterPortfolioHints_4(p_infoCard);
            };
        }

        /// <summary>
        /// Ends the sequence. The card's inputs are set back to the strategy's inputsEnabled value
        /// rather than always true, and the tap handler is cleared.
        /// </summary>
        private void ShowMasterPortfolioHints_4(CompeteMasterPortfolioInfoCard p_infoCard)
        {
            p_infoCard.EnableInputs(inputsEnabled, true);

            _onTapAnywhere = null;
        }

        /// <summary>
        /// A single-stage hint. It outlines the create info card's sliders and anchors a text hint
        /// to that outline. One tap hides both, and no callback is run afterwards.
        /// </summary>
        protected void ShowCompeteCreateStrategyPortfolioHints(FrontView p_frontView)
        {
            HintOptions l_hintOptions1 = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.CENTER, true);
            HintManager.instance.ShowNewRectangleOutlineHintAtWorldPosition("RECTANGLE_OUTLINE", HintManager.instance.ConvertDimensionToHintCanvasDimensions(p_frontView.GetCompeteCreateInfoCardSlidersOutlineDimension()), p_frontView.GetCompeteCreateInfoCardSlidersOutlinePosition(), l_hintOptions1);

            HintOptions l_hintOptions2 = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            HintManager.instance.ShowNewRectangleHintAtHint("COMPETE_CREATE_PORTFOLIO_SLIDERS", "RECTANGLE_OUTLINE", false, 900, HintManager.AlignmentType.NONE, l_hintOptions2);

            _onTapAnywhere = () =>
            {
                _onTapAnywhere = null;

                HintManager.instance.HideTargetHint("RECTANGLE_OUTLINE", HintManager.HintTransitionType.NONE);
                HintManager.instance.HideTargetHint("COMPETE_CREATE_PORTFOLIO_SLIDERS", HintManager.HintTransitionType.NONE);

                return;
            };
        }

        protected void ShowStrategyPortfolioHints()
        {
        }

        /// <summary>
        /// Shows a balloon hint near the top-left of the screen, at 12% of the width and 93% of the
        /// height. The next tap hides it and calls p_callbackFinish, if one was given.
        /// </summary>
        protected void ShowSubPortfolioHints(Action p_callbackFinish = null)
        {
            HintOptions l_hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            HintManager.instance.ShowNewRectangleBalloonHintAtScreenPosition("COMPETE_MASTER_PORTFOLIO_ACTION_2", 800, new Vector2(CameraManager.instance.screenWidth * 0.12f, CameraManager.instance.screenHeight * 0.93f), 0.8f, l_hintOptions);

            _onTapAnywhere = () =>
            {
                HintManager.instance.HideTargetHint("COMPETE_MASTER_PORTFOLIO_ACTION_2", HintManager.HintTransitionType.NONE);

                _onTapAnywhere = null;

                if (p_callbackFinish != null)
                    p_callbackFinish.Invoke();
            };
        }

        /// <summary>
        /// Shows a hint pivoted at its top-left corner, placed near the right edge at 97% of the
        /// width and 10% of the height. The next tap hides it and calls p_callbackFinish.
        /// </summary>
        protected void ShowGridViewHints(Action p_callbackFinish)
        {
            HintOptions l_hintOptions1 = new HintOptions(HintManager.PivotType.TOP_LEFT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
            HintManager.instance.ShowNewRectangleHintAtScreenPosition("COMPETE_GRID_VIEW_ACTION_2", false, 760, new Vector2((float)CameraManager.instance.screenWidth * 0.97f, (float)CameraManager.instance.screenHeight * 0.1f), l_hintOptions1);

            _onTapAnywhere = () =>
            {
                HintManager.instance.HideTargetHint("COMPETE_GRID_VIEW_ACTION_2", HintManager.HintTransitionType.NONE);

                _onTapAnywhere = null;

                if (p_callbackFinish != null)
                    p_callbackFinish.Invoke();
            };
        }

        /// <summary>
        /// Hides and destroys every hint through HintManager, either at once or with a transition,
        /// and then calls p_callbackFinish. It does not clear _onTapAnywhere.
        /// </summary>
        protected void HideHints(bool p_imediatly, Action p_callbackFinish)
        {
            HintManager.instance.HideAndDestroyAllHints(p_imediatly, p_callbackFinish, false);
        }

        /// <summary>
        /// Sends any left, right or middle mouse press to the current hint stage.
        /// GetMouseButtonDown is true only in the frame the button went down, so this must run
        /// every frame for taps to be noticed. Each press advances the sequence by at most one
        /// stage.
        /// </summary>
        private void CheckHideHintsOnClick()
        {
            if (UnityEngine.Input.GetMouseButtonDown(0) || UnityEngine.Input.GetMouseButtonDown(1) || UnityEngine.Input.GetMouseButtonDown(2))
            {
                if (_onTapAnywhere != null)
                    _onTapAnywhere.Invoke();
            }
        }

        /// <summary>
        /// The first step of the strategy. It hides the front view while setting it up, then
        /// reveals it two frames later. After the camera intro it moves to the latest-date or
        /// earlier-date step and tells the strategy that activation has finished.
        /// </summary>
        private class StepStart : Strategy.StrategyStep
        {
            private FrontView _frontView;
            private Albeza.TimerNode _timerNode;

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                AlbezaDebug.Log(DebugTagType.PORTFOLIO_VIEWER, "PortfolioViewerApplyStrategy.StepStart");

                _frontView = (FrontView)p_view;

                // The view stays inactive while the canvas state, card scale and toggles change.
                // It is turned back on in the delayed callback below.
                _frontView.gameObject.SetActive(false);
                _frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.COMPETITION_HUD);

                _frontView.GetMainCard().ScaleCardToShowAllBusinessObjects(false, 1.5f, EaseType.LINEAR);

                _frontView.SetToggleButtonsVisibility(false);
                _frontView.SetPortfolioToggleState(false, false);
                _frontView.SetSecurityToggleState(false, false);

                // Any earlier pending timer is cancelled, so starting this step twice cannot run
                // the reveal twice.
                if (_timerNode != null)
                    _timerNode.Cancel();

                _timerNode = Albeza.Timer.WaitFrames(2, () =>
                {
                    _frontView.gameObject.SetActive(true);

                    CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in, () =>
                    {
                        AudioManager.instance.PlayBackground("momentum", true, ModeType.COMPETE);

                        Card l_cardMaster = _frontView.GetMainCard();
                        var l_listEnvironmentDatesDaily = l_cardMaster.GetTimePeriodData().dictListEnvironmentDates[AnalysisFrequencyType.DAILY];
                        // Compares the main card's date with the last entry of its daily
                        // environment dates. An earlier card date leads to FRONTVIEW_EARLIER_DATE,
                        // and an equal or later one leads to FRONTVIEW_LATEST_DATE. An empty daily
                        // list would make the index -1 and throw.
                        if (l_cardMaster.GetCardDate().Ticks < l_listEnvironmentDatesDaily[l_listEnvironmentDatesDaily.Count-1].Ticks)
                            ChangeStep(Strategy.StepType.FRONTVIEW_EARLIER_DATE);
                        else
                            ChangeStep(Strategy.StepType.FRONTVIEW_LATEST_DATE);

                        // Activation is reported only after the camera animation ends and the next
                        // step has been chosen.
                        p_strategy.FinishedActivateStrategy();
                    });
                });
            }

            /// <summary>
            /// Cancelling the timer stops the delayed reveal and step change from firing after this
            /// step has already ended.
            /// </summary>
            public override void Finish()
            {
                if (_timerNode != null)
                    _timerNode.Cancel();
            }

            public override StepType GetStepType()
            {
                return StepType.START;
            }
        }

        private partial class StepFrontViewLatestDate : FrontViewStrategyStep
        {
            /// <summary>
            /// Tracks the page currently shown and the page that has been asked for.
            /// </summary>
            private int _currentPageIndex;
            private int _requestedPageIndex;

            // The owning strategy, as the base step stores it.
            private Strategy _applyStrategy => _ownerStrategy;

            /// <summary>
            /// The owner cast to this strategy type. The as-cast gives null if the owning strategy
            /// is some other Strategy subclass.
            /// </summary>
            private PortfolioViewerApplyStrategy _portfolioViewerApplyStrategy
            {
                get
                {
                    return _applyStrategy as PortfolioViewerApplyStrategy;
                }
            }
        }
    }
}

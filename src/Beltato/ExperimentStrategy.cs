/*
 * Sets up and runs one lab of the learn module. Activate reads the master portfolio and the level
 * from its arguments, builds a lab object for that level, and prepares card data, time periods and
 * a backend portfolio. Only after a recalculation and a two-frame wait does it switch to the front
 * view and start the START step. The lab object chosen here is shared state: CreateStep asks it
 * for each step type and falls back to the base strategy, and the level also sets the leverage
 * multiplier. Deactivate undoes the hints, lab, current step and leverage set up here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Beltato
{
    /// <summary>
    ///     The <see cref="ExperimentStrategy" /> class for the Training/Introduction module.
    /// </summary>
    public partial class ExperimentStrategy : LearnStrategy
    {
        #region Fields

        /// <summary>
        /// Lab for the current level, set in InitializeDataForLevel. It supplies steps through
        /// CreateStep, its etfMode feeds the non-introduction data setup, and Deactivate cleans it.
        /// </summary>
        private ILabExperiment _currentLabLesson;

        /// <summary>
        /// Multiplier given to _leverageMultiplier for the leverage labs, levels 10 and 13; every
        /// other level gets 1.
        /// </summary>
        private const float _stretegyLeverage = 3f;
        #endregion

        #region Public Methods

        /// <summary>
        ///     Initializes the strategy without a strategy type.
        /// </summary>
        public override void AInitialize()
        {
            base.AInitialize();
            strategyType = StrategyType.NONE;
        }

        public override void Activate(Dictionary<View.ViewType, Beltato.View> p_dictViews,
            GenericCanvas p_genericCanvas,
            params object[] p_args)
        {
            base.Activate(p_dictViews, p_genericCanvas, p_args);
            ListenViewEvents();

            // p_args must hold at least two entries: the master portfolio and the level as a boxed
            // int. The portfolio may be null, which makes InitializeStrategyPortfolioVO create a
            // tutorial portfolio. A wrong type throws InvalidCastException.
            PortfolioVO masterPortfolioVO = (PortfolioVO)p_args[0];
            _currentLevel = (int)p_args[1];
            // Clears any previous step, so AUpdate and Deactivate see no step until START is
            // created at the end of the callback chain.
            _currentStep = null;
            string userRegion = BeltatoBackend.instance.UserManager.User.region;

            FrontView frontView = (FrontView)_dictViews[View.ViewType.FRONT_VIEW];

            ExperienceSpaceVO levelVo = DataManager.instance.getExperienceSpace(-1, _currentLevel, userRegion);
            // Everything after this runs inside a callback chain: data init, then backend
            // recalculation, then a two-frame wait, and only then the view change. The front view
            // therefore receives card data that already holds the recalculated business objects.
            InitializeDataForLevel(masterPortfolioVO, levelVo, userRegion, (p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
            {
                object[] viewDataArgs = new object[]
                {
                    p_mainCardData,
                    p_dictTimePeriods,
                    p_backendBusinessObjectData
                };

                // The START step is created only after the front view has finished changing, so
                // steps that cast the view to FrontView find it in place; ChangeStep goes through
                // CreateStep and thus the lab.
                ChangeView(View.ViewType.FRONT_VIEW, () =>
                {
                    FinishedActivateStrategy();
                    ChangeStep(StepType.START);
                }, viewDataArgs);
            });
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Hints are destroyed before the lab and step clean up. The leverage multiplier then
            // goes back to 1, so a later non-leverage level does not inherit 3.
            HintManager.instance.HideAndDestroyAllHints(true);

            // The null-conditional calls let Deactivate run when no lab or step exists, for
            // example before the first Activate.
            _currentLabLesson?.Clean();
            _currentStep?.Finish();
            //reset leverage
            _leverageMultiplier = 1f;
        }

        public override void AUpdate()
        {
            base.AUpdate();

            // The per-frame update reaches only the current step; with no step it does nothing.
            _currentStep?.AUpdate();
        }

        #endregion

        #region Private Methods

        #region Initialization

        private void InitializeDataForLevel(PortfolioVO p_masterPortfolioVO, ExperienceSpaceVO p_experienceSpaceVO, string p_userRegion, Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish)
        {
            // Must run first: it sets _leverageMultiplier for the level, and both the branch below
            // and the etfMode argument depend on the lab it returns.
            _currentLabLesson = CreateLabExperimentForLevel(_currentLevel);
            // Level 0 and any unknown level produce the introduction lab, which gets scripted
            // portfolio series. Every other lab uses recalculated data plus a financial data
            // request.
            if (_currentLabLesson is LabIntroductionToPortfolio)
            {
                Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> callbackFinish = (p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
                {
                    // Maps each portfolio id on the card to its earliest transaction date; the map
                    // is handed to the recalculation as data arguments.
                    Dictionary<string, DateTime> fakeLaunchDates = new Dictionary<string, DateTime>();

                    List<PortfolioSerializedData> portfolios = p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
                    for (int i = 0; i < portfolios.Count; i++)
                    {
                        // Dictionary.Add throws ArgumentException if two portfolios share an id.
                        fakeLaunchDates.Add(portfolios[i].id, portfolios[i].earliestTransactionDate);
                    }
                    p_backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, p_dictTimePeriods, p_mainCardData.listDataRequest, () =>
                    {
                        AddAllBackendObjectBusinessDataToMainCardData(p_backendBusinessObjectData, p_mainCardData);

                        // The active portfolio's risk, return and market value series are replaced
                        // by fixed lists of 13 entries each, so the introduction lab shows the
                        // same curves whatever the recalculation produced.
                        PortfolioSerializedData portfolio = p_mainCardData.GetActivePortfolioData();
                        List<float> riskList = new List<float>();
                        riskList.Add(0.000000f);
                        riskList.Add(0.000200f);
                        riskList.Add(0.000237f);
                        riskList.Add(0.000302f);
                        riskList.Add(0.000410f);
                        riskList.Add(0.000508f);
                        riskList.Add(0.000612f);
                        riskList.Add(0.000750f);
                        riskList.Add(0.000865f);
                        riskList.Add(0.000984f);
                        riskList.Add(0.001139f);
                        riskList.Add(0.001402f);
                        riskList.Add(0.001602f);
                        portfolio.listRisk = (riskList);

                        portfolio = p_mainCardData.GetActivePortfolioData();
                        List<float> returnList = new List<float>();
                        returnList.Add(0.000000f);
                        returnList.Add(0.000400f);
                        returnList.Add(0.000732f);
                        returnList.Add(0.001075f);
                        returnList.Add(0.001518f);
                        returnList.Add(0.001886f);
                        returnList.Add(0.002265f);
                        returnList.Add(0.002757f);
                        returnList.Add(0.003164f);
                        returnList.Add(0.003584f);
                        returnList.Add(0.004128f);
                        returnList.Add(0.005044f);
                        returnList.Add(0.005546f);
                        portfolio.listReturn = (returnList);


                        portfolio = p_mainCardData.GetActivePortfolioData();
                        List<float> mvList = new List<float>();
                        mvList.Add(200000f);
                        mvList.Add(204005f);
                        mvList.Add(207324f);
                        mvList.Add(210749f);
                        mvList.Add(215185f);
                        mvList.Add(218861f);
                        mvList.Add(222654f);
                        mvList.Add(227566f);
                        mvList.Add(231637f);
                        mvList.Add(235838f);
                        mvList.Add(241278f);
                        mvList.Add(250440f);
                        mvList.Add(258840f);
                        portfolio.listMarketValue = (mvList);

                        // Index of the last step of the current period. For example, startStep 0
                        // and endStep 12 give 12, the last index of the 13-entry lists above. The
                        // scaling is fitted to the business objects at that step.
                        int rounded = p_mainCardData.timePeriodVO.currentPeriod.endStep - p_mainCardData.timePeriodVO.currentPeriod.startStep;
                        p_mainCardData.GetMinMaxScalingToFitBOsForStep(rounded, out p_mainCardData.minScaling, out p_mainCardData.maxScaling);
                        //The value axis has to start from zero
                        p_mainCardData.minScaling = new Vector2(0f, p_mainCardData.minScaling.y);

                        // Cash and composite index objects are removed after the scaling was
                        // computed, so the scale still accounts for them.
                        p_mainCardData.RemoveAllBusinessObjectsOfType(BusinessObject.BusinessObjectType.CASH);
                        p_mainCardData.RemoveAllBusinessObjectsOfType(BusinessObject.BusinessObjectType.COMPOSITE_INDEX);

                        //Wait two frames before rendering the front view card
                        Albeza.Timer.WaitFrames(2, () =>
                        {
                            // Hands the finished data back to Activate, which then changes to the
                            // front view.
                            p_callbackFinish?.Invoke(p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
                        });
                    }, p_dataArgs: new object[] { fakeLaunchDates });
                };

                // The introduction branch builds its data from the master portfolio alone, without
                // the experience space looked up in Activate.
                InitializeDataForExperienceSpace(p_userRegion, p_masterPortfolioVO, true, callbackFinish);
            }
            else
            {
                Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> callbackFinish = (p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
                {

                    // Cyrivexl data is requested only for the non-introduction labs.
                    p_mainCardData.listDataRequest.Add(DataRequestType.FINALCIAL_DATA);

                    // Recalculates with the extended request list, so the FINALCIAL_DATA request
                    // added just before is part of it.
                    p_backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, p_dictTimePeriods, p_mainCardData.listDataRequest, () => 
                    {
                        AddAllBackendObjectBusinessDataToMainCardData(p_backendBusinessObjectData, p_mainCardData);

                        int rounded = p_mainCardData.timePeriodVO.currentPeriod.endStep - p_mainCardData.timePeriodVO.currentPeriod.startStep;
                        // Unlike the introduction branch, the value axis minimum is left as
                        // computed rather than forced to zero.
                        p_mainCardData.GetMinMaxScalingToFitBOsForStep(rounded, out p_mainCardData.minScaling, out p_mainCardData.maxScaling);

                         Albeza.Timer.WaitFrames(2, () =>
                         {
                             p_callbackFinish?.Invoke(p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);

                         });

                         // Levels 0 to 7 are the labs that come before LabBeatTheEquityBenchmark
                         // in CreateLabExperimentForLevel, and for them the composite index is
                         // removed. This runs right after the wait is scheduled, while the
                         // callback itself is still held back by the two-frame wait.
                         if (_currentLevel < 8)
                         {
                            //Remove composite index for first option labs
                            p_mainCardData.RemoveAllBusinessObjectsOfType(BusinessObject.BusinessObjectType.COMPOSITE_INDEX);
                         }
                    });
                };
                // Passes the experience space and the lab's etfMode, neither of which the
                // introduction branch uses.
                InitializeDataForExperienceSpace(p_userRegion, p_experienceSpaceVO, p_masterPortfolioVO, false, callbackFinish, _currentLabLesson.etfMode);
            }
        }

        private void AddAllBackendObjectBusinessDataToMainCardData(BackendBusinessObjectData p_backendBusinessObjectData, CardSerializedData p_mainCardData)
        {
            // Copies every value object of every type from the backend into the card as
            // VALUE_OBJECT business objects. Portfolios are added with isSelected set to false.
            foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<object>> businessObject in p_backendBusinessObjectData.dictBusinessObjectVO)
            {
                BusinessObject.BusinessObjectType type = businessObject.Key;
                List<object> listObjects = businessObject.Value;
                for (int i = 0; i < listObjects.Count; i++)
                {
                    BusinessObjectSerializedData boData = p_mainCardData.AddBusinessObject(type, DataContainerType.VALUE_OBJECT, listObjects[i]);

                    if (type == BusinessObject.BusinessObjectType.PORTFOLIO)
                    {
                        boData.isSelected = false;
                    }
                }
                
            }
        }

        private void InitializeDataForExperienceSpace(string p_userRegion, PortfolioVO p_masterPortfolioVO, bool p_createNewPortfolio, Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish)
        {
            // Builds the fixed time periods, the card data based on them, and a backend holding
            // one fresh portfolio, then calls back synchronously. No recalculation happens here.
            Dictionary<TimePeriodType, TimePeriodVO> dictTimePeriods = InitializeFakeTimePeriods();
            CardSerializedData mainCardData = InitializeMainCardData(dictTimePeriods);
            BackendBusinessObjectData backendBusinessObjectData = InitializeBackendBusinessObjectData(p_masterPortfolioVO);

            p_callbackFinish?.Invoke(mainCardData, dictTimePeriods, backendBusinessObjectData);
        }

        private BackendBusinessObjectData InitializeBackendBusinessObjectData(PortfolioVO p_masterPortfolioVO)
        {
            BackendBusinessObjectData pDataBackend = new BackendBusinessObjectData();
            // The backend starts with only the strategy portfolio; further business objects come
            // later from RecalculateBusinessObjectVOs.
            pDataBackend.AInitialize();

            PortfolioVO portfolioVO = InitializeStrategyPortfolioVO(p_masterPortfolioVO);
            pDataBackend.AddBusinessObjectVO(BusinessObject.BusinessObjectType.PORTFOLIO, portfolioVO);

            return pDataBackend;
        }

        private ILabExperiment CreateLabExperimentForLevel(int p_level)
        {
            // Reset first, so only the leverage cases below leave a value other than 1.
            _leverageMultiplier = 1f;
            switch (p_level)
            {
                case 0:
                    return new LabIntroductionToPortfolio();
                case 1:
                    return new LabIntroductionToMarket();
                case 2:
                    return new LabMakingTrades();
                case 3:
                    return new LabMakingMoreTrades();
                case 4:
                    return new LabDiversification();
                case 5:
                    return new LabEquityIndex();
                case 6:
                    return new LabCommodityIndex();
                case 7:
                    return new LabAssetLocation();
                case 8:
                    return new LabBeatTheEquityBenchmark();
                case 9:
                    return new LabBeatTheCommodityBenchmark();
                case 10:
                    //leverage
                    _leverageMultiplier = _stretegyLeverage;
                    return new LabLeverage();
                case 11:
                    return new LabGoingShort();
                case 12:
                    return new LabHedging();
                case 13:
                    //leverage
                    _leverageMultiplier = _stretegyLeverage;
                    return new LabLongShortLeverage();
                case 14:
                    return new LabBeatTheEquityBenchmarkMutualFunds();
                // Levels outside 0 to 14 fall back to the introduction lab.
                default:
                    return new LabIntroductionToPortfolio();
            }
        }

        private PortfolioVO InitializeStrategyPortfolioVO(PortfolioVO p_masterPortfolioVO)
        {
            // The portfolio is always created with StrategyType.NONE, in LEARN play mode, as a
            // GAME portfolio.
            StrategyType strategy = StrategyType.NONE;
            PortfolioVO portfolioVO = null;
            portfolioVO = new PortfolioVO();
            portfolioVO.inceptionDate = BeltatoBackend.instance.CurrentDate;
            portfolioVO.investmentStrategy = strategy;
            portfolioVO.playMode = ModeType.LEARN;
            portfolioVO.portfolioType = PortfolioType.GAME;

            // With a master portfolio, the new one is tied to the user and registered as a
            // sub-portfolio of the master. Without one, it becomes a USD tutorial portfolio owned
            // by the fixed user id "Tutorial".
            if (p_masterPortfolioVO != null)
            {
                // The description joins the user's email, the name of the strategy type one after
                // NONE, and the LEARN mode name.
                portfolioVO.description = BeltatoBackend.instance.UserManager.User.email + " " +
                                     GetNameForStrategyType(strategy + 1) + " " +
                                     GetNameForModeType(ModeType.LEARN) + " Portfolio";
                portfolioVO.userID = BeltatoBackend.instance.UserManager.User.userID;
                portfolioVO.parentPortfolioID = p_masterPortfolioVO.portfolioID;
                DataManager.instance.createPortfolio(portfolioVO);
                DataManager.instance.createSubPortfolio(p_masterPortfolioVO.portfolioID, portfolioVO.portfolioID, 100000f, 
                    100f);
            }
            else
            {
                portfolioVO.baseCurrency = CurrencyType.USD;
                portfolioVO.localCurrency = portfolioVO.baseCurrency;
                portfolioVO.description = "Tutorial Portfolio";
                portfolioVO.userID = "Tutorial";
                DataManager.instance.createPortfolio(portfolioVO);
            }

            // Both branches start with the same 100000 initial cash, which is also set as current
            // cash.
            portfolioVO.initialCash = 100000f;
            portfolioVO.setCurrentCash(portfolioVO.initialCash);

            return portfolioVO;
        }

        private Dictionary<TimePeriodType, TimePeriodVO> InitializeFakeTimePeriods()
        {
            // The analysis period is pinned to a fixed weekly window rather than derived from the
            // current date, so every lab shows the same span.
            AnalysisFrequencyType analysisFeq = AnalysisFrequencyType.WEEKLY;
            TimePeriodType periodType = TimePeriodType.ANALYSIS;
            DateTime analysisStart = new DateTime(2011, 1, 7);
            DateTime analysisEnd = new DateTime(2011, 4, 1);

            TimePeriodVO analysisPeriodVO = DataManager.instance.GetDefaultTimePeriod(ModeType.SIMULATE, StrategyType.NONE, new List<AnalysisFrequencyType> { analysisFeq }, "NA");
            // Starts from the default SIMULATE time period, then overwrites both its
            // earliest/latest bounds and its current period with the fixed window.
            analysisPeriodVO.SetEarliestAndLatestDates(analysisStart, analysisEnd, analysisFeq);
            analysisPeriodVO.SetCurrentPeriod(analysisStart, analysisEnd, periodType, analysisFeq);

            Dictionary<TimePeriodType, TimePeriodVO> dictTimePeriods = new Dictionary<TimePeriodType, TimePeriodVO>();
            dictTimePeriods.Add(TimePeriodType.ANALYSIS, analysisPeriodVO);
            return dictTimePeriods;
        }

        protected override StrategyStep CreateStep(StepType p_step)
        {
            // A lab returns null for step types it does not provide; the ?? then takes the base
            // strategy's step.
            return _currentLabLesson.GetStepByType(p_step) ?? base.CreateStep(p_step);
        }

        #endregion

        #endregion
    }
}

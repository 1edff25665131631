/*
 * Declares the enums, small service interfaces and data structs shared across the Beltato
 * namespace; none of it runs logic. The cache structs hold market and portfolio figures keyed by
 * DateTime, with periodic figures nested by analysis frequency, date and date range, and the
 * pagination structs carry page bounds and per-date slices. They are structs whose collections are
 * reference types, so assigning one copies the struct while both copies still point at the same
 * dictionaries and lists. Several enums declare NONE late or give it -1, so their default value is
 * a real member rather than NONE.
 */
using System;
using System.Collections.Generic;

using Beltato.Backend.Connector;


/// Types which are used across multiple scripts - declared outside classes to avoid using containers.
namespace Beltato
{
    /// <summary>
    /// HUB is 0, so an unset EnvironmentState reads as HUB.
    /// </summary>
    public enum EnvironmentState
    {
        HUB,
        GAME_VIEW,
        TUTORIAL
    }
    
    /// <summary>
    /// NONE is 0 and the four forms are 1 to 4; the aliases below add names, not values.
    /// </summary>
    public enum FormType
    {
        NONE,
        SPATIAL_TILE,
        SPATIAL_POINT,
        STACKED_TILE,
        TABLE,
        // Older names: the axis forms are charts (tiles 3D, points 2D), stacked tiles and the
        // table the organized forms.
        SPATIAL = SPATIAL_TILE,
        /// <summary>
        /// Each alias reuses one of those numbers, so a switch can hold only one label per number
        /// (case CHART_3D and case SPATIAL_TILE together do not compile), and ToString on a shared
        /// value may print any of its names; compare values, not strings.
        /// </summary>
        CHART_3D = SPATIAL_TILE,
        CHART_2D = SPATIAL_POINT,
        SIMPLIFIED_VIEW = SPATIAL_TILE,
        SIMPLIFIED_VIEW_EN_GARDE = SPATIAL_POINT,
        STACKED = STACKED_TILE,
        ORGANIZED = TABLE
    }
    
    /// <summary>
    /// NONE is 3 and BEGIN is 0, so a default GestureStateType is BEGIN, not NONE.
    /// </summary>
    public enum GestureStateType
    {
        BEGIN,
        UPDATE,
        FINISH,
        NONE
    }
    
    /// <summary>
    /// PINCH is 0 and the default; NONE sits at 2, with CIRCULAR after it at 3.
    /// </summary>
    public enum GestureType
    {
        PINCH,
        DRAG,
        NONE,
        CIRCULAR
    }

    /// <summary>
    /// Only events are exposed; subscribers detach with -=, since the event keeps each handler's
    /// target reachable until then.
    /// </summary>
    public interface IAppSuspendEventListener
    {
        event Action onAppSuspend;
        event Action onAppResume;
    }

    public interface IAppleLoginRevokeController
    {
        void Disable();
        void Enable();
    }

    public interface IAudioManager
    {
        bool GetIsMuted();
        void MuteAllSounds();
        void UnmuteAllSounds();
    }
    
    public interface IBusinessObjectPaginationObject
    {
        string GetUniqueID();
    }

    /// <summary>
    /// Both events take no arguments, so a handler learns nothing beyond which event fired;
    /// SetIsConnected takes the state as a bool.
    /// </summary>
    public interface IConnectionEventsSender
    {
        event Action onInternetConnectionSuccess;
        event Action onInternetConnectionLost;

        void SetIsConnected(bool p_isConnected);
        void StartPoolingForInternetConnection();
        void ClearConnectionEvents();
    }

    /// <summary>
    /// StartDataRefreshAsync returns void, so there is no Task to await; progress is read from
    /// state or from onRefreshStateChange, which carries a RefreshStateType.
    /// </summary>
    public interface IDataRefreshService
    {
        event Action<RefreshStateType> onRefreshStateChange;

        RefreshStateType state { get; }

        void StartDataRefreshAsync();
        void CancelDatabaseRefresh();
    }

    public interface IGameStateController
    {
        void DeactivateCurrentGameState();
        void ResetCompete();
    }

    /// <summary>
    /// All three lookups take the same int level and each returns one piece: a name, a lab number
    /// or a sequence.
    /// </summary>
    public interface ILevelToModuleTranslator
    {
        string GetExperimentModuleNameByLevel(int p_level);
        int GetExperimentModuleLabNumberByLevel(int p_level);
        int GetExperimentModuleSequenceByLevel(int p_level);
    }

    /// <summary>
    /// StartLoadingIndicator requires only a type and a dark-background flag; the delay, message
    /// and dot animation are optional, and StopLoadingIndicator's unlock flag defaults to false.
    /// </summary>
    public interface ILoadingIndicator
    {
        void LockLoadingIndicator();
        void StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType p_activityIndicatorType, bool p_withDarkBackground, float p_delayToShowMessage = 0f, string p_message = "", bool p_dotAnimation = false);
        void StopLoadingIndicator(bool p_unlockLoading = false);
        void UnlockLoadingIndicator();
    }

    /// <summary>
    /// Pass the same delegate instance to SubscribeOnTap and UnSubscribeOnTap; a separately written
    /// lambda with the same body is a different delegate, so keep a reference to the one
    /// subscribed.
    /// </summary>
    public interface IOnTapViewEvent : IViewEvent
    {
        void SubscribeOnTap(Action p_action);
        void UnSubscribeOnTap(Action p_action);
    }

    public interface ISignOutService
    {
        void SignOut();
    }

    /// <summary>
    /// Pairs creation by Security.SecurityType with DespawnSimpleSecurity, which takes an instance
    /// back.
    /// </summary>
    public interface ISimpleSecurityFactory
    {
        SimplePredefinedSecurity SimpleSecurityFromSecurityType(Security.SecurityType p_security);
        void DespawnSimpleSecurity(SimpleSecurity p_security);
    }
    
    public interface IUpdatable
    {
        void AUpdate();
    }
    
    public interface IUserInfoProvider
    {
        UserProfileVO User { get; }
    }

    public interface IUserLogOutRequestSender
    {
        void LogOut(Action p_callbackFinish);
    }
    
    /// <summary>
    /// TRACKPAD is 0 and the default; NONE is the last member, at 3.
    /// </summary>
    public enum InputType
    {
        TRACKPAD,
        MOUSE,
        FINGER,
        NONE
    }
    
    /// <summary>
    /// BeltatoNumber is 0 and the default value.
    /// </summary>
    public enum LeaderboardValue
    {
        BeltatoNumber,
        Risk,
        Return,
        SharpeRatio,
        Alpha,
        Beta,
        MRAP,
        Gain, // Cumulative Total Gain
        AveragePeriodicReturn
    }

    /// <summary>
    /// PortfolioAverageReturn is 0 and the default; None sits at 15, so an unset field is not None.
    /// </summary>
    public enum LeaderboardsToggleValueType
    {
        PortfolioAverageReturn,
        PortfolioGain,
        Beltato,
        PortfolioRisk,
        PortfolioReturn,
        PortfolioSharpeRatio,
        Alpha,
        Beta,
        AllGroups,
        MyGroup,
        RankDisplay,
        NameDisplay,
        TableView,
        SpatialView,
        Name,
        None,
        Mrap,
        Returns,
        TReynoldsA,
        RReynoldsA,
        Ralpha
    }

    /// <summary>
    /// DISABLED is 0, so a default LeaderboardsViewType is DISABLED.
    /// </summary>
    public enum LeaderboardsViewType
    {
        DISABLED,
        TABLE_VIEW,
        SPATIAL_VIEW
    }
    
    public enum MenuStateType
    {
        NONE,
        LOADING,
        TABLE_OF_CONTENTS,
        USER_PROFILE
    }

    /// <summary>
    /// With NONE at -1, LEARN is 0, so default(ModeType) is LEARN rather than NONE; SIMULATE,
    /// COMPETE and ACTIVITY follow as 1 to 3.
    /// </summary>
    public enum ModeType
    {
        NONE = -1,
        LEARN,
        SIMULATE,
        COMPETE,
        ACTIVITY
    }

    /// <summary>
    /// Bounds of one page of data for one ID at one frequency: the period, the page and the range
    /// are each stored both as dates and as indices or steps, and nothing in the struct keeps the
    /// two forms in step.
    /// </summary>
    public struct PaginationCache
    {
        public string portfolioOrUserID;
        public AnalysisFrequencyType analysisFrequencyType;
        public int pageIndex;
        public int totalPages;
        public int datesPerPage;
        public int periodNumberOfDates;
        public DateTime startPeriodDate;
        public DateTime endPeriodDate;
        public int startPeriodIndex;
        public int endPeriodIndex;
        public DateTime startPageRangeDate;
        public DateTime endPageRangeDate;
        public int startPageRangeStep;
        public int endPageRangeStep;
    }

    /// <summary>
    /// dictDataPerDate maps a date to a PerDateData that also carries asOfDate; the struct does not
    /// tie that field to its key.
    /// </summary>
    public struct EquityPairPaginationObject
    {
        public string predictorEquityCUSIP;
        public string predictedEquityCUSIP;
        public float rSquared;
        public float reliability;

        public Dictionary<DateTime, PerDateData> dictDataPerDate;

        public struct PerDateData
        {
            public DateTime asOfDate;
            public int stepInPeriod;
            public float sigmaVariance;
        }
    }

    /// <summary>
    /// Daily and weekly trade dates are kept as separate lists; both are null in a default
    /// instance.
    /// </summary>
    public struct TradeDatesPaginationObject
    {
        public List<DateTime> listDailyDates;
        public List<DateTime> listWeeklyDates;
    }

    public struct TransactionPaginationObject
    {
        public bool isPositionOpen;
        public DateTime transactionDate;
        public PositionPaginationObject positionPageData;
    }

    /// <summary>
    /// dictFixedPerDateData maps a date to one FixedPerDateData, while dictPeriodicPerDateData
    /// needs three keys (frequency, then date, then range date), each a lookup that can miss, so
    /// use TryGetValue at every level.
    /// </summary>
    public struct PortfolioCache
    {
        public string portfolioID;
        public string parentPortfolioID;
        public bool tradedFlag;
        public bool isAutomatic;
        public bool isClosed;
        public bool showAsSub;
        public DateTime inceptionDate;
        public DateTime asOfDate;
        public DateTime analysisStartDate;
        public DateTime analysisEndDate;
        public DateTime tradingStartDate;
        public DateTime tradingEndDate;
        public PortfolioType portfolioType;
        public StrategyType investmentStrategy;

        /// <summary>
        /// Child portfolio IDs grouped by frequency and then by an int key, each entry holding a
        /// list of ID strings.
        /// </summary>
        public Dictionary<AnalysisFrequencyType, Dictionary<int, List<string>>> dictPeriodicChildPortfolioIDs;

        public Dictionary<StrategyType, int> dictPortfoliosAmount;
        /// <summary>
        /// DateTime keys compare by ticks and ignore Kind, so a key with a time of day does not
        /// match the same calendar date at midnight.
        /// </summary>
        public Dictionary<DateTime, FixedPerDateData> dictFixedPerDateData;
        public Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, PeriodicPerDateData>>> dictPeriodicPerDateData;
        
        /// <summary>
        /// Distinct from PositionCache.FixedPerDateData and the other nested types of the same
        /// name; each must be qualified, and none can be assigned to another even where fields
        /// match.
        /// </summary>
        public struct FixedPerDateData
        {
            public int stepInPeriod;
            public int subPortfolioNumber;
            public float currentCash;
            public float initialCash;
            public float unallocatedCash;
            public float totalLong;
            public float totalShort;
            public float bookValue;
            public float marketValue;
        }

        public struct PeriodicPerDateData
        {
            public int stepInPeriod;
            public float cumulativeReturn;
            public float cumulativeRisk;
            public float sharpeRatio;
            public float periodicReturn;
            public float averagePeriodicReturns;
            public float alpha;
            public float beta;
            public float realizedGains;
            public float unrealizedGains;
            public float totalGains;
            public float periodicTotalGains;
        }
    }

    /// <summary>
    /// Keyed like PortfolioCache but with its own per-date types; its periodic entries hold only
    /// cumulative return and risk.
    /// </summary>
    public struct PositionCache
    {
        public string cusip;
        public string portfolioID;
        public string symbol;
        public DateTime creationDate;

        public Dictionary<DateTime, FixedPerDateData> dictFixedPerDateData;
        public Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, PeriodicPerDateData>>> dictPeriodicPerDateData;

        public struct FixedPerDateData
        {
            public int stepInPeriod;
            public float unrealizedGain;
            public float cumulativeTotalGain;
            public float bookValue;
            public DirectionType positionType;
            public bool isClosed;
            public float cumulativeReturn;
        }

        public struct PeriodicPerDateData
        {
            public int stepInPeriod;
            public float cumulativeReturn;
            public float cumulativeRisk;
        }
    }

    // Cache objects, Dictionary key (date, key) - since cache stores everything but filters out date range, it's possible to query internal dict to get (date, date range)

    // ************** if adding more entries into this cache struct, remember to update the clone operation! *****************
    public struct SecurityGroupCache
    {
        // plain data
        public string cusip;
        /// <summary>
        /// A new SecurityGroupCache() leaves listSecurityCusips and both dictionaries null until
        /// they are assigned, so check before indexing.
        /// </summary>
        public string groupNumber;

        public float slope;
        public float correlation;
        public float bookToMarket;
        public float earningsToPrice;
        public float accrual;

        public DateTime creationDate;

        public List<string> listSecurityCusips;

        // per date data
        public Dictionary<DateTime, FixedPerDateData> dictFixedPerDateData;

        // (frequency, date, dateRange) -> data
        public Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, PeriodicPerDateData>>> dictPeriodicPerDateData;

        /// <summary>
        /// Has the same fields as EquityCache.FixedPerDateData but is a separate type, so values
        /// must be copied field by field between the two.
        /// </summary>
        public struct FixedPerDateData
        {
            public int stepInPeriod;
            public float sharesOutstanding;
            public float adjustedPrice;
            public float closePrice;
            public float bookValue;
            public float marketCap;
            public float totalEarnings;
            public float totalAssets;
        }

        public struct PeriodicPerDateData
        {
            public int stepInPeriod;
            public float cumulativeReturn;
            public float cumulativeRisk;
        }
    }

    // ************** if adding more entries into this cache struct, remember to update the clone operation! *****************
    public struct EquityCache
    {
        // plain data
        public string cusip;
        /// <summary>
        /// Copying an EquityCache shares dictCachedEquityRatios and both per-date dictionaries with
        /// the copy, so a change made through either copy shows in both.
        /// </summary>
        public string symbol;
        public string companyName;
        public string sector;
        public float latestMarketCap;

        public float slope;
        public float correlation;
        public float bookToMarket;
        public float earningsToPrice;
        public float accrual;

        public CountryCode region;
        public string securityColorHex;
        public string securityType;
        public MarketType marketType;

        // performance related cachng
        public Dictionary<StrategyType, bool> dictCachedEquityRatios;

        // daily data
        public Dictionary<DateTime, FixedPerDateData> dictFixedPerDateData;

        // (frequency, date, dateRange) -> data
        public Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, PeriodicPerDateData>>> dictPeriodicPerDateData;

        public struct FixedPerDateData
        {
            public int stepInPeriod;
            public float sharesOutstanding;
            public float adjustedPrice;
            public float closePrice;
            public float bookValue;
            public float marketCap;
            public float totalEarnings;
            public float totalAssets;
        }

        public struct PeriodicPerDateData
        {
            public int stepInPeriod;
            public float cumulativeReturn;
            public float cumulativeRisk;
        }
    }

    // ************** if adding more entries into this cache struct, remember to update the clone operation! *****************
    public struct EquityPairCache
    {
        // plain data
        public string predictedEquityCusip;
        /// <summary>
        /// Has no fixed per-date data, only the periodic dictionary keyed by frequency, date and
        /// range date, with one sigma variance per entry.
        /// </summary>
        public string predictorEquityCusip;
        public float rSquared;
        public float reliability;

        // (frequency, date, dateRange) -> data
        public Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, PeriodicPerDateData>>> dictPeriodicPerDateData;

        public struct PeriodicPerDateData
        {
            public int stepInPeriod;
            public float sigmaVariance;
        }
    }

    /// <summary>
    /// Marked Serializable so that Unity stores and shows its public fields when the struct is a
    /// field of a serialized object.
    /// </summary>
    [Serializable]
    public struct ToggleFonts
    {
        public UnityEngine.Font bold;
        public UnityEngine.Font regular;
    }

    [Serializable]
    public struct ToggleSprites
    {
        public UnityEngine.Sprite spriteBackgroundOn;
        public UnityEngine.Sprite spriteBackgroundOff;
        public UnityEngine.Sprite spriteOn;
        public UnityEngine.Sprite spriteOff;
        public UnityEngine.Sprite arrowUp;
        public UnityEngine.Sprite arrowDown;
    }

    public enum TransitionType
    {
        LOGO,
        BLACK
    }

    public enum TableModelType
    {
        TOC,
        XIGNITE_CYRIVEXL_RANGE,
        EXPERIENCE_SPACE,
        SECURITY_SIMULATE
    }

    public enum VisualIntensityType
    {
        OPAQUE,
        SEMI_TRANSPARENT
    }

    /// <summary>
    /// Internal, so these parameter structs are visible only inside this assembly; each pairs an id
    /// with one text field.
    /// </summary>
    internal struct UpdateLeaderboardsUserBioParams {
        public string id;
        public string bio;
    }

    internal struct UpdateLeaderboardsUserContactParams {
        public string id;
        public string contactEmail;
    }

    public enum RefreshStateType
    {
        TODO,
        IN_PROGRESS,
        ERROR,
        DONE
    }

    public enum SimpleInfoCardType
    {
        SIMPLE_STATS_PAGE_INFO_CARD, 
        SIMPLE_LEADERBORDS_INFO_CARD,
        SIMPLE_PAST_PERFORMANCE_INFO_CARD
    }

    /// <summary>
    /// Values are explicit, so members may be reordered, but each new one needs an unused number;
    /// NONE is -1, making AD_HOC (0) the default, and the type serves as a dictionary key in
    /// PortfolioCache and EquityCache.
    /// </summary>
    public enum StrategyType
    {
        NONE = -1,
        AD_HOC = 0,
        MOMENTUM = 1,
        PAIRS_TRADING = 2,
        VALUE_INVESTING = 3,
        ACCRUAL = 4,
        F_SCORE = 5,
        PORTFOLIO_VIEWER = 6,
        BASIC_KNOWLEDGE = 7,
        MINVOL = 8,
        MAXVOL = 9,
        BUILTIN = 10,
        DIVIDEND = 11,
        LINTNERHEURISTIC = 12,
        FUTURE_BASIS_ARBITRAGE = 13,
    }

    /// <summary>
    /// NOT_STARTED is 0 and the default.
    /// </summary>
    public enum SyncStateType
    {
        NOT_STARTED,
        IN_PROGRESS,
        FINISHED,
        FAILED
    }
}

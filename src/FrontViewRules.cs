using UnityEngine;

/// <summary>
/// Option sets that control when the front view allows trading, navigation and playback.
/// </summary>
public class FrontViewRules
{
    /// <summary>
    /// Rules for permissions to transact securities
    /// </summary>
    public enum TransactionPermissionRule
    {
        /// <summary>
        /// Transactions are possible only on the latest currentDate
        /// </summary>
        ALLOWED_ON_LATEST_DATE = 0,

        /// <summary>
        /// Transactions are possible only on the latest currentDate and only if playforward ended
        /// </summary>
        ALLOWED_ON_LATEST_DATE_ON_ANALYSIS_END = 1,

        /// Transactions are possible only on the latest currentDate and only after playforward has ended
        ALLOWED_ON_LATEST_DATE_AFTER_ANALYSIS_END = 2,

        /// <summary>
        /// Transactions are possible any time
        /// </summary>
        ALLOWED_ANY_TIME = 3,

        /// <summary>
        /// Transactions are possible only if playforward ended
        /// </summary>
        ALLOWED_ON_ANALYSIS_END = 4,

        /// <summary>
        /// Transactions are possible only after playforward has ended
        /// </summary>
        ALLOWED_AFTER_ANALYSIS_END = 5
    }

    /// <summary>
    /// Controls leaving the time view while an info card is open.
    /// </summary>
    public enum LeaveToTimeViewWithInfoCardRule
    {
        /// <summary>
        /// Leaving TimeView into any other view is allowed
        /// </summary>
        ALLOWED_ANY_TIME = 0,

        /// <summary>
        /// Only Leave button is available
        /// </summary>
        NOT_ALLOWED = 1
    }

    public enum LeaveToRealmViewRule
    {
        /// <summary>
        /// Leaving realmView is allowed any time
        /// </summary>
        ALLOWED_ANY_TIME = 0,

        /// <summary>
        /// Leaving realmView is NOT allowed
        /// </summary>
        NOT_ALLOWED = 1
    }

    public enum LeaveToTimeViewRule
    {
        /// <summary>
        /// Leaving timeView into any other view is allowed
        /// </summary>
        ALLOWED_ANY_TIME = 0,

        /// <summary>
        /// Leaving timeView into any other view is allowed on trading end (when all position are closed)
        /// </summary>
        ALLOWED_ON_TRADING_END_POSITIONS_CLOSED = 1,

        /// <summary>
        /// Leaving timeView into any other view is NOT allowed
        /// </summary>
        NOT_ALLOWED = 2
    }

    /// <summary>
    /// Controls when the view switches from analysis into the trading phase.
    /// </summary>
    public enum EnterTradingPhaseRule
    {
        /// <summary>
        /// Don't enter the trading phase on view activation
        /// </summary>
        NO_TRADING_PHASE = 0,

        /// <summary>
        /// Activate tradig phase immediatelly on analysis end
        /// </summary>
        ANY_TIME_ON_ANALYSIS_END = 1,

        /// <summary>
        /// Wait for first position on the analysis end and enter trading phase
        /// </summary>
        AFTER_OPENING_POSITION_ON_ANALYSIS_END = 2,

        /// <summary>
        /// Waits for first pair to be created on the analysis end and enter trading phase
        /// </summary>
        AFTER_CREATING_PAIR_ON_ANALYSIS_END = 3
    }
    
    /// <summary>
    /// Controls leaving the realm view while an info card is open.
    /// </summary>
    public enum LeaveToRealmViewWithInfoCardRule
    {
        /// <summary>
        /// Leaving realmView is allowed any time
        /// </summary>
        ALLOWED_ANY_TIME = 0,

        /// <summary>
        /// Leaving realmView is NOT allowed
        /// </summary>
        NOT_ALLOWED = 1


    }

    /// <summary>
    /// Controls whether playforward begins as soon as the view is activated.
    /// </summary>
    public enum StartPlayforwardOnViewActivationRule
    {
        /// <summary>
        /// We start after activation
        /// </summary>
        START = 0,
        
        /// <summary>
        /// We leave and move to start analysis (press play)
        /// </summary>
        DONT_START = 1  
    }


}

namespace Beltato
{
    /// <summary>
    /// Fixed values shared by the compete screens.
    /// </summary>
    public static class DataConstants
    {
        /// <summary>
        /// The id a portfolio level change is asked with when it changes the portfolio rather
        /// than opening a user's or a portfolio's own level.
        /// </summary>
        public const string USER_ID_FOR_CHANGE_PORTFOLIO = "USER_ID_FOR_CHANGE_PORTFOLIO";
    }
}

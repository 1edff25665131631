namespace Beltato
{
    /// <summary>
    /// The scene after sign-in; its risk tolerance levels are the past performance screen's risk
    /// slider values.
    /// </summary>
    public class PostLoginGameScene
    {
        public enum RiskTolerance
        {
            Low,
            Medium,
            High
        }
    }
}

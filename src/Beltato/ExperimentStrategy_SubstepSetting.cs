/*
 * Holds the optional tap delay of a substep: a null delay means ExecuteSubStep does not listen for
 * taps, and Default waits 0.25 seconds before taps advance.
 */
namespace Beltato
{
    public partial class ExperimentStrategy
    {
        public class SubstepSetting
        {
            public readonly float? inputDelay;

            public SubstepSetting(float? p_inputDelay)
            {
                inputDelay = p_inputDelay;
            }

            public static SubstepSetting Default => new SubstepSetting(0.25f);

        }
    }
}

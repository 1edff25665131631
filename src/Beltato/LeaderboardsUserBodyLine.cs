/*
 * Holds inspector references to a user row's body: its RectTransform and its seven cells.
 * LeaderboardsUserLine copies these cells during Initialize and moves, shows and resizes the body
 * along with the row.
 */
using UnityEngine;

namespace Beltato
{
    public class LeaderboardsUserBodyLine : MonoBehaviour
    {
        public RectTransform rectTransform;

        public LeaderboardsLineField rankField;
        public LeaderboardsLineField returnField;
        public LeaderboardsLineField riskField;
        public LeaderboardsLineField sharpeRatioField;
        public LeaderboardsLineField mrapField;
        public LeaderboardsLineField alphaField;
        public LeaderboardsLineField betaField;
    }
}

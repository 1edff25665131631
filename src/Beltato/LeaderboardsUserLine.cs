/*
 * A leaderboard row for one user whose cells live on a separate body object. Initialize copies the
 * body's seven cells into the inherited fields before calling the base Initialize, so the base
 * sees them already set. The overrides for activation, position and highlight apply each change to
 * the body first and then to the base line, which keeps the two parts together.
 */
using UnityEngine;

namespace Beltato
{
    public class LeaderboardsUserLine : LeaderboardsLine
    {
        public LeaderboardsUserBodyLine leaderboardsBodyLine;

        /// <summary>
        /// Stays null until SetUserEmail is called.
        /// </summary>
        public string Email { get; private set; }

        public override void Initialize()
        {
            _rankField = leaderboardsBodyLine.rankField;
            _returnField = leaderboardsBodyLine.returnField;
            _riskField = leaderboardsBodyLine.riskField;
            _sharpeRatioField = leaderboardsBodyLine.sharpeRatioField;
            _mrapField = leaderboardsBodyLine.mrapField;
            _alphaField = leaderboardsBodyLine.alphaField;
            _betaField = leaderboardsBodyLine.betaField;

            base.Initialize();
        }

        public override void SetActive(bool p_isActive)
        {
            leaderboardsBodyLine.gameObject.SetActive(p_isActive);
            base.SetActive(p_isActive);
        }

        /// <summary>
        /// The local position is written to the body's anchoredPosition, not to its localPosition.
        /// </summary>
        public override void SetLocalPosition(Vector3 p_localPosition)
        {
            leaderboardsBodyLine.rectTransform.anchoredPosition = p_localPosition;
            base.SetLocalPosition(p_localPosition);
        }

        public override void SetAnchoredPosition(Vector2 p_anchoredPosition)
        {
            leaderboardsBodyLine.rectTransform.anchoredPosition = p_anchoredPosition;
            base.SetAnchoredPosition(p_anchoredPosition);
        }

        public override void SetHighlight(bool p_isActive)
        {
            // Only the body's height switches between the inherited highlight sizes, and its width
            // is kept.
            leaderboardsBodyLine.rectTransform.sizeDelta = new Vector2(leaderboardsBodyLine.rectTransform.sizeDelta.x, p_isActive ? _hightlightOnSize : _hightlightOffSize);

            base.SetHighlight(p_isActive);
        }

        public void SetUserEmail(string p_email)
        {
            Email = p_email;
        }
    }
}

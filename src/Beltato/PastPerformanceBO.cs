using Beltato.Backend.VO;
using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// Represents the business object in our Graphics/Card hierarchy.
    /// </summary>
    public class PastPerformanceBO : SimpleBusinessObject
    {
        public float riskValue => _riskValue;
        
        public float returnValue => _returnValue;

        /// <summary>
        /// Initializes our business object.
        /// </summary>
        public override void AInitialize(params object[] p_args)
        {
            // Expects a UserPerformanceVO at index 0. With no arguments it only logs, so the
            // values stay unset.
            if (p_args.Length > 0)
            {
                base.AInitialize(p_args);

                _simpleBusinessObjectType = SimpleBusinessObjectType.PAST_PERFORMANCE;
                _userPerformanceVO = (UserPerformanceVO) p_args[0];
                _riskValue = _userPerformanceVO.portfolioRisk;
                _returnValue = _userPerformanceVO.portfolioCumulativeReturn;
            }
            else
            {
                Debug.LogError("StatsPageBusinessObject: No arguments recieved in AInitialize");
            }
        }

        /// <summary>
        /// Returns the axis value given the enum for axis value.
        /// </summary>
        /// <returns></returns>
        public override float GetAxisValue(Card.AxisValueType p_axisValueType)
        {
            switch (p_axisValueType)
            {
                case Card.AxisValueType.RISK:
                    // Risk and return are both scaled by 100, like the leaderboard entries.
                    return _riskValue * 100.0f;
                case Card.AxisValueType.RETURN:
                    return _returnValue * 100.0f;
                default:
                    Debug.LogError("AxisValueType not implemented in GetAxisValue");
                    return 0;
            }
        }

        /// <summary>
        /// Scales our shape to the desired size.
        /// </summary>
        public override void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders = false)
        {
            shapeRenderer.transform.localScale = p_shapeSize;
        }

    }
}

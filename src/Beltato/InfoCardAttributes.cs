/*
 * Data handed to an info card when it opens, plus an empty abstract base for compete portfolio
 * attributes; the shown OpenInfoCard reads only businessObject.
 */
using System;
using UnityEngine;

namespace Beltato
{
    public class InfoCardAttributes
    {
        public BusinessObject businessObject;
        public float currentStep;
        public Vector2 cardSize;
        public Card.AxisValueType XAxisValueType;
        public Card.AxisValueType YAxisValueType;
        public DateTime currentDate;
        public DataContainerType dataContainerType;
        public TimePeriodType timePeriodType;
    }

    public abstract class BaseCompetePortfolioInfoCardAttributes : InfoCardAttributes
    {
    }
}

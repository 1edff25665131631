/*
 * Empty subclass of the info card leave attributes that adds no data of its own.
 */
using UnityEngine;

namespace Beltato
{
    public class CompetePortfolioInfoCardLeaveAttributes : InfoCardLeaveAttributes
    {

    }
}

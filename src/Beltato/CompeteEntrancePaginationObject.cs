/*
 * Groups trade dates, a list of default securities and a page request into one object.
 */
using System.Collections.Generic;

namespace Beltato
{
    public class CompeteEntrancePaginationObject
    {
        public TradeDatesPaginationObject tradeDates;
        public List<PredefinedSecurityPaginationObject> listDefaultEquities;
        public CompetePaginationObject pageRequestData;
    }
}

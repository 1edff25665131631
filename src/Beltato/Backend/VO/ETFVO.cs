/*
 * A predefined security that also records how the ETF is rendered.
 */
using UnityEngine;

namespace Beltato.Backend.VO
{
    public class ETFVO : PredefinedSecurityVO
    {
        public ETFRenderMode renderMode;
    }
}

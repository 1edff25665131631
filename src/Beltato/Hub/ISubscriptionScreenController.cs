/*
 * Extends IMenuScreenController with TOCVO and mode setters and a check for whether it shows the
 * same TOCVO.
 */
using Beltato.Backend.Request;
using UnityEngine;

namespace Beltato.Hub
{
    public interface ISubscriptionScreenController : IMenuScreenController
    {
        bool IsShowingWithSameInfo(TOCVO p_tocVO);

        void SetInfo(TOCVO p_tocVO);
        void SetMode(ModeType p_mode);
    }
}

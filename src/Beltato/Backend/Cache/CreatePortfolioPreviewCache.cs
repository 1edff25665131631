/*
 * Holds the progress of one portfolio-preview request: its state, a callback to run when it
 * finishes, and the pagination result. Clear resets all three.
 */
using System;

namespace Beltato.Backend.Cache
{
    public class CreatePortfolioPreviewCache : ICache
    {
        public enum RequestState
        {
            NONE,
            STARTED,
            FINISHED
        }

        public RequestState requestState = RequestState.NONE;
        public Action onCacheFinished = null;
        public CompetePaginationObject pagination = null;

        public void Clear()
        {
            requestState = RequestState.NONE;
            onCacheFinished = null;
            pagination = null;
        }
    }
}

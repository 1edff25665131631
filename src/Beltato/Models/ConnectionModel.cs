/*
 * Adds the progress, completion and failure events that data models raise while a request runs,
 * plus a way to detach every listener at once.
 */
using System;
using UnityEngine;

namespace Beltato.Models
{
    public class ConnectionModel : BaseModelProvider
    {
        /// <summary>
        /// Models pass whole page counts here, which widen to float.
        /// </summary>
        public Action<float> onUpdate;
        public Action<int, DateTime> onCompleted;     // int param - total pages. DateTime param - currentTimestamp

        /// <summary>
        /// Carries the position a request stopped at. Its layout is set by each model and read back
        /// by that model's DataRequest.
        /// </summary>
        public Action<object[]> onFailed;

        public virtual void DataRequest(object[] p_params = null)
        {
        }

        public virtual void ClearEvents()
        {
            onUpdate = null;
            onCompleted = null;
            onFailed = null;
        }
    }
}

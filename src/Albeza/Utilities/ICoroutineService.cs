using System;
using System.Collections;
using UnityEngine;

namespace Albeza.Utilities
{
    /// <summary>
    /// Runs coroutines on the host of this service, so stopping all of them affects only the
    /// coroutines started here.
    /// </summary>
    public interface ICoroutineService
    {
        /// <summary>
        /// Returns the Coroutine handle, which can later be passed to StopCorroutine.
        /// </summary>
        Coroutine StartCoroutine(IEnumerator p_method);
        Coroutine StartCoroutine(Func<IEnumerator> p_method);

        /// <summary>
        /// Para todas as corrotinas deste serviço
        /// </summary>
        void StopAllCorroutines();

        /// <summary>
        /// Para uma corrotina específica dentro deste serviço
        /// </summary>     
        void StopCorroutine(Coroutine p_method);

        // Methods using callback
        void StartCoroutine(IEnumerator p_method, Action p_callback = null);
        /// <summary>
        /// Here the callback has no default value, unlike the IEnumerator overload.
        /// </summary>
        void StartCoroutine(Func<IEnumerator> p_method, Action p_callback);
    }
}

/*
 * Starts and stops coroutines on the GameCore singleton, so code that is not a component can run
 * coroutines. The callback overloads wrap the work in an outer coroutine that yields on the inner
 * one and then invokes the callback, so the callback runs only after the inner coroutine finishes.
 * The Func overloads call the factory immediately to get the enumerator.
 */
using System;
using System.Collections;
using UnityEngine;
using CalraRia;

namespace Albeza.Utilities
{
    public class CoroutineService : ICoroutineService
    {
        public Coroutine StartCoroutine(IEnumerator p_method)
        {
            return GameCore.instance.StartCoroutine(p_method);
        }

        public Coroutine StartCoroutine(Func<IEnumerator> p_method)
        {
            return GameCore.instance.StartCoroutine(p_method());
        }

        public void StartCoroutine(IEnumerator p_method, Action p_callback = null)
        {
            GameCore.instance.StartCoroutine(StartCoroutineInternal(p_method, p_callback));
        }

        public void StartCoroutine(Func<IEnumerator> p_method, Action p_callback)
        {
            GameCore.instance.StartCoroutine(StartCoroutineInternal(p_method, p_callback));
        }

        /// <summary>
        /// This also stops wrapper coroutines, so any pending completion callbacks are never
        /// invoked.
        /// </summary>
        public void StopAllCorroutines()
        {
            GameCore.instance.StopAllCoroutines();
        }

        public void StopCorroutine(Coroutine p_method)
        {
            GameCore.instance.StopCoroutine(p_method);
        }

        private IEnumerator StartCoroutineInternal(IEnumerator p_method, Action p_callback)
        {
            yield return GameCore.instance.StartCoroutine(p_method);
            p_callback?.Invoke();
        }

        private IEnumerator StartCoroutineInternal(Func<IEnumerator> p_method, Action p_callback)
        {
            yield return StartCoroutine(p_method);
            p_callback?.Invoke();
        }
    }
}

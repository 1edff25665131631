/*
 * Supplies both halves of the skin lookup. The scheme table comes from a subclass, and the
 * receiver list is gathered from the serialized root objects and their children, including
 * inactive ones. Receivers are not de-duplicated, so a receiver under two overlapping roots
 * appears twice and is skinned twice.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

namespace Beltato.Hub
{
	/// <summary>
	/// Collects skin receivers under the configured roots, on Awake, before any service applies a
	/// mode.
	/// </summary>
	public abstract class ModeSkinSchemeProvider<TSchemeID, TSkinType> : MonoBehaviour, IModeSkinSchemeProvider<TSchemeID, TSkinType>
    {
        [SerializeField] private GameObject[] _skinReceiversRoots;
		
        protected abstract IModeSkinScheme<TSchemeID, TSkinType>[] _skinSchemes { get; }

        public IModeSkinScheme<TSchemeID, TSkinType>[] skinSchemes => _skinSchemes;
        public ISkinReceiver<TSchemeID, TSkinType>[] skinReceivers { get; private set; }

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Each call rebuilds the receiver array from scratch, so calling it again also picks up
        /// receivers added since the last call.
        /// </summary>
        public void Initialize()
        {
			List<ISkinReceiver<TSchemeID, TSkinType>> receivers = new List<ISkinReceiver<TSchemeID, TSkinType>>();

			for(int i = 0; i < _skinReceiversRoots.Length; i++)
			{
				receivers.AddRange(_skinReceiversRoots[i].GetComponentsInChildren<ISkinReceiver<TSchemeID, TSkinType>>(true));
			}

			skinReceivers = receivers.ToArray();
        }
    }
}

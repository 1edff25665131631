/*
 * Gathers the header's toggles into a lookup keyed by each toggle's value type, initializes each
 * toggle, and forwards every toggle's value change through the single onToggleValue event.
 * Initialize builds the lookup first and then resets the toggles, and that order matters because
 * the reset indexes the lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
    public class LeaderboardsHeaderLine :LeaderboardsLine
    {
        [SerializeField] private List<LeaderboardsToggle> _listToggles;

        /// <summary>
        /// Null until Initialize runs, since InitializeTogglesDictionary is the only place that
        /// creates it.
        /// </summary>
        private Dictionary<LeaderboardsToggleValueType, LeaderboardsToggle> _dictToggles;

        public event EventHandler<LeaderboardsToggle.ValueChangedEventArgs> onToggleValue;

        public override void Initialize()
        {
            InitializeTogglesDictionary();
            ResetTogglesDictionaryValues();
        }

        private void InitializeTogglesDictionary()
        {
            _dictToggles = new Dictionary<LeaderboardsToggleValueType, LeaderboardsToggle>();

            for(int i = 0; i < _listToggles.Count; i++)
            {
                LeaderboardsToggle toggle = _listToggles[i];

                toggle.Initialize();
                ListenToggleEvents(toggle);

                // Add throws ArgumentException if two toggles in the list share a value type, so
                // each type may appear only once.
                _dictToggles.Add(toggle.LeaderboardsToggleValueType, toggle);
            }
        }

        private void ListenToggleEvents(LeaderboardsToggle p_toggle)
        {
            p_toggle.onValueChanged += Toggle_OnValueChanged;
        }

        private void Toggle_OnValueChanged(object p_sender, LeaderboardsToggle.ValueChangedEventArgs p_args)
        {
            // The original toggle is passed on as the sender, so subscribers can tell which toggle
            // changed.
            onToggleValue?.Invoke(p_sender, p_args);
        }

        /// <summary>
        /// Default state: only the Beltato toggle on. Indexing throws KeyNotFoundException if any
        /// of these seven types has no toggle in the list.
        /// </summary>
        public void ResetTogglesDictionaryValues()
        {
            _dictToggles[LeaderboardsToggleValueType.Beltato].SetIsOn(true);
            _dictToggles[LeaderboardsToggleValueType.PortfolioRisk].SetIsOn(false);
            _dictToggles[LeaderboardsToggleValueType.PortfolioReturn].SetIsOn(false);
            _dictToggles[LeaderboardsToggleValueType.PortfolioSharpeRatio].SetIsOn(false);
            _dictToggles[LeaderboardsToggleValueType.Mrap].SetIsOn(false);
            _dictToggles[LeaderboardsToggleValueType.Alpha].SetIsOn(false);
            _dictToggles[LeaderboardsToggleValueType.Beta].SetIsOn(false);
        }
    }
}

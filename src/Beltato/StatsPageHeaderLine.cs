/*
 * A header row for one strategy that holds that strategy's performance records. When its
 * spatial-view button handler runs, it passes the records, the label text and the strategy type to
 * whoever subscribed to onSpatialViewButtonClick.
 */
using System;
using System.Collections.Generic;
using Beltato.Optimization.Render;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using Albeza.TweenService;

namespace Beltato
{
    public class StatsPageHeaderLine : MonoBehaviour
    {
        public Action<List<UserPerformanceVO>, string, StrategyType> onSpatialViewButtonClick;

        public List<UserPerformanceVO> listUserPerformanceVO { get; private set; }

        public StrategyType strategyType { get; set; }

        [Header("Header Snapping Data")]
        public RectTransform headersTransform;
        public Canvas headersCanvas;

        public Text strategyText;

        // Methods
        public void Initialize()
        {
            this.listUserPerformanceVO = new List<UserPerformanceVO>();

            // Assigning null drops every existing subscriber, so owners must subscribe again after
            // calling Initialize.
            this.onSpatialViewButtonClick = null;
        }

        public void HandleSpatialViewButtonClick()
        {
            // With no subscriber the click does nothing. strategyText must be assigned, because
            // its current text is what gets sent.
            this.onSpatialViewButtonClick?.Invoke(this.listUserPerformanceVO, this.strategyText.text, this.strategyType);
        }
    }
}

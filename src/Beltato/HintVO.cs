/*
 * Serializable data for one hint: its text, initial and final delays, region, end condition, and
 * the mode and strategy it belongs to.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Beltato.Backend.VO;

namespace Beltato
{
	[Serializable]
	public class HintVO: ICloneable
	{
		public string state;
		public int initialDelay;
		public string type;
		public string hintText;
		public string endConditionType;
		public int finalDelay;
		public string region;
		public ModeType mode;
		public StrategyType strategy;

        public HintVO(){
		}

		/// <summary>
		/// Builds a new HintVO with all nine fields copied one by one, so any field added to the
		/// class must also be added here.
		/// </summary>
		public object Clone()
		{
			return new HintVO
						 {
								endConditionType = this.endConditionType,
								finalDelay = this.finalDelay,
								hintText = this.hintText,
								initialDelay = this.initialDelay,
								region = this.region,
								state = this.state,
								type = this.type,
				 mode = this.mode,
				 strategy = this.strategy
								
						 };
		}
	}
}

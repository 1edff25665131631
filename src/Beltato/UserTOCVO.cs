/*
 * Records a user's completion state for one TOC entry, with a sentToServer flag and update time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
	public class UserTOCVO
	{
		public string userEmail;
		public int tocID;
		public int sentToServer;
		
		public DateTime lastUpdated;

        public TOCVO.TOCVOStateType completionState;

		public UserTOCVO(){
		}
	}
}

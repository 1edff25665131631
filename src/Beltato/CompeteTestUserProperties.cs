/*
 * Holds an email, three date strings and two flags as plain public fields.
 */
using UnityEngine;
using Beltato.Static;

namespace Beltato
{
	public class CompeteTestUserProperties
	{
		public string email;
		public string currentDate;
		public string startDate;
		public string latestDate;
		public bool testMode;
		public bool firstPlayAttempt;
	}
}

/*
 * Holds a user's profile fields and, in a nested Subscription, the details of their subscription
 * product; SubscriptionData stays null until assigned, since the constructor leaves it unset.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
	public class UserProfileVO
	{
		public string userID;
		public string firstName;
		public string lastName;
		public string email;
		public string userGroup;
		public string userTeam;
		public string userGroupName;
		public string type;
		public string region;
		public string bio;
		public string contactEmail;
		public bool active;
		public DateTime activationDate;
		public DateTime expirationDate;
		public string linkedInID;
		public string school;
		public string phone;
		public DateTime dateOfBirth;
		public string courseGrade;

		public string city;

		public Subscription SubscriptionData;

		public UserProfileVO()
		{
		}

		/// <summary>
		/// Plain data with auto-properties, while the outer profile uses public fields; neither has
		/// any behavior.
		/// </summary>
		public class Subscription
		{
			public string productName {get; set;}
			public string label {get; set;}
			public string description {get; set;}
			public int period {get; set;} //number of time intervals
			public int interval {get; set;} //daily, weekly, monthly, yearly, etc.
			public DateTime expirationDate {get; set;}
			public bool websiteFlag {get; set;}
			public string type {get; set;}

			public Subscription()
			{
				
			}
		}
	}
}

/*
 * Holds one user's profile. Identity, group, status and date values are set once through the
 * constructor and exposed as read-only properties. Contact and school details are public fields
 * that callers can change later. Subscription data is stored separately from construction: it is
 * set with setSubscription or replaced by a blank record with resetSubscription.
 */
using System;
using UnityEngine;

namespace Beltato.Backend.Connector
{
    public class UserObject
    {
        /// <summary>
        /// Unlike the properties below, these fields are public and writable, so any holder of the
        /// object can change them after construction.
        /// </summary>
        public string linkedInID;
        public string school;
        public string phone;
        public DateTime dateOfBirth;
        public string courseGrade;
        public string city;
        /// <summary>
        /// Not assigned by the constructor, so it stays null until setSubscription or
        /// resetSubscription is called.
        /// </summary>
        public Subscription SubscriptionData;

        /// <summary>
        /// The arguments are copied into properties and fields one for one. Subscription data is
        /// not among them.
        /// </summary>
        public UserObject(
          string p_userID,
          string p_firstName,
          string p_lastName,
          string p_email,
          string p_userTeam,
          string p_userGroup,
          string p_userGroupName,
          string p_type,
          string p_region,
          string p_bio,
          string p_contactEmail,
          bool p_active,
          bool p_changePassword,
          DateTime p_activationDate,
          DateTime p_expirationDate,
          string p_linkedIn,
          string p_school,
          string p_courseGrade,
          string p_phone,
          DateTime p_dateOfBirth,
          string p_city)
        {
            UserID = p_userID;
            FirstName = p_firstName;
            LastName = p_lastName;
            Email = p_email;
            UserGroup = p_userGroup;
            UserTeam = p_userTeam;
            UserGroupName = p_userGroupName;
            Type = p_type;
            Region = p_region;
            Active = p_active;
            ChangePassword = p_changePassword;
            Bio = p_bio;
            ContactEmail = p_contactEmail;
            ActivationDate = p_activationDate;
            ExpirationDate = p_expirationDate;
            linkedInID = p_linkedIn;
            school = p_school;
            courseGrade = p_courseGrade;
            phone = p_phone;
            dateOfBirth = p_dateOfBirth;
            city = p_city;
        }

        /// <summary>
        /// User email
        /// </summary>
        public string UserID { get; private set; }

        /// <summary>
        /// User First name
        /// </summary>
        public string FirstName { get; private set; }

        /// <summary>
        /// User Last name
        /// </summary>
        public string LastName { get; private set; }

        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; private set; }

        /// <summary>
        /// User group
        /// </summary>
        public string UserGroup { get; private set; }

        /// <summary>
        /// User team
        /// </summary>
        public string UserTeam { get; private set; }

        /// <summary>
        /// User group name
        /// </summary>
        public string UserGroupName { get; private set; }

        /// <summary>
        /// User type
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// User region
        /// </summary>
        public string Region { get; private set; }

        /// <summary>
        /// Bio
        /// </summary>
        public string Bio { get; private set; }

        /// <summary>
        /// Isactive
        /// </summary>
        public bool Active { get; private set; }

        /// <summary>
        /// Has change password
        /// </summary>
        public bool ChangePassword { get; private set; }

        /// <summary>
        /// Activation date
        /// </summary>
        public DateTime ActivationDate { get; private set; }

        /// <summary>
        /// Expiration Date
        /// </summary>
        public DateTime ExpirationDate { get; private set; }

        /// <summary>
        /// User contact email
        /// </summary>
        public string ContactEmail { get; private set; }

        /// <summary>
        /// Stores the given reference as it is, so later changes made through that reference are
        /// visible here. A null argument leaves the user with no subscription.
        /// </summary>
        public void setSubscription(Subscription p_subscription) {
            SubscriptionData = p_subscription;
        }

        public void resetSubscription() {
            // Replaces the subscription with a new record holding default values: null strings,
            // zero period and interval, and DateTime.MinValue for expiration. It is never left
            // null after this call.
            SubscriptionData = new UserObject.Subscription();
        }

        /// <summary>
        /// A subscription record whose every property has a public getter and setter, filled in by
        /// whoever creates it.
        /// </summary>
        public class Subscription {
            public string productName { get; set; }
            public string label { get; set; }
            public string description { get; set; }
            public int period { get; set; }
            public int interval { get; set; }
            public string type { get; set; }
            public DateTime expirationDate { get; set; }
        }
    }
}

/*
 * Maps user profiles between UserProfileVO objects and rows of a SQLite table whose columns are
 * all handled as strings. Reads build a where clause on email and convert the first matching row
 * back into a value object. Writes flatten the object into a column dictionary and insert or
 * update it keyed on email. Booleans are stored as "1" or "0" and dates as their ToString text,
 * which the reader parses back, so both directions must keep the same column names and formats.
 */
using System;
using System.Collections.Generic;
using Albeza.DataGateway;
using Beltato.Backend.Connector;

namespace Beltato.Backend.DAO
{
    public class UserProfileDAO : BaseDAO {
        public UserProfileDAO (string p_tableName) : base (p_tableName) {
        }

        public UserProfileVO GetUserProfile (string p_userEmail) {
            SqliteSelect l_sqliteSelect = new SqliteSelect(_tableName);
            l_sqliteSelect.AddSqliteWhere("email", p_userEmail, WhereType.EQUAL);

            List<Dictionary<string, string>> l_listOfUserData = SelectDataFromTable(l_sqliteSelect);
            // No matching row gives null rather than an exception; when several rows share the
            // email only the first is used.
            if (l_listOfUserData.Count == 0) {
                return null; 
            }

            return ConvertUserDictDataToUserProfileVO(l_listOfUserData[0]);
        }

        public bool InsertOrUpdate (UserProfileVO p_userProfileVO) {
            // The "email" column is the match key, so saving a profile whose email already exists
            // replaces that row instead of adding another.
            return InsertOrUpdateData(ConvertUserProfileVOToDictuserData(p_userProfileVO), _tableName, new string[] { "email" });
        }

        public void UpdateUserExpirationDate (string p_userEmail, DateTime p_expirationDate, Action p_callbackFinish) {
            Dictionary<string, string> l_userData = new Dictionary<string, string>();
            // The date is written with DateTime.ToString, the same format the profile conversion
            // writes and reads back.
            l_userData.Add("expirationDate", p_expirationDate.ToString());

            SqliteUpdate l_sqliteUpdate = new SqliteUpdate(_tableName, l_userData);
            l_sqliteUpdate.AddSqliteWhere("userID", p_userEmail, WhereType.EQUAL);

            // Runs asynchronously; p_callbackFinish is passed straight through to UpdateDataAsync.
            UpdateDataAsync(l_sqliteUpdate, p_callbackFinish);
        }

        public bool CheckIfTableHasData () {
            // True when the table holds at least one row, whatever the user.
            return SelectDataCountFromTable(_tableName) > 0;
        }

        private Dictionary<string, string> ConvertUserProfileVOToDictuserData (UserProfileVO p_userProfileVO) {
            Dictionary<string, string> l_dictData = new Dictionary<string, string>();
            l_dictData.Add("userID", p_userProfileVO.userID);
            l_dictData.Add("firstName", p_userProfileVO.firstName);
            l_dictData.Add("lastName", p_userProfileVO.lastName);
            l_dictData.Add("email", p_userProfileVO.email);
            l_dictData.Add("userGroup", p_userProfileVO.userGroup);
            l_dictData.Add("userTeam", p_userProfileVO.userTeam);
            l_dictData.Add("userGroupName", p_userProfileVO.userGroupName);
            l_dictData.Add("type", p_userProfileVO.type);
            l_dictData.Add("region", p_userProfileVO.region);
            l_dictData.Add("bio", p_userProfileVO.bio);
            l_dictData.Add("contactEmail", p_userProfileVO.contactEmail);
            // Stored as "1" for true and "0" for false; the reader treats any nonzero integer as
            // true.
            l_dictData.Add("active", p_userProfileVO.active ? "1" : "0");
            l_dictData.Add("activationDate", p_userProfileVO.activationDate.ToString());
            l_dictData.Add("expirationDate", p_userProfileVO.expirationDate.ToString());
            l_dictData.Add("linkedInID", p_userProfileVO.linkedInID);
            l_dictData.Add("school", p_userProfileVO.school);
            l_dictData.Add("phone", p_userProfileVO.phone);
            l_dictData.Add("courseGrade", p_userProfileVO.courseGrade); 
            l_dictData.Add("dateOfBirth", p_userProfileVO.dateOfBirth.ToString());
            l_dictData.Add("city", p_userProfileVO.city);
            return l_dictData;
        }

        private UserProfileVO ConvertUserDictDataToUserProfileVO (Dictionary<string, string> p_dictUserData) {
            // Every column is read through the indexer, so a missing column throws
            // KeyNotFoundException, and a non-numeric active value or an unparsable date throws a
            // FormatException.
            return new UserProfileVO {
                userID = p_dictUserData["userID"],
                firstName = p_dictUserData["firstName"],
                lastName = p_dictUserData["lastName"],
                email = p_dictUserData["email"],
                userGroup = p_dictUserData["userGroup"],
                userTeam = p_dictUserData["userTeam"],
                userGroupName = p_dictUserData["userGroupName"],
                type = p_dictUserData["type"],
                region = p_dictUserData["region"],
                bio = p_dictUserData["bio"],
                contactEmail = p_dictUserData["contactEmail"],
                active = int.Parse(p_dictUserData["active"]) != 0,
                activationDate = DateTime.Parse(p_dictUserData["activationDate"]),
                expirationDate = DateTime.Parse(p_dictUserData["expirationDate"]),
                linkedInID = p_dictUserData["linkedInID"], 
                school = p_dictUserData["school"],
                phone = p_dictUserData["phone"],
                courseGrade = p_dictUserData["courseGrade"],
                city = p_dictUserData["city"],
                dateOfBirth = DateTime.Parse(p_dictUserData["dateOfBirth"])
            };
        }
    }
}

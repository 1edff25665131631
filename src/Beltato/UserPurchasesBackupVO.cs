/*
 * Stores a purchase receipt with the user's email, product and store type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
	public class UserPurchasesBackupVO
	{
        public string email;
		public string product;
        public string storeType;
        public string receiptPayload;

		public UserPurchasesBackupVO()
		{
		}
    }
}

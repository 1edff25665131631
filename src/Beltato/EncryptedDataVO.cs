/*
 * Holds a login email together with the login type used for it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
	public class EncryptedDataVO 
	{
		public string logInEmail;
		public Beltato.LoginWindow.LogInType logInType;
		public EncryptedDataVO()
		{
		}
	}
}

/*
 * Connector for the "Register_New" endpoint that opens a login page under its base URL in the
 * system browser, passing the caller's token as a query parameter.
 */
using UnityEngine;

namespace Beltato.Backend.Connector
{
    public class RegisterNewConnector : BaseBeltatoConnector
    {
        public RegisterNewConnector()
        {
            _urlEndpoint = "Register_New";
        }

        public void OpenFacebookRegister(string p_token)
        {
            Application.OpenURL(GetBaseURL(false) + "/facebookLogin.php?token=" + p_token);
        }
    }
}

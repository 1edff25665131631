/*
 * Holds a signed-in user's name, password, email, group and team as public strings.
 */
using UnityEngine;

public class LoginUserProfile : MonoBehaviour
{
    public string firstName;
    public string lastName;
    public string password;
    public string email;
    public string userGroup;
    public string userTeam;

    /// <summary>
    /// Sets every field to an empty string rather than null.
    /// </summary>
    public void InitializeLoginUserProfile()
    {
        firstName = string.Empty;
        lastName = string.Empty;
        password = string.Empty;
        email = string.Empty;
        userGroup = string.Empty;
        userTeam = string.Empty;
    }
}

/*
 * Checks internet access with a blocking DNS lookup of a fixed host; any exception counts as
 * offline, and the result is cached in a field.
 */
using System.Net;
using System.Net.NetworkInformation;
using UnityEngine;

public class ConnectionManager : MonoBehaviour
{
    bool _isInternetConnected; 

    public bool VerifyInternetConnection()
    {
        try
        {
            IPHostEntry __iPHost = Dns.GetHostEntry("www.google.com"); 
            _isInternetConnected = true; 
        }
        catch
        {
            _isInternetConnected = false;
        }
        
        return _isInternetConnected;
    }
}

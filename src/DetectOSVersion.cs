/*
 * Returns the OS description string and checks whether the number after its first "10" is at most
 * 10.
 */
using UnityEngine;

public class DetectOSVersion
{
    public static string GetOS()
    {
        return SystemInfo.operatingSystem;
    }

    public static bool RunningOnYosemiteOrOlder()
    {
        string os = SystemInfo.operatingSystem;
        if (os.Contains("OS"))
        {
            // For "Mac OS X 10.10.5" the split gives 10, 10 and 5, and the minor part 10 returns
            // true; 10.11.6 gives 11 and returns false.
            int index = os.IndexOf("10");
            if (index < 0)
            {
                return false;
            }
            string[] stringArray = os.Substring(index).Split(new char[] { '.' });
            int myOSversion = int.Parse(stringArray[1]);
            if (myOSversion <= 10)
            {
                return true;
            }
            return false;
        }
        return false;
    }
}

using static Beltato.Integrations.CloudBuildManager;

public static class CurrentPlataformVersionManager
{
    private const string GENERATED_CLASS_NAME = "CurrentPlataformVersion";

    private const string GENERATED_CLASS_PATH = "Assets/Plugins/BundleChecker/CurrentPlataformVersion.cs";
    

    public static string SetAndroidVersion(string p_version)
    {
        return CreateNewBuildVersionClassFile(p_version, CurrentPlataformVersion.iosVersion, CurrentPlataformVersion.osxVersion, CurrentPlataformVersion.windowsVersion, CurrentPlataformVersion.commonVersion);
    }

    public static string SetiOSVersion(string p_version)
    {
        return CreateNewBuildVersionClassFile(CurrentPlataformVersion.androidVersion, p_version, CurrentPlataformVersion.osxVersion, CurrentPlataformVersion.windowsVersion, CurrentPlataformVersion.commonVersion);
    }

    public static string SetOSXVersion(string p_version)
    {
        return CreateNewBuildVersionClassFile(CurrentPlataformVersion.androidVersion, CurrentPlataformVersion.iosVersion, p_version, CurrentPlataformVersion.windowsVersion, CurrentPlataformVersion.commonVersion);
    }

    public static string SetWindowsVersion(string p_version)
    {
        return CreateNewBuildVersionClassFile(CurrentPlataformVersion.androidVersion, CurrentPlataformVersion.iosVersion, CurrentPlataformVersion.osxVersion, p_version, CurrentPlataformVersion.commonVersion);
    }

    public static string SetCommonVersion(string p_version)
    {
        return CreateNewBuildVersionClassFile(CurrentPlataformVersion.androidVersion, CurrentPlataformVersion.iosVersion, CurrentPlataformVersion.osxVersion, CurrentPlataformVersion.windowsVersion, p_version);
    }

    public static string SetAllVersions(string p_androidVersion, string p_iosVersion, string p_osxVersion, string p_windowsVersion, string p_commonVersion)
    {
        return CreateNewBuildVersionClassFile(p_androidVersion, p_iosVersion, p_osxVersion, p_windowsVersion, p_commonVersion);
    }

    static string CreateNewBuildVersionClassFile(string p_androidVersion, string p_iosVersion, string p_osxVersion, string p_windowsVersion, string p_commonVersion)
    {
        using(System.IO.StreamWriter sw = new System.IO.StreamWriter(GENERATED_CLASS_PATH))
        {
            try
            {
                string code = GenerateCode(p_androidVersion, p_iosVersion, p_osxVersion, p_windowsVersion, p_commonVersion);
				sw.WriteLine ("{0}", code);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError (" threw:\n" + e.ToString ());
            }
        }

        return GENERATED_CLASS_PATH;
    }

    public static string GetCurrentPlatform()
    {
        return "win";
    }

    public static string GetCurrentPlataformVersion()
    {
        #if UNITY_IPHONE

        return CurrentPlataformVersion.iosVersion + "." + Manifest.scmCommitId;

        #elif UNITY_ANDROID

        return CurrentPlataformVersion.androidVersion + "." + Manifest.scmCommitId;

		#elif UNITY_PS4

        return CurrentPlataformVersion.androidVersion + "." + Manifest.scmCommitId;

		#elif UNITY_STANDALONE_OSX

		return CurrentPlataformVersion.osxVersion + "." + Manifest.scmCommitId;

        #else 

        return CurrentPlataformVersion.windowsVersion + "." + Manifest.scmCommitId;

        #endif
    }

    public static string GetShortHash ()
    {
        return Manifest.scmCommitId.Substring (0,5);
    }

    public static string GetCommonVersion()
    {
        return CurrentPlataformVersion.commonVersion + "." + Manifest.buildNumber;
    }
    
    static string GenerateCode(string p_androidVersion, string p_iosVersion, string p_osxVersion, string p_windowsVersion, string p_commonVersion)
    {
        return          "public static class " + GENERATED_CLASS_NAME + "\n" + "{"                                + "\n"
                      + string.Format ("	public static readonly string androidVersion = \"{0}\";\n", p_androidVersion)      + "	"
                      + string.Format ("public static readonly string iosVersion = \"{0}\";\n", p_iosVersion)      + "	"
                      + string.Format ("public static readonly string osxVersion = \"{0}\";\n", p_osxVersion)      + "	"
                      + string.Format ("public static readonly string windowsVersion = \"{0}\";\n", p_windowsVersion)      + "	"
					  + string.Format ("public static readonly string commonVersion = \"{0}\";\n", p_commonVersion)
                      + "}\n";
    }

}

/// <summary>
/// The build's version strings per platform. CurrentPlataformVersionManager rewrites this class
/// when a version is set.
/// </summary>
public static class CurrentPlataformVersion
{
	public static readonly string androidVersion = "1.0.0";
	public static readonly string iosVersion = "1.0.0";
	public static readonly string osxVersion = "1.0.0";
	public static readonly string windowsVersion = "1.0.0";
	public static readonly string commonVersion = "1.0.0";
}

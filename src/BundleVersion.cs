/// <summary>
/// The bundle number after the underscore; it renders with a leading underscore.
/// </summary>
public class BundleVersion : BaseVersion
{
	public BundleVersion(int p_number) : base(p_number)
	{
	}

	/// <summary>
	/// Throws on a non-numeric string.
	/// </summary>
	public static BundleVersion CreateBundleVersion(string p_string)
	{
		return new BundleVersion(int.Parse(p_string));
	}

	public override VersionType GetVersionType()
	{
		return VersionType.BUNDLE_VERSION;
	}

	public override string ToString()
	{
		return string.Format("_{0}", number);
	}
}

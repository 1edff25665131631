using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The first dotted release number, with the minor release after it; it renders with a leading
/// dot.
/// </summary>
public class MajorRelease : BaseVersion
{
	public MinorRelease minorRelease;

	public MajorRelease(int p_number) : base(p_number)
	{
	}

	/// <summary>
	/// Bumping this level resets the minor release; any other type is passed down.
	/// </summary>
	public override void Increase(VersionType p_versionType)
	{
		if (minorRelease != null)
		{
			if (p_versionType != GetVersionType())
			{
				minorRelease.Increase(p_versionType);
			}
			else
			{
				minorRelease.Reset();
			}
		}

		base.Increase(p_versionType);
	}

	public override void Reset()
	{
		if (minorRelease != null)
		{
			minorRelease.Reset();
		}

		base.Reset();
	}

	/// <summary>
	/// [2, 1] gives major 2 and minor 1; an empty list throws.
	/// </summary>
	public static MajorRelease CreateMajorRelease(List<string> p_listString)
	{
		MajorRelease _majorRelease = new MajorRelease(int.Parse(p_listString[0]));

		if (p_listString.Count > 1)
		{
			_majorRelease.minorRelease = MinorRelease.CreateMinorRelease(p_listString.Skip(1).ToList());
		}

		return _majorRelease;
	}

	public override VersionType GetVersionType()
	{
		return VersionType.MAJOR_RELEASE;
	}

	public override string ToString()
	{
		string _release = string.Format(".{0}", number);

		if (minorRelease != null)
		{
			_release += minorRelease.ToString();
		}

		return _release;
	}
}

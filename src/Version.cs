/*
 * Top version part, made by parsing a dotted string with an optional underscore suffix into a
 * number, an optional MajorRelease and an optional BundleVersion.
 */
using System.Collections.Generic;
using System.Linq;

public class Version : BaseVersion
{
	public MajorRelease majorRelease;

	public BundleVersion bundleVersion;

	private Version(int p_number)
		: base(p_number)
	{
	}

	/// <summary>
	/// Increasing VERSION resets majorRelease; any other type is passed down to it.
	/// </summary>
	public override void Increase(VersionType p_versionType)
	{

		if (majorRelease != null)
		{
				if (p_versionType != GetVersionType())
				{
					majorRelease.Increase(p_versionType);
				}
				else
				{
					majorRelease.Reset();
				}
		}

		// The bundle part is increased on every call, whatever type was requested.
		if (bundleVersion != null)
		{
				bundleVersion.Increase(VersionType.BUNDLE_VERSION);
		}

		// The base method adds one only when the type is VERSION.
		base.Increase(p_versionType);
	}

	public override void Reset()
	{
		if (majorRelease != null)
		{
			majorRelease.Reset();
		}

		if (bundleVersion != null)
		{
			bundleVersion.Reset();
		}

		base.Reset();
	}

	public static Version CreateVersion(string p_version)
	{
		// "2.3.1_45" splits to 2, 3, 1, 45: number 2, bundle "45", majorRelease from ["3","1"];
		// "7_12" gives number 7 and bundle "12" only.
		List<string> _aux = p_version.Split('.', '_').ToList();

		Version _version = new Version(int.Parse(_aux[0]));
		_aux.RemoveAt(0);

		string _bundleVersionString = string.Empty;

		if (p_version.Contains("_"))
		{
			_bundleVersionString = _aux[(_aux.Count - 1)];
			_aux.RemoveAt(_aux.Count - 1);
		}

		if (p_version.Contains("."))
		{
			_version.majorRelease = MajorRelease.CreateMajorRelease(_aux);
		}

		if (p_version.Contains("_"))
		{
			_version.bundleVersion = BundleVersion.CreateBundleVersion(_bundleVersionString);
		}

		return _version;
	}
	
    public override VersionType GetVersionType()
    {
        return VersionType.VERSION;
    }

	/// <summary>
	/// Parts are joined with no separator here; each part's own ToString supplies its leading
	/// character.
	/// </summary>
	public override string ToString()
	{
		string _version = number.ToString();

		if (majorRelease != null)
		{
			_version += majorRelease.ToString();
		}

		if (bundleVersion != null)
		{
			_version += bundleVersion.ToString();
		}

		return _version;
	}
}

/// <summary>
/// The parts of a version string "3.2.1_7": version, major release, minor release, bundle.
/// </summary>
public enum VersionType
{
	VERSION,
	MAJOR_RELEASE,
	MINOR_RELEASE,
	BUNDLE_VERSION
}

/*
 * Minor-release version part: built from the first list entry and printed with a leading dot.
 */
using System.Collections.Generic;
public class MinorRelease : BaseVersion
{
	
	public MinorRelease(int p_number) : base(p_number)
	{
	}

	public static MinorRelease CreateMinorRelease(List<string> p_listString)
	{
		return new MinorRelease(int.Parse(p_listString[0]));
	}
	
    public override VersionType GetVersionType()
    {
        return VersionType.MINOR_RELEASE;
    }

	/// <summary>
	/// For example, number 4 prints as ".4".
	/// </summary>
	public override string ToString()
	{
		return string.Format(".{0}",number);
	}
}

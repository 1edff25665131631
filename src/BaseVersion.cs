/// <summary>
/// Abstract numbered version part: Increase adds one to number only when the requested type equals
/// the subclass's GetVersionType, and Reset sets it to zero.
/// </summary>
public abstract class BaseVersion
{
	public int number;

	public VersionType versionType;

	public BaseVersion(int p_number)
	{
		number = p_number;
	}

	public virtual void Increase(VersionType p_versionType)
	{
		if (p_versionType == GetVersionType())
		{
			number++;
		}
	}

	public virtual void Reset()
	{
		number = 0;
	}
	
	public abstract VersionType GetVersionType();

}

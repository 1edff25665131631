using Beltato.Backend.VO;

/// <summary>
/// Mutual fund VO.
/// </summary>
public class MutualFundVO : PredefinedSecurityVO
{

}

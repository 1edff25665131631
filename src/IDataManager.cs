/*
 * Abstract data source that returns security data for a CUSIP, plus a gamelet-kind enum.
 */
using UnityEngine;
using Beltato.Backend.Connector;
using Beltato.Backend.VO;

public abstract class IDataManager
{
	public enum GameletType
	{
		MOMENTUM,
		PAIRS_TRADING
	}

    public abstract SecurityVO GetSecurityDataForGamelet(string p_securityCUSIP);
}

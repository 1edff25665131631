/*
 * Spawns and despawns pooled simple security objects. The security type chooses the pool. ETF,
 * EQUITY and mutual fund types each map to a pool; any other type yields no pool. Unmapped types
 * get null from SimpleSecurityFromSecurityType and are ignored by DespawnSimpleSecurity.
 */
using Beltato.Static;
using Beltato;
using UnityEngine;

public class SimpleSecurityFactory : ISimpleSecurityFactory {
    /// <summary>
    /// Reads PoolManager.Instance on every access rather than caching it.
    /// </summary>
    PoolManager _poolManager
    {
        get
        {
            return PoolManager.Instance;
        }
    }

    /// <summary>
    /// Spawns with no parent and returns the SimplePredefinedSecurity component of the spawned
    /// object. It returns null for types without a pool.
    /// </summary>
    public SimplePredefinedSecurity SimpleSecurityFromSecurityType(Security.SecurityType p_securityType) {
        PoolManager.PoolType? securityPoolType = PoolTypeFromSecurityType(p_securityType);
        if(securityPoolType != null) {
            return _poolManager.Spawn((PoolManager.PoolType)securityPoolType, p_parent: null).GetComponent<SimplePredefinedSecurity>();
        }
        return null;
    }

    PoolManager.PoolType? PoolTypeFromSecurityType(Security.SecurityType p_securityType) {
        switch (p_securityType) {
            case Security.SecurityType.ETF:
                return PoolManager.PoolType.SIMPLE_ETF;
            case Security.SecurityType.EQUITY:
                return PoolManager.PoolType.SIMPLE_EQUITY;
            case Security.SecurityType.MUTUAL_FUNDS:
                return PoolManager.PoolType.SIMPLE_MUTUAL_FUND;
            default:
                return null;
        }
    }

    /// <summary>
    /// Mirrors PoolTypeFromSecurityType for the business-object type enum, so despawning goes back
    /// to the same pool used for spawning.
    /// </summary>
    PoolManager.PoolType? PoolTypeFromSimpleSecurityType(SimpleBusinessObject.SimpleBusinessObjectType p_securityType) {
        switch (p_securityType) {
            case SimpleBusinessObject.SimpleBusinessObjectType.ETF:
                return PoolManager.PoolType.SIMPLE_ETF;
            case SimpleBusinessObject.SimpleBusinessObjectType.EQUITY:
                return PoolManager.PoolType.SIMPLE_EQUITY;
            case SimpleBusinessObject.SimpleBusinessObjectType.MUTUAL_FUND:
                return PoolManager.PoolType.SIMPLE_MUTUAL_FUND;
            default:
                return null;
        }
    }

    /// <summary>
    /// Lets the security run its own Despawn before its GameObject goes back to the pool. Objects
    /// whose type has no pool are left as they are.
    /// </summary>
    public void DespawnSimpleSecurity(SimpleSecurity p_security) {
        PoolManager.PoolType? securityPoolType = PoolTypeFromSimpleSecurityType(p_security.GetBusinessObjectType());
        if(securityPoolType != null) {
            p_security.Despawn();
            _poolManager.Despawn((PoolManager.PoolType)securityPoolType, p_security.gameObject);
        }
    }
}

/*
 * ETF container object that picks which containable prefab to spawn from a render mode in its
 * serialized data. Both the initializer and the copy method set _renderMode before calling the
 * base method.
 */
using System;
using UnityEngine;
using Albeza;

namespace Beltato
{
  public class SimpleETF : ASimpleContainerBO
  {
    [SerializeField]
    protected BaseContainable _etfGeneralContainable;

    protected ETFRenderMode _renderMode;

    /// <summary>
    /// GENERAL spawns the one serialized prefab, and SPECIALIZED indexes _baseContainables by the
    /// market type's integer value; any other mode returns null.
    /// </summary>
    protected override BaseContainable InstantiateContainable()
    {
      switch (_renderMode)
      {
        case ETFRenderMode.GENERAL:
          {
            return GameObject.Instantiate(_etfGeneralContainable, container) as BaseContainable;
          }
        case ETFRenderMode.SPECIALIZED:
          {
            return GameObject.Instantiate(_baseContainables[(int)_marketType], container) as BaseContainable;
          }
      }

      return null;
    }

    public override void AInitializePredefined(PredefinedSecuritySerializedData p_data, float p_size, bool p_hasGroups, Color p_equityColor)
    {
      // Checks the security type before the cast below.
      if (p_data.securityType != Security.SecurityType.ETF)
      {
        throw new NotSupportedException("NON ETF BEING CREATED AS ETF");
      }

      ETFSerializedData data = (ETFSerializedData)p_data;

      _renderMode = data.renderMode;

      base.AInitializePredefined(p_data, p_size, p_hasGroups, p_equityColor);
    }

    public override void CopySimpleBusinessObject(SimpleBusinessObject p_otherBO)
    {
      // The cast throws if the other object is not a SimpleETF.
      _renderMode = ((SimpleETF)p_otherBO)._renderMode;

      base.CopySimpleBusinessObject(p_otherBO);
    }
  }
}

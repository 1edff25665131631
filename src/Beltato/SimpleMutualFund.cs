/*
 * Mutual fund container object that always spawns the first containable prefab.
 */
using UnityEngine;
using Albeza;

namespace Beltato
{
  public class SimpleMutualFund : ASimpleContainerBO
  {
    protected override BaseContainable InstantiateContainable()
    {
      return GameObject.Instantiate(_baseContainables[0], container) as BaseContainable;
    }
  }
}

/*
 * Adds no members to SimpleBusinessObject; security classes derive from it.
 */
using UnityEngine;

namespace Beltato
{
	public class SimpleSecurity : SimpleBusinessObject
	{
	}
}

/*
 * Declares AudioModelType, whose only member, DEFAULT, is 0 and therefore also the default value.
 */
using UnityEngine;
using Albeza.Utilities;
using Albeza.TweenService;
using Beltato;

namespace Albeza
{ 
	public enum AudioModelType : int
	{
		DEFAULT
	}
}

/*
 * Serializable pairing of a BusinessObjectType with a GameObject prefab, beside an empty class.
 */
using UnityEngine;
public class BusinessObjectReferenceData
{

}

[System.Serializable]
public class BusinessObjectsPrefabs
{
	public BusinessObjectType businessObjectType;
	public GameObject businessObjectPrefab;
}

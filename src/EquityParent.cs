/*
 * Holds four public lists and a final scale value as plain component data; it defines no behavior,
 * so other components fill and read them.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquityParent : MonoBehaviour
{
    public List<Vector3> listQuadsStartLocalPosition = new List<Vector3>();
    public List<float> listShakeDurationByQuad = new List<float>();
    public List<float> listNextShakeRecalculateTime = new List<float>();
    public List<float> listLastShakeRecalculateTime = new List<float>();
    public float finalScale;
}

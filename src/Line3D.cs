using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A line through points set by its owner (graph series, connectors). AInitialize allocates the
/// mesh for a fixed number of points; the points are then moved and rebuilt.
/// </summary>
public class Line3D : AbstractLine
{
 public GameObject LineGameObject { get { return gameObject; } }
 public Transform LineTransform { get { return transform; } }

 /// <summary>
 /// p_pointsCount points, all at the origin until they are moved.
 /// </summary>
 public void AInitialize(int p_pointsCount, Color p_lineColor, Vector3 p_localNormal, float p_lineWidth, bool p_fillCorners)
 {
  AInitialize(new List<Vector3>(new Vector3[p_pointsCount]), p_lineColor, p_localNormal, p_lineWidth, p_fillCorners);
 }

 public void AInitialize(List<Vector3> p_points, Color p_lineColor, Vector3 p_localNormal, float p_lineWidth, bool p_fillCorners)
 {
  LineColor = p_lineColor;
  LineMeshRenderer.material.color = LineColor;
  ForwardLocalNormal = p_localNormal;
  LineHalfWidth = p_lineWidth / 2f;
  FillCorners = p_fillCorners;
  // A copy, so the caller's list can change without moving the line.
  LinePoints = new List<Vector3>(p_points);

  TheLinesVertices.Clear();
  TheLinesIndicies.Clear();
  TheUVs.Clear();
  TheNormals.Clear();
  for (int i = 0; i < LinePoints.Count - 1; i++)
  {
   for (int v = 0; v < 4; v++)
   {
    TheLinesVertices.Add(Vector3.zero);
    TheUVs.Add(Vector2.zero);
    TheNormals.Add(ForwardLocalNormal);
   }
   TheLinesIndicies.AddRange(new int[] { i * 4, i * 4 + 1, i * 4 + 2, i * 4 + 2, i * 4 + 3, i * 4 });

   // Joins this segment's start vertices to the previous segment's end vertices.
   if (FillCorners && i > 0)
   {
    TheLinesIndicies.AddRange(new int[] { i * 4 - 3, i * 4, i * 4 + 3, i * 4 + 3, i * 4 - 2, i * 4 });
   }
  }
  Positions_Rebuild();
 }

 public void LinePoint_UpdateAndRebuild(int p_index, Vector3 p_position)
 {
  LinePoint_Update(p_index, p_position);
  Build();
 }

 /// <summary>
 /// The box around the mesh's vertices, in the line's local space.
 /// </summary>
 public Bounds MeshBounds
 {
  get
  {
   if (TheLinesVertices.Count == 0)
   {
    return new Bounds(Vector3.zero, Vector3.zero);
   }
   Vector3 min = TheLinesVertices[0];
   Vector3 max = TheLinesVertices[0];
   for (int i = 1; i < TheLinesVertices.Count; i++)
   {
    min = new Vector3(Mathf.Min(min.x, TheLinesVertices[i].x), Mathf.Min(min.y, TheLinesVertices[i].y), Mathf.Min(min.z, TheLinesVertices[i].z));
    max = new Vector3(Mathf.Max(max.x, TheLinesVertices[i].x), Mathf.Max(max.y, TheLinesVertices[i].y), Mathf.Max(max.z, TheLinesVertices[i].z));
   }
   return new Bounds((min + max) / 2f, max - min);
  }
 }

 public Vector3 GetLinePoint(int p_index)
 {
  return LinePoints[p_index];
 }

 public int GetListLinePointsCount()
 {
  return LinePoints.Count;
 }

 public List<Vector3> GetCopyListLinePoints()
 {
  return new List<Vector3>(LinePoints);
 }
}

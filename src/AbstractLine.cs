using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A flat 3-D line drawn as a mesh: one quad per segment between consecutive LinePoints, facing
/// ForwardLocalNormal, LineHalfWidth to each side, with optional triangles filling the corners.
/// Points are local to the object. Subclasses fill the lists, then Build uploads them.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public abstract class AbstractLine : MonoBehaviour
{
 protected Color LineColor;
 protected float LineHalfWidth;
 protected bool FillCorners;
 protected Vector3 ForwardLocalNormal;
 protected List<Vector3> LinePoints = new List<Vector3>();

 // Four vertices per segment: start + side, end + side, end - side, start - side.
 protected List<Vector3> TheLinesVertices = new List<Vector3>();
 protected List<int> TheLinesIndicies = new List<int>();
 protected List<Vector2> TheUVs = new List<Vector2>();
 protected List<Vector3> TheNormals = new List<Vector3>();

 private MeshRenderer _lineMeshRenderer;

 protected MeshRenderer LineMeshRenderer
 {
  get
  {
   if (_lineMeshRenderer == null)
   {
    _lineMeshRenderer = GetComponent<MeshRenderer>();
   }
   return _lineMeshRenderer;
  }
 }

 public Material LineMaterial
 {
  set
  {
   LineMeshRenderer.material = value;
   LineMeshRenderer.material.color = LineColor;
  }
 }

 /// <summary>
 /// Moves one point and the ends of the segments that meet there; the mesh is not uploaded.
 /// </summary>
 public void LinePoint_Update(int p_index, Vector3 p_position)
 {
  LinePoints[p_index] = p_position;
  if (p_index > 0)
  {
   Segment_Update(p_index - 1);
  }
  if (p_index < LinePoints.Count - 1)
  {
   Segment_Update(p_index);
  }
 }

 /// <summary>
 /// Recomputes the segments that meet at the point and uploads the mesh.
 /// </summary>
 public void LinePoint_UpdateAndRebuild(int p_index)
 {
  LinePoint_Update(p_index, LinePoints[p_index]);
  Build();
 }

 /// <summary>
 /// Recomputes every segment from LinePoints and uploads the mesh.
 /// </summary>
 public void Positions_Rebuild()
 {
  for (int i = 0; i < LinePoints.Count - 1; i++)
  {
   Segment_Update(i);
  }
  Build();
 }

 public void Build()
 {
  Mesh mesh = GetComponent<MeshFilter>().mesh;
  mesh.vertices = TheLinesVertices.ToArray();
  mesh.uv = TheUVs.ToArray();
  mesh.normals = TheNormals.ToArray();
  mesh.triangles = TheLinesIndicies.ToArray();
 }

 public Color GetLineColor()
 {
  return LineColor;
 }

 public void LineColor_UpdateAndRebuild(Color p_color)
 {
  LineColor = p_color;
  LineMeshRenderer.material.color = LineColor;
  Build();
 }

 private void Segment_Update(int p_segment)
 {
  Vector3 start = LinePoints[p_segment];
  Vector3 end = LinePoints[p_segment + 1];
  Vector3 side = Vector3.Cross(end - start, ForwardLocalNormal).normalized * LineHalfWidth;

  TheLinesVertices[p_segment * 4] = start + side;
  TheLinesVertices[p_segment * 4 + 1] = end + side;
  TheLinesVertices[p_segment * 4 + 2] = end - side;
  TheLinesVertices[p_segment * 4 + 3] = start - side;
  TheUVs[p_segment * 4] = new Vector2(0f, 1f);
  TheUVs[p_segment * 4 + 1] = new Vector2(1f, 1f);
  TheUVs[p_segment * 4 + 2] = new Vector2(1f, 0f);
  TheUVs[p_segment * 4 + 3] = new Vector2(0f, 0f);
 }
}

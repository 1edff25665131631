using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Follows a list of at least two Transforms and rebuilds its mesh when any of them moves; call
/// AInitialize, then Build, then UpdateTransforms whenever positions may have changed.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class TransformLine3D : AbstractLine
{
 protected List<Transform> ListTransforms;
 protected Vector3 Origin;
 protected Vector3 WorldPositionOffset;

 public void AInitialize(List<Transform> p_transforms, Color p_lineColor, Vector3 p_localNormal, float p_lineWidth, Vector3 p_worldPositionOffset, bool p_fillCorners = false)
 {
  if (p_transforms == null)
  {
   throw new ArgumentNullException("TransformLine3D must be initialized with a List<Transform> that is not null");
  }
  else if (p_transforms.Count < 2)
  {
   throw new ArgumentOutOfRangeException("TransformLine3D must be initialized with a List<Transform> that contains at least 2 elements");
  }

  // The list is copied, so adding or removing Transforms in the caller's list later does not
  // change which points this line follows.
  ListTransforms = new List<Transform>(p_transforms);

  LineColor = p_lineColor;
  LineMeshRenderer.material.color = LineColor;
  ForwardLocalNormal = p_localNormal; //set the normal of the line
  LineHalfWidth = p_lineWidth / 2f;
  FillCorners = p_fillCorners; //should the corners be filled in (does the line draw a hinge at all of its positions)
  WorldPositionOffset = p_worldPositionOffset;

  //This is the origin of the Game Object, the Linepoints are all stored as local positions relative to the Origin. This is done because when the vertices are created and stored on the mesh in 3d space, they actually take up more space than just their positions and therefore do not always lie exactly on their origin positions. Meaning that rotating an object may cause the vertices of the mesh to diverge from the intended position. This is akin to rotating a square about its corner.
  Origin = ListTransforms[0].position;
  transform.position = Origin;

  // LinePoints keeps the same count and order as ListTransforms; UpdateTransforms indexes both
  // with the same i.
  LinePoints = new List<Vector3>(p_transforms.Count);

  for (int i = 0; i < p_transforms.Count; i++)
  {
   LinePoints.Add(ListTransforms[i].position - Origin + this.WorldPositionOffset);
  }

  //allocate enough vertices, uvs, and normals to cover our positions. Also store the triangles for the mesh.
  for (int i = 0; i < LinePoints.Count - 1; i++)
  {
   TheLinesVertices.Add(Vector3.zero);
   TheLinesVertices.Add(Vector3.zero);
   TheLinesVertices.Add(Vector3.zero);
   TheLinesVertices.Add(Vector3.zero);
   TheLinesIndicies.Add(i * 4);
   TheLinesIndicies.Add(i * 4 + 1);
   TheLinesIndicies.Add(i * 4 + 2);
   TheLinesIndicies.Add(i * 4 + 2);
   TheLinesIndicies.Add(i * 4 + 3);
   TheLinesIndicies.Add(i * 4);
   TheUVs.Add(Vector2.zero);
   TheUVs.Add(Vector2.zero);
   TheUVs.Add(Vector2.zero);
   TheUVs.Add(Vector2.zero);
   //4 vertices per line, the bevel uses some of the faces
   TheNormals.Add(ForwardLocalNormal);
   TheNormals.Add(ForwardLocalNormal);
   TheNormals.Add(ForwardLocalNormal);
   TheNormals.Add(ForwardLocalNormal);

   // Corner fill joins this segment's first and last vertices to the previous segment's second and
   // third vertices (i*4-3 and i*4-2), adding two triangles per inner corner.
   if (FillCorners && i > 0)
   {
    TheLinesIndicies.Add(i * 4 - 3);
    TheLinesIndicies.Add(i * 4);
    TheLinesIndicies.Add(i * 4 + 3);
    TheLinesIndicies.Add(i * 4 + 3);
    TheLinesIndicies.Add(i * 4 - 2);
    TheLinesIndicies.Add(i * 4);
   }
  }
 }

 /// <summary>
 /// At least one of the Transforms has been moved. Need to update. If more than one transform was changed, then we rebuild all the transforms
 /// </summary>
 public void UpdateTransforms()
 {
  //This is the origin of the Game Object, the Linepoints are all stored as local positions relative to the Origin. This is done because when the vertices are created and stored on the mesh in 3d space, they actually take up more space than just their positions and therefore do not always lie exactly on their origin positions. Meaning that rotating an object may cause the vertices of the mesh to diverge from the intended position. This is akin to rotating a square about its corner.
  Origin = ListTransforms[0].position;
  // Moving the object to the first Transform changes the local offset of every point, so when the
  // first Transform moves, all points count as changed.
  transform.position = Origin;

  int numTransformsChanged = 0;
  int pointIndexChanged = -1;

  for (int i = 0; i < this.LinePoints.Count; i++)
  {
   // Exact vector comparison; a point that has not moved gives the same value and is skipped.
   if (LinePoints[i] != this.ListTransforms[i].position - Origin + this.WorldPositionOffset)
   {
    numTransformsChanged++;
    pointIndexChanged = i;
    this.LinePoints[i] = ListTransforms[i].position - Origin + this.WorldPositionOffset;
    this.LinePoint_Update(i, this.LinePoints[i]);
   }
  }

  // One changed point takes the cheaper per-point rebuild; two or more rebuild every position.
  // When nothing changed, the mesh is left as it is.
  if (numTransformsChanged == 1)
  {
   this.LinePoint_UpdateAndRebuild(pointIndexChanged);
  }
  else if (numTransformsChanged > 1)
  {
   this.Positions_Rebuild();
  }
 }
}

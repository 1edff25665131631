/*
 * Creates NumberOfBoxes quads and one red line through all of them in list order, with filled
 * corners and a -0.2 z offset. Update calls UpdateTransforms every frame. Nothing here moves the
 * quads, so the line changes only when something else moves them.
 */
using System.Collections.Generic;
using UnityEngine;

public class TransformLine3DTeter2 : MonoBehaviour
{
 public float LineSize = 0.02f;
 public Vector3 Normal = new Vector3(0f, 0f, -1f);
 public GameObject TransformLine3DPrefab;
 public int NumberOfBoxes = 3;
 private List<TransformLine3D> LineScripts = null;
 private List<Transform> _TestTransforms = null;
 public Material NewMaterial = null;

 private void OnEnable()
 {
  if (_TestTransforms == null)
  {
   _TestTransforms = new List<Transform>(NumberOfBoxes);
   for (int i = 0; i < NumberOfBoxes; i++)
   {
    var p = GameObject.CreatePrimitive(PrimitiveType.Quad);
    p.transform.parent = this.transform;
    p.transform.localPosition = new Vector3(Random.Range(-5f, 5f), Random.Range(-5f, 0.5f));
    _TestTransforms.Add(p.transform);
   }
  }

  // The list is null only before the first enable; OnDisable empties it but leaves it non-null, so
  // enabling again creates no new line.
  if (LineScripts == null)
  {
   LineScripts = new List<TransformLine3D>();
   List<Transform> listTransforms = new List<Transform>();
   for (int i = 0; i < _TestTransforms.Count; i++)
   {
    listTransforms.Add(_TestTransforms[i]);
   }

   GameObject LineGO = GameObject.Instantiate(TransformLine3DPrefab);
   LineGO.transform.parent = this.transform;
   TransformLine3D transformLine = LineGO.GetComponent<TransformLine3D>();
   // TransformLine3D throws for fewer than two transforms, so NumberOfBoxes must be at least 2.
   transformLine.AInitialize(listTransforms,Color.red,Normal,LineSize,new Vector3(0f,0f,-0.2f),true);
   transformLine.Build();
   // The material is assigned after Build.
   transformLine.LineMaterial = NewMaterial;
   LineScripts.Add(transformLine);
  }
 }

 private void OnDisable()
 {
  while(LineScripts.Count > 0)
  {
   GameObject.Destroy(LineScripts[0].gameObject);
   LineScripts.RemoveAt(0);
  }
 }


 /// <summary>
 /// After a disable and enable the list is empty, so this loop does nothing.
 /// </summary>
 private void Update()
 {
  for(int i = 0; i < LineScripts.Count; i++)
  {
   LineScripts[i].UpdateTransforms();
  }
 }
}

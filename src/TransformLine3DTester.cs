/*
 * Builds a test scene: creates NumberOfBoxes quads at random local positions under this object,
 * then joins every pair with a two-point line from the prefab. With n boxes that is n(n-1)/2
 * lines, e.g. 4 boxes give 6. A coroutine then jitters the quads each frame and updates every line
 * so it follows them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransformLine3DTester : MonoBehaviour
{
 private List<TransformLine3D> LineScripts = new List<TransformLine3D>();
 public float LineSize = 0.02f;
 public Vector3 Normal = new Vector3(0f, 0f, -1f);
 public int NumberOfBoxes = 4;
 public GameObject TransformLine3DPrefab;
 private List<Transform> _TestTransforms;

 private void OnEnable()
 {
  // Quads are created only once and survive disabling, while the lines are destroyed in OnDisable
  // and rebuilt here.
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

  if (LineScripts.Count == 0)
  {
   for (int i = 0; i < NumberOfBoxes; i++)
   {
    for (int j = i + 1; j < NumberOfBoxes; j++)
    {
     GameObject TransformLineObject = Object.Instantiate(TransformLine3DPrefab);
     TransformLineObject.transform.parent = this.transform;
     var t3d = TransformLineObject.GetComponent<TransformLine3D>();
     var Ts = new List<Transform>(2);
     Ts.Add(_TestTransforms[i]);
     Ts.Add(_TestTransforms[j]);
     t3d.AInitialize(Ts, Color.white, this.Normal, this.LineSize, Vector3.zero, false);
     t3d.Build();
     LineScripts.Add(t3d);
    }
   }
  }

  // Started by name so OnDisable can stop it with the same string.
  this.StartCoroutine("UpdatePositions");
 }

 private void OnDisable()
 {
  this.StopCoroutine("UpdatePositions");

  while (LineScripts.Count > 0)
  {
   GameObject.Destroy(LineScripts[0].gameObject);
   LineScripts.RemoveAt(0);
  }
 }

 IEnumerator UpdatePositions()
 {
  while (true)
  {
   for (int b = 0; b < _TestTransforms.Count; b++)
   {
    // Moves each quad by up to 0.0125 on x and y per frame, clamped to -5..5; z is set to 0.
    _TestTransforms[b].localPosition = new Vector3(Mathf.Clamp(_TestTransforms[b].localPosition.x + Random.Range(-0.0125f, 0.0125f), -5f, 5f), Mathf.Clamp(_TestTransforms[b].localPosition.y + Random.Range(-0.0125f, 0.0125f), -5f, 5f));
   }
   for (int i = 0; i < LineScripts.Count; i++)
   {
    // Quads move before the lines update, so each line reads this frame's positions.
    LineScripts[i].UpdateTransforms();
   }
   // Waits one frame before the next step.
   yield return 0;
  }
 }
}

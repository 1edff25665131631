using System.Collections.Generic;
using UnityEngine;
using Albeza;

namespace Beltato
{
	/// <summary>
	/// This is our connector asset for the Habit Alpha gameplay. The connector is a simple line which represents
	/// the relationship between our data points (equities) within the game. It is flexible and can be added between
	/// any two objects as long as they are within the business object hierarchy.
	/// </summary>
	public class SimpleConnector : MonoBehaviour
	{
		private Color _lineRendererColor = Color.white;
		private float _lineWidth = 0.02f;

		private List<SimpleBusinessObject> _listConnectedBusinessObjects;

		private Line3D _lineRenderer;
		private FingerGestureListener _inputListener;
		
		public virtual void AInitialize(List<SimpleBusinessObject> p_listConnectedBusinessObjects, Color p_color)
		{
			// Clears the previous list in place, which also empties it for anyone else holding
			// that list.
			if (_listConnectedBusinessObjects != null)
			{
				_listConnectedBusinessObjects.Clear();
			}

			_listConnectedBusinessObjects = p_listConnectedBusinessObjects; 

			InitializeLineRenderer();

			SetLineRendererColor(p_color);

			UpdateConnectorPosition();

			// Needs at least two objects in the list or the indexing throws; the caller's list is
			// kept, not copied.
			gameObject.name = "SimpleConnector_" + p_listConnectedBusinessObjects[0].name + p_listConnectedBusinessObjects[1].name;
		}

		private void InitializeLineRenderer()
		{
			_lineRenderer = GetComponent<Line3D>();
		}

		public Color GetLineRendererColor()
		{
			return _lineRendererColor;
		}

		public float GetLineRendererWidth()
		{
			return _lineWidth;
		}

		public virtual void SetLineRendererColor(Color p_color)
		{
			_lineRendererColor = p_color;
			_lineRenderer.LineColor_UpdateAndRebuild(p_color);

			//However we are going to use alpha to determine rendering visiblity
			if (p_color.a > 0)
			{
				_lineRenderer.GetComponent<Renderer>().enabled = true;
			}
			else
			{
				_lineRenderer.GetComponent<Renderer>().enabled = false;
			}
		}

		public void UpdateConnectorPosition()
		{
			//If we try to update the line renderer before the equities are ready, we'll have problems.
			if (_listConnectedBusinessObjects == null)
			{
				return;
			}

			List<Vector3> _linePositionsList = GetLinePositionsList();

			// A line needs two points, so a connector left with fewer live ends is deactivated
			// instead of drawn.
			if (_linePositionsList.Count >= 2)
			{
				gameObject.SetActive(true);

				_lineRenderer.AInitialize(_linePositionsList, _lineRendererColor, new Vector3(0, 0, -1), _lineWidth, false);

				for (int i=0; i<_linePositionsList.Count; i++)
				{
					_lineRenderer.LinePoint_UpdateAndRebuild(i, _linePositionsList[i]);

					_lineRenderer.Build();
				}
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		private List<Vector3> GetLinePositionsList()
		{
			List<Vector3> _linePositionsList = new List<Vector3>();

			for (int i=0; i<_listConnectedBusinessObjects.Count; i++)
			{
				if(_listConnectedBusinessObjects[i] != null)
				{
					// Uses local x and y only and puts every point at z = -0.01.
					_linePositionsList.Add(new Vector3(_listConnectedBusinessObjects[i].transform.localPosition.x, _listConnectedBusinessObjects[i].transform.localPosition.y, -0.01f));
				}
				else
				{
					// Destroyed or missing ends are pruned from the shared list; stepping i back
					// keeps the next entry from being skipped.
					_listConnectedBusinessObjects.RemoveAt(i);
					i--;
				}
			}

			return _linePositionsList;
		}

		public virtual void SetAlpha(float p_alpha)
		{
			Color c = _lineRenderer.GetLineColor();
			c.a = p_alpha;
			SetLineRendererColor(c);
		}

		public virtual void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
		{
			UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);

			UpdateGraphicsRenderingTransformLocalPosition();
		}
		
		public virtual void UpdateGraphicsRendering(Vector3 p_cardLocalScale, Vector3 p_position)
		{
			UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);

			UpdateGraphicsRenderingTransformPosition(p_position);
		}
		
		public virtual void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
		{
			if(new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1) != GetComponent<Renderer>().material.GetVector("_CardLocalScale"))
			{
				// Only x and y are sent; z is always written as 1, so a differing z makes the
				// check above rewrite the same value each call.
				GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, 1, 1));
			}
		}

		public virtual void UpdateGraphicsRenderingTransformLocalPosition()
		{
			UpdateGraphicsRenderingTransformPosition(transform.localPosition);
		}

		/// <summary>
		/// Called whenever we need to update the visual graphical appeareance
		/// of the equity in graph space. Typically used when we remove an equity
		/// so that the positions of rest of the equities and connectors adjust.
		/// </summary>
		/// <param name="p_position"></param>
		public virtual void UpdateGraphicsRenderingTransformPosition(Vector3 p_position)
		{
			GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(p_position.x, p_position.y, p_position.z, 1));
			GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(transform.localScale.x, transform.localScale.y, transform.localScale.z, 1));
		}

		public virtual void ResetConnector()
		{
			SetAlpha(1f);
		}
	}
}

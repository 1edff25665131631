using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;

namespace Beltato
{
	/// <summary>
	/// Line between business objects on a card, with fade transitions and a tap collider.
	/// AInitialize must run before any other member, since the tween service, data and line
	/// renderer are all set there.
	/// </summary>
	public class Connector : MonoBehaviour 
	{
		/// <summary>
		/// Time in seconds of the show and hide transition animation
		/// </summary>
		protected const float SHOW_ANIMATION_DURATION = 0.25f;

		/// <summary>
		/// Tween Service to animate the show and hide transitions
		/// </summary>
		ITweenService _showAnimationTweenService;

		public enum ConnectorType {EQUITY_PAIR_CONNECTOR, TRANSACTION_CONNECTOR, GROUP_CONNECTOR}

		/// <summary>
		/// Shared by reference: the color, width and alpha setters write into this object, so the
		/// stored values always track what is drawn.
		/// </summary>
		protected ConnectorSerializedData _connectorData;

		/// <summary>
		/// Business objects joined by the connector
		/// </summary>
		protected List<BusinessObject> _listConnectedBusinessObjects;

		/// <summary>
		/// Line Renderer to represent the connector
		/// </summary>
		protected Line3D _lineRenderer;

		/// <summary>
		/// Reference to the FingerGestureListener component (for taps)
		/// </summary>
		protected FingerGestureListener _inputListener;

		public event Action<TapGesture> onTap;

		/// <summary>
		/// Becomes true after the first successful line build; later point updates then edit the
		/// existing line instead of initializing it again.
		/// </summary>
		bool _isInitialized;

		public virtual void AInitialize(ConnectorSerializedData p_connectorData, params object[] p_dataArgs)
		{
			// Each connector gets its own tween service, so cancelling one fade never touches
			// another connector.
			_showAnimationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			_connectorData = p_connectorData;

			InitializeLineRenderer();

			InitializeInputListener();

			// Runs after the renderer is found, because SetLineColor rebuilds the line and toggles
			// its Renderer.
			SetLineColor(_connectorData.lineColor);
		}

		private void InitializeLineRenderer()
		{
			_lineRenderer = GetComponent<Line3D>();
		}

		public Color GetConnectorColor()
		{
			return _connectorData.lineColor;
		}

		public float GetConnectorWidth()
		{
			return _connectorData.lineWidth;
		}

		/// <summary>
		/// Sets the line color of the connector
		/// </summary>
		/// <param name="p_color">P_color.</param>
		public virtual void SetLineColor(Color p_color)
		{
			_connectorData.lineColor = p_color;

			SetLineRendererColor(p_color);
		}

		public void SetLineRendererColor(Color p_color)
		{
			_lineRenderer.LineColor_UpdateAndRebuild(p_color);
			// A fully transparent line also has its Renderer turned off, so alpha 0 costs no draw;
			// any alpha above 0 turns it back on.
			if(p_color.a > 0f)
				_lineRenderer.GetComponent<Renderer>().enabled = true;
			else
				_lineRenderer.GetComponent<Renderer>().enabled = false;
		}

		/// <summary>
		/// Sets the Connector width in the serialized data
		/// </summary>
		/// <param name="p_width">P_width.</param>
		public void SetConnectorDataWidth(float p_width)
		{
			_connectorData.lineWidth = p_width;
		}

		/// <summary>
		/// Sets the line alpha.
		/// </summary>
		/// <param name="p_alpha">P_alpha.</param>
		public virtual void SetAlpha(float p_alpha)
		{
			// Only the alpha changes; RGB comes from the stored data color, which makes this the
			// callback the fade tweens drive.
			Color __newColor = GetConnectorColor();
			__newColor.a = p_alpha;

			SetLineColor(__newColor);
		}

		public float GetConnectorAlpha()
		{
			return GetConnectorColor().a;
		}

		private void InitializeInputListener()
		{
			// Inactive children are included, so a listener on a disabled child is still found.
			// Only the first match is used.
			FingerGestureListener[] __inputListenerArray = GetComponentsInChildren<FingerGestureListener>(true);

			if(__inputListenerArray == null)
				return;

			if(__inputListenerArray.Length == 0)
				return;

			_inputListener = __inputListenerArray[0];

			if(_inputListener != null)
			{
				// Removing before adding keeps HandleTap subscribed once even if initialization
				// runs again.
				_inputListener.onTap -= HandleTap;
				_inputListener.onTap += HandleTap;
			}
		}

		private void HandleTap(TapGesture p_tapEvent)
		{
			if(onTap != null)
				onTap(p_tapEvent);
		}

		/// <summary>
		/// Updates the dimensions of the collider component of the tap listener. This is performed because the collider dimensions
		/// depend on the Line Points. The collider is basically a capsule with the same dimensions of the line.
		/// </summary>
		private void UpdateInputListenerColliderDimensions()
		{
			if(_inputListener == null)
				return;

			if(_inputListener.GetComponent<Collider>() == null)
				return;

			if (!_inputListener.GetComponent<Collider> ().enabled)
				return;

			if(_listConnectedBusinessObjects == null)
				return;

			// The capsule only spans the first two points; with fewer than two there is nothing to
			// measure.
			if(_listConnectedBusinessObjects.Count < 2)
				return;

			List<Vector3> __linePointsList = GetLinePositionsList();

			// The collider sits at the midpoint of the segment.
			Vector3 __connectorPosition = Vector3.Lerp(__linePointsList[0], __linePointsList[1], 0.5f);

			if(__connectorPosition != _inputListener.transform.localPosition)
				_inputListener.transform.localPosition = __connectorPosition;



			float __angle = Mathf.Atan2(__linePointsList[1].y - __linePointsList[0].y, __linePointsList[1].x - __linePointsList[0].x);

			// Converts radians to degrees using 3.14 rather than pi, so the result is about 0.05%
			// larger than the exact value.
			__angle *= 180f / 3.14f;

			// A capsule's height axis is local Y, so 90 degrees is subtracted to lay it along a
			// line measured from the X axis. Example: points (0,0) and (1,1) give 45, then -45.
			__angle -= 90f;

			if(__angle > 360f)
				__angle -= 360f;
			else if(__angle < -360f)
				__angle += 360f;

			// Transform values are written only when they differ, which skips redundant transform
			// updates on every point refresh.
			if(_inputListener.transform.localEulerAngles.z != __angle)
			{
				Vector3 __rotation = new Vector3(0f, 0f, __angle);

				_inputListener.transform.localEulerAngles = __rotation;
			}

			// The cast assumes the listener's collider is a CapsuleCollider; any other collider
			// type throws here.
			CapsuleCollider __collider = (CapsuleCollider)_inputListener.GetComponent<Collider>();

			__collider.radius = 0.2f;

			// Height equals the segment length, so the capsule covers the whole line from end to
			// end.
			float __newHeight = Vector3.Distance(__linePointsList[0], __linePointsList[1]);

			if(__collider.height != __newHeight)
				__collider.height = __newHeight;
		}

		/// <summary>
		/// THIS METHOD SHOULD ONLY BE CALLED FROM THE CONNECTORS POOL
		/// </summary>
		public void SetInputListenerColliderEnabled(bool p_enabled)
		{
			if(_inputListener == null)
				return;

			if(_inputListener.GetComponent<Collider>() != null)
			{
				// Only equity pair connectors can have the collider enabled; every other type is
				// forced off whatever is passed in.
				_inputListener.GetComponent<Collider>().enabled = _connectorData.connectorType == ConnectorType.EQUITY_PAIR_CONNECTOR ? p_enabled : false;

				// Recomputed after enabling, since UpdateInputListenerColliderDimensions returns
				// early while the collider is disabled.
				UpdateInputListenerColliderDimensions();
			}
		}

		/// <summary>
		/// This method must be called before attaching the connector to the card
		/// </summary>
		/// <param name="p_listConnectedBusinessObjects">P_list connected business objects.</param>
		public virtual void SetConnectedBusinessObjects(List<BusinessObject> p_listConnectedBusinessObjects)
		{
			_listConnectedBusinessObjects = p_listConnectedBusinessObjects;

			UpdateLinePoints();
		}

		public void UpdateLinePoints()
		{
			if(_listConnectedBusinessObjects == null)
				return;

			List<Vector3> __linePointsList = GetLinePositionsList();

			// With fewer than two live objects the connector deactivates itself instead of drawing
			// a partial line.
			if(__linePointsList.Count >= 2)
            {
				gameObject.SetActive(true);

				if (_isInitialized)
				{
					// Each point is updated and then rebuilt one at a time, so n points cost n
					// rebuilds.
					for (int i = 0; i < __linePointsList.Count; i++)
                    {
						_lineRenderer.LinePoint_UpdateAndRebuild(i, __linePointsList[i]);
						_lineRenderer.Build();
                    }
                }
				else
                {
					// First build: the line is created from the stored color and width, with -Z as
					// its facing vector.
					_lineRenderer.AInitialize(__linePointsList, _connectorData.lineColor, new Vector3(0f, 0f, -1f), _connectorData.lineWidth, false);

					_isInitialized = true;
                }

				UpdateInputListenerColliderDimensions();
            }
			else
            {
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// This methos will recalculate the data depending on the current holding time period and type of Incremental Data Container
		/// </summary>
		/// <param name="p_timePeriod">P_time period.</param>
		/// <param name="p_dataContainerType">P_data container type.</param>
		public void RecalculateData(TimePeriodVO p_timePeriod, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			_connectorData.RecalculateData(p_timePeriod, p_dataContainerType, p_dataArgs);
		}

		/// <summary>
		/// Gets the list connected business object info.
		/// </summary>
		/// <returns>The list connected business object info.</returns>
		public List<ConnectedBusinessObjectInfo> GetListConnectedBOInfo()
		{
			return _connectorData.listConnectedBusinessObjectsInformation;
		}

		public bool DoesExistInStep(int p_step)
		{
			// Objects that are not activated are ignored; the connector exists in a step unless an
			// active endpoint is absent from it. An empty list returns true.
			for(int i = 0; i < _listConnectedBusinessObjects.Count; i++)
			{
				if(_listConnectedBusinessObjects[i].IsActivated() && !_listConnectedBusinessObjects[i].DoesExistInStep(p_step))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Side effect: null entries are removed from the connected list in place, and i is
		/// decremented so the shifted next element is not skipped.
		/// </summary>
		private List<Vector3> GetLinePositionsList()
		{
			List<Vector3> __linePositionsList = new List<Vector3>();

			for(int i = 0; i < _listConnectedBusinessObjects.Count; i++)
			{
				if(_listConnectedBusinessObjects[i] != null)
					__linePositionsList.Add(new Vector3(_listConnectedBusinessObjects[i].transform.localPosition.x, _listConnectedBusinessObjects[i].transform.localPosition.y, -0.0025f));
				else
				{
					_listConnectedBusinessObjects.RemoveAt(i);
					i--;
				}
			}

			return __linePositionsList;
		}

		public virtual void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
		{
			UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
			UpdateGraphicsRenderingTransformLocalPosition();
		}

		public virtual void UpdateGraphicsRendering(Vector3 p_localPosition, Vector3 p_cardLocalScale)
		{
			UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
			UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);
		}

		/// <summary>
		/// Updates the Card's LocalScale for downsizing. This method should be called when the Card's scale changes, NOT in every Update()
		/// </summary>
		/// <param name="p_cardLocalScale">P_card local scale.</param>
		public virtual void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
		{
			// The material property is written only when it changes.
			// GetComponent<Renderer>().material creates a per-instance material on first access.
			if(new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1f) != this.GetComponent<Renderer>().material.GetVector("_CardLocalScale"))
				this.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1f));
		}

		public virtual void UpdateGraphicsRenderingTransformLocalPosition()
		{
			this.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z, 1f));
			this.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(transform.localScale.x, transform.localScale.y, transform.localScale.z, 1f));
		}

		public virtual void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
		{
			this.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + p_localPosition.x, transform.localPosition.y + p_localPosition.y, transform.localPosition.z + p_localPosition.z, 1f));
			this.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(transform.localScale.x, transform.localScale.y, transform.localScale.z, 1f));
		}

		/// <summary>
		/// Sets the graphics stencil to the maximum value so the business object can be entirely seen. This method is mainly called when the finger
		/// touches the screen and pulls a card backwards or forward for queue adding.
		/// </summary>
		public virtual void ResetGraphicsRendering()
		{
			// 999 on every axis is large enough that the scale-based clipping in the shader leaves
			// the whole connector visible.
			this.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(999f, 999f, 999f, 1f));
		}

		public ConnectorSerializedData GetConnectorSerializedData()
		{
			return _connectorData;
		}

		public void ClearEvents()
		{
			onTap = null;
		}

		public string GetUniqueID()
		{
			if(_connectorData.listConnectedBusinessObjectsInformation == null)
			{
				Debug.LogError("CONNECTOR HAS NO CONNECTED OBJECTS");
				return "";
			}

			if(_connectorData.listConnectedBusinessObjectsInformation.Count < 2)
			{
				Debug.LogError("CONNECTOR HAS " + _connectorData.listConnectedBusinessObjectsInformation.Count + " BUSINESS OBJECTS CONNECTED");
				return "";
			}

			// The ID joins the first two object IDs in list order, so swapping the endpoints gives
			// a different ID. With fewer than two objects, an error is logged and an empty string
			// is returned.
			return _connectorData.listConnectedBusinessObjectsInformation[0].businessObjectUniqueID + _connectorData.listConnectedBusinessObjectsInformation[1].businessObjectUniqueID;
		}

		public ConnectorType GetConnectorType()
		{
			return _connectorData.connectorType;
		}

		#region Activation/Deactivation

		/// <summary>
		/// Active or deactivates the connector (and lines if any)
		/// </summary>
		/// <param name="p_activate">If set to <c>true</c> p_activate.</param>
		public virtual void Activate(bool p_activate = true)
		{
			gameObject.SetActive(p_activate);
		}

		/// <summary>
		/// Shows the connector.
		/// </summary>
		/// <param name="p_immediately">If set to <c>true</c> p_immediately.</param>
		public virtual void ShowConnector(bool p_immediately = true)
		{
			//Cancel any pending transition animation
			_showAnimationTweenService.CancelTween();

			if(p_immediately)
			{
				SetAlpha(1f);
			}
			else
			{
				//Initial Value
				float __initialAlpha = GetConnectorColor().a == 1f ? 0f : GetConnectorColor().a;

				_showAnimationTweenService.StartNewTween(__initialAlpha, 1f, SHOW_ANIMATION_DURATION, EaseType.LINEAR, SetAlpha);
			}
		}

		/// <summary>
		/// Hides the connector.
		/// </summary>
		/// <param name="p_immediately">If set to <c>true</c> p_immediately.</param>
		public virtual void HideConnector(bool p_immediately = true)
		{
			//Cancel any pending transition animation
			_showAnimationTweenService.CancelTween();

			if(p_immediately)
			{
				SetAlpha(0f);
			}
			else
			{	
				//Initial Value
				float __initialAlpha = GetConnectorColor().a == 0f ? 1f : GetConnectorColor().a;

				_showAnimationTweenService.StartNewTween(__initialAlpha, 0f, SHOW_ANIMATION_DURATION, EaseType.LINEAR, SetAlpha);
			}
		}

		#endregion
	}
}

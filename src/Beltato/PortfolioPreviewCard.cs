/*
 * A Unity component that plots business objects on a rectangular card as a 2D scatter. It reads
 * two chosen axis values from each object and maps them into card-local positions. For pairs
 * trading it also spawns coloured connectors between pairs of equities. AInitialize must run
 * first: it stores the axis types, fetches the gesture listener, sizes the background and
 * collider, and hides the card. InitializeContents then takes the object dictionary, recomputes
 * the axis bounds, derives padded scaling bounds, positions each object (deactivating those off
 * the card) and builds connectors. Clean empties the objects and connectors and drops external
 * subscribers, but keeps the axis bounds and scaling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Beltato.Static;

namespace Beltato {
	public class PortfolioPreviewCard : MonoBehaviour {
		#region Inherited
		public event System.Action<TapGesture> onTap;
		public event System.Action<List<string>> onRequestSecuritiesToAdd;

		private ISimpleSecurityFactory _securityFactory;

		/// <summary>
		/// Lazily creates a SimpleSecurityFactory on first access and returns the same instance
		/// afterwards.
		/// </summary>
		public ISimpleSecurityFactory simpleSecurityFactory { get { return _securityFactory ??= new SimpleSecurityFactory(); } }
		#endregion

		[SerializeField]
		private MeshRenderer _backgroundRenderer;

		/// <summary>
		/// Selects which value GetAxisValue reads from each business object for the horizontal
		/// axis; the next field does the same for the vertical axis.
		/// </summary>
		private Card.AxisValueType _xAxisValueType;
		private Card.AxisValueType _yAxisValueType;

		/// <summary>
		/// Axis values mapped onto the card's left/bottom edge; _maxScaling maps to the right/top
		/// edge, and _scaleRange is their difference, all set together in SetMinMaxScaling.
		/// </summary>
		private Vector2 _minScaling;
		private Vector2 _maxScaling;
		private Vector2 _scaleRange;
		// textureScale.x = scaleRange.x / 2 to obtain the optimal tiling factor
		// textureOffset.x = scaleOffset.x / 2 to obtain the optimal offset factor

		private Vector2 _originalCardSize;
		/// <summary>
		/// Default size; AInitialize replaces it through SetOriginalCardSize.
		/// </summary>
		private Vector2 _cardSize = new Vector2( 4.7146f, 2.2476f );

		private StrategyType _strategy = StrategyType.NONE;

		/// <summary>
		/// Running bounds of axis values, reset to ±9999 sentinels so the first value recorded
		/// replaces them; with no values recorded, min stays above max.
		/// </summary>
		private float _maxXAxisValue;
		private float _minXAxisValue;
		private float _maxYAxisValue;
		private float _minYAxisValue;

		/// <summary>
		/// Held by reference, so clearing it in RemoveAllBusinessObject also empties the dictionary
		/// the caller passed in.
		/// </summary>
		private Dictionary<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>> _dictSimpleBusinessObjects;
		private List<SimpleConnector> _listSimpleConnectors;

		/// <summary>
		/// Taken from this GameObject in AInitialize; it is null until then.
		/// </summary>
		private FingerGestureListener _inputListener;

		private bool _hasLoadedContents = false;
		//======================================================================================================================
		//====================================================================== SETUP
		//======================================================================================================================
		public void AInitialize( Card.AxisValueType p_xAxisValueType, Card.AxisValueType p_yAxisValueType, Vector2 p_originalCardSize ) {
			// Call this before InitializeContents, which subscribes to _inputListener and would
			// throw while it is still null.
			_xAxisValueType = p_xAxisValueType;
			_yAxisValueType = p_yAxisValueType;

			ResetMinMaxAxisValues();

			InitializeInputListener();

			// Also resizes the BoxCollider, so this GameObject needs a BoxCollider or the cast in
			// SetCardSize throws.
			SetOriginalCardSize( p_originalCardSize );

			// by default, card object is not visible
			SetAlpha( 0f );
		}

		/// <summary>
		/// Steps run in dependency order: bounds must be recomputed before the scaling is derived,
		/// and the scaling must exist before objects are positioned. p_equityPairList is only read
		/// when the strategy is PAIRS_TRADING, and must be non-null in that case.
		/// </summary>
		public void InitializeContents( Dictionary<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>> p_dictBusinessObjectDict, StrategyType p_strategyType = StrategyType.NONE, List<EquityPairPaginationObject> p_equityPairList = null ) {
			_hasLoadedContents = true;

			_strategy = p_strategyType;

			InitializeSimpleObjectsList( p_dictBusinessObjectDict );
			RecalculateMinMaxAxisValuesToFit();
			ScaleCardToShowAllBusinessObjects();
			UpdateAllBusinessObjectsRepresentation();

			InitializeSimpleConnectors( p_equityPairList );

			// by default, card object follows the risk/return table's visibility rule
			SetAlpha( 0f );

			// Removes any earlier tap handler before adding one, so calling InitializeContents
			// again does not double-fire onTap.
			EnableInputListenerEvents();
		}

		private void InitializeSimpleObjectsList( Dictionary<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>> p_simpleBusinessObjectDict ) {
			_dictSimpleBusinessObjects = p_simpleBusinessObjectDict;

			foreach( KeyValuePair<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>> kvp in _dictSimpleBusinessObjects ) {
				for( int i = 0; i < kvp.Value.Count; i++ ) {
					InitializeSimpleBusinessObject( kvp.Value[i] );
				}
			}
		}

		private void InitializeSimpleBusinessObject( SimpleBusinessObject p_simpleBusinessObject ) {
			// The world position kept by SetParent is overwritten once
			// UpdateBusinessObjectRepresentation sets localPosition.
			p_simpleBusinessObject.transform.SetParent( this.transform );
			p_simpleBusinessObject.SetColliderEnabled( false );

			p_simpleBusinessObject.gameObject.SetLayerRecursively( "3dOverlay" );
		}

		/// <summary>
		/// Only empties the dictionary; the objects themselves are neither destroyed, reparented
		/// nor despawned here.
		/// </summary>
		public void RemoveAllBusinessObject() {
			if( _dictSimpleBusinessObjects == null ) {
				return;
			}

			_dictSimpleBusinessObjects.Clear();
		}

		public void RemoveAllConnectors() {
			if( _listSimpleConnectors == null ) {
				return;
			}

			// Each connector is reset, moved to the overlay layer and returned to the pool before
			// the list is emptied.
			for( int i = 0; i < _listSimpleConnectors.Count; i++ ) {
				_listSimpleConnectors[i].ResetConnector();

				_listSimpleConnectors[i].gameObject.SetLayerRecursively( "3dOverlay" );

				PoolManager.Instance.Despawn( PoolManager.PoolType.SIMPLE_CONNECTOR, _listSimpleConnectors[i].gameObject );
			}

			_listSimpleConnectors.Clear();
		}

		public void UpdateAllBusinessObjectsRepresentation() {
			if( _dictSimpleBusinessObjects == null ) {
				return;
			}

			foreach( KeyValuePair<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>> kvp in _dictSimpleBusinessObjects ) {
				for( int i = 0; i < kvp.Value.Count; i++ ) {
					UpdateBusinessObjectRepresentation( kvp.Value[i] );
				}
			}
		}

		public void UpdateBusinessObjectRepresentation( SimpleBusinessObject p_businessObject ) {
			// The position must be assigned first, because IsBusinessObjectInsideCard reads it
			// from localPosition.
			p_businessObject.transform.localPosition = GetBusinessObjectPositionInsideCard( p_businessObject );

			if(IsBusinessObjectInsideCard( p_businessObject )) {
				if( !p_businessObject.gameObject.activeSelf ) {
					p_businessObject.gameObject.SetActive( true );
				}
				p_businessObject.UpdateGraphicsRendering( new Vector3( _cardSize.x, _cardSize.y, 1f ) );
			} else {
				// An object whose padded footprint lies entirely past a card edge is hidden rather
				// than clamped.
				p_businessObject.gameObject.SetActive( false );
			}
		}

		/// <summary>
		/// Each axis value is passed with that axis's scaling bounds and the card's edges (-size/2
		/// to +size/2) as the target range.
		/// </summary>
		private Vector3 GetBusinessObjectPositionInsideCard( SimpleBusinessObject p_businessObject ) {
			float _xObj = p_businessObject.GetAxisValue( _xAxisValueType );
			float _yObj = p_businessObject.GetAxisValue( _yAxisValueType );

			// Side effect: positioning an object also widens the running bounds, but the scaling
			// is not recomputed until ScaleCardToShowAllBusinessObjects runs again.
			UpdateMinMaxAxisValues( _xObj, _yObj );

			float _xPos = AUtilities.GetRelativeNewPosition( _xObj, _minScaling.x, _maxScaling.x, -( _cardSize.x / 2f ), _cardSize.x / 2f );
			float _yPos = AUtilities.GetRelativeNewPosition( _yObj, _minScaling.y, _maxScaling.y, -( _cardSize.y / 2f ), _cardSize.y / 2f );
			// Average shape scale clamped to 0..3 maps z into -0.1..0; e.g. an average of 1.5
			// gives -0.1 + 1.5*0.1/3 = -0.05, so larger shapes sit nearer 0 and smaller ones
			// nearer -0.1.
			float _zPos = -0.1f + ( Mathf.Clamp( ( p_businessObject.GetShapeScale().x + p_businessObject.GetShapeScale().y ) / 2f, 0f, 3f ) * 0.1f / 3f );	// clamped scale to ensure lowest amount of overlap possible
			_zPos += p_businessObject.GetZOffset();

			return new Vector3( _xPos, _yPos, _zPos );
		}

		/// <summary>
		/// Pads the recorded bounds by 10% of the x range and 25% of the y range. When an axis has
		/// zero range (one object, or equal values), it falls back to the fixed spans -1..10 for x
		/// and -10..10 for y.
		/// </summary>
		public void ScaleCardToShowAllBusinessObjects() {
			float _offsetDistanceX = ( _maxXAxisValue - _minXAxisValue ) * 0.1f;
			float _offsetDistanceY = ( _maxYAxisValue - _minYAxisValue ) * 0.25f;

			Vector2 _minScaling_Cal;
			Vector2 _maxScaling_Cal;

			if( _offsetDistanceX == 0f ) {
				_minScaling_Cal.x = -1f;
				_maxScaling_Cal.x = 10f;
			} else {
				// Because the padded minimum is also the clamp's upper limit, this yields
				// max(padded min, -offset). For x values 2..12 (offset 1) it gives 1; for -20..0
				// (offset 2) it raises -22 to -2, leaving values below -2 off the card.
				float _finalMinX = Mathf.Clamp( _minXAxisValue - _offsetDistanceX, -_offsetDistanceX, _minXAxisValue - _offsetDistanceX );
				float _finalMaxX = _maxXAxisValue + _offsetDistanceX;

				_minScaling_Cal.x = _finalMinX;
				_maxScaling_Cal.x = _finalMaxX;
			}

			if( _offsetDistanceY == 0f ) {
				_minScaling_Cal.y = -10f;
				_maxScaling_Cal.y = 10f;
			} else {
				// Unlike x, the y minimum is padded without any clamp.
				float _finalMinY = _minYAxisValue - _offsetDistanceY;
				float _finalMaxY = _maxYAxisValue + _offsetDistanceY;

				_minScaling_Cal.y = _finalMinY;
				_maxScaling_Cal.y = _finalMaxY;
			}

			SetMinMaxScaling( _minScaling_Cal, _maxScaling_Cal );
		}
		//======================================================================================================================
		//====================================================================== CONNECTORS
		//======================================================================================================================
		private void InitializeSimpleConnectors( List<EquityPairPaginationObject> p_pageDataList ) {
			List<SimpleBusinessObject> _list = new List<SimpleBusinessObject>();

			if( _strategy == StrategyType.PAIRS_TRADING ) {
				for( int i = 0; i < p_pageDataList.Count; i++ ) {
					bool _shouldBreak = false;

					if( _dictSimpleBusinessObjects.ContainsKey( SimpleBusinessObject.SimpleBusinessObjectType.EQUITY ) ) {
						for( int j = 0; j < _dictSimpleBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.EQUITY].Count; j++ ) {
							string _cusip = ( _dictSimpleBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.EQUITY][j] as SimplePredefinedSecurity ).GetCusip();

							if( p_pageDataList[i].predictedEquityCUSIP == _cusip || p_pageDataList[i].predictorEquityCUSIP == _cusip ) {
								for( int k = 0; k < _dictSimpleBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.EQUITY].Count; k++ ) {
									string _cusipSecond = ( _dictSimpleBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.EQUITY][k] as SimplePredefinedSecurity ).GetCusip();

									if( _cusipSecond != _cusip ) {
										if( p_pageDataList[i].predictedEquityCUSIP == _cusipSecond || p_pageDataList[i].predictorEquityCUSIP == _cusipSecond ) {
											_list.Clear();
											_list.Add( _dictSimpleBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.EQUITY][j] );
											_list.Add( _dictSimpleBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.EQUITY][k] );

											float _absoluteReliability = p_pageDataList[i].reliability;
											// With reliability r, red is 0.78/r - 0.78 above 0.5
											// and green is r*0.78/0.5 below 0.5, otherwise 0.78.
											// For example, r=0.25 gives (1.13, 0.74, 0.35) and
											// r=0.78 gives (0.57, 1.13, 0.35).
											float _offsetRed = _absoluteReliability > 0.5 ? ( 0.78f / _absoluteReliability ) - 0.78f : 0.78f;
											float _offsetGreen = _absoluteReliability < 0.5 ? ( _absoluteReliability * 0.78f ) / 0.5f : 0.78f;

											Color _color = new Color( _offsetRed + 0.35f, _offsetGreen + 0.35f, 0.35f, 1f );

											AddConnector( _list, _color );

											_shouldBreak = true;
										}
									}

									// Exits the inner loop and then the outer equity loop, so the
									// pair search for this entry stops after its first connector.
									if( _shouldBreak ) {
										break;
									}
								}
							}

							if( _shouldBreak ) {
								break;
							}
						}
					}
				}
			}

			// Runs for every strategy; it returns at once if no connector was ever added.
			UpdateAllConnectorsRepresentation();
		}

		private SimpleConnector AddConnector( List<SimpleBusinessObject> p_listConnectedObjects, Color p_color ) {
			if( _listSimpleConnectors == null ) {
				_listSimpleConnectors = new List<SimpleConnector>();
			}

			// create new connector
			SimpleConnector _connector = PoolManager.Instance.Spawn( PoolManager.PoolType.SIMPLE_CONNECTOR, null, false, true ).GetComponent<SimpleConnector>();
			// Connectors sit at the origin of a shared ConnectorsParent child rather than directly
			// under the card.
			_connector.transform.SetParent( GetConnectorsParentTransform() );
			_connector.transform.localPosition = new Vector3( 0f, 0f, 0f );

			// set properties MANUALLY
			_connector.AInitialize( p_listConnectedObjects, p_color );

			_connector.gameObject.SetLayerRecursively( "3dOverlay" );

			_listSimpleConnectors.Add( _connector );

			return _connector;
		}

		private void UpdateAllConnectorsRepresentation() {
			if( _listSimpleConnectors == null ) {
				return;
			}

			for( int i = 0; i < _listSimpleConnectors.Count; i++ ) {
				// Reactivates each connector and renders it against the current card size, with z
				// fixed at 1.
				_listSimpleConnectors[i].gameObject.SetActive( true );
				_listSimpleConnectors[i].UpdateGraphicsRendering( new Vector3( _cardSize.x, _cardSize.y, 1f ) );
			}
		}

		private Transform GetConnectorsParentTransform() {
			// Transform.Find looks up a direct child by name; if none exists, one is created with
			// an identity local transform.
			Transform _parent = base.transform.Find( "ConnectorsParent" );
			if( _parent == null ) {
				_parent = new GameObject( "ConnectorsParent" ).transform;
				_parent.parent = base.transform;
				_parent.localPosition = Vector3.zero;
				_parent.localRotation = Quaternion.identity;
				_parent.localScale = Vector3.one;
			}

			return _parent;
		}
		//======================================================================================================================
		//====================================================================== INPUT
		//======================================================================================================================
		private void InitializeInputListener() {
			_inputListener = GetComponent<FingerGestureListener>();
		}

		private void DisableInputListenerEvents() {
			_inputListener.onTap -= HandleTap;
		}

		private void EnableInputListenerEvents() {
			_inputListener.onTap -= HandleTap;
			_inputListener.onTap += HandleTap;
		}

		/// <summary>
		/// Forwards the gesture only when something has subscribed to onTap.
		/// </summary>
		private void HandleTap( TapGesture p_tapEvent ) {
			if( onTap != null )
				onTap( p_tapEvent );
		}
		//======================================================================================================================
		//====================================================================== MODIFIERS
		//======================================================================================================================
		public virtual void SetAlpha( float p_alpha ) {
			SetAllBusinessObjectsAlpha( p_alpha );
			SetAllConnectorsAlpha( p_alpha );
		}

		private void SetAllBusinessObjectsAlpha( float p_alpha ) {
			if( _dictSimpleBusinessObjects == null ) {
				return;
			}

			foreach( KeyValuePair<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>> kvp in _dictSimpleBusinessObjects ) {
				for( int i = 0; i < kvp.Value.Count; i++ ) {
					kvp.Value[i].SetAlpha( p_alpha );
				}
			}
		}

		private void SetAllConnectorsAlpha( float p_alpha ) {
			if( _listSimpleConnectors == null ) {
				return;
			}

			for( int i = 0; i < _listSimpleConnectors.Count; i++ ) {
				_listSimpleConnectors[i].SetAlpha( p_alpha );
			}
		}

		/// <summary>
		/// Has no null check, so it relies on InitializeSimpleObjectsList having set the dictionary
		/// first.
		/// </summary>
		private void RecalculateMinMaxAxisValuesToFit() {
			ResetMinMaxAxisValues();

			foreach( KeyValuePair<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>> kvp in _dictSimpleBusinessObjects ) {
				for( int i = 0; i < kvp.Value.Count; i++ ) {
					float _xObj = kvp.Value[i].GetAxisValue( _xAxisValueType );
					float _yObj = kvp.Value[i].GetAxisValue( _yAxisValueType );

					UpdateMinMaxAxisValues( _xObj, _yObj );
				}
			}
		}

		/// <summary>
		/// Expands the bounds independently per axis; e.g. from min 2/max 5, a value of 7 raises
		/// only the max.
		/// </summary>
		public void UpdateMinMaxAxisValues( float p_xValue, float p_yValue ) {
			if( p_xValue < _minXAxisValue ) {
				_minXAxisValue = p_xValue;
			}
			if( p_xValue > _maxXAxisValue ) {
				_maxXAxisValue = p_xValue;
			}

			if( p_yValue < _minYAxisValue ) {
				_minYAxisValue = p_yValue;
			}
			if( p_yValue > _maxYAxisValue ) {
				_maxYAxisValue = p_yValue;
			}
		}

		private void ResetMinMaxAxisValues() {
			_minXAxisValue = 9999f;
			_maxXAxisValue = -9999f;
			_minYAxisValue = 9999f;
			_maxYAxisValue = -9999f;
		}

		/// <summary>
		/// Half the horizontal range becomes the texture tiling and the left scaling edge becomes
		/// its offset; only the x axis drives the background texture.
		/// </summary>
		public void SetMinMaxScaling( Vector2 p_minScaling, Vector2 p_maxScaling ) {
			_minScaling = p_minScaling;
			_maxScaling = p_maxScaling;
			_scaleRange = p_maxScaling - p_minScaling;

			FitTextureToCardScale( _scaleRange.x / 2f, _minScaling.x );
		}

		private void FitTextureToCardScale( float p_tiling, float p_offset ) {
			// Reading Renderer.material gives this renderer its own material instance, so the
			// tiling change does not alter the shared material. Only the x components are changed;
			// y keeps its current value.
			Vector2 _textureScale = _backgroundRenderer.material.mainTextureScale;	// tiling
			Vector2 _textureOffset = _backgroundRenderer.material.mainTextureOffset;

			// find background texture's size
			float _tilingFactor = CalculateTilingFactor( p_tiling );

			// Example: with the fallback range -1..10, tiling is 5.5 and the factor is 1, giving
			// scale 5.5 and offset -0.5.
			_textureScale.x = p_tiling / _tilingFactor;
			_textureOffset.x = p_offset / 2f / _tilingFactor;

			_backgroundRenderer.material.mainTextureScale = _textureScale;
			_backgroundRenderer.material.mainTextureOffset = _textureOffset;
		}

		/// <summary>
		/// Multiplies the factor by 4 until tiling/factor drops below 8; e.g. tiling 40 gives 4,
		/// then 16 (40/16 = 2.5). Any tiling under 8, including zero or negative values, returns 1.
		/// </summary>
		private float CalculateTilingFactor( float p_tiling, float p_factor = 1f ) {
			if( p_tiling / p_factor >= 8f ) {
				p_factor *= 4f;
				return CalculateTilingFactor( p_tiling, p_factor );
			}

			return p_factor;
		}

		private void SetCardSize( Vector2 p_cardSize ) {
			_cardSize = p_cardSize;

			// The background and the collider take the new x and y size while keeping their
			// current depth.
			_backgroundRenderer.transform.localScale = new Vector3( _cardSize.x, _cardSize.y, _backgroundRenderer.transform.localScale.z );

			( (BoxCollider)base.GetComponent<Collider>() ).size = new Vector3( _cardSize.x, _cardSize.y, ( (BoxCollider)base.GetComponent<Collider>() ).size.z );
		}

		private void SetOriginalCardSize( Vector2 p_cardSize ) {
			_originalCardSize = p_cardSize;
			SetCardSize( _originalCardSize );
		}
		//======================================================================================================================
		//====================================================================== GETTERS
		//======================================================================================================================
		public Vector3 GetPositionForAxisCoordinates( float p_xAxisValue, float p_yAxisValue ) {
			// for now ONLY SCALE based on normal cartesian axis
			float _xPos = AUtilities.GetRelativeNewPosition( p_xAxisValue, _minScaling.x, _maxScaling.x, -( _cardSize.x / 2f ), _cardSize.x / 2f );
			float _yPos = AUtilities.GetRelativeNewPosition( p_yAxisValue, _minScaling.y, _maxScaling.y, -( _cardSize.y / 2f ), _cardSize.y / 2f );

			// Uses the same mapping as object positions, but returns z as 0 and leaves the running
			// bounds unchanged.
			return new Vector3( _xPos, _yPos, 0f );
		}

		public bool HasLoadedContents() {
			return _hasLoadedContents;
		}

		public Vector2 GetCardSize() {
			return _cardSize;
		}

		public Vector2 GetOriginalCardSize() {
			return _originalCardSize;
		}

		public Vector2 GetMinScaling() {
			return _minScaling;
		}

		public Vector2 GetMaxScaling() {
			return _maxScaling;
		}

		/// <summary>
		/// Before any values are recorded, this returns the 9999 sentinels.
		/// </summary>
		public Vector2 GetCardMinAxisValues() {
			return new Vector2( _minXAxisValue, _minYAxisValue );
		}

		public Vector2 GetCardMaxAxisValues() {
			return new Vector2( _maxXAxisValue, _maxYAxisValue );
		}

		/// <summary>
		/// The range comes out negative (-19998 per axis) when no values have been recorded.
		/// </summary>
		public Vector2 GetCardAxisRange() {
			return ( GetCardMaxAxisValues() - GetCardMinAxisValues() );
		}

		public float GetMinXAxisValue() {
			return _minXAxisValue;
		}

		public float GetMaxXAxisValue() {
			return _maxXAxisValue;
		}

		public float GetMinYAxisValue() {
			return _minYAxisValue;
		}

		public float GetMaxYAxisValue() {
			return _maxYAxisValue;
		}

		public Card.AxisValueType GetXAxisValueType() {
			return _xAxisValueType;
		}

		public Card.AxisValueType GetYAxisValueType() {
			return _yAxisValueType;
		}

		/// <summary>
		/// The conversion to Vector2 drops the world z of the bounds corner.
		/// </summary>
		public Vector2 GetBackgroundRendererMaxWorldPoint() {
			return _backgroundRenderer.bounds.max;
		}

		public Vector2 GetBackgroundRendererMinWorldPoint() {
			return _backgroundRenderer.bounds.min;
		}

		/// <summary>
		/// Projects through Camera.main, so a main-tagged camera must exist; the screen depth is
		/// dropped.
		/// </summary>
		public Vector2 GetBackgroundRendererMaxScreenPoint() {
			return Camera.main.WorldToScreenPoint( _backgroundRenderer.bounds.max );
		}

		public Vector2 GetBackgroundRendererMinScreenPoint() {
			return Camera.main.WorldToScreenPoint( _backgroundRenderer.bounds.min );
		}
		//======================================================================================================================
		//====================================================================== UNDERHOOD
		//======================================================================================================================
		private bool IsPointInsideCard( Vector3 p_worldHitPoint ) {
			Vector3 _localBasedCoordinate = _backgroundRenderer.transform.InverseTransformPoint( p_worldHitPoint );

			if( _localBasedCoordinate.x < .5f && _localBasedCoordinate.x > -.5f && _localBasedCoordinate.y > -.5f && _localBasedCoordinate.y < .5f ) {
				return true;
			}

			return false;
		}

		private bool IsBusinessObjectInsideCard( SimpleBusinessObject p_businessObject ) {
			// The object counts as outside only when its half extent plus a 0.2 margin lies wholly
			// past an edge. For example, with card height 2.2476 (top edge 1.1238), a y-scale of
			// 0.4 at y 1.6 gives 1.6 - 0.4 = 1.2, which is past the edge.
			if( p_businessObject.transform.localPosition.y - ( p_businessObject.GetShapeScale().y * 0.5f + ( 0.2f ) ) > _cardSize.y / 2f ) {
				return false;
			}
			if( p_businessObject.transform.localPosition.y + ( p_businessObject.GetShapeScale().y * 0.5f + ( 0.2f ) ) < -_cardSize.y / 2f ) {
				return false;
			}
			if( p_businessObject.transform.localPosition.x + ( p_businessObject.GetShapeScale().x * 0.5f + ( 0.2f ) ) < -_cardSize.x / 2f ) {
				return false;
			}
			if( p_businessObject.transform.localPosition.x - ( p_businessObject.GetShapeScale().x * 0.5f + ( 0.2f ) ) > _cardSize.x / 2f ) {
				return false;
			}

			return true;
		}
		//======================================================================================================================
		//====================================================================== CLEAN UP
		//======================================================================================================================
		public void Clean() {
			// Axis bounds, scaling and the subscription to the gesture listener are left as they
			// are.
			RemoveAllBusinessObject();
			RemoveAllConnectors();

			_hasLoadedContents = false;

			ClearEvents();
		}

		private void ClearEvents() {
			// Drops every external subscriber of both events.
			onTap = null;
			onRequestSecuritiesToAdd = null;
		}
	}
}

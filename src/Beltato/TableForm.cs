/*
 * Shows selected equity securities as rows of a table, with one column per data group, and
 * animates the change into it from a chart or stacked-tile form. Activate sets up the table
 * manager and adds eight fixed columns. It then feeds every security entry of the card data
 * through AddBusinessObject, which builds a row for each selected equity from the values at the
 * card's current step, plus position values where a position has the same cusip. A transition
 * chosen by the previous form type then tweens each row from where the old form drew that object
 * to its table place, fades the old objects out and despawns them when the tween ends. Deactivate
 * either tears all table objects down or hands the table manager's object lists to the next form,
 * and those row, cell and column-title lists are the state every step shares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;

namespace Beltato
{
    public class TableForm : Form
    {
        /// <summary>
        /// Holds the row data and the lists of row, cell and column-title objects that the
        /// transitions animate, that Deactivate passes on and that ClearFormObjects despawns.
        /// </summary>
        public TableManager _tableManager;
        /// <summary>
        /// Only this group's interactable flag is switched by the input enable and disable methods.
        /// </summary>
        public CanvasGroup tableGroup;
        /// <summary>
        /// Its anchored y offsets the start position of rows that come from stacked tiles.
        /// </summary>
        public RectTransform viewPanel;

        private const float _canvasSizeX = 1329.897f;
        private const float _canvasSizeY = 945.0762f;


        #region EventHandling
        /// <summary>
        /// Raised on every tween step with this form's type, the previous form's type and the
        /// progress from 0 to 1.
        /// </summary>
        override public event Action<FormType, FormType, float> onTransitionStep;        
        /// <summary>
        /// Both input events are fed from the table manager's own input requests; see
        /// ListenToManagerEvents.
        /// </summary>
        override public event Action onRequestDisableInput;
        override public event Action onRequestEnableInput;
        #endregion


        override public void AInitialize()
        {
            base.AInitialize();
            ListenToManagerEvents();
        }

        /// <summary>
        /// Relays the table manager's input requests to this form's events. Each relay is attached
        /// only if the matching event already has a handler when this runs, so if
        /// onRequestEnableInput or onRequestDisableInput has no handler at AInitialize, the
        /// manager's request is never forwarded.
        /// </summary>
        private void ListenToManagerEvents()
        {
            if ( onRequestEnableInput != null )
            {
                // The lambda reads the event when it fires, so it reaches every handler attached
                // by that time.
                _tableManager.onEnableInput += () => 
                {
                onRequestEnableInput();

                };
            }
            
            if ( onRequestDisableInput != null )
            {
                _tableManager.onDisableInput += () =>
                {
                onRequestDisableInput();
                };
            }
        }

        public override void Activate(ref CardSerializedData p_cardData, FormType p_previousFormType, object[] p_previousFormArgs, 
        Action p_finishTransitionCallback, params object[] p_dataArgs)
        {
            // The base call comes first, and the code below reads _cardData.
            base.Activate(ref p_cardData, p_previousFormType, p_previousFormArgs, p_finishTransitionCallback, p_dataArgs);

            _tableManager.AInitialize();

            // Each call passes the number of groups added so far as the new group's index, so the
            // eight columns get 0 to 7 in this order. The second argument is the same string
            // AddBusinessObject uses as the key for that column's value.
            _tableManager.NewDataGroup("PRICE", "Price", _tableManager.GetDataGroupListSize());
            _tableManager.NewDataGroup("SHARES", "Shares", _tableManager.GetDataGroupListSize());
            _tableManager.NewDataGroup("MARKET", "Market", _tableManager.GetDataGroupListSize());
            _tableManager.NewDataGroup("RETURN", "Return", _tableManager.GetDataGroupListSize());
            _tableManager.NewDataGroup("RISK", "Risk", _tableManager.GetDataGroupListSize());
            _tableManager.NewDataGroup("BOOK (P)", "Book Position", _tableManager.GetDataGroupListSize());
            _tableManager.NewDataGroup("GAIN/LOSS", "GainLoss", _tableManager.GetDataGroupListSize());
            _tableManager.NewDataGroup("GAIN/LOSS %", "GainLoss%", _tableManager.GetDataGroupListSize());

            // A null dictionary gives an empty table. Only SECURITY entries are fed to
            // AddBusinessObject, which itself drops every security that is not a selected equity.
            if ( _cardData.dictBusinessObjectsData != null )
            {
                foreach ( KeyValuePair<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>> __pair in _cardData.dictBusinessObjectsData )
                {
                    BusinessObject.BusinessObjectType __businessObjectType = __pair.Key;
                    List<BusinessObjectSerializedData> __businessObjectDataList = __pair.Value;
                    
                    if ( __businessObjectType == BusinessObject.BusinessObjectType.SECURITY )
                    {
                        for ( int __i = 0; __i < __businessObjectDataList.Count; __i++ )
                        {
                            AddBusinessObject( __businessObjectDataList[__i] );
                        }
                    }
                }
            }

            _tableManager.CanvasSizeRepost(0.0f);

            // With no previous form, no animation plays and the finish callback fires at once. A
            // previous form type with no case in PlayTransitionFromForm also invokes the
            // callback at once, with no animation.
            if ( p_previousFormType != FormType.NONE )
            {
                // The transitions read the table manager's row list, so they have to run after the
                // rows above are built.
                PlayTransitionFromForm(p_previousFormType, p_previousFormArgs, p_finishTransitionCallback);
            }
            else
            {
                if ( p_finishTransitionCallback != null )
                {
                    p_finishTransitionCallback();
                }
            }
        }

        /// <summary>
        /// Builds one table row when the data is an equity flagged isSelected; any other input adds
        /// nothing. It returns null on every path, so callers never get a BusinessObject back.
        /// </summary>
        override public BusinessObject AddBusinessObject( BusinessObjectSerializedData p_businessObjectData, params object[] p_dataArg )
        {
            if ( p_businessObjectData.businessObjectType == BusinessObject.BusinessObjectType.SECURITY )
            {
                // The casts assume a SECURITY entry is SecuritySerializedData and an EQUITY one is
                // EquitySerializedData; otherwise an InvalidCastException is thrown.
                SecuritySerializedData __securityData = (SecuritySerializedData)p_businessObjectData;
                if ( __securityData.securityType == Security.SecurityType.EQUITY )
                {
                    EquitySerializedData __equityData = (EquitySerializedData)__securityData;
                    if ( __equityData.isSelected )
                    {
                        // Every per-step list read below must hold more than this many entries, or
                        // indexing throws ArgumentOutOfRangeException.
                        int __currentStep = _cardData.roundedCurrentStepInPage;

                        SecurityTableData tableData = new SecurityTableData();
                        tableData.securityTableDataName = __equityData.symbol;
                        tableData.objectColor = __equityData.securityColor;
                        // Price uses the adjusted price series, while the market value below uses
                        // the close price series.
                        tableData.AddDataToList("Price", BeltatoBackend.instance.UserManager.GetCurrencySymbol() + __equityData.listAdjustedPrice[__currentStep].ToString( "0.00" ) );
                        tableData.AddDataToList("Shares", __equityData.listSharesOutstanding[__currentStep].ToString( "0.00" ) );
                        float __marketCapValue = __equityData.listSharesOutstanding[__currentStep] * __equityData.listClosePrice[__currentStep];
                        // Market value is shares times close price, scaled to billions:
                        // 2,000,000,000 shares at 150 give 300,000,000,000, divided by
                        // 1,000,000,000 gives 300, shown as "300.00B" after the currency symbol.
                        // The leading # digits drop a zero integer part, so 0.5 shows as ".50B".
                        tableData.AddDataToList("Market", BeltatoBackend.instance.UserManager.GetCurrencySymbol() + (__marketCapValue/1000000000.0f).ToString("###,###.00") + "B");
                        tableData.AddDataToList("Return", __equityData.listReturn[__currentStep].ToString( "0.00" ) );
                        tableData.AddDataToList("Risk", __equityData.listRisk[__currentStep].ToString( "0.00" ) );
                        
                        // Set once a position row is written; it decides below whether the three
                        // position columns get empty strings.
                        bool __foundPosition = false;
                        if ( _cardData.dictBusinessObjectsData != null )
                        {
                            foreach ( KeyValuePair<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>> pair in _cardData.dictBusinessObjectsData )
                            {
                                // Scans positions for the first one with the same cusip whose
                                // listReturn is long enough for the current step. A match whose
                                // list is too short is skipped, and the scan goes on.
                                if ( pair.Key == BusinessObject.BusinessObjectType.POSITION )
                                {
                                    if ( !__foundPosition )
                                    {
                                    List<BusinessObjectSerializedData> __businessObjectDataList = pair.Value;
                                    for ( int i = 0; i < __businessObjectDataList.Count; i++ )
                                    {
                                        // Every entry under POSITION is cast to
                                        // PositionSerializedData, so another type there throws
                                        // InvalidCastException.
                                        PositionSerializedData __positionData = (PositionSerializedData)__businessObjectDataList[i];
                                        if ( __positionData.cusip == __equityData.cusip )
                                        {
                                            // Only listReturn's count is checked; listBookValue
                                            // and listCumulativeTotalGain are read at the same
                                            // step, so they need at least as many entries.
                                            if ( _cardData.roundedCurrentStepInPage < __positionData.listReturn.Count )
                                            {
                                                tableData.AddDataToList("Book Position", __positionData.listBookValue[_cardData.roundedCurrentStepInPage].ToString() );
                                                float __gainLossValue = __positionData.listCumulativeTotalGain[_cardData.roundedCurrentStepInPage];
                                                tableData.AddDataToList("GainLoss", __gainLossValue.ToString() );
                                                float __gainLossPercentage = __positionData.listReturn[_cardData.roundedCurrentStepInPage];
                                                // The return fraction is shown as a whole percent:
                                                // 0.1234 times 100 is 12.34, rounded to 12. These
                                                // three columns use plain ToString with no fixed
                                                // decimals and no currency symbol.
                                                int __gainLossPercentageValue = Mathf.RoundToInt(__gainLossPercentage * 100.0f);
                                                tableData.AddDataToList("GainLoss%", __gainLossPercentageValue.ToString() );

                                                __foundPosition = true;

                                                // The break leaves only the inner loop; the flag
                                                // stops any further position search.
                                                break;
                                            }
                                        }
                                    }
                                    }
                                }
                            }
                        }

                        // With no usable position the three columns still get empty strings, so
                        // every row holds a value under all eight column keys.
                        if ( !__foundPosition )
                        {
                            tableData.AddDataToList("Book Position", string.Empty);
                            tableData.AddDataToList("GainLoss", string.Empty);
                            tableData.AddDataToList("GainLoss%", string.Empty);
                        }
                        
                        // The row data goes to the manager first, then NewTableObject gets it
                        // together with the serialized data. The transitions later read
                        // serializedData back from each row's TableObjectManager and cast it to
                        // EquitySerializedData.
                        _tableManager.AddNewData(tableData);

                        _tableManager.NewTableObject( tableData, p_businessObjectData );
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// Card data is saved first. With no next form, every table object is despawned and null is
        /// returned. Otherwise only the row data is cleared, and the three object lists are
        /// returned for the next form to take over, so they are not despawned here.
        /// </summary>
        override public object[] Deactivate( FormType p_nextFormType = FormType.NONE )
        {
            UpdateCardData();
            
            if ( p_nextFormType == FormType.NONE )
            {
                ClearFormObjects();

                return null;
            }
            else
            {
                _tableManager.listSecurityData.Clear();

                // Order of the returned objects: rows, data cells, column titles.
                object[] __returnObjects =
                {
                    _tableManager.listSecurityTableLine,
                    _tableManager.listSecurityDataGameObject,
                    _tableManager.listDataGroupTitleObject
                };

                return __returnObjects;
            }
        }

        override public void UpdateCardData()
        {
            base.UpdateCardData();
        }

        /// <summary>
        /// Switches only tableGroup's interactable flag.
        /// </summary>
        public override void DisableFormAllInputs()
        {
            tableGroup.interactable = false;
        }

        public override void EnableAllFormInputs()
        {
            tableGroup.interactable = true;
        }

        /// <summary>
        /// Despawns cells, then rows, then column titles, and empties the lists only after all
        /// three loops. Clearing first would leave the objects spawned with no list pointing at
        /// them. The base cleanup runs last.
        /// </summary>
        override public void ClearFormObjects()
        {
            for ( int i = 0; i < _tableManager.listSecurityDataGameObject.Count; i++ )
            {
                DespawnTableTagData( _tableManager.listSecurityDataGameObject[i] );
            }

            for ( int i = 0; i < _tableManager.listSecurityTableLine.Count; i++ )
            {
                DespawnTableLine( _tableManager.listSecurityTableLine[i] );
            }

            for ( int i = 0; i < _tableManager.listDataGroupTitleObject.Count; i++ )
            {
                DespawnTableTagTitle( _tableManager.listDataGroupTitleObject[i] );
            }

            _tableManager.listSecurityData.Clear();
            _tableManager.listSecurityDataGameObject.Clear();
            _tableManager.listSecurityTableLine.Clear();
            _tableManager.listDataGroupTitleObject.Clear();

            base.ClearFormObjects();
        }

        /// <summary>
        /// Both chart forms share one transition and the stacked-tile form has its own. Any other
        /// type gets no animation and the callback fires at once.
        /// </summary>
        private void PlayTransitionFromForm(FormType p_previousFormType, object[] p_previousFormArgs, Action p_finishTransitionCallback)
        {

            switch ( p_previousFormType )
            {
                case FormType.CHART_2D:
                case FormType.CHART_3D:
                {
                    PlayTransitionFromAxisForm(p_previousFormType, p_previousFormArgs, p_finishTransitionCallback);
                    break;
                }
                case FormType.STACKED_TILE:
                {
                    PlayTransitionFromStackedTileForm(p_previousFormArgs, p_finishTransitionCallback);
                    break;
                }
                default:
                {
                    if ( p_finishTransitionCallback != null )
                    {
                        p_finishTransitionCallback();
                    }
                    break;
                }
            }

        }



        /// <summary>
        /// Expects args[0] to be business object instances grouped by type and keyed by string, and
        /// args[1] connectors grouped the same way or null. The used dictionary is keyed by
        /// GetUniqueID but each row reads it back by cusip, so every row needs an equity instance
        /// whose unique ID equals its cusip, or a KeyNotFoundException follows; duplicate unique
        /// IDs make Add throw.
        /// </summary>
        private void PlayTransitionFromAxisForm(FormType p_fromForm, object[] p_previousFormArgs, Action p_finishTransitionCallback)
        {
            Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __dictBusinessObjectInstances = (Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>>)p_previousFormArgs[0];
            Dictionary<Connector.ConnectorType, Dictionary<string, Connector>> __dictConnectorInstances = (Dictionary<Connector.ConnectorType, Dictionary<string, Connector>>)p_previousFormArgs[1];
            Dictionary<string, BusinessObject> __dictUsedBusinessObjects = new Dictionary<string, BusinessObject>();
            List<BusinessObject> __listUnusedBusinessObject = new List<BusinessObject>();
            BusinessObject.BusinessObjectType __businessObjectMode = BusinessObject.BusinessObjectType.SECURITY;

            // Equity securities become row sources. Every other security, and every object of
            // another type, goes to the unused list and is faded out.
            foreach ( KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> pair in __dictBusinessObjectInstances )
            {
                BusinessObject.BusinessObjectType __currentPrefabType = pair.Key;
                foreach ( BusinessObject businessObject in pair.Value.Values )
                {
                    if ( __currentPrefabType == BusinessObject.BusinessObjectType.SECURITY )
                    {
                        if ( ((Security)businessObject).GetSecurityType() == Security.SecurityType.EQUITY )
                        {
                            __dictUsedBusinessObjects.Add( businessObject.GetUniqueID(), businessObject );
                            __businessObjectMode = BusinessObject.BusinessObjectType.SECURITY;
                        }
                        else
                        {
                            __listUnusedBusinessObject.Add( businessObject );
                        }
                    }
                    else
                    {
                        __listUnusedBusinessObject.Add( businessObject );
                    }
                    
                }
            }
            
            // Each row stores a start value and its difference to the end value, and the tween
            // computes start plus difference times progress. For example, alpha starting at 0.4
            // with end 1 has a difference of 0.6, giving 0.7 at progress 0.5.
            List<Vector3> __listTableTileInitialSize = new List<Vector3>();
            List<Vector3> __listTableTileDifferenceToFinalSize = new List<Vector3>();

            List<Vector3> __listTableTileInitialPosition = new List<Vector3>();
            List<Vector3> __listTableTileDistanceToFinalPosition = new List<Vector3>();

            List<float> __listTableTileInitialAlpha = new List<float>();
            List<float> __listTableTileDistanceToFinalAlpha = new List<float>();


            RectTransform __rootRect = base.GetComponent<RectTransform>();
            List<GameObject> __listTableLines = _tableManager.listSecurityTableLine;
            for ( int i = 0; i < __listTableLines.Count; i++ )
            {
                Vector2 __initialSize = Vector2.zero;
                Vector2 __finalSize = Vector2.zero;

                Vector2 __initialPosition = Vector2.zero;
                Vector2 __finalPosition = Vector2.zero;

                float __initialAlpha = 0.0f;
                float __finalAlpha = 0.0f;

                BusinessObject __businessObject = null;
                if ( __businessObjectMode == BusinessObject.BusinessObjectType.SECURITY )
                {
                    EquitySerializedData __equityData = (EquitySerializedData)__listTableLines[i].GetComponent<TableObjectManager>().serializedData;
                    __businessObject = __dictUsedBusinessObjects[__equityData.cusip];
                }
                else if ( __businessObjectMode == BusinessObject.BusinessObjectType.COMPOSITE_INDEX )
                {
                    CompositeIndexSerializedData __compositeIndexData = (CompositeIndexSerializedData)__listTableLines[i].GetComponent<TableObjectManager>().serializedData;
                    __businessObject = __dictUsedBusinessObjects[__compositeIndexData.code];
                }
                RectTransform __tableTileObject = __listTableLines[i].GetComponent<TableObjectManager>().securityTableObject;

                RectTransform __containerRect = __listTableLines[i].GetComponent<RectTransform>();

                // The shape scale is projected like a point, centred by subtracting half the
                // screen size, then offset by this form's screen position before conversion into
                // the root rect. The resulting local point is the starting size of the row's name
                // image. On a 1920 by 1080 screen, a projection at (1060, 640) becomes (100, 100)
                // before the offset is added.
                Vector3 __security2DScreenPosition = Camera.main.WorldToScreenPoint( __businessObject.GetShapeScale() ) - new Vector3( Screen.width / 2f, Screen.height / 2f, 0.0f );
                Vector3 __axisScreenPosition = Camera.main.WorldToScreenPoint( transform.position );
                Vector2 __localPoint = Vector2.zero;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(__rootRect, __security2DScreenPosition + __axisScreenPosition, Camera.main, out __localPoint);

                __initialSize = new Vector2(__localPoint.x, __localPoint.y);
                // End size and end position are read from the row tile as laid out now, before the
                // tween moves it.
                __finalSize = new Vector2(__tableTileObject.sizeDelta.x, __tableTileObject.sizeDelta.y);

                Vector3 __containerScreenPoint = Camera.main.WorldToScreenPoint( __businessObject.transform.position );
                // The start position is the object's world position converted into the row's own
                // rect.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(__containerRect, __containerScreenPoint, Camera.main, out __initialPosition);
                __finalPosition = new Vector2(__tableTileObject.anchoredPosition3D.x, __tableTileObject.anchoredPosition3D.y);

                // An object that is not activated starts its fade from fully transparent.
                __initialAlpha = __businessObject.IsActivated() ? __businessObject.GetShapeRendererAlpha() : 0.0f;
                __finalAlpha = 1.0f;

                __listTableTileInitialSize.Add( __initialSize );
                __listTableTileDifferenceToFinalSize.Add( __finalSize - __initialSize );

                __listTableTileInitialPosition.Add( __initialPosition );
                __listTableTileDistanceToFinalPosition.Add( __finalPosition - __initialPosition );

                __listTableTileInitialAlpha.Add( __initialAlpha );
                __listTableTileDistanceToFinalAlpha.Add( __finalAlpha - __initialAlpha );
            }

            // The chart shapes of used objects are hidden now, because their rows carry the look
            // during the tween, while the objects still follow the rows.
            foreach ( KeyValuePair<string, BusinessObject> pair in __dictUsedBusinessObjects )
            {
                pair.Value.SetShapeRendererAlpha( 0.0f );
            }

            // Runs on each tween step and indexes the start and difference lists by row index, so
            // the row list must keep its length and order for the whole tween. Rows not flagged
            // isSelected are left as they are.
            Action<float> __tweenCallback = p_value =>
            {
                for ( int i = 0; i < __listTableLines.Count; i++ )
                {
                    TableObjectManager __tableObjects = __listTableLines[i].GetComponent<TableObjectManager>();
                    if ( __tableObjects.serializedData.isSelected )
                    {
                        RectTransform __size1 = __tableObjects.securityTableObject;
                        __tableObjects.nameImage.GetComponent<RectTransform>().sizeDelta = __listTableTileInitialSize[i] + __listTableTileDifferenceToFinalSize[i] * p_value;
                        __size1.anchoredPosition3D = __listTableTileInitialPosition[i] + __listTableTileDistanceToFinalPosition[i] * p_value;
                        __tableObjects.SetAlpha( __listTableTileInitialAlpha[i] + __listTableTileDistanceToFinalAlpha[i] * p_value );

                        BusinessObject __businessObject = null;
                        if ( __businessObjectMode == BusinessObject.BusinessObjectType.SECURITY )
                        {
                            EquitySerializedData __equityData = (EquitySerializedData)__tableObjects.serializedData;
                            __businessObject = __dictUsedBusinessObjects[__equityData.cusip];
                        }
                        else if ( __businessObjectMode == BusinessObject.BusinessObjectType.COMPOSITE_INDEX )
                        {
                            CompositeIndexSerializedData __compositeIndexData = (CompositeIndexSerializedData)__tableObjects.serializedData;
                            __businessObject = __dictUsedBusinessObjects[__compositeIndexData.code];
                        }

                        Rect rect = __size1.rect;
                        Vector3 __insideProjection = __size1.TransformPoint( rect.center.x, rect.center.y, 0.0f );
                        // Each used object moves to the centre of its row tile and keeps its z,
                        // and its ticker and percentage text fade out as progress rises.
                        __businessObject.transform.position = new Vector3(__insideProjection.x, __insideProjection.y, __businessObject.transform.position.z);
                        __businessObject.SetTickerTextAlpha( 1.0f - p_value );
                        __businessObject.SetPercentageTextAlpha( 1.0f - p_value );
                    }
                }

                // Column titles and data cells fade in with progress, while unused objects and
                // connectors fade out.
                for ( int i = 0; i < _tableManager.listDataGroupTitleObject.Count; i++ )
                {
                    _tableManager.listDataGroupTitleObject[i].GetComponent<DataGroupManager>().SetAlpha(p_value);
                }

                for ( int i = 0; i < _tableManager.listSecurityDataGameObject.Count; i++ )
                {
                    _tableManager.listSecurityDataGameObject[i].GetComponent<TableDataManager>().SetAlpha(p_value);
                }
                
                for ( int i = 0; i < __listUnusedBusinessObject.Count; i++ )
                {
                    __listUnusedBusinessObject[i].SetAlpha( 1.0f - p_value );
                }
                
                if ( __dictConnectorInstances != null )
                {
                    foreach ( KeyValuePair<Connector.ConnectorType, Dictionary<string, Connector>> pair in __dictConnectorInstances )
                    {
                        foreach ( Connector connector in pair.Value.Values )
                        {
                            // Keeps each connector's colour and sets only its alpha;
                            // UpdateLinePoints redraws the line, because its end objects have
                            // moved.
                            connector.SetLineColor( new UnityEngine.Color(connector.GetConnectorColor().r, connector.GetConnectorColor().g, connector.GetConnectorColor().b, 1.0f - p_value) );
                            connector.UpdateLinePoints();
                        }
                    }
                }


                if ( onTransitionStep != null )
                {
                    onTransitionStep(FormType.TABLE, p_fromForm, p_value);
                }
            };

            // Applying progress 0 at once puts every row in its start state before the tween's
            // first step.
            __tweenCallback( 0.0f );

            // Tweens 0 to 1 over 0.75 linearly. On completion, every business object from the
            // previous form, used ones included, and every connector is despawned. Only then does
            // the finish callback run.
            _formTransitionTweenService.StartNewTween(0.0f, 1.0f, 0.75f, EaseType.LINEAR, __tweenCallback, () =>
            {
                foreach ( var businessObjectsOfType in __dictBusinessObjectInstances )
				{
					foreach ( BusinessObject businessObject in businessObjectsOfType.Value.Values )
					{
						DespawnBusinessObjectInstance( businessObject );
					}
				}
                __dictBusinessObjectInstances = null;

                if ( __dictConnectorInstances != null )
                {
                    foreach ( var businessObjectsOfType in __dictConnectorInstances )
                    {
                        foreach ( Connector connector in businessObjectsOfType.Value.Values )
                        {
                            DespawnConnector( connector );
                        }
                    }
                    __dictConnectorInstances = null;
                }

                if ( p_finishTransitionCallback != null )
                {
                    p_finishTransitionCallback();
                }
		    });
        }

        /// <summary>
        /// Expects args[0] to be the previous form's stacked tiles. Selected tiles are keyed by
        /// cusip, with their data cast to EquitySerializedData, and the others fade out. A row
        /// whose cusip has no selected tile throws KeyNotFoundException, and two selected tiles
        /// with the same cusip make Add throw.
        /// </summary>
        private void PlayTransitionFromStackedTileForm(object[] p_previousFormArgs, Action p_finishTransitionCallback)
        {
            List<StackedTileData> __listStackedTiles = (List<StackedTileData>)p_previousFormArgs[0];
            Dictionary<string, StackedTileData> __dictUsedBusinessObjects = new Dictionary<string, StackedTileData>();
            List<StackedTileData> __listUnusedStackedTiles = new List<StackedTileData>();
            for ( int i = 0; i < __listStackedTiles.Count; i++ )
            {
                if ( __listStackedTiles[i].serializedData.isSelected )
                {
                __dictUsedBusinessObjects.Add( ((EquitySerializedData)__listStackedTiles[i].serializedData).cusip, __listStackedTiles[i] );
                }
                else
                {
                    __listUnusedStackedTiles.Add(__listStackedTiles[i]);
                }
            }

            List<Vector3> __listTableTileInitialSize = new List<Vector3>();
            List<Vector3> __listTableTileDifferenceToFinalSize = new List<Vector3>();

            List<Vector3> __listTableTileInitialPosition = new List<Vector3>();
            List<Vector3> __listTableTileDistanceToFinalPosition = new List<Vector3>();

            List<float> __listTableTileInitialAlpha = new List<float>();
            List<float> __listTableTileDistanceToFinalAlpha = new List<float>();


            for ( int i = 0; i < _tableManager.listSecurityTableLine.Count; i++ )
            {
                Vector2 __initialSize = Vector2.zero;
                Vector2 __finalSize = Vector2.zero;

                Vector2 __initialPosition = Vector2.zero;
                Vector2 __finalPosition = Vector2.zero;

                float __initialAlpha = 0.0f;
                float __finalAlpha = 0.0f;

                string cusip = ((EquitySerializedData)_tableManager.listSecurityTableLine[i].GetComponent<TableObjectManager>().serializedData).cusip;

                // The matching stacked tile is moved under the row's parent, so its position can
                // be set against the row tile's position.
                RectTransform __tableTileObject = __dictUsedBusinessObjects[cusip].GetComponent<RectTransform>();
                __tableTileObject.SetParent(_tableManager.listSecurityTableLine[i].transform.parent);

                RectTransform __finalTableTileObject = _tableManager.listSecurityTableLine[i].GetComponent<TableObjectManager>().securityTableObject;
                
                __initialSize = new Vector2(__tableTileObject.sizeDelta.x, __tableTileObject.sizeDelta.y);
                __finalSize = new Vector2(__finalTableTileObject.sizeDelta.x, __finalTableTileObject.sizeDelta.y);
                

                // Start y is the tile's y minus the row's y plus viewPanel's y; x is used
                // unchanged. For example, tile y 200, row y -150 and panel y 30 give 200 + 150 +
                // 30 = 380.
                __initialPosition = new Vector2(__tableTileObject.anchoredPosition3D.x, __tableTileObject.anchoredPosition3D.y - _tableManager.listSecurityTableLine[i].GetComponent<RectTransform>().anchoredPosition3D.y + viewPanel.anchoredPosition3D.y);
                __finalPosition = new Vector2(__finalTableTileObject.anchoredPosition3D.x, __finalTableTileObject.anchoredPosition3D.y);

                __initialAlpha = __dictUsedBusinessObjects[cusip].GetAlpha();
                __finalAlpha = 1.0f;

                __listTableTileInitialSize.Add( __initialSize );
                __listTableTileDifferenceToFinalSize.Add( __finalSize - __initialSize );

                __listTableTileInitialPosition.Add( __initialPosition );
                __listTableTileDistanceToFinalPosition.Add( __finalPosition - __initialPosition );

                __listTableTileInitialAlpha.Add( __initialAlpha );
                __listTableTileDistanceToFinalAlpha.Add( __finalAlpha - __initialAlpha );
                
                // The stacked tile is hidden, and the row tile takes over from the stacked tile's
                // alpha.
                __dictUsedBusinessObjects[cusip].SetAlpha(0.0f);
            }

            // Works like the chart transition's step but moves no objects and touches no
            // connectors; the same rule on the row list's length and order holds.
            Action<float> __tweenCallback = p_value =>
            {
                for ( int i = 0; i < _tableManager.listSecurityTableLine.Count; i++ )
                {
                    if ( _tableManager.listSecurityTableLine[i].GetComponent<TableObjectManager>().serializedData.isSelected )
                    {
                        RectTransform __size1 = _tableManager.listSecurityTableLine[i].GetComponent<TableObjectManager>().securityTableObject;
                        _tableManager.listSecurityTableLine[i].GetComponent<TableObjectManager>().nameImage.GetComponent<RectTransform>().sizeDelta = __listTableTileInitialSize[i] + __listTableTileDifferenceToFinalSize[i] * p_value;
                        __size1.anchoredPosition3D = __listTableTileInitialPosition[i] + __listTableTileDistanceToFinalPosition[i] * p_value;
                        _tableManager.listSecurityTableLine[i].GetComponent<TableObjectManager>().SetAlpha( __listTableTileInitialAlpha[i] + __listTableTileDistanceToFinalAlpha[i] * p_value );
                    }
                }

                for ( int i = 0; i < _tableManager.listDataGroupTitleObject.Count; i++ )
                {
                    _tableManager.listDataGroupTitleObject[i].GetComponent<DataGroupManager>().SetAlpha(p_value);
                }

                for ( int i = 0; i < _tableManager.listSecurityDataGameObject.Count; i++ )
                {
                    _tableManager.listSecurityDataGameObject[i].GetComponent<TableDataManager>().SetAlpha(p_value);
                }
                
                for ( int i = 0; i < __listUnusedStackedTiles.Count; i++ )
                {
                    __listUnusedStackedTiles[i].SetAlpha( 1.0f - p_value );
                }

                if ( onTransitionStep != null )
                {
                    onTransitionStep(FormType.TABLE, FormType.STACKED_TILE, p_value);
                }
            };

            __tweenCallback( 0.0f );

            // On completion, every stacked tile, selected or not, is despawned. The list from args
            // is then cleared, which empties the same list object the previous form handed over.
            _formTransitionTweenService.StartNewTween(0.0f, 1.0f, 0.75f, EaseType.LINEAR, __tweenCallback, () =>
            {
                for ( int i = 0; i < __listStackedTiles.Count; i++ )
				{
					DespawnStackedTile( __listStackedTiles[i] );
				}
                __listStackedTiles.Clear();

                if ( p_finishTransitionCallback != null )
                {
                    p_finishTransitionCallback();
                }
		    });
        }
    }
}

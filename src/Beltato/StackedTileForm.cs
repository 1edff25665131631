/*
 * Shows a card's securities as a grid of selectable tiles and keeps the card's serialized
 * selection in step with them. On activation, CreateFormBusinessObjects turns each non-group,
 * in-period security into a pooled tile filed by color in _dictStackedTiles.
 * ReorganizeListByNameAndColor then flattens those groups into _listTilesData sorted by symbol,
 * and ReorganizeTiles sizes the form to the card's on-screen rectangle. Tile taps, select all/none
 * and the sector, market-cap and type filters all address tiles by their position in
 * _listTilesData and keep the selected and available counters that onChangeSecuritiesCount
 * reports. UpdateCardData writes tile selections back into the card data, and the transition
 * methods animate tiles out of the shapes or table lines left by the previous form.
 */
using System;
using System.Collections.Generic;
using Beltato.Optimization.Render;
using Beltato.Static;
using UnityEngine;
using UnityEngine.UI;
using Albeza.TweenService;

namespace Beltato
{
    /// <summary>
    /// Form that owns the stacked tiles for one card. Its public filter methods read the current
    /// sector, market-cap and type lists, which callers replace through the UpdateListCurrent*
    /// setters before asking for a refilter.
    /// </summary>
    public class StackedTileForm : Form
    {
        /// <summary>
        /// Raised by HandleOnRestrictionTriggerTap when the restriction image receives a pointer
        /// down. That handler is subscribed only while ActivateRestrictionTrigger is in effect.
        /// </summary>
        public Action onRestrictionTriggerTap;

        [Header("Tiles References")]
        [SerializeField] private RectTransform _stackedTileGroupPanelAnchor;
        /// <summary>
        /// Fades the whole grid. Deactivate tweens its alpha to 0, Activate sets it back to 1, and
        /// the input methods dim it to 0.6 while input is blocked.
        /// </summary>
        [SerializeField] private CanvasGroup _tilesGroup;
        /// <summary>
        /// Its cell width decides in ReorganizeTiles whether the grid is centred or padded from the
        /// left.
        /// </summary>
        [SerializeField] private GridLayoutGroup _tilesGridLayoutGroup;

        [Header("Scroll Rect References")]
        [SerializeField] private ScrollRect _tilesScrollRect;
        /// <summary>
        /// Side scroll views. OnSelectScroller disables the opposite one while one of them is in
        /// use, and OnDeselectScroller re-enables both.
        /// </summary>
        [SerializeField] private ScrollRect _rightScrollRect;
        [SerializeField] private ScrollRect _leftScrollRect;

        [Header("Restriction Trigger")] 
        [SerializeField] private Image _restrictionTrigger;
        [SerializeField] private IPointerEventListener _restrictionTriggerListener;
    
        /// <summary>
        /// Tiles in display order: color groups one after another, each sorted by symbol. A tile's
        /// position in this list is the index written into StackedTileData.index and passed back
        /// through onRequestChangeActiveState.
        /// </summary>
        private List<StackedTileData> _listTilesData = new List<StackedTileData>();
        /// <summary>
        /// RectTransforms parallel to _listTilesData, rebuilt by AssignTileTransforms and used only
        /// to reorder siblings.
        /// </summary>
        private List<RectTransform> _listTilesTransforms = new List<RectTransform>();
        /// <summary>
        /// Tiles grouped by their security color, filled as tiles are created.
        /// ReorganizeListByNameAndColor flattens this dictionary into _listTilesData.
        /// </summary>
        private Dictionary<Color, List<StackedTileData>> _dictStackedTiles = new Dictionary<Color, List<StackedTileData>>();
        /// <summary>
        /// Security tiles in creation order. This is what GetBusinessObjectListByType and
        /// GetStackedTileDataByCusip search.
        /// </summary>
        private List<StackedTileData> _listStackedTiles = new List<StackedTileData>();
        
        /// <summary>
        /// Unique IDs of every business object connected by an activated equity-pair connector.
        /// They are compared against tile cusips to block those tiles, and the set is rebuilt on
        /// each CreateFormBusinessObjects.
        /// </summary>
        private HashSet<string> _hashBOCusipPairActivated;
        /// <summary>
        /// Number of selected tiles as counted by GetSelectSecuritiesCount. After that it is moved
        /// by one only when a tile's activation state actually changes in HandleStackedTileSelect.
        /// </summary>
        private int _securitiesCount;
        /// <summary>
        /// Number of tiles that pass every filter or are selected. It is recomputed after filtering
        /// and also drives the grid alignment in ReorganizeTiles.
        /// </summary>
        private int _availableSecuritiesCount;
        /// <summary>
        /// Default canvas size. RecalculateFormSize replaces the width, while the height stays 1003
        /// and is also used to offset table lines in the table transition.
        /// </summary>
        private float _canvasSizeX = 1330;
        private float _canvasSizeY = 1003;
        /// <summary>
        /// Active filter values. After CreateSectorAndMarketCapForCurrentSecurities these are the
        /// very same list objects as _listMarketCap and _listSectors, until a setter replaces them.
        /// </summary>
        private List<Security.MarketCapType> _listCurrentMarketCaps;
        private List<string> _listCurrentSectors;
        /// <summary>
        /// Master lists of every sector (from equities only) and every market cap present among the
        /// tiles, sorted and rebuilt on each activation.
        /// </summary>
        private List<string> _listSectors;
        private List<Security.MarketCapType> _listMarketCap;
        /// <summary>
        /// Type labels currently allowed by the type filter, in the strings produced by
        /// GetStringFromType.
        /// </summary>
        private List<string> _listCurrentTypes;
        
        private RectTransform _rectTransform;
        private bool _isRestrictionActive;
        /// <summary>
        /// Set on every AddBusinessObject from the whole card. They decide which blocked states new
        /// tiles receive and whether group labels are applied.
        /// </summary>
        private bool _hasGroups;
        private bool _hasPairs;
        
        /// <summary>
        /// Set to FRONT_VIEW on initialize. SANDBOX_VIEW switches new tiles to the LEARN-mode
        /// company name color.
        /// </summary>
        private View.ViewType _currentView;

        /// <summary>
        /// Tween service used only for the fade-out in Deactivate. The transitions use the
        /// inherited _formTransitionTweenService.
        /// </summary>
        private Albeza.TweenService.ITweenService _tweenService;
        
        
        /// <summary>
        /// Exposes the master sector list, so callers see the same object the filters compare
        /// counts against.
        /// </summary>
        public List<string> listSectors => _listSectors;
        
        
        /// <summary>
        /// Reference width pair: a card 13.4 units wide maps to a 1330 wide canvas, and
        /// RecalculateFormSize scales other widths linearly.
        /// </summary>
        private const float _canvasSizeX4by3 = 1330f;
        private const float _cardSizeX4by3  = 13.4f;

        public override event Action<FormType, FormType, float> onTransitionStep;
        /// <summary>
        /// Arguments are (selected count, available count), taken from _securitiesCount and
        /// _availableSecuritiesCount at the moment of the call.
        /// </summary>
        public event Action<int, int> onChangeSecuritiesCount;
        public event Action<bool> onRequestEnableStackedTileInput;
        public event Action<bool> onRequestChangeIsInteractable;
        public event Action<bool> onRequestEnableDropdown;

        /// <summary>
        /// Validate if form exists and set the starting values.
        /// </summary>
        public override void AInitialize()
        {
            // The base call runs first so inherited setup is in place before the form configures
            // its own components.
            base.AInitialize();

            // A fresh tween service is created for this form from the service locator's factory.
            _tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            // Pushes the form one unit toward the camera on z while keeping x and y at the origin.
            GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, 0, -1);

            // Removing before adding keeps this handler from being attached twice.
            // DeactivateRestrictionTrigger below removes it again, so the form starts with no
            // restriction subscription.
            _restrictionTriggerListener.onPointerDown -= HandleOnRestrictionTriggerTap;
            _restrictionTriggerListener.onPointerDown += HandleOnRestrictionTriggerTap;
            
            _rectTransform = GetComponent<RectTransform>();

            // Scroll speed for the tile grid, replacing whatever the inspector held.
            _tilesScrollRect.scrollSensitivity = 40;
            
            DeactivateRestrictionTrigger();

            _currentView = View.ViewType.FRONT_VIEW;
        }


        /// <summary>
        /// Activate the form object with the parameters in the information list.
        /// </summary>
        /// <param name="p_previousFormType">Previous form to this one. if NONE its the first form loaded.</param>
        /// <param name="p_dataArgs">Information from the previous form.</param>
        /// <param name="p_finishTransitionCallback">Called when all initial forms animations ended.</param>
        public override void Activate(ref CardSerializedData p_cardData, FormType p_previousFormType, object[] p_previousFormArgs, Action p_finishTransitionCallback, params object[] p_dataArgs)
        {
            // The object is activated before the base call and before any tiles are spawned under
            // it.
            gameObject.SetActive(true);
            base.Activate(ref p_cardData, p_previousFormType ,p_previousFormArgs, p_finishTransitionCallback, p_dataArgs);
            
            // Undoes the fade to 0 that Deactivate started.
            _tilesGroup.alpha = 1;
            // _cardData must be stored before CreateFormBusinessObjects, because AddBusinessObject
            // and tile creation read it rather than the parameter.
            _cardData = p_cardData;

            // Order matters: tiles must exist before they are sorted into _listTilesData, and that
            // list must be filled before the layout, the filter lists, the type list and the
            // counters are built from it.
            CreateFormBusinessObjects(p_cardData);
            ReorganizeListByNameAndColor();
            ReorganizeTiles();
           
            CreateSectorAndMarketCapForCurrentSecurities();
            _listCurrentTypes = GetListObjectTypes();
            // The first count comes from a full scan, and later selections adjust it
            // incrementally.
            UpdateSecuritiesAndAvailableSecuritiesCount();
            if (onChangeSecuritiesCount != null) onChangeSecuritiesCount.Invoke(_securitiesCount, _availableSecuritiesCount);

            ChangeStackedTileFormIsInteractable(true);
            EnableAllFormInputs();
            
            // NONE means there is no previous form to animate from, so the finish callback runs at
            // once without any transition.
            if (p_previousFormType == FormType.NONE)
            {
                if (p_finishTransitionCallback != null) p_finishTransitionCallback();
                return;
            }
            // Only SIMPLIFIED_VIEW, SIMPLIFIED_VIEW_EN_GARDE and TABLE have a transition. For any
            // other previous form type nothing runs here and the finish callback is not invoked by
            // this path.
            PlayTransitionFromForm(p_previousFormType, p_previousFormArgs, p_finishTransitionCallback);
        }

        /// <summary>
        /// Deactivate and clear all references of the form.
        /// </summary>
        /// <returns>Informations that can be used by the next form.</returns>
        public override object[] Deactivate(FormType p_nextFormType = FormType.NONE)
        {
            // The object is hidden first. The tile selections are then written back while
            // _listTilesData still holds them, and the alpha tween only moves the CanvasGroup
            // value back to 0 for the next activation.
            gameObject.SetActive(false);
            UpdateCardData();
            _tweenService.StartNewTween(1, 0, 0.15f, EaseType.LINEAR, p_alpha =>
            {
                _tilesGroup.alpha = p_alpha;
            });
            // With no next form everything is despawned and nothing is handed on.
            if (p_nextFormType == FormType.NONE)
            {
                ClearFormObjects();
                return null;
            }
            // When another form follows, the tiles are not despawned. Only the grouping structures
            // are emptied, and a copy of the display list is returned as the first element so the
            // next form can reuse the tiles. _listTilesData itself stays filled until the next
            // activation clears it.
            _dictStackedTiles.Clear();
            _listStackedTiles.Clear();
            return new object[]{_listTilesData != null ? new List<StackedTileData>(_listTilesData) : null};
        }
        
        /// <summary>
        /// Returns a object list with specific type and BusinesObject type.
        /// </summary>
        /// <param name="p_businessObjectType">BusinesObject type of the items.</param>
        /// <typeparam name="T">Form item type</typeparam>
        /// <returns>List of items, null if there is no item of that type and BusinesObject type.</returns>
        public override List<T> GetBusinessObjectListByType<T>(BusinessObject.BusinessObjectType p_businessObjectType)
        {
            // Only SECURITY has an answer. Each tile is cast to T through object, so a T that
            // StackedTileData cannot be cast to throws InvalidCastException. Any other type
            // returns null, not an empty list.
            if (p_businessObjectType == BusinessObject.BusinessObjectType.SECURITY) 
            {
                List<T> tempList = new List<T>();
                // Returns a new list built from _listStackedTiles, so callers cannot reorder the
                // form's own list.
                for (int i = 0; i < _listStackedTiles.Count; i++)
                {
                    tempList.Add((T)(object)_listStackedTiles[i]);
                }
                return tempList;
            }
            return null;
        }

        public void UpdateCurrentView(View.ViewType p_view)
        {
            // Only the stored value changes. Existing tiles keep their text color, and the new
            // view affects tiles created afterwards.
            _currentView = p_view;
        }

        /// <summary>
        /// Update the card data in this form.
        /// </summary>
        public override void UpdateCardData()
        {
            base.UpdateCardData();
            // With no card data there is nothing to write back.
            if (_cardData == null) return;
            
            // cleara os dados do cartão relacionados ao número de equities selecionadas
            _cardData.numberOfActiveEquities = 0;

            // numberOfActiveEquities has just been reset and is recounted below. For example,
            // three in-period securities with two matching selected tiles leave it at 2.
            if (_cardData.dictBusinessObjectsData != null)
            {
                foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>> item in _cardData.dictBusinessObjectsData)
                {
                    BusinessObject.BusinessObjectType businessObjectType = item.Key;
                    List<BusinessObjectSerializedData> listBusinessObjects = item.Value;
                    if (businessObjectType == BusinessObject.BusinessObjectType.SECURITY)
                    {
                        for (int i = 0; i < listBusinessObjects.Count; i++)
                        {
                            SecuritySerializedData securityData = (SecuritySerializedData)listBusinessObjects[i];
                            // Same rule as AddBusinessObject: groups and securities outside their
                            // effective period never got a tile, so they are left untouched.
                            if (securityData.securityType != Security.SecurityType.SECURITY_GROUP && securityData.isOnEffectivePeriod)
                            { 
                                PredefinedSecuritySerializedData predefinedSecurityData = (PredefinedSecuritySerializedData)securityData;
                                for (int j = 0; j < _listTilesData.Count; j++)
                                {
                                    // Matching is by symbol against the tile's symbolName. A
                                    // security with no matching tile keeps its previous isSelected
                                    // value.
                                    if (predefinedSecurityData.symbol == _listTilesData[j].symbolName)
                                    {
                                        if (_listTilesData[j].isSelected)
                                        {
                                            predefinedSecurityData.isSelected = true;
                                            _cardData.numberOfActiveEquities += 1;
                                        }
                                        else
                                        {
                                            predefinedSecurityData.isSelected = false;
                                        }
                                    }
                                }

                            }
                        }
                    }
                    else if (businessObjectType == BusinessObject.BusinessObjectType.COMPOSITE_INDEX)
                    {
                        // Composite indexes are matched by code against tile symbols. They update
                        // isSelected but are not counted in numberOfActiveEquities.
                        for (int i = 0; i < listBusinessObjects.Count; i++)
                        {
                            CompositeIndexSerializedData compositeIndexData = (CompositeIndexSerializedData)listBusinessObjects[i];
                            for (int j = 0; j < _listTilesData.Count; j++)
                            {
                                if (compositeIndexData.code == _listTilesData[j].symbolName)
                                {
                                    if (_listTilesData[j].isSelected)
                                    {
                                        compositeIndexData.isSelected = true;
                                    }
                                    else
                                    {
                                        compositeIndexData.isSelected = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear all form references.
        /// </summary>
        public override void ClearFormObjects()
        {
            base.ClearFormObjects();
            // Each tile in the display list is returned to the pool before the lists are emptied.
            // The restriction trigger is switched off and its handler removed as part of the
            // reset.
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                DespawnStackedTile(_listTilesData[i]);
            }
            DeactivateRestrictionTrigger();
            _dictStackedTiles.Clear();
            _listStackedTiles.Clear();
            _listTilesData.Clear();
        }

        /// <summary>
        /// Add all business Objects based on _list.
        /// </summary>
        /// <param name="p_businessObjectData">Business Objects.</param>
        public override BusinessObject AddBusinessObject(BusinessObjectSerializedData p_businessObjectData, params object[] p_dataArg)
        {
            
            // _hasGroups and _hasPairs are derived from the whole card, not from the object being
            // added, so every call recomputes the same flags. Tile creation below depends on them
            // being current.
            List<SecuritySerializedData> securitiesSerializedData =  _cardData.GetListBusinessObjectDataForType<SecuritySerializedData>(BusinessObject.BusinessObjectType.SECURITY);

            _hasGroups = securitiesSerializedData.Find(x => x.securityType == Security.SecurityType.SECURITY_GROUP) != null;
            List<EquityPairConnectorSerializedData> pairSerializedList = _cardData.GetListConnectorDataForType<EquityPairConnectorSerializedData>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);
            _hasPairs = pairSerializedList.Count > 0;
            // Only SECURITY data produces a tile. Composite index data reaches this method from
            // CreateFormBusinessObjects but falls through, and the method always returns null.
            if (p_businessObjectData.businessObjectType == BusinessObject.BusinessObjectType.SECURITY)
            {
                SecuritySerializedData securityData = (SecuritySerializedData)p_businessObjectData;
                // Security groups and securities outside their effective period get no tile.
                if (securityData.securityType != Security.SecurityType.SECURITY_GROUP && securityData.isOnEffectivePeriod)
                {
                    PredefinedSecuritySerializedData predefinedSecurityData = (PredefinedSecuritySerializedData)securityData;
                    CreateNewStackTileObjectFromSecurity(predefinedSecurityData);
                }
            }
            return null;
        }
        
        /// <summary>
        /// Add all form Business Objects based on _cardData. 
        /// </summary>
        /// <param name="p_cardData">card information.</param>
        /// <param name="p_dataArg">misc objects that can be used.</param>
        public override void CreateFormBusinessObjects(CardSerializedData p_cardData, params object[] p_args)
        {
            // Without business object data no tiles are created and the pair set keeps its
            // previous contents.
            if (p_cardData.dictBusinessObjectsData == null) return;

            // The pair set must be filled before any tile is created, because
            // CreateNewStackTileObjectFromSecurity checks each tile's cusip against it.
            _hashBOCusipPairActivated = new HashSet<string>();

            foreach (EquityPairConnectorSerializedData item in p_cardData.GetListConnectorDataForType<EquityPairConnectorSerializedData>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR))
            {
                // Only activated pairs block their members. All connected object IDs are gathered,
                // and the Contains check makes a member shared by several pairs appear once.
                if (item.pairActivated)
                {
                    for (int i = 0; i < item.listConnectedBusinessObjectsInformation.Count; i++)
                    {
                        if (!_hashBOCusipPairActivated.Contains(item.listConnectedBusinessObjectsInformation[i].businessObjectUniqueID))
                        {
                            _hashBOCusipPairActivated.Add(item.listConnectedBusinessObjectsInformation[i].businessObjectUniqueID);
                        }
                    }
                }
            }

            foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>> item in p_cardData.dictBusinessObjectsData)
            {
                // Both securities and composite indexes are handed to AddBusinessObject, which
                // decides what becomes a tile.
                if (item.Key == BusinessObject.BusinessObjectType.SECURITY || item.Key == BusinessObject.BusinessObjectType.COMPOSITE_INDEX) 
                {
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        AddBusinessObject(item.Value[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Create a new tile based on Security data.
        /// </summary>
        /// <param name="p_data"></param>
        private void CreateNewStackTileObjectFromSecurity(PredefinedSecuritySerializedData p_data)
        {
            GameObject stackedTile = null;
            // EQUITY uses the STACKED_TILE pool. ETF, MUTUAL_FUNDS and any other type share the
            // ETF_STACKED_TILE pool.
            switch (p_data.securityType)
            {
                case Security.SecurityType.EQUITY:
                    stackedTile = PoolManager.Instance.Spawn(PoolManager.PoolType.STACKED_TILE, _stackedTileGroupPanelAnchor.transform, false, true);
                    break;
                case Security.SecurityType.ETF:
                case Security.SecurityType.MUTUAL_FUNDS:
                default:
                    stackedTile = PoolManager.Instance.Spawn(PoolManager.PoolType.ETF_STACKED_TILE, _stackedTileGroupPanelAnchor.transform, false, true);
                    break;
            }
          
            StackedTileData stackedTileData = stackedTile.GetComponent<StackedTileData>();
            
            // The type is set before the fields and Initialize so the tile is configured as a
            // security tile.
            stackedTileData.ChangeType(StackedTileData.TileType.SECURITY);
            
            stackedTileData.objectColor = p_data.securityColor;
            
            stackedTileData.serializedData = p_data;
            stackedTileData.symbolName = p_data.symbol;
            stackedTileData.displaySymbolName = p_data.displaySymbol;
            stackedTileData.companyName = p_data.companyName;
            stackedTileData.hasPosition = false;

            stackedTileData.Initialize();
            // The tile raises onRequestChangeActiveState with an index that
            // HandleRequestChangeState uses as a position in _listTilesData. It is valid only
            // after ReorganizeListByNameAndColor has assigned indexes.
            stackedTileData.onRequestChangeActiveState += HandleRequestChangeState;
            
            stackedTileData.cusip = p_data.cusip;
            
            stackedTileData.transform.localScale = Vector3.one;
            
            stackedTileData.serializedData.isSelected = p_data.isSelected;

            // In the sandbox view the text uses the LEARN-mode color. Every other view uses the
            // color for the current mode.
            var color = _currentView == View.ViewType.SANDBOX_VIEW ?
                StackedTileColors.CompanyNameTextModeAdjustedColor.ColorByMode(ModeType.LEARN) :
                StackedTileColors.CompanyNameTextModeAdjustedColor.ColorByMode();

            stackedTileData.companyNameText.color = color;
            stackedTileData.groupText.color = color;

            bool hasDictKey = false;

            // Finds the color group by comparing Color values. A color seen for the first time
            // starts a new group, so creation order decides group order in the dictionary.
            foreach (KeyValuePair<Color, List<StackedTileData>> item in _dictStackedTiles)
            {
                if (item.Key == p_data.securityColor)
                {
                    item.Value.Add(stackedTileData);
                    hasDictKey = true;
                    break;
                }
            }

            if (!hasDictKey)
            {
                List<StackedTileData> dictList = new List<StackedTileData>();
                dictList.Add(stackedTileData);
                _dictStackedTiles.Add(p_data.securityColor, dictList);
            }

            _listStackedTiles.Add(stackedTileData);
            bool hasPosition = false;
            bool isPairActivated = false;
            // Marks the tile as having a position when any POSITION entry carries the same cusip.
            // The scan continues over the rest of that list even after a match.
            if (_cardData.dictBusinessObjectsData != null)
            {
                foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>> item in _cardData.dictBusinessObjectsData)
                {
                    if (item.Key == BusinessObject.BusinessObjectType.POSITION && !hasPosition)
                    {
                        List<BusinessObjectSerializedData> tempPositionList = item.Value;
                        for (int i = 0; i < tempPositionList.Count; i++)
                        {
                            if (((PositionSerializedData) tempPositionList[i]).cusip == p_data.cusip)
                            {
                                stackedTileData.hasPosition = true;
                                hasPosition = true;
                            }
                        }
                    }
                }
            }

            // Compares the tile's cusip with the unique IDs gathered from activated pair
            // connectors.
            isPairActivated = _hashBOCusipPairActivated.Contains(stackedTileData.cusip);
            
            // State precedence is position, then groups on the card, then pairs, then the plain
            // selected flag. For example, on a card with a group, a tile with a position becomes
            // BLOCKED_SELECTED, and an unpositioned selected tile becomes BLOCKED_GROUP_SELECTED.
            if (hasPosition)
            {
                stackedTileData.ChangeTileState(StackedTileData.TileState.BLOCKED_SELECTED);
            }
            else if (_hasGroups)
            {
                if (p_data.isSelected)
                {
                    stackedTileData.ChangeTileState(StackedTileData.TileState.BLOCKED_GROUP_SELECTED); 
                }
                else
                {
                    stackedTileData.ChangeTileState(StackedTileData.TileState.BLOCKED_NOT_SELECTED); 
                }
            }
            else if (_hasPairs)
            {
                // A tile in an activated pair is locked as selected regardless of its saved flag.
                // The method ends here for that tile.
                if (isPairActivated)
                {
                    stackedTileData.ChangeTileState(StackedTileData.TileState.BLOCKED_SELECTED);
                    return;
                }
                
                if (p_data.isSelected)
                {
                    stackedTileData.ChangeTileState(StackedTileData.TileState.SELECTED); 
                }
                else
                {
                    stackedTileData.ChangeTileState(StackedTileData.TileState.NOT_SELECTED); 
                }
            }
            else
            {
                if (p_data.isSelected)
                {
                    stackedTileData.ChangeTileState(StackedTileData.TileState.SELECTED); 
                }
                else
                {
                    stackedTileData.ChangeTileState(StackedTileData.TileState.NOT_SELECTED); 
                }
            }
        }


        /// <summary>
        /// Searches _listStackedTiles, so only security tiles can be found. Returns the first tile
        /// with that cusip, or null when none matches.
        /// </summary>
        public StackedTileData GetStackedTileDataByCusip(string p_cusip)
        {
            if (_listStackedTiles == null) return null;
            return _listStackedTiles.Find(x => x.cusip == p_cusip);
        }
        
        /// <summary>
        /// Builds a composite index tile in the white color group. It is not added to
        /// _listStackedTiles, so the cusip lookup and GetBusinessObjectListByType do not return it.
        /// </summary>
        private void CreateNewStackedTileDataFromCompositeIndex(CompositeIndexSerializedData p_data)
         {
             // Spawned without a parent and then parented to the anchor, unlike security tiles,
             // which are spawned directly under it.
             GameObject stackedTile = PoolManager.Instance.Spawn(PoolManager.PoolType.STACKED_TILE, null, false, true);
             stackedTile.transform.SetParent(_stackedTileGroupPanelAnchor.transform);
             StackedTileData stackedSecurityData = stackedTile.GetComponent<StackedTileData>();
             stackedSecurityData.ChangeType(StackedTileData.TileType.COMPOSITE_INDEX);
             stackedSecurityData.serializedData = p_data;
             stackedSecurityData.objectColor = Color.white;
             stackedSecurityData.symbolName = p_data.code;
             stackedSecurityData.hasPosition = false;
             stackedSecurityData.transform.localScale = Vector3.one;
             stackedSecurityData.onRequestChangeActiveState += HandleRequestChangeState;
             
             // Available indexes show their saved selection, and unavailable ones show UNAVAILABLE
             // whatever their selected flag is.
             if (p_data.isAvailable && p_data.isSelected)
             {
                 stackedSecurityData.ChangeTileState(StackedTileData.TileState.SELECTED);
             }
             else if(p_data.isAvailable && !p_data.isSelected)
             {
                 stackedSecurityData.ChangeTileState(StackedTileData.TileState.NOT_SELECTED);
             } 
             else if (!p_data.isAvailable)
             {
                 stackedSecurityData.ChangeTileState(StackedTileData.TileState.UNAVAILABLE);
             }
             
             bool hasDictKey = false;
             foreach (KeyValuePair<Color, List<StackedTileData>> item in _dictStackedTiles)
             {
                 if (item.Key == Color.white)
                 {
                     item.Value.Add(stackedSecurityData);
                     hasDictKey = true;
                     break;
                 }
             }

             if (!hasDictKey)
             {
                 List<StackedTileData> dictList = new List<StackedTileData>();
                 dictList.Add(stackedSecurityData);
                 _dictStackedTiles.Add(Color.white, dictList);
             }

             bool hasPosition = false;
             // The tile counts as having a position when any constituent cusip of the index
             // matches the cusip of any position on the card.
             List<string> listIndexPositions = p_data.compositeIndexVO.listSecurityCUSIP;
             if (_cardData.dictBusinessObjectsData != null)
             {
                 foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>> item in _cardData.dictBusinessObjectsData)
                 {
                     for (int i = 0; i < listIndexPositions.Count; i++)
                     {
                         if (item.Key == BusinessObject.BusinessObjectType.POSITION && !hasPosition)
                         {
                             List<BusinessObjectSerializedData> tempPositionList = item.Value;
                             for (int j = 0; j < tempPositionList.Count; j++)
                             {
                                 if (((PositionSerializedData) tempPositionList[j]).cusip == listIndexPositions[i])
                                 {
                                     stackedSecurityData.hasPosition = true;
                                     hasPosition = true;
                                 }
                             }
                         }
                     }
                 }
             }

             // A position forces the tile's activation on. Its visual state from above is left as
             // it was.
             if (hasPosition)
             {
                 stackedSecurityData.ChangeIsActivatedState(true);
             }
         }

       /// <summary>
       /// Applies the tile's request and then reports the counters, so a single tap produces one
       /// onChangeSecuritiesCount call.
       /// </summary>
       private void HandleRequestChangeState(int p_index, bool p_state)
        {
            HandleStackedTileSelect(p_index, p_state);
            if(onChangeSecuritiesCount != null)onChangeSecuritiesCount(_securitiesCount, _availableSecuritiesCount);
        }

       /// <summary>
       /// Sets each tile in display order to the state given for its cusip. Cusips missing from the
       /// dictionary are treated as false, and each tile produces its own onChangeSecuritiesCount
       /// call.
       /// </summary>
       public void SetActiveTiles(Dictionary<string, bool> p_dictActiveCusips)
       {
           bool result = false;
           for (int i = 0; i < _listTilesData.Count; i++)
           {
               result = p_dictActiveCusips.TryGetValue(_listTilesData[i].cusip, out result) ? p_dictActiveCusips[_listTilesData[i].cusip] : false;
               HandleRequestChangeState(i, result);
           }
       }
       
        public void RecalculateFormSize(Vector2 p_cardSize)
        {
            // Scales the reference width by the card width. For example, a card 6.7 wide gives 6.7
            // × 1330 / 13.4 = 665, and the height stays at _canvasSizeY.
            _canvasSizeX = p_cardSize.x * _canvasSizeX4by3 / _cardSizeX4by3;
            _rectTransform.sizeDelta = new Vector2(_canvasSizeX, _canvasSizeY);
        }

       /// <summary>
       /// Rebuilds the master filter lists from the tiles. Sectors are taken only from equities,
       /// market caps from every tile, and both are de-duplicated.
       /// </summary>
       private void CreateSectorAndMarketCapForCurrentSecurities()
       {
            _listSectors = new List<string>();
            _listMarketCap = new List<Security.MarketCapType>();
            
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                SecuritySerializedData provisionalSecurity = (SecuritySerializedData)_listTilesData[i].serializedData;
                if (CanCreateDropdowns(provisionalSecurity.securityType))
                {
                    if (!_listSectors.Contains(provisionalSecurity.sector))_listSectors.Add(provisionalSecurity.sector);    
                }
                
                // Every tile's data is cast to PredefinedSecuritySerializedData here, so the
                // market cap is read from all tile types.
                PredefinedSecuritySerializedData security = (PredefinedSecuritySerializedData) provisionalSecurity;
                var tempMarket = security.marketCapType;
                if (!_listMarketCap.Contains(tempMarket))_listMarketCap.Add(tempMarket);
            }
            _listSectors.Sort();
            // MarketCapType is an enum, so sorting orders the values by their numeric value.
            _listMarketCap.Sort();
            // The current filters become the same objects as the master lists, so every sector and
            // market cap starts allowed. SecurityMatchWithSelectedSectors treats equal counts as
            // "all".
            _listCurrentSectors = _listSectors;
            _listCurrentMarketCaps = _listMarketCap;
       }

       /// <summary>
       /// Only equities contribute sectors to the sector dropdown.
       /// </summary>
       private bool CanCreateDropdowns(Security.SecurityType p_securityType)
       {
            if (p_securityType == Security.SecurityType.EQUITY)
            {
                return true;
            }
            else
            {
                return false;
            }
       }
       
        private void AssignTileTransforms()
        {
            // Rebuilt from scratch so the transforms stay parallel to _listTilesData.
            _listTilesTransforms = new List<RectTransform>(_listTilesData.Count);
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                _listTilesTransforms.Add(_listTilesData[i].GetComponent<RectTransform>());
            }
        }

        /// <summary>
        /// Flattens _dictStackedTiles into _listTilesData, grouped by color in dictionary
        /// enumeration order and sorted by symbol within each group. It also assigns indexes,
        /// applies group labels and reorders siblings so the grid follows the same order.
        /// </summary>
        private void ReorganizeListByNameAndColor()
        {
            _listTilesData.Clear();
            // Maps each cusip listed in a security group to that group's label. A cusip listed in
            // several groups keeps the first label found.
            Dictionary<string, string> dictBlockedCUSIPToLabel = new Dictionary<string, string>();
            if (_hasGroups)
            {
                List<SecuritySerializedData> securitiesSerializedData =  _cardData.GetListBusinessObjectDataForType<SecuritySerializedData>(BusinessObject.BusinessObjectType.SECURITY);
                if (securitiesSerializedData.Count > 0)
                {
                    for (int i = 0; i < securitiesSerializedData.Count; i++)
                    {
                        if (securitiesSerializedData[i].securityType == Security.SecurityType.SECURITY_GROUP)
                        {
                            SecurityGroupSerializedData tempSecurityGroup = (SecurityGroupSerializedData)securitiesSerializedData[i];
                            for (int j = 0; j < tempSecurityGroup.listSecurityIDs.Count; j++)
                            {
                                string groupName;
                                // A non-empty override name wins over the group number. For
                                // example, group number 3 with no override gives "GROUP 3" on its
                                // tiles.
                                if (tempSecurityGroup.groupNumberNameOverride != null && tempSecurityGroup.groupNumberNameOverride != string.Empty)
                                {
                                    groupName = tempSecurityGroup.groupNumberNameOverride;
                                }
                                else
                                {
                                    groupName = tempSecurityGroup.groupNumber.ToString();
                                }
                                if (!dictBlockedCUSIPToLabel.ContainsKey(tempSecurityGroup.listSecurityIDs[j]))
                                {
                                    dictBlockedCUSIPToLabel.Add(tempSecurityGroup.listSecurityIDs[j], groupName);
                                }
                            }
                        }
                    }
                }
            }

            foreach (KeyValuePair<Color, List<StackedTileData>> item in _dictStackedTiles)
            {
                // Symbols are sorted as strings, and each sorted name is then matched back to the
                // first tile in the group with that symbol.
                List<string> tempNames = new List<string>();
                List<StackedTileData> tempList = new List<StackedTileData>();
                for (int i = 0; i < item.Value.Count; i++)
                {
                    tempNames.Add(item.Value[i].symbolName);
                }
                tempNames.Sort();
                for (int i = 0; i < tempNames.Count; i++)
                {
                    for (int j = 0; j < tempNames.Count; j++)
                    {
                        if (tempNames[i] == item.Value[j].symbolName)
                        {
                            tempList.Add(item.Value[j]);
                            break;
                        }
                    }
                }


                // The group's list is replaced in place with the sorted order, so the dictionary
                // also holds sorted groups afterwards.
                item.Value.Clear();
                item.Value.AddRange(tempList);
                
                
                _listTilesData.AddRange(item.Value);

                
                // The steps below run once per color group over everything added so far. The pass
                // after the last group covers every tile with its final index.
                AssignTileTransforms();

                for (int i = 0; i < _listTilesData.Count; i++)
                {
                    // The index must equal the tile's position here, because
                    // HandleRequestChangeState and HandleStackedTileSelect use it to address
                    // _listTilesData.
                    _listTilesData[i].index = i;
                    if (_hasGroups)
                    {
                        string cusip =  ((SecuritySerializedData) _listTilesData[i].serializedData).cusip;
                        // Group members get a group state and label that replace the state chosen
                        // at creation, including a BLOCKED_SELECTED state set for a position.
                        if (dictBlockedCUSIPToLabel.ContainsKey(cusip))
                        {
                            if (_listTilesData[i].isSelected)
                            {
                                _listTilesData[i].ChangeTileState(StackedTileData.TileState.BLOCKED_GROUP_SELECTED); 
                                _listTilesData[i].groupTextString = "GROUP " + dictBlockedCUSIPToLabel[cusip];   
                            }
                            else
                            {
                                _listTilesData[i].ChangeTileState(StackedTileData.TileState.BLOCKED_GROUP_NOT_SELECTED); 
                                _listTilesData[i].groupTextString = "GROUP " + dictBlockedCUSIPToLabel[cusip];   
                            }
                        }
                    }
                }
                
                // Moving each transform to the end in list order makes the sibling order, and so
                // the grid layout, match _listTilesData.
                for (int i = 0; i < _listTilesTransforms.Count; i++)
                {
                    _listTilesTransforms[i].SetAsLastSibling();
                }
            }
        }

        private void ReorganizeTiles(bool p_animated = false)
        {
            // The anchor is first stretched to fill its parent's anchors before it is measured.
            ResizeViewCanvas(0);

            // Takes the card's world rectangle from its center and size, projects both corners to
            // the screen and then into the anchor's local space. The difference between the
            // corners becomes the form size.
            float minimumX = _cardData.cardPosition.x - _cardData.cardSize.x / 2;
            float maximumX = _cardData.cardPosition.x + _cardData.cardSize.x / 2;
            float minimumY = _cardData.cardPosition.y - _cardData.cardSize.y / 2;
            float maximumY = _cardData.cardPosition.y + _cardData.cardSize.y / 2;
            Vector3 minimumVector = new Vector3(minimumX, minimumY, _cardData.cardPosition.z);
            Vector3 maximumVector = new Vector3(maximumX, maximumY, _cardData.cardPosition.z);
            Vector2 minimumScreenVector = Camera.main.WorldToScreenPoint(minimumVector);
            Vector2 maximumScreenVector = Camera.main.WorldToScreenPoint(maximumVector);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_stackedTileGroupPanelAnchor, minimumScreenVector, Camera.main, out minimumScreenVector);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_stackedTileGroupPanelAnchor, maximumScreenVector, Camera.main, out maximumScreenVector);

            float sizeDeltaX = maximumScreenVector.x - minimumScreenVector.x;
            float sizeDeltaY = maximumScreenVector.y - minimumScreenVector.y;
            
            _rectTransform.sizeDelta = new Vector2(sizeDeltaX, sizeDeltaY);
            
            // The content is reset to its origin and scrolled to the top.
            _stackedTileGroupPanelAnchor.anchoredPosition = Vector2.zero;
            _tilesScrollRect.verticalNormalizedPosition = 1;
            
            
            // When the visible tiles cannot fit on one row, the grid is centred with no left
            // padding. Otherwise the space left after whole cells is split. For example, width
            // 1000 and cells 120 wide give floor(1000/120) = 8 cells = 960, so the left padding is
            // (1000 − 960) / 2 = 20.
            if (_tilesGridLayoutGroup.cellSize.x * _availableSecuritiesCount > sizeDeltaX)
            {
                _tilesGridLayoutGroup.padding.left = 0;
                _tilesGridLayoutGroup.childAlignment = TextAnchor.UpperCenter;
            }
            else
            {
                _tilesGridLayoutGroup.padding.left = (int)((sizeDeltaX - Mathf.FloorToInt(sizeDeltaX / _tilesGridLayoutGroup.cellSize.x) * _tilesGridLayoutGroup.cellSize.x) / 2);
                _tilesGridLayoutGroup.childAlignment = TextAnchor.UpperLeft;
            }
        }

        private void ResizeViewCanvas(float p_pos)
        {
            // Zero offsets make the anchor fill exactly the area defined by its anchors.
            _stackedTileGroupPanelAnchor.GetComponent<RectTransform>().offsetMax = new Vector2(0, 0);
            _stackedTileGroupPanelAnchor.GetComponent<RectTransform>().offsetMin = new Vector2(0, 0);
        }
        
        /// <summary>
        /// Both counters come from a full scan of _listTilesData.
        /// </summary>
        private void UpdateSecuritiesAndAvailableSecuritiesCount()
        {
            _securitiesCount = GetSelectSecuritiesCount();
            _availableSecuritiesCount = GetAvailableSecurityCount();
        }

        private int GetAvailableSecurityCount()
        {
            int count = 0;
            foreach (StackedTileData secData in _listTilesData)
            {
                // A tile is counted when it is selected or passes all three filters.
                if (InAllFilters(secData))
                {
                    count += 1;
                }
            }
            return count;
        }

        private int GetSelectSecuritiesCount()
        {
            int count = 0;
            foreach (StackedTileData secData in _listTilesData)
            {
                // Selected tiles always pass InAllFilters, so this counts every selected tile.
                if (InAllFilters(secData) && secData.isSelected)
                {
                    count += 1;
                }
            }
            return count;
        }

        private void HandleStackedTileSelect(int p_index, bool p_isActive)
        {
            // The cast runs before the state check, so the tile's data must be predefined security
            // data even when the tile is blocked.
            PredefinedSecuritySerializedData securityData = (PredefinedSecuritySerializedData)_listTilesData[p_index].serializedData;
            
            // Blocked, unavailable and group states are left alone. Only plain SELECTED and
            // NOT_SELECTED tiles can be switched.
            if (_listTilesData[p_index].currentState != StackedTileData.TileState.SELECTED && _listTilesData[p_index].currentState != StackedTileData.TileState.NOT_SELECTED)
            {
                return;
            }

            if (!p_isActive)
            {
                // The counter moves only when ChangeIsActivatedState returns true, so repeating a
                // request does not count twice.
                if (_listTilesData[p_index].ChangeIsActivatedState(false))
                {
                    _securitiesCount -= 1;
                }
                // With p_isActive false the filters are applied for real. A tile that fails any of
                // them is hidden once it is deselected.
                if (!SecurityMatchWithSelectedSectors(securityData.sector, p_isActive)
                || !SecurityMatchWithMarketCap(securityData.marketCapType, p_isActive)
                || !IsTypeInFilter(GetStringFromType(securityData.securityType), p_isActive))
                {
                    _listTilesData[p_index].gameObject.SetActive(false);
                }
            }
            else
            {
                if (_listTilesData[p_index].ChangeIsActivatedState(true))
                {
                    _securitiesCount += 1;
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the result is true when the tile is selected or
        /// when it passes the sector, market-cap and type filters together.
        /// </summary>
        private bool InAllFilters(StackedTileData p_data)
        {
            PredefinedSecuritySerializedData securityData = (PredefinedSecuritySerializedData)p_data.serializedData;
            return SecurityMatchWithSelectedSectors(securityData.sector, p_data.isSelected)
                   && SecurityMatchWithMarketCap(securityData.marketCapType, p_data.isSelected)
                   && IsTypeInFilter(GetStringFromType(securityData.securityType), p_data.isSelected)
                   || p_data.isSelected;
        }

        /// <summary>
        /// Deselects every switchable tile, recounts the available tiles, relayouts and reports.
        /// </summary>
        public void HandleSelectNoneClick()
        {
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                HandleStackedTileSelect(i,false);
            }

            _availableSecuritiesCount = GetAvailableSecurityCount();
            ReorganizeTiles(true);
            if (onChangeSecuritiesCount != null) onChangeSecuritiesCount(_securitiesCount, _availableSecuritiesCount);
        }

        public void HandleSelectAllClick()
        {
            // Only tiles that pass the current filters are selected. Hidden tiles stay as they
            // are.
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                if (InAllFilters(_listTilesData[i])) 
                {
                    HandleStackedTileSelect(i, true);
                }
            }

            _availableSecuritiesCount = GetAvailableSecurityCount();
            ReorganizeTiles(true);
            if (onChangeSecuritiesCount != null) onChangeSecuritiesCount(_securitiesCount, _availableSecuritiesCount);
        }

        /// <summary>
        /// While a restriction is active, a true value hides the restriction image and a false
        /// value shows it again. Without an active restriction the call does nothing.
        /// </summary>
        public void HadleSelectDropdown(bool p_value)
        {
            if (_isRestrictionActive)
            {
                if (p_value)
                {
                    _restrictionTrigger.enabled = false;
                }
                else
                {
                    _restrictionTrigger.enabled = true;
                }
            }
        }

        /// <summary>
        /// Recomputes visibility and the available count from scratch. Selected tiles are always
        /// shown. _securitiesCount is not changed here.
        /// </summary>
        public void FilterBySectorAndMarketCap()
        {
            _availableSecuritiesCount = 0;
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                StackedTileData securityData = _listTilesData[i];
                PredefinedSecuritySerializedData securitySerializedData = (PredefinedSecuritySerializedData)securityData.serializedData;
                bool isSelected = false;
                if (_listTilesData[i].isSelected)
                {
                    isSelected = true;
                }
                // Passing isSelected makes each check return true for selected tiles, so only
                // unselected tiles can be hidden.
                if (SecurityMatchWithSelectedSectors(securitySerializedData.sector, isSelected)
                    && SecurityMatchWithMarketCap(securitySerializedData.marketCapType, isSelected)
                    && IsTypeInFilter(GetStringFromType(securitySerializedData.securityType), isSelected))
                {
                    _availableSecuritiesCount += 1;
                    securityData.gameObject.SetActive(true);
                }
                else
                {
                    securityData.gameObject.SetActive(false);
                }
            }
            ReorganizeTiles(true);
            if (onChangeSecuritiesCount != null) onChangeSecuritiesCount(_securitiesCount, _availableSecuritiesCount);
        }

        /// <summary>
        /// A selected tile passes regardless of its type.
        /// </summary>
        private bool IsTypeInFilter(string p_type, bool p_isSelected)
        {
            return _listCurrentTypes.Contains(p_type) || p_isSelected;
        }

        public void FilterByType()
        {
            // && binds tighter than ||, so "ETF" alone takes this branch, while "Mutual Funds"
            // takes it only on a free-form card. The branch resets sectors and market caps to
            // copies of the master lists, so later edits to the current lists leave the masters
            // intact, and disables the dropdown.
            if (_listCurrentTypes.Contains("ETF") || _listCurrentTypes.Contains("Mutual Funds") && IsInFreeform())
            {
                UpdateListCurrentSectors(new List<string>(_listSectors));
                UpdateListCurrentMarketCaps(new List<Security.MarketCapType>(_listMarketCap));
                FilterBySectorAndMarketCap();
                if (onRequestEnableDropdown != null) onRequestEnableDropdown(false);
            }
            else
            {
                // Otherwise the dropdown is enabled and the normal filter pass is run.
                // FilterBySectorAndMarketCap has already relayouted and reported by the time the
                // count is recomputed here.
                if(onRequestEnableDropdown != null)onRequestEnableDropdown(true);
                FilterBySectorAndMarketCap();
                _availableSecuritiesCount = GetAvailableSecurityCount();
                return;
            }
            // With every sector and market cap allowed, only the type check decides which tiles
            // are shown.
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                StackedTileData securityData = _listTilesData[i];
                PredefinedSecuritySerializedData securitySerializedData = (PredefinedSecuritySerializedData)securityData.serializedData;
                string typeString = GetStringFromType(securitySerializedData.securityType);
                bool isSelected = false;
                if (_listTilesData[i].isSelected)
                {
                    isSelected = true;
                }
                if (IsTypeInFilter(typeString, isSelected))
                { 
                    securityData.gameObject.SetActive(true);    
                }
                else
                {
                    securityData.gameObject.SetActive(false);
                }
            }
            _availableSecuritiesCount = GetAvailableSecurityCount();
            ReorganizeTiles(true);
            if (onChangeSecuritiesCount != null) onChangeSecuritiesCount(_securitiesCount, _availableSecuritiesCount);
        }
        
        /// <summary>
        /// Counts every tile whose sector equals p_sector exactly, regardless of selection, filters
        /// or visibility.
        /// </summary>
        public int GetTilesBySector(string p_sector)
        {
            int temp = 0;
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                PredefinedSecuritySerializedData securitySerializedData = (PredefinedSecuritySerializedData)_listTilesData[i].serializedData;
                if (SecurityMatchWithSector(securitySerializedData.sector, p_sector))
                {
                    temp++;
                }
            }
            return temp;
        }

        /// <summary>
        /// True only when every tile is plain SELECTED, so any blocked or unavailable tile gives
        /// false. An empty list gives true.
        /// </summary>
        public bool IsAllTilesActive()
        {
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                if (_listTilesData[i].currentState != StackedTileData.TileState.SELECTED)
                {
                    return false;
                }
            }

            return true;
        }
        
        private bool SecurityMatchWithSector(string p_sectorTile, string p_sector)
        {
            if(p_sectorTile == p_sector)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Selected tiles always match. A current list with as many entries as the master list
        /// counts as "all sectors", even for sectors outside it, such as those of non-equities.
        /// Otherwise the sector must be in the current list, so an empty current list hides every
        /// unselected tile unless the master list is also empty.
        /// </summary>
        private bool SecurityMatchWithSelectedSectors(string p_sector, bool p_isActivated)
        {
            if (p_isActivated)
            {
                return true;    
            }
            
            if (_listCurrentSectors.Count == _listSectors.Count)
            {
                return true;
            }
            if(_listCurrentSectors.Contains(p_sector))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike sectors, an empty market-cap selection means no restriction, and a non-empty one
        /// requires membership.
        /// </summary>
        private bool SecurityMatchWithMarketCap(Security.MarketCapType p_marketCap, bool p_isActivated)
        {
            if (p_isActivated)
            {
                return true;    
            }

            if (_listCurrentMarketCaps.Count < 1)
            {
                return true;
            }
            if (_listCurrentMarketCaps.Contains(p_marketCap))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enables or disables interaction on all Tiles.
        /// </summary>
        /// <param name="p_isInteractable">True to allow interaction. False to block.</param>
        public void ChangeStackedTileFormIsInteractable(bool p_isInteractable)
        {
            // A non-interactable grid is dimmed to 0.6 alpha. Listeners are told the new value
            // either way.
            if (p_isInteractable)
            {
                _tilesGroup.alpha = 1;
                _tilesGroup.interactable = true;
            }
            else
            {
                _tilesGroup.alpha = 0.6f;
                _tilesGroup.interactable = false;
            }

            if(onRequestChangeIsInteractable != null) onRequestChangeIsInteractable(p_isInteractable);
        }

        public override int GetNumberOfActivatedTiles()
        {
            // Reports the incrementally kept selected counter rather than rescanning the tiles.
            return _securitiesCount;
        }

        /// <summary>
        /// Deactivate all selected tiles.
        /// </summary>
        public override void DeactivateAllActiveTiles()
        {
            // The available count is taken before deselection here, which is the reverse of the
            // order used in HandleSelectNoneClick.
            _availableSecuritiesCount = GetAvailableSecurityCount();
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                HandleStackedTileSelect(i,false);
            }
            ReorganizeTiles(true);
            if (onChangeSecuritiesCount != null) onChangeSecuritiesCount(_securitiesCount, _availableSecuritiesCount);
        }

        /// <summary>
        /// These setters store the caller's list object itself. The filter methods read them on
        /// their next call, and nothing is refiltered here.
        /// </summary>
        public void UpdateListCurrentMarketCaps(List<Security.MarketCapType> p_listCurrentMarketCaps)
        {
            _listCurrentMarketCaps = p_listCurrentMarketCaps;
        }

        public void UpdateListCurrentSectors(List<string> p_listCurrentSectors)
        {
            _listCurrentSectors = p_listCurrentSectors;
        }

        public void UpdateListCurrentTypes(List<string> p_listCurrentTypes)
        {
            _listCurrentTypes = p_listCurrentTypes;
        }
        
        /// <summary>
        /// Block player input on tiles.
        /// </summary>
        public override void DisableFormAllInputs()
        {
            // Same dimming as ChangeStackedTileFormIsInteractable(false), but listeners are
            // notified through onRequestEnableStackedTileInput instead.
            _tilesGroup.alpha = 0.6f;
            _tilesGroup.interactable = false;
            if(onRequestEnableStackedTileInput != null) onRequestEnableStackedTileInput(false);
        }

        /// <summary>
        /// Enable player input on tiles.
        /// </summary>
        public override void EnableAllFormInputs()
        {
            _tilesGroup.alpha = 1;
            _tilesGroup.interactable = true;
            if(onRequestEnableStackedTileInput != null) onRequestEnableStackedTileInput(true);
        }

        /// <summary>
        /// Produces the labels the type filter works with: "Stocks" and "Mutual Funds" for those
        /// types, and the enum name for the rest, so ETF gives "ETF".
        /// </summary>
        private string GetStringFromType(Security.SecurityType p_type)
        {
            switch (p_type)
            {
                case Security.SecurityType.EQUITY:
                    return "Stocks";
                case Security.SecurityType.MUTUAL_FUNDS:
                    return "Mutual Funds";
                default:
                    return p_type.ToString();
            }
        }
        
        /// <summary>
        /// Collects the distinct type labels of security tiles. ETF and Mutual Funds are dropped
        /// unless the card is free-form.
        /// </summary>
        public List<string> GetListObjectTypes()
        {
            List<string> typesList = new List<string>();

            foreach (StackedTileData item in _listTilesData)
            {
                if (item.currentType == StackedTileData.TileType.SECURITY)
                {
                    string type = GetStringFromType(((SecuritySerializedData)item.serializedData).securityType);
                    if (!typesList.Contains(type))
                    {
                        typesList.Add(type);
                    }
                }
            }

            TryRemoveInvalidType(typesList, "ETF");
            TryRemoveInvalidType(typesList, "Mutual Funds");

            return typesList;
        }

        /// <summary>
        /// Removes the label only when it is present and the card is not free-form.
        /// </summary>
        private void TryRemoveInvalidType(List<string> p_listTypes, string p_typeToCheck)
        {
            string type = p_listTypes.Find(x => x == p_typeToCheck);
            
            if (!IsInFreeform() && !String.IsNullOrEmpty(type))
            {
                p_listTypes.Remove(type);
            }
        }

        private bool IsInFreeform()
        {
            // A card counts as free-form when its active portfolio uses the AD_HOC investment
            // strategy.
            return _cardData.GetActivePortfolioData().investmentStrategy == StrategyType.AD_HOC ?
                true:
                false;
        }
        
        #region STACKED_TILE_TRANSITIONS
        

        private void PlayTransitionFromForm(FormType p_previousFormType, object[] p_previousFormArgs, Action p_finishTransitionCallback)
        {
            // Only simplified axis views and the table have a transition.
            // PlayTransitionFromAxisForm is not reached from this switch.
            switch (p_previousFormType)
            {
                case FormType.SIMPLIFIED_VIEW:
                case FormType.SIMPLIFIED_VIEW_EN_GARDE:
                    PlayTransitionFromAxisFormSimplified(p_previousFormType, p_previousFormArgs, p_finishTransitionCallback);
                    break;
                case FormType.TABLE:
                    PlayTransitionFromTableForm(p_previousFormArgs, p_finishTransitionCallback);
                    break;
            }
        }

        private void PlayTransitionFromAxisFormSimplified(FormType p_fromForm, object[] p_previousFormArgs, Action p_finishTransitionCallback)
        {
            // Expects the previous form's business objects in slot 0 and its connectors in slot 1.
            // The object dictionary must be non-null, while the connector dictionary may be null.
            Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __dictBusinessObjectInstances = (Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>>)p_previousFormArgs[0];
            Dictionary<Connector.ConnectorType, Dictionary<string, Connector>> __dictConnectorInstances = (Dictionary<Connector.ConnectorType, Dictionary<string, Connector>>)p_previousFormArgs[1];
            
           
            // Stops any running form transition, despawns every shape and connector at once and
            // finishes immediately, without animating.
            _formTransitionTweenService.CancelTween();
            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> item in __dictBusinessObjectInstances)
            {
                foreach (BusinessObject businessObjects in item.Value.Values)
                {
                    DespawnBusinessObjectInstance(businessObjects);
                }
            }
            if (__dictConnectorInstances != null)
            {
                foreach (KeyValuePair<Connector.ConnectorType, Dictionary<string, Connector>> item in __dictConnectorInstances)
                {
                    foreach (Connector connectors in item.Value.Values)
                    {
                        DespawnConnector(connectors);
                    }
                }
                __dictConnectorInstances = null;
            }

            if (p_finishTransitionCallback != null) p_finishTransitionCallback();
            return;
        }

        private void PlayTransitionFromAxisForm(FormType p_fromForm, object[] p_previousFormArgs, Action p_finishTransitionCallback)
        {
            // Uses the same slot layout as the simplified transition: business objects in slot 0
            // and connectors in slot 1.
            Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __dictBusinessObjectInstances = (Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>>)p_previousFormArgs[0];
            Dictionary<Connector.ConnectorType, Dictionary<string, Connector>> __dictConnectorInstances = (Dictionary<Connector.ConnectorType, Dictionary<string, Connector>>)p_previousFormArgs[1];

            Dictionary<string, BusinessObject> __dictUsedBusinessObjects = new Dictionary<string, BusinessObject>();
            List<BusinessObject> __listUnusedBusinessObject = new List<BusinessObject>();
            
            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> item in __dictBusinessObjectInstances)
            {
                BusinessObject.BusinessObjectType key = item.Key;
                foreach (BusinessObject businessObjects in item.Value.Values)
                {
                    // Objects that got a tile (non-group, in effective period) are kept by unique
                    // ID to animate into their tiles. All other objects are only faded out.
                    if (key == BusinessObject.BusinessObjectType.SECURITY)
                    {
                        if (((Security)businessObjects).GetSecurityType() != Security.SecurityType.SECURITY_GROUP && ((Security)businessObjects).GetSecurityData().isOnEffectivePeriod)
                        {
                            __dictUsedBusinessObjects.Add(businessObjects.GetUniqueID(), businessObjects);
                        }
                        else
                        {
                            __listUnusedBusinessObject.Add(businessObjects);
                        }
                    }
                    else
                    {
                        __listUnusedBusinessObject.Add(businessObjects);
                    }   
                }
            }

            // Each tile's start value and its distance to the target are stored, so each tween
            // step computes start + distance × t. For example, alpha 0.5 going to 1 gives 0.75 at
            // t = 0.5.
            List<Vector3> __listStackedTileInitialSize = new List<Vector3>(); 
            List<Vector3> __listStackedTileDifferenceToFinalSize = new List<Vector3>(); 
            List<Vector3> __listStackedTileInitialPosition = new List<Vector3>(); 
            List<Vector3> __listStackedTileDistanceToFinalPosition = new List<Vector3>(); 
            List<float> __listStackedTileInitialAlpha = new List<float>(); 
            List<float> __listStackedTileDistanceToFinalAlpha = new List<float>();
            
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                Vector2 initialSize = Vector2.zero;
                Vector2 finalSize = Vector2.zero;
                Vector2 initialPosition = Vector2.zero;
                Vector2 finalPosition = Vector2.zero;
                float initialAlpha = 0;
                float finalAlpha = 0;
                // Looks the shape up by the tile's cusip, so every tile needs a used object whose
                // unique ID equals its cusip, or the lookup throws KeyNotFoundException.
                BusinessObject businessObject = __dictUsedBusinessObjects[((PredefinedSecuritySerializedData) _listTilesData[i].serializedData).cusip];
                RectTransform stackedTileTransform = _listTilesData[i].GetComponent<RectTransform>();

                // The shape's scale point is taken relative to the screen center and re-based on
                // the form's own screen position, then converted into the anchor parent's space to
                // give the start size.
                Vector2 worldBusinessObjectShapeScalePoint = Camera.main.WorldToScreenPoint(businessObject.GetShapeScale()) - new Vector3(Screen.width / 2f, Screen.height / 2f);
                Vector2 worldBusinessObjectPivotPoint = Camera.main.WorldToScreenPoint(transform.position);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_stackedTileGroupPanelAnchor.parent.GetComponent<RectTransform>(), worldBusinessObjectShapeScalePoint + worldBusinessObjectPivotPoint, Camera.main, out initialSize);
                finalSize = stackedTileTransform.sizeDelta;
                Vector2 worldBusinessObjectPosition = Camera.main.WorldToScreenPoint(businessObject.transform.position);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(_stackedTileGroupPanelAnchor, worldBusinessObjectPosition, Camera.main, out initialPosition);
                // The start position is moved down by half the anchor height.
                initialPosition = new Vector2(initialPosition.x, initialPosition.y - _stackedTileGroupPanelAnchor.rect.height / 2f);
                finalPosition = stackedTileTransform.anchoredPosition3D;
                // A shape that is not activated starts the tile fully transparent.
                initialAlpha = businessObject.IsActivated() ? businessObject.GetShapeRendererAlpha() : 0f;
                finalAlpha = _listTilesData[i].GetAlpha();
                
                __listStackedTileInitialSize.Add(initialSize);
                __listStackedTileDifferenceToFinalSize.Add(finalSize - initialSize);
                __listStackedTileInitialPosition.Add(initialPosition);
                __listStackedTileDistanceToFinalPosition.Add(finalPosition - initialPosition);
                __listStackedTileInitialAlpha.Add(initialAlpha);
                __listStackedTileDistanceToFinalAlpha.Add(finalAlpha - initialAlpha);
            }

            // Shapes that map to tiles are made invisible, so only the tiles are seen while they
            // move.
            foreach (KeyValuePair<string, BusinessObject> item in __dictUsedBusinessObjects)
            {
                item.Value.SetShapeRendererAlpha(0);
            }
            
            // Each connector's starting alpha is captured by type and key, so the tween can scale
            // it down to 0.
            Dictionary<Connector.ConnectorType, Dictionary<string, float>> __dictStartAlphaForConnectorByType = new Dictionary<Connector.ConnectorType, Dictionary<string, float>>();
            

            if (__dictBusinessObjectInstances != null)
            {
                if (__dictConnectorInstances != null)
                {
                    foreach (Connector.ConnectorType ct in __dictConnectorInstances.Keys)
                    {
                        Dictionary<string, float> auxDict = new Dictionary<string, float>();
                        foreach (KeyValuePair<string, Connector> item in __dictConnectorInstances[ct])
                        {
                            auxDict.Add(item.Key, item.Value.GetConnectorColor().a);
                        }
                        __dictStartAlphaForConnectorByType.Add(ct, auxDict);
                    }
                }
                
            }

            // Runs once per tween step with t from 0 to 1. Selected tiles move and resize from the
            // shape toward their grid cell, drag their shape along to their center and fade its
            // texts. Every tile blends its alpha, unused objects and connectors fade out, and
            // onTransitionStep reports t.
            Action<float> __action = p_value =>
            {
                for (int i = 0; i < _listTilesData.Count; i++)
                {
                    if (_listTilesData[i].serializedData.isSelected)
                    {
                        RectTransform stackedTileTransform = _listTilesData[i].GetComponent<RectTransform>();
                        stackedTileTransform.sizeDelta = __listStackedTileInitialSize[i] + __listStackedTileDifferenceToFinalSize[i] * p_value;
                        stackedTileTransform.anchoredPosition3D = __listStackedTileInitialPosition[i] + __listStackedTileDistanceToFinalPosition[i] * p_value;
                        BusinessObject businessObject = __dictUsedBusinessObjects[((PredefinedSecuritySerializedData) _listTilesData[i].serializedData).cusip];
                        Vector3 pivotPosition = stackedTileTransform.TransformPoint(stackedTileTransform.rect.center.x, stackedTileTransform.rect.center.y, 0f);
                        businessObject.transform.position = new Vector3(pivotPosition.x, pivotPosition.y, businessObject.transform.position.z);
                        businessObject.SetTickerTextAlpha(1 - p_value);
                        businessObject.SetPercentageTextAlpha(1 - p_value);
                    }
                    _listTilesData[i].SetAlpha(__listStackedTileInitialAlpha[i] + __listStackedTileDistanceToFinalAlpha[i] * p_value);
                }

                for (int i = 0; i < __listUnusedBusinessObject.Count; i++)
                {
                    __listUnusedBusinessObject[i].SetAlpha(1-p_value);
                }

                if (__dictConnectorInstances != null)
                {
                    foreach (KeyValuePair<Connector.ConnectorType, Dictionary<string, Connector>> item in __dictConnectorInstances)
                    {
                        Connector.ConnectorType ct = item.Key;
                        foreach (KeyValuePair<string, Connector> conn in item.Value)
                        {
                            Connector connector = conn.Value;
                            Color connectorColor = connector.GetConnectorColor();
                            connectorColor.a = __dictStartAlphaForConnectorByType[ct][conn.Key] * (1-p_value);
                            connector.SetLineColor(connectorColor);
                            connector.UpdateLinePoints();
                        }
                    }
                }

                if (onTransitionStep != null) onTransitionStep(FormType.STACKED_TILE, p_fromForm, p_value);
            };
            
            // Applying t = 0 first puts everything in its start state before the tween's first
            // update.
            __action(0);
            // Lasts 0.75 seconds, linear. On completion every previous object and connector is
            // despawned and then the finish callback runs.
            _formTransitionTweenService.StartNewTween(0, 1, 0.75f, EaseType.LINEAR, __action,
                () =>
                {
                    foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> item in __dictBusinessObjectInstances)
                    {
                        foreach (BusinessObject businessObjects in item.Value.Values)
                        {
                            DespawnBusinessObjectInstance(businessObjects);
                        }
                    }

                    __dictBusinessObjectInstances = null;
                    
                    if (__dictConnectorInstances != null)
                    {
                        foreach (KeyValuePair<Connector.ConnectorType, Dictionary<string, Connector>> item in __dictConnectorInstances)
                        {
                            foreach (Connector connectors in item.Value.Values)
                            {
                                DespawnConnector(connectors);
                            }
                        }
                        __dictConnectorInstances = null;
                    }
                    if (p_finishTransitionCallback != null) p_finishTransitionCallback();
                });

        }
        
        private void PlayTransitionFromTableForm(object[] p_previousFormArgs, Action p_finishTransitionCallback)
        {
            // Expects table lines in slot 0, tag data in slot 1 and tag titles in slot 2.
            List<GameObject> __listTableLines = (List<GameObject>)p_previousFormArgs[0];
            List<GameObject> __listTableTagData = (List<GameObject>)p_previousFormArgs[1];
            List<GameObject> __listTableTagTitle = (List<GameObject>)p_previousFormArgs[2];
            
            Dictionary<string, StackedTileData> __dictUsedStackedTiles = new Dictionary<string, StackedTileData>();
            List<StackedTileData> __listUnusedStackedTiles = new List<StackedTileData>();
            
            // Selected tiles are keyed by cusip to receive the table lines. Unselected tiles only
            // fade in.
            for (int i = 0; i < _listTilesData.Count; i++)
            {
                if (_listTilesData[i].serializedData.isSelected)
                {
                    __dictUsedStackedTiles.Add(((PredefinedSecuritySerializedData) _listTilesData[i].serializedData).cusip, _listTilesData[i]);
                }
                else
                {
                    __listUnusedStackedTiles.Add(_listTilesData[i]);
                }
            }

            List<Vector2> __listStackedTileInitialSize = new List<Vector2>();
            List<Vector2> __listStackedTileDifferenceToFinalSize = new List<Vector2>(); 
            List<Vector2> __listStackedTileInitialPosition = new List<Vector2>(); 
            List<Vector2> __listStackedTileDistanceToFinalPosition = new List<Vector2>(); 
            List<float> __listStackedTileInitialAlpha = new List<float>(); 
            List<float> __listStackedTileDistanceToFinalAlpha = new List<float>();

            for (int i = 0; i < __listTableLines.Count; i++)
            {
                Vector2 initialSize = Vector2.zero;
                Vector2 finalSize = Vector2.zero;
                Vector2 initialPosition = Vector2.zero;
                Vector2 finalPosition = Vector2.zero;
                float initialAlpha = 0;
                float finalAlpha = 0;
                string cusip = ((PredefinedSecuritySerializedData) __listTableLines[i].GetComponent<TableObjectManager>().serializedData).cusip;
                // Each table line's cusip must belong to a selected tile, or this lookup throws
                // KeyNotFoundException.
                RectTransform stackedTileTransform = __dictUsedStackedTiles[cusip].GetComponent<RectTransform>();
                RectTransform tableLineTransform = __listTableLines[i].GetComponent<TableObjectManager>().securityTableObject;
                Transform tableLinePreviousParent = tableLineTransform.parent;
                // The line is briefly parented to the anchor. SetParent keeps its world position
                // by default, so its anchoredPosition can be read in the anchor's space. The
                // original parent is restored afterwards.
                tableLineTransform.SetParent(_stackedTileGroupPanelAnchor);
                
                initialSize = tableLineTransform.sizeDelta;
                finalSize = stackedTileTransform.sizeDelta;
                // The start position is moved down by half the canvas height, and the start alpha
                // is full.
                initialPosition = new Vector2(tableLineTransform.anchoredPosition3D.x, tableLineTransform.anchoredPosition3D.y - _canvasSizeY / 2f);
                finalPosition = new Vector2(stackedTileTransform.anchoredPosition3D.x, stackedTileTransform.anchoredPosition3D.y);
                initialAlpha = 1f;
                finalAlpha = __dictUsedStackedTiles[cusip].GetAlpha();
                
                __listStackedTileInitialSize.Add(initialSize);
                __listStackedTileDifferenceToFinalSize.Add(finalSize - initialSize);
                __listStackedTileInitialPosition.Add(initialPosition);
                __listStackedTileDistanceToFinalPosition.Add(finalPosition - initialPosition);
                __listStackedTileInitialAlpha.Add(initialAlpha);
                __listStackedTileDistanceToFinalAlpha.Add(finalAlpha - initialAlpha);
                
                tableLineTransform.SetParent(tableLinePreviousParent);
                // The line itself is hidden. The tile takes its place from the first tween step.
                __listTableLines[i].gameObject.SetActive(false);
            }
            
            // Per step, the matched tiles move, resize and blend alpha from their table line
            // toward their cell. Tag data and titles fade out, unselected tiles fade in with t,
            // and onTransitionStep reports t.
            Action<float> __action = p_value =>
            {
                for (int i = 0; i < __listTableLines.Count; i++)
                {
                    StackedTileData currStackedTileData = __dictUsedStackedTiles[((PredefinedSecuritySerializedData) __listTableLines[i].GetComponent<TableObjectManager>().serializedData).cusip];
                    RectTransform stackedTileTransform = currStackedTileData.GetComponent<RectTransform>();
                    stackedTileTransform.sizeDelta = __listStackedTileInitialSize[i] + __listStackedTileDifferenceToFinalSize[i] * p_value;
                    stackedTileTransform.anchoredPosition3D = __listStackedTileInitialPosition[i] + __listStackedTileDistanceToFinalPosition[i] * p_value;
                    currStackedTileData.SetAlpha(__listStackedTileInitialAlpha[i] + __listStackedTileDistanceToFinalAlpha[i] * p_value);
                }

                for (int i = 0; i < __listTableTagData.Count; i++)
                {
                    __listTableTagData[i].GetComponent<TableDataManager>().SetAlpha(1-p_value);
                }
                
                for (int i = 0; i < __listTableTagTitle.Count; i++)
                {
                    __listTableTagTitle[i].GetComponent<DataGroupManager>().SetAlpha(1-p_value);
                }

                for (int i = 0; i < __listUnusedStackedTiles.Count; i++)
                {
                    __listUnusedStackedTiles[i].SetAlpha(p_value);
                }
                if (onTransitionStep != null) onTransitionStep(FormType.TABLE, FormType.STACKED_TILE, p_value);
            };

            // Applies the start state before the tween begins.
            __action(0);

            // Lasts 0.75 seconds, linear. On completion all table lines, tag data and tag titles
            // are despawned and the caller's lists are cleared before the finish callback.
            _formTransitionTweenService.StartNewTween(0, 1, 0.75f, EaseType.LINEAR, __action, () =>
            {
                for (int i = 0; i < __listTableLines.Count; i++)
                {
                    DespawnTableLine(__listTableLines[i]);
                }

                for (int i = 0; i < __listTableTagData.Count; i++)
                {
                    DespawnTableTagData(__listTableTagData[i]);
                }
                
                for (int i = 0; i < __listTableTagTitle.Count; i++)
                {
                    DespawnTableTagTitle(__listTableTagTitle[i]);
                }
                
                __listTableLines.Clear();
                __listTableTagData.Clear();
                __listTableTagTitle.Clear();
                
                if (p_finishTransitionCallback != null) p_finishTransitionCallback();
            });
            
            
        }
        #endregion
        
        #region SCROLL_RECT_EVENT_HANLDER

        public void OnSelectScroller(ScrollRect p_scroller)
        {
            // Decides by the scroller's name: "Right" is checked first and locks the left view,
            // and "Left" locks the right view. Other names change nothing.
            if (p_scroller.name.Contains("Right"))
            {
                _leftScrollRect.enabled = false;
                return;
            } 
            
            if(p_scroller.name.Contains("Left"))
            {
                _rightScrollRect.enabled = false;
            }
        }

        public void OnDeselectScroller()
        {
            // Both side views are re-enabled whichever one was locked.
            _rightScrollRect.enabled = true;
            _leftScrollRect.enabled = true;
        }

        #endregion

        public void ActivateRestrictionTrigger()
        {
            // Marks the restriction active so HadleSelectDropdown may toggle the image. The
            // handler is removed before it is added so repeated calls leave one subscription.
            _isRestrictionActive = true;
            _restrictionTrigger.enabled = true;

            _restrictionTriggerListener.onPointerDown -= HandleOnRestrictionTriggerTap;
            _restrictionTriggerListener.onPointerDown += HandleOnRestrictionTriggerTap;
        }

        public void DeactivateRestrictionTrigger()
        {
            // Clears the flag, hides the image and unsubscribes, so taps no longer reach
            // onRestrictionTriggerTap.
            _isRestrictionActive = false;
            _restrictionTrigger.enabled = false;
            
            _restrictionTriggerListener.onPointerDown -= HandleOnRestrictionTriggerTap;
        }

        public void HandleOnRestrictionTriggerTap()
        {
            if(onRestrictionTriggerTap != null)onRestrictionTriggerTap();
        }

    }
}

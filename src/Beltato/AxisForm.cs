/*
 * Keeps the business objects and connectors spawned onto a card whose two axes plot per-step
 * values, and turns taps, filter changes, data refreshes and fades into updates on those pooled
 * instances. Instances live in two-level dictionaries keyed by type and then by unique ID. A
 * parallel pair of filter dictionaries holds per-type and per-object visibility, which connector
 * and subclass rendering read. Activate resets the instance maps, AddBusinessObject and
 * AddConnector fill them lazily, and UpdateCardData writes them back to the card data before
 * Deactivate either despawns everything or hands the maps to the next form.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Linq.Expressions;

using Albeza;
using Albeza.TweenService;

using Beltato.Backend.VO;
using Beltato.Static;
using Beltato.Optimization.Render;

namespace Beltato
{
	/// <summary>
	/// Placement of each object on the card is left to subclasses through the empty virtual
	/// representation hooks. This class calls those hooks after adds, removals and filter changes,
	/// so an override must tolerate being called repeatedly and with objects that are filtered out.
	/// </summary>
	public abstract class AxisForm : Form
	{
		/// <summary>
		/// Spawned business objects grouped first by type and then by unique ID. It stays null
		/// after Activate until the first AddBusinessObject, so every reader below checks for null
		/// before indexing. Each ID maps to at most one instance.
		/// </summary>
		protected Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> _dictBusinessObjectInstances;
		/// <summary>
		/// Spawned connectors grouped by connector type and then by unique ID, with the same lazy
		/// creation and null checks as the business object map.
		/// </summary>
		protected Dictionary<Connector.ConnectorType, Dictionary<string, Connector>> _dictConnectorInstances;
		/// <summary>
		/// Per-type visibility switch. Activate takes this dictionary straight from the card data,
		/// and UpdateCardData stores a copy back. Several readers index it directly, so each type
		/// they ask for must have an entry.
		/// </summary>
		protected Dictionary<BusinessObject.BusinessObjectType, bool> _dictFilteredBusinessObjectTypes;
		/// <summary>
		/// Per-object visibility, recomputed from the per-type switches by
		/// UpdateDictFilteredBusinessObject. Once initialized it holds one inner dictionary for
		/// every enum value, so indexing the outer level by any type succeeds.
		/// </summary>
		protected Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, bool>> _dictFilteredBusinessObjects;
		/// <summary>
		/// Current text display mode. The fade variant compares against it to skip requests that
		/// would not change anything.
		/// </summary>
		protected Card.BusinessObjectTextsShowType _businessObjectTextsShowType;
		/// <summary>
		/// Remembered so that AddConnector gives new connectors the same input collider state that
		/// SetConnectorCollidersEnabled last gave the existing ones.
		/// </summary>
		protected bool _connectorCollidersEnabled;
		/// <summary>
		/// When false, both inside-card tests short-circuit to true, so nothing is hidden for lying
		/// outside the card.
		/// </summary>
		protected bool _hideObjectsOutOfCard;
		/// <summary>
		/// Applied by AddBusinessObject to each new instance, so objects added later match the last
		/// SetBusinessObjectCollidersEnabled call.
		/// </summary>
		protected bool _businessObjectCollidersEnabled;
        /// <summary>
        /// Set only by ShowSigma and HideSigma, and only when equity-pair connectors exist.
        /// </summary>
        protected bool _showSigma;
		/// <summary>
		/// Current ticker text alpha. It is the start value of the next fade, the value the fade
		/// callback keeps updating, and the alpha given to each newly added object.
		/// </summary>
		protected float _tickerTextsAlpha;
		/// <summary>
		/// Same role as the ticker alpha, but for percentage texts.
		/// </summary>
		protected float _percentageTextsAlpha;
		protected Card.CardBackgroundType _securityTextColorBackground;
		/// <summary>
		/// Each tween service is created in AInitialize. Methods that cancel or start tweens
		/// therefore need AInitialize to have run first, or these fields are null.
		/// </summary>
		protected ITweenService _tickerTextsAlphaTweenService;
		protected ITweenService _percentageTextsAlphaTweenService;
		protected ITweenService _scaleLevelChangeTweenService;
        protected ITweenService _axisLabelsAlphaTweenService;

		// Safe Offset for the BusinessObject is used to avoid the BO to continues being rendered when is partially inside the card collider.
		private float _safeOffsetBusinessObject = 0.05f;

        /// <summary>
        /// Raised by RequestCompositeIndexesToAdd, only while the card has no composite index
        /// instance.
        /// </summary>
        public override event Action onRequestCompositeIndexesToAdd;
        /// <summary>
        /// Raised by RequestSecuritiesToAdd with the unique IDs of composite indexes whose first
        /// listed security is not yet on the card. The list may be empty.
        /// </summary>
        public override event Action<List<string>> onRequestSecuritiesToAdd;
        /// <summary>
        /// Raised from each object's finger-down handler, which ListenBusinessObjectEvents
        /// attaches.
        /// </summary>
        public override event Action<BusinessObject> onPressBusinessObject;
		public override event Action<BusinessObject> onReleaseBusinessObject;
		/// <summary>
		/// Raised by the tap handler when a tap resolves to a single object.
		/// </summary>
		public override event Action<BusinessObject> onTapBusinessObject;
		/// <summary>
		/// Raised with the raw tap gesture and the connector it hit; the handler captures the
		/// connector when AddConnector registers it.
		/// </summary>
		public event Action<TapGesture, Connector> onTapConnector;
		/// <summary>
		/// Raised instead of a tap when several overlapping objects lie under the finger, so the
		/// listener can let the user choose among the candidates.
		/// </summary>
		public event Action<FingerUpEvent, List<BusinessObject>> onRequestBusinessObjectSelector;

		/// <summary>
		/// Creates the four tween services from the shared factory before handing over to the base
		/// initialization.
		/// </summary>
		public override void AInitialize()
		{
			_tickerTextsAlphaTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_percentageTextsAlphaTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_scaleLevelChangeTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_axisLabelsAlphaTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			base.AInitialize();
        }

		/// <summary>
		/// Marks every business object type as visible. It is called only when neither the card
		/// data nor an earlier call supplied the per-type switches.
		/// </summary>
		private void InitializeDictFilteredBusinessObjectTypes()
		{
			_dictFilteredBusinessObjectTypes = new Dictionary<BusinessObject.BusinessObjectType, bool>();
			foreach (BusinessObject.BusinessObjectType  boType in (BusinessObject.BusinessObjectType[]) Enum.GetValues(typeof(BusinessObject.BusinessObjectType)))
			{
				_dictFilteredBusinessObjectTypes.Add(boType, true);
			}
		}
		/// <summary>
		/// Pre-creates one empty inner dictionary per enum value, so later writes like
		/// _dictFilteredBusinessObjects[type][id] never miss the outer key.
		/// </summary>
		private void InitializeDictFilteredBusinessObjects()
		{
			_dictFilteredBusinessObjects = new Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, bool>>();
			foreach (BusinessObject.BusinessObjectType  boType in (BusinessObject.BusinessObjectType[]) Enum.GetValues(typeof(BusinessObject.BusinessObjectType)))
			{
				_dictFilteredBusinessObjects.Add(boType, new Dictionary<string, bool>());
			}
		}

		/// <summary>
		/// Prepares the form for a card: instance maps start empty, and the per-object filter is
		/// rebuilt lazily on the first add. Extra data args are accepted but not forwarded to the
		/// base call.
		/// </summary>
		public override void Activate(ref CardSerializedData p_cardData, FormType p_previousFormType, object[] p_previousFormArgs, Action p_finishTransitionCallback, params object[] p_dataArgs)
		{
			base.Activate(ref p_cardData, p_previousFormType, p_previousFormArgs, p_finishTransitionCallback);

			// Nulling rather than clearing means instances handed to another form through
			// Deactivate are not touched here.
			_dictBusinessObjectInstances = null;
			_dictConnectorInstances = null;

			// This is the card data's own dictionary, not a copy, so type toggles write straight
			// into the card data until UpdateCardData replaces it with a copy.
			_dictFilteredBusinessObjectTypes = _cardData.dictFilteredBusinessObjectTypes;
			_dictFilteredBusinessObjects = null;
		}

		/// <summary>
		/// Returns the object and connector maps for the next form unless that form is spatial, in
		/// which case everything is despawned and null is returned.
		/// </summary>
		public override object[] Deactivate(FormType p_nextFormType)
		{
			// Runs first so the card data captures the current instances and filters before they
			// are despawned or the maps are cleared.
			UpdateCardData();

			// Clear all the form's objects and the objects data when the next form is a spatial one
			if (p_nextFormType == FormType.SPATIAL || p_nextFormType == FormType.SPATIAL_TILE || p_nextFormType == FormType.SPATIAL_POINT)
			{
				// Spatial forms do not reuse axis instances, so every object and connector goes
				// back to the pool here.
				ClearFormObjects();

				return null;
			}

			// Only the tweens are stopped; the instances stay spawned so the next form can adopt
			// them.
			ClearTweensAndTimers();

			// Send all instances to the other AxisForm as data args if is needed
			object[] args = new object[] {
				_dictBusinessObjectInstances != null ? new Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>>(_dictBusinessObjectInstances) : null,
				_dictConnectorInstances != null ? new Dictionary<Connector.ConnectorType, Dictionary<string, Connector>>(_dictConnectorInstances) : null
			};

			// After clearing, this form no longer drives the handed-over instances, and later
			// calls see empty maps instead of objects now owned elsewhere.
			_dictBusinessObjectInstances?.Clear();
			_dictConnectorInstances?.Clear();

			return args;
		}

		/// <summary>
		/// Sets one security's per-object visibility. For a security group it also sets each member
		/// security the group lists that has an instance. Members are set directly, not by
		/// recursion, so a member that is itself a group does not cascade further.
		/// </summary>
		private void ActivateSecurity(Security p_security, bool p_activate, bool p_recursively = true)
		{
			_dictFilteredBusinessObjects[BusinessObject.BusinessObjectType.SECURITY][p_security.GetUniqueID()] = p_activate;

			if (!p_recursively)
			{
				return;
			}

			if (p_security.GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
			{
				foreach (string securityID in (p_security as SecurityGroup).GetSecurityGroupData().listSecurityIDs)
				{
					BusinessObject businessObject = GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, securityID);
					if (businessObject != null)
					{
						_dictFilteredBusinessObjects[BusinessObject.BusinessObjectType.SECURITY][businessObject.GetUniqueID()] = p_activate;
					}
				}
			}
		}

		/// <summary>
		/// Portfolios have no dependents here, so the recursion flag has no effect.
		/// </summary>
		private void ActivatePortfolio(Portfolio p_portfolio, bool p_activate, bool p_recursively = true)
		{
			_dictFilteredBusinessObjects[BusinessObject.BusinessObjectType.PORTFOLIO][p_portfolio.GetUniqueID()] = p_activate;
		}

		/// <summary>
		/// Sets a position's visibility and, by default, the visibility of the security that shares
		/// its unique ID. While the security type switch is on, that security is forced visible.
		/// For example, hiding a position with securities shown still leaves its security true.
		/// </summary>
		private void ActivatePosition(Position p_position, bool p_activate, bool p_recursively = true)
		{
			_dictFilteredBusinessObjects[BusinessObject.BusinessObjectType.POSITION][p_position.GetUniqueID()] = p_activate;

			if (!p_recursively)
			{
				return;
			}

			// Positions and their securities share a unique ID, so the security is found under the
			// position's ID.
			Security security = (Security)GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, p_position.GetUniqueID());
			bool activateSecurity = _dictFilteredBusinessObjectTypes[BusinessObject.BusinessObjectType.SECURITY] ? true : p_activate;
			ActivateSecurity(security, activateSecurity, true);
		}

		/// <summary>
		/// Toggles a whole business object type and propagates the change to dependent types and
		/// entries, then refreshes every object and connector. Nothing happens for a type that has
		/// no instances on the card.
		/// </summary>
		public void SetActivatedBusinessObject(BusinessObject.BusinessObjectType p_businessObjectTypeToActivate, bool p_activated)
		{
			if (!_dictBusinessObjectInstances.ContainsKey(p_businessObjectTypeToActivate))
			{
				return;
			}

			// The switch is written before the portfolio flag is read, so when portfolios are the
			// toggled type the flag below already holds the new value.
			_dictFilteredBusinessObjectTypes[p_businessObjectTypeToActivate] = p_activated;
			bool portfoliosActivated = _dictFilteredBusinessObjectTypes[BusinessObject.BusinessObjectType.PORTFOLIO];

			switch (p_businessObjectTypeToActivate)
			{
				case BusinessObject.BusinessObjectType.PORTFOLIO:
					// Positions are shown and hidden together with portfolios; they have no
					// independent toggle in this method.
					_dictFilteredBusinessObjectTypes[BusinessObject.BusinessObjectType.POSITION] = p_activated;
					foreach (BusinessObject businessObject in _dictBusinessObjectInstances[p_businessObjectTypeToActivate].Values)
					{
						ActivatePortfolio(businessObject as Portfolio, p_activated, true);
					}
					if (_dictBusinessObjectInstances.ContainsKey(BusinessObject.BusinessObjectType.POSITION))
					{
						foreach (BusinessObject businessObject in _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.POSITION].Values)
						{
							ActivatePosition(businessObject as Position, p_activated, true);
						}
					}
					break;
				case BusinessObject.BusinessObjectType.SECURITY:
					foreach (BusinessObject businessObject in _dictBusinessObjectInstances[p_businessObjectTypeToActivate].Values)
					{
						Security security = businessObject as Security;
						// While portfolios are visible, a security that backs a position stays
						// visible even when securities are switched off. For example, hiding
						// securities keeps a security with an existing position at true and sets
						// one without a position to false.
						if (portfoliosActivated)
						{
							bool positionOfSecurityExists = false;
							if (_dictBusinessObjectInstances.ContainsKey(BusinessObject.BusinessObjectType.POSITION))
							{
								positionOfSecurityExists = _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.POSITION].ContainsKey(security.GetUniqueID());
							}
							ActivateSecurity(security, positionOfSecurityExists || p_activated, true);
						}
						else
						{
							ActivateSecurity(security, p_activated, true);
						}
					}
					break;
			}

			// Recomputes the position, portfolio and security entries from the type switches, so
			// the final per-object values come from this pass. The refresh calls after it render
			// with those values.
			UpdateDictFilteredBusinessObject();
			UpdateAllBusinessObjectsRepresentation();
			UpdateAllConnectorsRepresentation();
		}

		/// <summary>
		/// Dictionary indexer, so it throws KeyNotFoundException for a type missing from the
		/// switches.
		/// </summary>
		public bool GetBusinessObjectTypeActivated(BusinessObject.BusinessObjectType p_businessObjectType)
		{
			return _dictFilteredBusinessObjectTypes[p_businessObjectType];
		}

		/// <summary>
		/// Rebuilds each per-object visibility entry from the type switches. Positions and
		/// portfolios copy their type switch. Securities copy theirs unless portfolios are visible
		/// and the security, or a group containing it, has a position, in which case they are
		/// forced visible. Composite index and cash entries are left unchanged.
		/// </summary>
		protected void UpdateDictFilteredBusinessObject()
		{
			// Iterates the types present in the switch dictionary and indexes the per-object map
			// with them, relying on the per-object map holding every enum value.
			List<BusinessObject.BusinessObjectType> types = new List<BusinessObject.BusinessObjectType>(_dictFilteredBusinessObjectTypes.Keys);
			for (int i = 0; i < types.Count; ++i)
			{
				// IDs are copied to a list first, so writing values back into the same inner
				// dictionary does not disturb its enumeration.
				List<string> ids = new List<string>(_dictFilteredBusinessObjects[types[i]].Keys);
				for (int j = 0; j < ids.Count; ++j)
				{
					BusinessObject.BusinessObjectType objectType = types[i];
					string ind = ids[j];
					switch (types[i])
					{
						case BusinessObject.BusinessObjectType.POSITION:
						case BusinessObject.BusinessObjectType.PORTFOLIO:
							_dictFilteredBusinessObjects[objectType][ind] = _dictFilteredBusinessObjectTypes[objectType];
							break;
						case BusinessObject.BusinessObjectType.SECURITY:
							// Only while portfolios are visible does a position override a hidden
							// security type.
							if (_dictFilteredBusinessObjectTypes[BusinessObject.BusinessObjectType.PORTFOLIO])
							{
								bool positionOfSecurityExists = false;
								// The security is fetched as an instance, so every ID in the
								// filter must still have a live instance or this cast-and-call
								// throws.
								SecuritySerializedData securityData = (GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, ind) as Security).GetSecurityData();
								// A group's position is stored under the group's own ID.
								if (securityData.securityType == Security.SecurityType.SECURITY_GROUP)
								{
									// It's a SecurityGroup object, verify if its position exists.
									if (_dictBusinessObjectInstances.ContainsKey(BusinessObject.BusinessObjectType.POSITION))
									{
										positionOfSecurityExists = _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.POSITION].ContainsKey(securityData.GetUniqueID());
									}
								}
								else
								{
									// It's a Security object, verify if this object is part of a SecurityGroup.
									bool securityBelongsToSecurityGroup = false;
									// A plain security may belong to groups; if it does, the
									// position checked is the one stored under the group's ID.
									// When it belongs to several groups, the last matching group
									// in iteration order decides the result.
									foreach (var instanceSecurity in _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.SECURITY])
									{
										SecuritySerializedData instanceSecurityData = instanceSecurity.Value.GetBusinessObjectData() as SecuritySerializedData;
										if (instanceSecurityData.securityType == Security.SecurityType.SECURITY_GROUP)
										{
											SecurityGroupSerializedData securityGroupSerializedData = instanceSecurityData as SecurityGroupSerializedData;
											if (securityGroupSerializedData.listSecurityIDs.Contains(securityData.GetUniqueID()))
											{
												securityBelongsToSecurityGroup = true;
												if (_dictBusinessObjectInstances.ContainsKey(BusinessObject.BusinessObjectType.POSITION))
												{
													positionOfSecurityExists = _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.POSITION].ContainsKey(securityGroupSerializedData.GetUniqueID());
												}
											}
										}
									}
									// Only securities outside every group look for a position
									// under their own ID.
									if (!securityBelongsToSecurityGroup)
									{
										if (_dictBusinessObjectInstances.ContainsKey(BusinessObject.BusinessObjectType.POSITION))
										{
											positionOfSecurityExists = _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.POSITION].ContainsKey(securityData.GetUniqueID());
										}
									}
								}
								// Worked case: portfolios on, securities off, and a group with a
								// position that lists a security. That member ends true, while an
								// ungrouped security without a position ends false.
								if (positionOfSecurityExists)
								{
									_dictFilteredBusinessObjects[objectType][ind] = true;
								}
								else
								{
									_dictFilteredBusinessObjects[objectType][ind] = _dictFilteredBusinessObjectTypes[objectType];
								}
							}
							else
							{
								_dictFilteredBusinessObjects[objectType][ind] = _dictFilteredBusinessObjectTypes[objectType];
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Spawns a pooled instance for the serialized data, wires its events, initializes it and
		/// applies the form's current filter, text, collider, alpha and graphic-complement state
		/// before registering it by ID. Optional p_dataArg[0] is the card background used for
		/// security text color.
		/// </summary>
		public override BusinessObject AddBusinessObject(BusinessObjectSerializedData p_businessObjectData, params object[] p_dataArg)
		{
			// The base call receives only the data; the extra args are consumed below.
			base.AddBusinessObject(p_businessObjectData);

			// Creates the instance maps lazily, because Activate leaves them null.
			if (_dictBusinessObjectInstances == null)
			{
				_dictBusinessObjectInstances = new Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>>();
			}

			if (!_dictBusinessObjectInstances.ContainsKey(p_businessObjectData.businessObjectType))
			{
				_dictBusinessObjectInstances.Add(p_businessObjectData.businessObjectType, new Dictionary<string, BusinessObject>());
			}

			BusinessObject businessObjectInstance = null;
			bool isSecurity = false;

			// Picks the pool by type, and for securities also by security type. A security type
			// outside the four handled ones leaves the instance null, and the calls that follow
			// need an instance.
			switch (p_businessObjectData.businessObjectType)
			{
				case BusinessObject.BusinessObjectType.SECURITY:
					SecuritySerializedData securitySerializedData = p_businessObjectData as SecuritySerializedData;
					if (securitySerializedData.securityType == Security.SecurityType.EQUITY)
					{
						businessObjectInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.EQUITY, null, false, true).GetComponent<Equity>();
						businessObjectInstance.SetGameObjectName("Equity_" + securitySerializedData.symbol + "_" + securitySerializedData.cusip);
						isSecurity = true;
					}
					else if (securitySerializedData.securityType == Security.SecurityType.SECURITY_GROUP)
					{
						SecurityGroupSerializedData securityGroupSerializedData = (SecurityGroupSerializedData) p_businessObjectData;
						businessObjectInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.SECURITY_GROUP, null, false, true).GetComponent<SecurityGroup>();
						AlbezaDebug.Log(DebugTagType.AXIS_FORM, "__securitySerializedData: " + (securityGroupSerializedData != null));
						AlbezaDebug.Log(DebugTagType.AXIS_FORM, "__businessObjectInstance: " + (businessObjectInstance != null));
						businessObjectInstance.SetGameObjectName("SecurityGroup_" + securityGroupSerializedData.groupNumber);
					}
					else if (securitySerializedData.securityType == Security.SecurityType.ETF)
					{
						businessObjectInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.ETF, null, false, true).GetComponent<PredefinedSecurity>();
						businessObjectInstance.SetGameObjectName("ETF_" + securitySerializedData.symbol + "_" + securitySerializedData.cusip);
						isSecurity = true;
					}
					else if (securitySerializedData.securityType == Security.SecurityType.MUTUAL_FUNDS)
					{
						businessObjectInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.MUTUAL_FUND, null, false, true).GetComponent<PredefinedSecurity>();
						businessObjectInstance.SetGameObjectName("MF_" + securitySerializedData.symbol + "_" + securitySerializedData.cusip);
						isSecurity = true;
					}
					break;
				case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
					CompositeIndexSerializedData compositeIndexSerializedData = p_businessObjectData as CompositeIndexSerializedData;
					businessObjectInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.COMPOSITE_INDEX, null, false, true).GetComponent<CompositeIndex>();
					businessObjectInstance.SetGameObjectName("CompositeIndex_" + compositeIndexSerializedData.code);
					break;
				case BusinessObject.BusinessObjectType.PORTFOLIO:
					PortfolioSerializedData portfolioSerializedData = p_businessObjectData as PortfolioSerializedData;
					// Blank portfolios come from their own pool; every other portfolio type shares
					// the regular one.
					if (portfolioSerializedData.portfolioType != PortfolioType.BLANK)
					{
						businessObjectInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.PORTFOLIO, null, false, true).GetComponent<Portfolio>();
					}
					else
					{
						businessObjectInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.BLANK_PORTFOLIO, null, false, true).GetComponent<Portfolio>();
					}
					businessObjectInstance.SetGameObjectName("Portfolio_" + portfolioSerializedData.portfolioType + "_" + portfolioSerializedData.id);
					break;
				case BusinessObject.BusinessObjectType.POSITION:
					businessObjectInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.POSITION, null, false, true).GetComponent<Position>();
					break;
				case BusinessObject.BusinessObjectType.CASH:
					businessObjectInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.CASH, null, false, true).GetComponent<Cash>();
					break;
			}

			// Listeners are attached before AInitialize, so events the object raises while
			// initializing already reach this form.
			ListenBusinessObjectEvents(businessObjectInstance);
			businessObjectInstance.AInitialize(p_businessObjectData);

			// Both filter dictionaries are created lazily on the first add, because Activate sets
			// the per-object one to null and the card data may carry no per-type one.
			if (_dictFilteredBusinessObjectTypes == null)
			{
				InitializeDictFilteredBusinessObjectTypes();
			}
			if (_dictFilteredBusinessObjects == null)
			{
				InitializeDictFilteredBusinessObjects();
			}

			// The per-object entry always takes the type switch's current value, overwriting any
			// entry left under the same ID.
			if (_dictFilteredBusinessObjects[businessObjectInstance.GetBusinessObjectType()].ContainsKey(businessObjectInstance.GetUniqueID()))
			{
				_dictFilteredBusinessObjects[businessObjectInstance.GetBusinessObjectType()][businessObjectInstance.GetUniqueID()] = _dictFilteredBusinessObjectTypes[p_businessObjectData.businessObjectType];
			}
			else
			{
				_dictFilteredBusinessObjects[businessObjectInstance.GetBusinessObjectType()].Add(businessObjectInstance.GetUniqueID(), _dictFilteredBusinessObjectTypes[p_businessObjectData.businessObjectType]);
			}

			// Cash text shows the active portfolio's cash at the current step, but only if that
			// portfolio exists at the step and is activated; otherwise only the default text and
			// color are set.
			if (businessObjectInstance.GetBusinessObjectType() == BusinessObject.BusinessObjectType.CASH)
			{
				(businessObjectInstance as Cash).InitializeCashInfoTextColorAndRender();
				Portfolio activePortfolio = GetActivePortfolioObject() as Portfolio;
				if (activePortfolio != null && activePortfolio.DoesExistInStep(_cardData.roundedCurrentStepInPage) && activePortfolio.IsActivated())
				{
					(businessObjectInstance as Cash).UpdateCashInfoText(activePortfolio.GetPortfolioData().listCurrentCash[_cardData.roundedCurrentStepInPage]);
				}
			}

			// Only equities, ETFs and mutual funds get a text color; security groups are spawned
			// with isSecurity left false. The background defaults when no data arg is given.
			if (isSecurity)
			{
				((PredefinedSecurity)businessObjectInstance).SetSecurityTextColor(p_dataArg.Length > 0 ? (Card.CardBackgroundType)p_dataArg[0] : Card.CardBackgroundType.DEFAULT);
			}

			// Parents the object under a per-type container, then copies the current text alphas
			// so a new object matches any fade already in progress.
			businessObjectInstance.transform.parent = GetBusinessObjectsParentTransformForType(p_businessObjectData.businessObjectType);
			businessObjectInstance.SetTickerTextAlpha(_tickerTextsAlpha);
			businessObjectInstance.SetPercentageTextAlpha(_percentageTextsAlpha);
			// Subclass placement runs before the collider is enabled and alpha is set to 1, so the
			// hook sees the object in its freshly spawned state.
			UpdateBusinessObjectRepresentation(businessObjectInstance);
			businessObjectInstance.SetColliderEnabled(_businessObjectCollidersEnabled);
			businessObjectInstance.SetAlpha(1f);

			// Set the current Graphic Complement state for all new Equity objects
			if (p_businessObjectData.businessObjectType == BusinessObject.BusinessObjectType.SECURITY && (p_businessObjectData as SecuritySerializedData).securityType == Security.SecurityType.EQUITY)
			{
				(businessObjectInstance as Equity).ChangeGraphicComplementState(_cardData.equityGraphicComplementState, false);
			}

			// Add instance to the AxisForm dictionary of instances if not exists
			Dictionary<string, BusinessObject> dictInstancesPerType = null;
			// Looks up the per-type map created above, and creates it again only if it is missing
			// at this point.
			if (!_dictBusinessObjectInstances.TryGetValue(p_businessObjectData.businessObjectType, out dictInstancesPerType))
			{
				dictInstancesPerType = new Dictionary<string, BusinessObject>();
				_dictBusinessObjectInstances.Add(p_businessObjectData.businessObjectType, dictInstancesPerType);
			}

			string boUniqueID = businessObjectInstance.GetUniqueID();
			// If the ID is already registered, the earlier instance stays in the map and the one
			// returned here is not tracked by it.
			if (!dictInstancesPerType.ContainsKey(boUniqueID))
			{
				dictInstancesPerType.Add(boUniqueID, businessObjectInstance);
			}

			return businessObjectInstance;
		}

		/// <summary>
		/// Rebuilds all instances from the card data. p_args[0] must be the card background type,
		/// because it is passed to every add.
		/// </summary>
		public override void CreateFormBusinessObjects(CardSerializedData p_cardData, params object[] p_args)
		{
			// This null test is on the parameter, while the loops below read the form's _cardData,
			// so the two are expected to refer to the same data.
			if (p_cardData.dictBusinessObjectsData == null)
			{
				return;
			}

			// Fails before anything is spawned when the background argument is missing.
			if (p_args == null || p_args.Length == 0)
			{
				throw new System.ArgumentNullException("p_args[0] (Card.CardBackgroundType) is null or empty");
			}

			// Create all BusinessObjects except Positions
			foreach (var dict_bo in _cardData.dictBusinessObjectsData)
			{
				// Positions are skipped here and added last.
				if (dict_bo.Key != BusinessObject.BusinessObjectType.POSITION)
				{
					for (int i = 0; i < dict_bo.Value.Count; i++)
					{
						AddBusinessObject(dict_bo.Value[i], p_args[0]);
					}
				}
			}

			// Create all Positions at the end because these BusinessObjects uses others from another types
			List<PositionSerializedData> listPositionsData = _cardData.GetListBusinessObjectDataForType<PositionSerializedData>(BusinessObject.BusinessObjectType.POSITION);
			for (int i = 0; i < listPositionsData.Count; i++)
			{
				AddBusinessObject(listPositionsData[i], p_args[0]);
			}

			// Create all connectors
			if (p_cardData.dictConnectorsData == null)
			{
				return;
			}

			foreach (var dict_connector in _cardData.dictConnectorsData)
			{
				for (int i = 0; i < dict_connector.Value.Count; i++)
				{
					AddConnector(dict_connector.Value[i]);
				}
			}
		}

		/// <summary>
		/// Subscribes forwarding lambdas to one object's input events. The tap lambda resolves taps
		/// on overlapping objects, either to a single tap or to a selector request.
		/// </summary>
		private void ListenBusinessObjectEvents(BusinessObject p_businessObject)
		{
			// We start listening the BusinessObject Events
			p_businessObject.onButtonFingerDown += (BusinessObject p_bo, FingerDownEvent p_fingerDownEvent) =>
			{
				onPressBusinessObject?.Invoke(p_bo);
			};

			p_businessObject.onButtonFingerUp += (BusinessObject p_bo, FingerUpEvent p_fingerUpEvent) =>
			{
				onReleaseBusinessObject?.Invoke(p_bo);
			};

			p_businessObject.onButtonTap += (BusinessObject p_tappedBusinessObject, FingerUpEvent p_fingerUpEvent) =>
			{
				var raycast = p_fingerUpEvent.Raycast;
				// The ray starts 20 units back along -z from the hit point and is cast along +z,
				// so it crosses every sphere collider stacked at that x,y.
				Vector3 worldRayOrigin = raycast.Hit3D.point + new Vector3(0, 0, -20);
				// Only sphere colliders count as candidates; hits on other collider shapes are
				// dropped.
				RaycastHit[] hits = Physics.RaycastAll(new Ray(worldRayOrigin, Vector3.forward), Mathf.Infinity).Where(x => x.collider is SphereCollider).ToArray();

				//The list of BusinessObject includes BusinessObjectInstances and Positions BO (instance and not instance)
				if (hits.Length > 1)
				{
					// Collects only hits whose collider object carries a BusinessObject component.
					List <BusinessObject> listBusinessObjects = new List<BusinessObject>();
					for (int i = 0; i < hits.Length; i++)
					{
						BusinessObject businessObject = hits[i].collider.gameObject.GetComponent<BusinessObject>();
						if (businessObject != null)
						{
							listBusinessObjects.Add(businessObject);
						}
					}

					// Fewer than two components means the tap falls through to the tapped object.
					if (listBusinessObjects.Count > 1) //Found multiple BusinessObjects
					{
						//In some cases there are instances without position or positions without instance the condition below check this and adds the missing BusinessObject
						if (_dictBusinessObjectInstances != null && _dictBusinessObjectInstances.ContainsKey(BusinessObject.BusinessObjectType.POSITION))
						{
							// A security and its position share an ID, so two hits with one ID are
							// the same holding and count as one tap on the first hit.
							if (listBusinessObjects.Count == 2 && listBusinessObjects[0].GetUniqueID() == listBusinessObjects[1].GetUniqueID())//There is an instance that is always present.
							{
								onTapBusinessObject?.Invoke(listBusinessObjects[0]);
								return;
							}

							// Positions are split out; the remaining list holds securities,
							// portfolios and composite indexes.
							List<BusinessObject> listInstances = listBusinessObjects.FindAll(x => x.GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION);
							listBusinessObjects.RemoveAll(x => x.GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION);
							Dictionary<string, BusinessObject> entirePositionDictionary = _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.POSITION];
							List<BusinessObject> sortedPositionList = new List<BusinessObject>();

							// For each hit position, checks that a security with the same CUSIP
							// was also hit. If none was, the security stored under the position's
							// ID is added, so every position gets its security into the list.
							for (int i = 0; i < listInstances.Count; i++)
							{
								Position positionInstance = (Position)listInstances[i];
								bool matchFound = false;
								for (int j = 0; j < listBusinessObjects.Count; j++)
								{
									// Portfolios and composite indexes are skipped here; any other
									// remaining object is treated as a Security.
									if (listBusinessObjects[j].GetBusinessObjectType() != BusinessObject.BusinessObjectType.PORTFOLIO)
									{
										if (listBusinessObjects[j].GetBusinessObjectType() != BusinessObject.BusinessObjectType.COMPOSITE_INDEX)
										{
											Security securityInstance = (Security)listBusinessObjects[j];
											if (positionInstance.GetPositionData().cusip == securityInstance.GetSecurityData().cusip)
											{
												matchFound = true;
												break;
											}
										}
									}
								}

								if (!matchFound)
								{
									BusinessObject missingSecurity = _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.SECURITY][positionInstance.GetUniqueID()];
									listBusinessObjects.Add(missingSecurity);
								}
							}

							// Builds the selector list with each object followed by the position
							// sharing its ID, added only when that position exists at the current
							// rounded step. For example, [securityA, portfolio] becomes
							// [securityA, positionA, portfolio].
							for (int i = 0; i < listBusinessObjects.Count; i++)
							{
								sortedPositionList.Add(listBusinessObjects[i]);
								if (listBusinessObjects[i].GetBusinessObjectType() != BusinessObject.BusinessObjectType.PORTFOLIO)
								{
									if (listBusinessObjects[i].GetBusinessObjectType() != BusinessObject.BusinessObjectType.COMPOSITE_INDEX)
									{
										BusinessObject currentObject = listBusinessObjects[i];//We make sure that there is no missing instance or position for BO
										BusinessObject instance = null;
										foreach (var item in entirePositionDictionary)
										{
											BusinessObject positionToCompare = item.Value;
											if (currentObject.GetUniqueID() == positionToCompare.GetUniqueID())
											{
												if (positionToCompare.DoesExistInStep(_cardData.roundedCurrentStepInPage)) //When instance does not exist in specific step an instance will be added
												{
													instance = positionToCompare;
													break;
												}
											}
										}

										if (instance != null)
										{
											sortedPositionList.Add(instance);
										}
									}
								}
							}

							// The selector receives the rebuilt list, not the raw hits, so
							// positions outside the current step are left out.
							onRequestBusinessObjectSelector?.Invoke(p_fingerUpEvent, sortedPositionList);//requests a selector to select the BusinessObject that the user prefers.
						}
						else
						{
							// No positions exist on the card; composite indexes are left out only
							// when counting the candidates.
							List<BusinessObject> listBusinessObjectsRecalc = new List<BusinessObject>();
							for (int i = 0; i < listBusinessObjects.Count; i++)
							{
								if (listBusinessObjects[i].GetBusinessObjectType() != BusinessObject.BusinessObjectType.COMPOSITE_INDEX)
								{
									listBusinessObjectsRecalc.Add(listBusinessObjects[i]);
								}
							}

							// The count excludes composite indexes, but the full list, composite
							// indexes included, goes to the selector.
							if (listBusinessObjectsRecalc.Count > 1) // This will be entered for all the other types of BO
							{
								onRequestBusinessObjectSelector?.Invoke(p_fingerUpEvent, listBusinessObjects);//requests a selector to select the BusinessObject that the user prefers.
							}
							else
							{
								// Only one non-composite-index object was hit, so the tap goes to
								// the object this handler is subscribed on.
								onTapBusinessObject?.Invoke(p_businessObject);
							}
						}
					}
					else
					{
						onTapBusinessObject?.Invoke(p_tappedBusinessObject);
					}
				}
				else
				{
					// A single sphere hit is an ordinary tap on the tapped object.
					onTapBusinessObject?.Invoke(p_tappedBusinessObject);
				}
			};
		}

		/// <summary>
		/// Removes an instance of the BusinessObject to the axis using its business object type and it's unique ID
		/// </summary>
		/// <param name="p_businessObjectType"></param>
		/// <param name="p_businessObjectUniqueID"></param>
		/// <param name="p_updateView"></param>
		public override void RemoveBusinessObject(BusinessObject.BusinessObjectType p_businessObjectType, string p_businessObjectUniqueID, bool p_updateView = true)
		{
			// Needs both the instance map and the type entry; the per-object filter entry is
			// dropped before checking whether the instance exists, so it goes even when no
			// instance is found.
			if (_dictBusinessObjectInstances == null)
			{
				return;
			}

			if (!_dictBusinessObjectInstances.ContainsKey(p_businessObjectType))
			{
				return;
			}

			BusinessObject businessObject = null;

			if (_dictFilteredBusinessObjects != null && _dictFilteredBusinessObjects.ContainsKey(p_businessObjectType))
			{
				if (_dictFilteredBusinessObjects[p_businessObjectType].ContainsKey(p_businessObjectUniqueID))
				{
					_dictFilteredBusinessObjects[p_businessObjectType].Remove(p_businessObjectUniqueID);
				}
			}

			if (!_dictBusinessObjectInstances[p_businessObjectType].TryGetValue(p_businessObjectUniqueID, out businessObject))
			{
				return;
			}

			// The entry is removed before despawning, so nothing iterating the map reaches a
			// pooled object.
			_dictBusinessObjectInstances[p_businessObjectType].Remove(p_businessObjectUniqueID);
			DespawnBusinessObjectInstance(businessObject);

			// Passing false defers the refresh, which bulk removal in ClearFormObjects relies on.
			if (p_updateView)
			{
				UpdateAllBusinessObjectsRepresentation();
				UpdateAllConnectorsRepresentation();
			}
		}

		/// <summary>
		/// Object overload. The filter entry is dropped before the null checks on the instance
		/// maps, and the object is despawned even if its ID was absent from the map.
		/// </summary>
		public override void RemoveBusinessObject(object p_businessObject, bool p_updateView = true)
		{
			BusinessObject businessObject = (BusinessObject)p_businessObject;
			BusinessObject.BusinessObjectType objectType = businessObject.GetBusinessObjectType();

			if (_dictFilteredBusinessObjects != null && _dictFilteredBusinessObjects.ContainsKey(objectType))
			{
				if (_dictFilteredBusinessObjects[objectType].ContainsKey(businessObject.GetUniqueID()))
				{
					_dictFilteredBusinessObjects[objectType].Remove(businessObject.GetUniqueID());
				}
			}

			if (_dictBusinessObjectInstances == null)
			{
				return;
			}

			if (!_dictBusinessObjectInstances.ContainsKey(objectType))
			{
				return;
			}

			_dictBusinessObjectInstances[objectType].Remove(businessObject.GetUniqueID());
			DespawnBusinessObjectInstance(businessObject);

			if (p_updateView)
			{
				UpdateAllBusinessObjectsRepresentation();
				UpdateAllConnectorsRepresentation();
			}
		}

		/// <summary>
		/// Returns a new list each time, so callers may modify it freely. The cast goes through
		/// object and throws InvalidCastException if T does not match the stored instances.
		/// </summary>
		public override List<T> GetBusinessObjectListByType<T>(BusinessObject.BusinessObjectType p_businessObjectType)
		{
			if (_dictBusinessObjectInstances == null)
			{
				return new List<T>();
			}

			if (!_dictBusinessObjectInstances.ContainsKey(p_businessObjectType))
			{
				return new List<T>();
			}

			List<T> result = new List<T>();
			foreach (var businessObject in _dictBusinessObjectInstances[p_businessObjectType])
			{
				result.Add((T)(object)businessObject.Value);
			}

			return result;
		}

		/// <summary>
		/// Flattens every type into one list in dictionary enumeration order, with the same cast
		/// rule as the per-type getter.
		/// </summary>
		public override List<T> GetListOfAllBusinessObjects<T>()
		{
			if (_dictBusinessObjectInstances == null)
			{
				return new List<T>();
			}

			List<T> result = new List<T>();
			foreach (var dict_boInstance in _dictBusinessObjectInstances.Values)
			{
				foreach (var boInstance in dict_boInstance.Values)
				{
					result.Add((T)(object)boInstance);
				}
			}

			return result;
		}

		/// <summary>
		/// A null ID returns null instead of reaching TryGetValue, which would throw on a null key.
		/// </summary>
		public override BusinessObject GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType p_businessObjectType, string p_uniqueID)
		{
			if (_dictBusinessObjectInstances == null)
			{
				return null;
			}

			if (!_dictBusinessObjectInstances.ContainsKey(p_businessObjectType))
			{
				return null;
			}

			BusinessObject result = null;
			if (p_uniqueID != null)
			{
				_dictBusinessObjectInstances[p_businessObjectType].TryGetValue(p_uniqueID, out result);
			}

			return result;
		}

		/// <summary>
		/// Looks the active portfolio up by the ID stored in the card data, returning null when the
		/// card, the maps or the portfolio type are missing.
		/// </summary>
		public override object GetActivePortfolioObject()
		{
			if (_cardData == null)
			{
				return null;
			}

			if (_dictBusinessObjectInstances == null)
			{
				return null;
			}

			if (!_dictBusinessObjectInstances.ContainsKey(BusinessObject.BusinessObjectType.PORTFOLIO))
			{
				return null;
			}

			BusinessObject result = null;
			_dictBusinessObjectInstances[BusinessObject.BusinessObjectType.PORTFOLIO].TryGetValue(_cardData.activePortfolioID, out result);

			return result;
		}

		/// <summary>
		/// Empty hook that subclasses override. It runs after filter changes and removals.
		/// </summary>
		public virtual void UpdateAllBusinessObjectsRepresentation()
		{
		}

		/// <summary>
		/// Empty hook for one object. AddBusinessObject calls it on every new instance.
		/// </summary>
		public virtual void UpdateBusinessObjectRepresentation(object p_businessObject)
		{
		}

		protected virtual void UpdateBusinessObjectRepresentation(BusinessObject p_businessObject, int p_roundedCurrentStep, int p_roundedNextStep)
		{
		}

		/// <summary>
		/// Derives the interpolation inputs from the card's fractional step. For example, with
		/// currentStepInPage 3.4 and a rounded step of 3, the next step is ceil(3.4) = 4 and the
		/// interval is 0.4.
		/// </summary>
		public Vector3 GetBusinessObjectPositionInsideCard(object p_businessObject)
		{
			int roundedCurrentStep = _cardData.roundedCurrentStepInPage;
			int roundedNextStep = Mathf.CeilToInt(_cardData.currentStepInPage);
			float stepInterval = _cardData.currentStepInPage - roundedCurrentStep;

			return GetBusinessObjectPositionInsideCard(p_businessObject as BusinessObject, roundedCurrentStep, roundedNextStep, stepInterval);
		}

		/// <summary>
		/// Interpolates each axis value between the two steps and maps it into card-local
		/// coordinates centered on zero. Z comes from the object's own offset. Worked x: step
		/// values 10 and 20 with interval 0.4 give 10 + 10 × 0.4 = 14.
		/// </summary>
		protected Vector3 GetBusinessObjectPositionInsideCard(BusinessObject p_businessObject, int p_roundedCurrentStep, int p_roundedNextStep, float p_stepInterval)
		{
			float currentStepValue = p_businessObject.GetAxisValueByStep(_cardData.xAxisValueType, p_roundedCurrentStep);
			float nextStepValue = p_businessObject.GetAxisValueByStep(_cardData.xAxisValueType, p_roundedNextStep);
			float x = (float)(currentStepValue + ((nextStepValue - currentStepValue) * p_stepInterval));

			currentStepValue = p_businessObject.GetAxisValueByStep(_cardData.yAxisValueType, p_roundedCurrentStep);
			nextStepValue = p_businessObject.GetAxisValueByStep(_cardData.yAxisValueType, p_roundedNextStep);
			float y = (float)(currentStepValue + ((nextStepValue - currentStepValue) * p_stepInterval));

			// The point is recorded in the card's min/max before the scaling range is read, so the
			// mapping below uses the range after this point was included.
			_cardData.UpdateMinMaxAxisValues(x, y);

			Vector2 dataMinMaxX = new Vector2(_cardData.minScaling.x, _cardData.maxScaling.x);
			Vector2 dataMinMaxY = new Vector2(_cardData.minScaling.y, _cardData.maxScaling.y);

			// Each axis maps its value from the data min/max range onto the span from minus half
			// to plus half of the card size.
			float newPosX = AUtilities.GetRelativeNewPosition(x, dataMinMaxX.x, dataMinMaxX.y, -(_cardData.cardSize.x / 2f), _cardData.cardSize.x / 2f);
			float newPosY = AUtilities.GetRelativeNewPosition(y, dataMinMaxY.x, dataMinMaxY.y, -(_cardData.cardSize.y / 2f), _cardData.cardSize.y / 2f);
			float newPosZ = p_businessObject.GetZOffset();

			return new Vector3(newPosX, newPosY, newPosZ);
		}

		/// <summary>
		/// Treats an object as visible while any part of its shape, plus the safe offset, overlaps
		/// the card. The bottom and left edges are raised by 0.0825 × 7 = 0.5775. For example, with
		/// a card height of 4 (top at 2), an object at y 2.1 with shape height 0.2 gives 2.1 − 0.15
		/// = 1.95, which is not above 2, so it stays inside.
		/// </summary>
		protected bool IsBusinessObjectInsideCard(BusinessObject p_businessObject)
		{
			if (!_hideObjectsOutOfCard)
			{
				return true;
			}

			if (p_businessObject.transform.localPosition.y - ((p_businessObject.GetShapeScale().y / 2f) + _safeOffsetBusinessObject) > _cardData.cardSize.y / 2f)
			{
				return false;
			}

			if (p_businessObject.transform.localPosition.y + ((p_businessObject.GetShapeScale().y / 2f) + _safeOffsetBusinessObject) < -_cardData.cardSize.y / 2f + (0.0825f * 7))
			{
				return false;
			}

			if (p_businessObject.transform.localPosition.x + ((p_businessObject.GetShapeScale().x / 2f) + _safeOffsetBusinessObject) < -_cardData.cardSize.x / 2f + (0.0825f * 7))
			{
				return false;
			}

			if (p_businessObject.transform.localPosition.x - ((p_businessObject.GetShapeScale().x / 2f) + _safeOffsetBusinessObject) > _cardData.cardSize.x / 2f)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tests only the object's center, with no shape extent. The bottom and left edges are
		/// raised by 0.0825 × 3.5 = 0.28875, half the margin the shape test uses.
		/// </summary>
		protected bool IsBusinessObjectColliderInsideCard(BusinessObject p_businessObject)
		{
			if (!_hideObjectsOutOfCard)
			{
				return true;
			}

			if (p_businessObject.transform.localPosition.y > _cardData.cardSize.y / 2f)
			{
				return false;
			}

			if (p_businessObject.transform.localPosition.y < -_cardData.cardSize.y / 2f + (0.0825f * 3.5f))
			{
				return false;
			}

			if (p_businessObject.transform.localPosition.x < -_cardData.cardSize.x / 2f + (0.0825f * 3.5f))
			{
				return false;
			}

			if (p_businessObject.transform.localPosition.x > _cardData.cardSize.x / 2f)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Matches each data container to its instance by key and recalculates it. Back-end data
		/// keys securities by CUSIP, portfolios by ID and composite indexes by code; page data
		/// supplies its own unique ID.
		/// </summary>
		public override void RecalculateBusinessObjectDataForType(BusinessObject.BusinessObjectType p_businessObjectType, List<object> p_listBusinessObjectDataContainer, DataContainerType p_dataContainerType)
		{
			for (int i = 0; i < p_listBusinessObjectDataContainer.Count; i++)
			{
				string key = "";

				if (p_dataContainerType == DataContainerType.BACK_END_DATA)
				{
					switch (p_businessObjectType)
					{
						case BusinessObject.BusinessObjectType.SECURITY:
							key = (p_listBusinessObjectDataContainer[i] as SecurityVO).cusip;
							break;
						case BusinessObject.BusinessObjectType.PORTFOLIO:
							key = (p_listBusinessObjectDataContainer[i] as PortfolioVO).portfolioID.ToString();
							break;
						case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
							key = (p_listBusinessObjectDataContainer[i] as CompositeIndexVO).code;
							break;
						default:
							break;
					}
				}
				else if (p_dataContainerType == DataContainerType.PAGE_DATA)
				{
					// Page data items are expected to implement IBusinessObjectPaginationObject;
					// any other item becomes null after the cast, and GetUniqueID then throws.
					key = (p_listBusinessObjectDataContainer[i] as IBusinessObjectPaginationObject).GetUniqueID();
				}

				BusinessObject businessObject = GetBusinessObjectByUniqueID(p_businessObjectType, key);
				// Keys with no matching instance produce null, which RecalculateBusinessObjectData
				// returns on.
				RecalculateBusinessObjectData(businessObject, p_dataContainerType, p_listBusinessObjectDataContainer[i]);
			}
		}

		/// <summary>
		/// Recalculates one object with the card's time period and data requests. For back-end
		/// portfolio data it then cascades into each position the portfolio holds.
		/// </summary>
		public override void RecalculateBusinessObjectData(object p_businessObject, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			BusinessObject businessObject = (BusinessObject)p_businessObject;
			// The cast runs first but succeeds on null; this check is what stops a missing
			// instance.
			if (p_businessObject == null)
			{
				return;
			}

			businessObject.RecalculateData(_cardData.timePeriodVO, _cardData.listDataRequest, p_dataContainerType, p_dataArgs);

			if (p_dataContainerType == DataContainerType.BACK_END_DATA)
			{
				if (businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.PORTFOLIO)
				{
					Portfolio portfolio = (Portfolio)businessObject;
					Dictionary<string, Dictionary<DateTime, PortfolioVO.PositionRiskReturn>> positionsRiskReturn = portfolio.GetPortfolioVO().GetPositionRiskReturnAsDictionary();
					List<Position> listPositions = GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);
					foreach (var item in portfolio.GetPortfolioVO().securityList)
					{
						string __securityCUSIP = item.Key;
						// Positions are matched by unique ID against the portfolio's security
						// keys, which are CUSIPs.
						Position position = listPositions.Find(x => x.GetUniqueID() == __securityCUSIP);
						if (position != null)
						{
							Dictionary<DateTime, PortfolioVO.PositionRiskReturn> dictPositionRiskReturn = null;
							positionsRiskReturn.TryGetValue(__securityCUSIP, out dictPositionRiskReturn);
							// A position with no risk-return entry still recalculates, with an
							// empty dictionary.
							if (dictPositionRiskReturn == null)
							{
								dictPositionRiskReturn = new Dictionary<DateTime, PortfolioVO.PositionRiskReturn>();
							}
							// The recursive call gets a Position, so it cannot reach this
							// portfolio branch again.
							RecalculateBusinessObjectData(position, p_dataContainerType, dictPositionRiskReturn);
						}
					}
				}
			}
		}

		/// <summary>
		/// Switches text modes at once. Running fades are cancelled first so they cannot overwrite
		/// the alphas set here.
		/// </summary>
		public virtual void ChangeBusinessObjectTextsState(Card.BusinessObjectTextsShowType p_businessObjectTextsShowType)
		{
			_tickerTextsAlphaTweenService.CancelTween();
			_percentageTextsAlphaTweenService.CancelTween();

			_businessObjectTextsShowType = p_businessObjectTextsShowType;

			_tickerTextsAlpha = (_businessObjectTextsShowType == Card.BusinessObjectTextsShowType.TICKER) ? 1f : 0f;
			_percentageTextsAlpha = (_businessObjectTextsShowType == Card.BusinessObjectTextsShowType.PERCENTAGE) ? 1f : 0f;

			SetTickerTextsAlpha(_tickerTextsAlpha);
			SetPercentageTextsAlpha(_percentageTextsAlpha);
		}

		public virtual void ChangeBusinessObjectTextsStateWithFade(Card.BusinessObjectTextsShowType p_businessObjectTextsShowType)
		{
			// Same-mode requests are ignored, so tweens already running for that mode are not
			// restarted.
			if (p_businessObjectTextsShowType == _businessObjectTextsShowType)
			{
				return;
			}

			_businessObjectTextsShowType = p_businessObjectTextsShowType;

			float tickerFinalValue = _businessObjectTextsShowType == Card.BusinessObjectTextsShowType.TICKER ? 1f : 0f;
			// Duration scales with the remaining distance: sqrt of the square is the absolute
			// difference. Fading ticker alpha from 0.4 to 1 takes 0.6 × 0.35 = 0.21, and a full 0
			// to 1 fade takes 0.35.
			float tickerTransitionDuration = Mathf.Sqrt(Mathf.Pow(tickerFinalValue - _tickerTextsAlpha, 2f)) * 0.35f;
			_tickerTextsAlphaTweenService.StartNewTween(_tickerTextsAlpha, tickerFinalValue, tickerTransitionDuration, EaseType.LINEAR,
				(p_value) =>
				{
					// The stored alpha follows the tween, so a later mode change fades from the
					// point reached rather than jumping.
					_tickerTextsAlpha = p_value;
					SetTickerTextsAlpha(_tickerTextsAlpha);
				});

			float percentageFinalValue = _businessObjectTextsShowType == Card.BusinessObjectTextsShowType.PERCENTAGE ? 1f : 0f;
			float percentageTransitionDuration = Mathf.Sqrt(Mathf.Pow(percentageFinalValue - _percentageTextsAlpha, 2f)) * 0.35f;
			_percentageTextsAlphaTweenService.StartNewTween(_percentageTextsAlpha, percentageFinalValue, percentageTransitionDuration, EaseType.LINEAR,
				(p_value) =>
				{
					_percentageTextsAlpha = p_value;
					SetPercentageTextsAlpha(_percentageTextsAlpha);
				});
		}

		/// <summary>
		/// Applies the alpha to every instance of every type; an empty form is a no-op.
		/// </summary>
		public virtual void SetTickerTextsAlpha(float p_tickerAlpha)
		{
			if (_dictBusinessObjectInstances == null)
			{
				return;
			}

			foreach (var dict_instancePerType in _dictBusinessObjectInstances.Values)
			{
				foreach (var instance in dict_instancePerType.Values)
				{
					instance.SetTickerTextAlpha(p_tickerAlpha);
				}
			}
		}

		public virtual void SetPercentageTextsAlpha(float p_percentageAlpha)
		{
			if (_dictBusinessObjectInstances == null)
			{
				return;
			}

			foreach (var dict_instancePerType in _dictBusinessObjectInstances.Values)
			{
				foreach (var instance in dict_instancePerType.Values)
				{
					instance.SetPercentageTextAlpha(p_percentageAlpha);
				}
			}
		}

		/// <summary>
		/// Stores the flag for future adds, then applies it. Security groups always follow the
		/// flag; other securities are forced off while the current form is SPATIAL_POINT.
		/// </summary>
		public void SetBusinessObjectCollidersEnabled(bool p_enabled, FormType p_currentFormType)
		{
			_businessObjectCollidersEnabled = p_enabled;

			if (_dictBusinessObjectInstances == null)
			{
				return;
			}

			foreach (var dict_businessObjectPerType in _dictBusinessObjectInstances)
			{
				if (dict_businessObjectPerType.Key == BusinessObject.BusinessObjectType.SECURITY)
				{
					foreach (var businessObject in dict_businessObjectPerType.Value.Values)
					{
						if ((businessObject as Security).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
						{
							businessObject.SetColliderEnabled(p_enabled);
						}
						else if (p_currentFormType == FormType.SPATIAL_POINT)
						{
							businessObject.SetColliderEnabled(false);
						}
						else
						{
							businessObject.SetColliderEnabled(p_enabled);
						}
					}
				}
				else
				{
					foreach (var businessObject in dict_businessObjectPerType.Value.Values)
					{
						if (businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.PORTFOLIO)
						{
							PortfolioSerializedData portfolioData = (businessObject as Portfolio).GetPortfolioData();

							// The portfolio only becomes activated when the user press the portfolio button
							if (portfolioData.currentState != Portfolio.PortfolioState.DEACTIVATED)
							{
								(businessObject as Portfolio).SetColliderEnabled(p_enabled);
							}
							else
							{
								(businessObject as Portfolio).SetColliderEnabled(p_enabled);
							}
						}
						else
						{
							// Non-security, non-portfolio objects take the flag unchanged.
							businessObject.SetColliderEnabled(p_enabled);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets an absolute alpha on each object; it is not multiplied by the object's own alpha.
		/// </summary>
		public void SetAllBusinessObjectsAlpha(float p_alpha)
		{
			if (_dictBusinessObjectInstances == null)
			{
				return;
			}

			foreach (var dict_businessObjects in _dictBusinessObjectInstances)
			{
				foreach (var kv in dict_businessObjects.Value)
				{
					kv.Value.SetAlpha(p_alpha);
				}
			}
		}

		public void SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType p_businessObjectType, float p_alpha)
		{
			if (_dictBusinessObjectInstances == null)
			{
				return;
			}

			if (!_dictBusinessObjectInstances.ContainsKey(p_businessObjectType))
			{
				return;
			}

			foreach (var kv in _dictBusinessObjectInstances[p_businessObjectType])
			{
				kv.Value.SetAlpha(p_alpha);
			}
		}

		/// <summary>
		/// Filters securities by security type, for example dimming only ETFs while equities keep
		/// their alpha.
		/// </summary>
		public void SetSecuritiesAlphaForType(Security.SecurityType p_securityType, float p_alpha)
		{
			if (_dictBusinessObjectInstances == null)
			{
				return;
			}

			if (!_dictBusinessObjectInstances.ContainsKey(BusinessObject.BusinessObjectType.SECURITY))
			{
				return;
			}

			foreach (var kv in _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.SECURITY])
			{
				Security security = (Security)kv.Value;
				if (security.GetSecurityType() == p_securityType)
				{
					security.SetAlpha(p_alpha);
				}
			}
		}

		/// <summary>
		/// Despawns every object and connector. Values are copied to lists before removal, and the
		/// representation refresh is skipped during the bulk removal.
		/// </summary>
		public override void ClearFormObjects()
		{
			// Clear all BusinessObjects
			if (_dictBusinessObjectInstances != null)
			{
				// Only the inner dictionaries change during removal, so enumerating the outer
				// map's values stays valid.
				foreach (var boPerType in _dictBusinessObjectInstances.Values)
				{
					// Get a copy of the values from the business objects instances dictionary to avoid an exception because
					// the collection will be modified after call the RemoveBusinessObject method
					List<BusinessObject> businessObjects = new List<BusinessObject>(boPerType.Values);
					for (int i = 0; i < businessObjects.Count; i++)
					{
						RemoveBusinessObject(businessObjects[i], false);
					}
				}
			}

			// Clear all Connectors
			if (_dictConnectorInstances != null)
			{
				foreach (var connectorPerType in _dictConnectorInstances.Values)
				{
					// Get a copy of the values from the connectors instances dictionary to avoid an exception because
					// the collection will be modified after call the RemoveConnector method
					List<Connector> connectors = new List<Connector>(connectorPerType.Values);
					for (int i = 0; i < connectors.Count; i++)
					{
						RemoveConnector(connectors[i]);
					}
				}
			}

			// Cancels the axis label tween once everything is gone.
			ClearTweensAndTimers();
		}

		/// <summary>
		/// Rebuilds the card's serialized object and connector lists from the live instances. Card
		/// data therefore reflects the instances at call time, and absent maps give empty
		/// dictionaries rather than leaving old data.
		/// </summary>
		public override void UpdateCardData()
		{
			base.UpdateCardData();

			Dictionary<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>> dictBusinessObjectsData = new Dictionary<BusinessObject.BusinessObjectType, List<BusinessObjectSerializedData>>();
			if (_dictBusinessObjectInstances != null)
			{
				foreach (var dict_boPerType in _dictBusinessObjectInstances)
				{
					BusinessObject.BusinessObjectType businessObjectType = dict_boPerType.Key;
					dictBusinessObjectsData.Add(businessObjectType, new List<BusinessObjectSerializedData>());
					foreach (var boInstance in dict_boPerType.Value.Values)
					{
						dictBusinessObjectsData[businessObjectType].Add(boInstance.GetBusinessObjectData());
					}
				}
			}
			_cardData.dictBusinessObjectsData = dictBusinessObjectsData;

			Dictionary<Connector.ConnectorType, List<ConnectorSerializedData>> dictConnectorsData = new Dictionary<Connector.ConnectorType, List<ConnectorSerializedData>>();
			if (_dictConnectorInstances != null)
			{
				foreach (var dict_connectorPerType in _dictConnectorInstances)
				{
					Connector.ConnectorType connectorType = dict_connectorPerType.Key;
					dictConnectorsData.Add(connectorType, new List<ConnectorSerializedData>());
					foreach (var connectorInstance in dict_connectorPerType.Value.Values)
					{
						dictConnectorsData[connectorType].Add(connectorInstance.GetConnectorSerializedData());
					}
				}
			}

			// Update the Dictionary of BusinessObject Filters
			if (_dictFilteredBusinessObjectTypes != null)
			{
				// Stores a copy, so later toggles in this form no longer write into the card data.
				_cardData.dictFilteredBusinessObjectTypes = new Dictionary<BusinessObject.BusinessObjectType, bool>(_dictFilteredBusinessObjectTypes);
			}

			_cardData.dictConnectorsData = dictConnectorsData;
		}

		/// <summary>
		/// Objects get the alpha as an absolute value, while connectors multiply it by their own
		/// alpha.
		/// </summary>
		public override void SetAlpha(float p_alpha)
		{
			SetAllBusinessObjectsAlpha(p_alpha);
			SetAllConnectorsAlpha(p_alpha);
		}

		/// <summary>
		/// Spawns a connector from its pool and connects it to business objects already on the
		/// card. It is then parented, given the current collider state, set up to draw inside the
		/// inset plot area, and registered by ID.
		/// </summary>
		public Connector AddConnector(ConnectorSerializedData p_connectorData, params object[] p_dataArgs)
		{
			if (_dictConnectorInstances == null)
			{
				_dictConnectorInstances = new Dictionary<Connector.ConnectorType, Dictionary<string, Connector>>();
			}

			Connector connectorInstance;
			switch (p_connectorData.connectorType)
			{
				case Connector.ConnectorType.EQUITY_PAIR_CONNECTOR:
					connectorInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.EQUITY_PAIR_CONNECTOR, null, false, true).GetComponent<EquityPairConnector>();
					break;
				case Connector.ConnectorType.GROUP_CONNECTOR:
					connectorInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.GROUP_CONNECTOR, null, false, true).GetComponent<GroupConnector>();
					break;
				case Connector.ConnectorType.TRANSACTION_CONNECTOR:
					connectorInstance = PoolManager.Instance.Spawn(PoolManager.PoolType.TRANSACTION_CONNECTOR, null, false, true).GetComponent<TransactionConnector>();
					break;
				default:
					connectorInstance = new Connector();
					break;
			}

			ListenConnectorEvents(connectorInstance);
			// Endpoints are resolved after initialization, because the connected IDs come from the
			// data given to AInitialize; line points are updated only once the connector is
			// parented and zeroed.
			connectorInstance.AInitialize(p_connectorData, p_dataArgs);
			UpdateConnectorConnectedBusinessObjects(connectorInstance);
			connectorInstance.transform.parent = GetConnectorsParentTransformForType(connectorInstance.GetConnectorType());
			connectorInstance.SetInputListenerColliderEnabled(_connectorCollidersEnabled);
			connectorInstance.transform.localPosition = Vector3.zero;
			connectorInstance.UpdateLinePoints();

			if (connectorInstance.GetConnectorType() == Connector.ConnectorType.GROUP_CONNECTOR)
			{
				// Group connectors start fully transparent.
				connectorInstance.SetAlpha(0);
			}

			// The card size shrinks by 0.0825 × 7 = 0.5775 on each axis and the position shifts
			// down-left by half of that, 0.28875, matching the margins of the inside-card tests.
			Vector2 _sizeDeducingLine = _cardData.cardSize;
			_sizeDeducingLine.x -= 0.0825f * 7;// Magic number for Connector line seize deducing
			_sizeDeducingLine.y -= 0.0825f * 7;// Magic number for Connector line seize deducing
			Vector3 _positionDeducingLine = _cardData.cardPosition;
			_positionDeducingLine.x -= 0.0825f * 3.5f;// Magic number for Connector line seize deducing
			_positionDeducingLine.y -= 0.0825f * 3.5f;// Magic number for Connector line seize deducing
			connectorInstance.UpdateGraphicsRendering(_positionDeducingLine, _sizeDeducingLine);

			// Add instance to the AxisForm dictionary of instances if not exists
			if (!_dictConnectorInstances.ContainsKey(connectorInstance.GetConnectorType()))
			{
				_dictConnectorInstances.Add(connectorInstance.GetConnectorType(), new Dictionary<string, Connector>());
			}

			// A duplicate ID leaves the first connector registered; the new one is returned but
			// not tracked.
			if (!_dictConnectorInstances[connectorInstance.GetConnectorType()].ContainsKey(connectorInstance.GetUniqueID()))
			{
				_dictConnectorInstances[connectorInstance.GetConnectorType()].Add(connectorInstance.GetUniqueID(), connectorInstance);
			}

			return connectorInstance;
		}

		/// <summary>
		/// The lambda captures the connector, so a tap reports which connector fired it.
		/// </summary>
		private void ListenConnectorEvents(Connector p_connector)
		{
			// We start listening the Connector Events
			p_connector.onTap += (TapGesture p_tapEvent) =>
			{
				onTapConnector?.Invoke(p_tapEvent, p_connector);
			};
		}

		/// <summary>
		/// Unsubscribes, unregisters and despawns a connector. When the maps or its type entry are
		/// missing it returns before clearing events.
		/// </summary>
		public void RemoveConnector(Connector p_connector)
		{
			Connector.ConnectorType connectorType = p_connector.GetConnectorType();

			if (_dictConnectorInstances == null)
			{
				return;
			}

			if (!_dictConnectorInstances.ContainsKey(connectorType))
			{
				return;
			}

			// Events are cleared before despawning, so a pooled connector reused later does not
			// still raise this form's handlers.
			p_connector.ClearEvents();
			_dictConnectorInstances[connectorType].Remove(p_connector.GetUniqueID());
			DespawnConnector(p_connector);
		}

		public List<T> GetListOfAllConnectors<T>()
		{
			if (_dictConnectorInstances == null)
			{
				return new List<T>();
			}

			List<T> result = new List<T>();
			foreach (var dict_connectorsPerType in _dictConnectorInstances.Values)
			{
				foreach (var connectorInstance in dict_connectorsPerType)
				{
					result.Add((T)(object)connectorInstance.Value);
				}
			}

			return result;
		}

		/// <summary>
		/// Goes through the untyped getter and casts each entry through object, so a mismatched T
		/// throws InvalidCastException.
		/// </summary>
		public List<T> GetConnectorListByType<T>(Connector.ConnectorType p_connectorType)
		{
			List<T> result = new List<T>();
			List<Connector> listConnectors = GetConnectorListByType(p_connectorType);
			for (int i = 0; i < listConnectors.Count; i++)
			{
				result.Add((T)(object)listConnectors[i]);
			}

			return result;
		}

		public List<Connector> GetConnectorListByType(Connector.ConnectorType p_connectorType)
		{
			if (_dictConnectorInstances == null)
			{
				return new List<Connector>();
			}

			if (!_dictConnectorInstances.ContainsKey(p_connectorType))
			{
				return new List<Connector>();
			}

			List<Connector> result = new List<Connector>();
			foreach (var connectorInstance in _dictConnectorInstances[p_connectorType])
			{
				result.Add(connectorInstance.Value);
			}

			return result;
		}

		public Connector GetConnectorByUniqueID(Connector.ConnectorType p_connectorType, string p_uniqueID)
		{
			if (_dictConnectorInstances == null)
			{
				return null;
			}

			if (!_dictConnectorInstances.ContainsKey(p_connectorType))
			{
				return null;
			}

			Connector result = null;
			_dictConnectorInstances[p_connectorType].TryGetValue(p_uniqueID, out result);

			return result;
		}

		/// <summary>
		/// Only equity-pair connectors are recalculated. Back-end data recomputes every one of them
		/// from the returns of its securities, while page data updates only the connectors named by
		/// the pagination objects.
		/// </summary>
		public void RecalculateConnectorsDataForType(Connector.ConnectorType p_connectorType, List<object> p_listDataContainers, DataContainerType p_dataContainerType)
		{
			if (_dictConnectorInstances == null)
			{
				return;
			}

			if (!_dictConnectorInstances.ContainsKey(p_connectorType))
			{
				return;
			}

			if (p_connectorType != Connector.ConnectorType.EQUITY_PAIR_CONNECTOR)
			{
				return;
			}

			/*
			 * if p_dataContainerType == DataContainerType.BACK_END_DATA
			 *		p_listDataContainers == null
			 *
			 * if p_dataContainerType == DataContainerType.PAGE_DATA
			 *		p_listDataContainers == List<EquityPairPaginationObject>
			 */
			if (p_dataContainerType == DataContainerType.BACK_END_DATA)
			{
				if (p_connectorType == Connector.ConnectorType.EQUITY_PAIR_CONNECTOR)
				{
					foreach (var instanceConnector in _dictConnectorInstances[p_connectorType].Values)
					{
						RecalculateIndividualConnectorData(instanceConnector, p_dataContainerType);
					}
				}
			}
			else if (p_dataContainerType == DataContainerType.PAGE_DATA)
			{
				if (p_connectorType == Connector.ConnectorType.EQUITY_PAIR_CONNECTOR)
				{
					for (int i = 0; i < p_listDataContainers.Count; i++)
					{
						EquityPairPaginationObject equityPaginationObject = (EquityPairPaginationObject)p_listDataContainers[i];
						// Connector IDs are the predictor CUSIP followed directly by the predicted
						// one. For example, predictor "A1" and predicted "B2" give "A1B2";
						// pagination objects with no matching connector are skipped.
						string connectorID = equityPaginationObject.predictorEquityCUSIP + equityPaginationObject.predictedEquityCUSIP;

						Connector connectorInstance = null;
						if (_dictConnectorInstances[p_connectorType].TryGetValue(connectorID, out connectorInstance))
						{
							RecalculateIndividualConnectorData(connectorInstance, p_dataContainerType, equityPaginationObject);
						}
					}
				}
			}
		}

		/// <summary>
		/// Back-end recalculation feeds the connector copies of both securities' return lists. Page
		/// recalculation passes the first extra argument through.
		/// </summary>
		public void RecalculateIndividualConnectorData(Connector p_connectorInstance, DataContainerType p_dataContainerType, params object[] p_args)
		{
			if (p_dataContainerType == DataContainerType.BACK_END_DATA)
			{
				Connector.ConnectorType connectorType = p_connectorInstance.GetConnectorType();
				if (connectorType == Connector.ConnectorType.EQUITY_PAIR_CONNECTOR)
				{
					List<float> predictorReturns = new List<float>();
					List<float> predictedReturns = new List<float>();
					List<ConnectedBusinessObjectInfo> connectedBusinessObject = p_connectorInstance.GetListConnectedBOInfo();

					BusinessObject result = null;
					// The first connected entry is the predictor and the second the predicted;
					// both must be live securities, or the dereference of the lookup result
					// throws.
					_dictBusinessObjectInstances[BusinessObject.BusinessObjectType.SECURITY].TryGetValue(connectedBusinessObject[0].businessObjectUniqueID, out result);
					// The list is copied, so the connector cannot alter the security's stored
					// returns.
					predictorReturns = new List<float>(result.GetBusinessObjectData().listReturn);

					result = null;
					_dictBusinessObjectInstances[BusinessObject.BusinessObjectType.SECURITY].TryGetValue(connectedBusinessObject[1].businessObjectUniqueID, out result);
					predictedReturns = new List<float>(result.GetBusinessObjectData().listReturn);

					p_connectorInstance.RecalculateData(_cardData.timePeriodVO, p_dataContainerType, predictorReturns, predictedReturns);
				}
			}
			else if (p_dataContainerType == DataContainerType.PAGE_DATA)
			{
				Connector.ConnectorType connectorType = p_connectorInstance.GetConnectorType();
				if (connectorType == Connector.ConnectorType.EQUITY_PAIR_CONNECTOR)
				{
					p_connectorInstance.RecalculateData(_cardData.timePeriodVO, p_dataContainerType, p_args[0]);
				}
			}
		}

		public void UpdateAllConnectorsRepresentation()
		{
			UpdateAllConnectorsRepresentation(_dictConnectorInstances, _dictBusinessObjectInstances);
		}

		/// <summary>
		/// Both maps must be present; each connector is then judged against the given object map,
		/// which may belong to another form.
		/// </summary>
		public void UpdateAllConnectorsRepresentation(Dictionary<Connector.ConnectorType, Dictionary<string, Connector>> p_dictConnectorInstances, Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> p_dictBusinessObjectInstances, bool p_immediately = true)
		{
			if (p_dictConnectorInstances == null)
			{
				return;
			}

			if (p_dictBusinessObjectInstances == null)
			{
				return;
			}

			foreach (var dict_connectorsPerType in p_dictConnectorInstances)
			{
				foreach (var connectorInstance in dict_connectorsPerType.Value.Values)
				{
					UpdateConnectorRepresentation(connectorInstance, p_dictBusinessObjectInstances);
				}
			}
		}

		public void UpdateConnectorRepresentation(Connector p_connector)
		{
			UpdateConnectorRepresentation(p_connector, _dictBusinessObjectInstances);
		}

		/// <summary>
		/// Decides whether a connector shows. Transaction connectors are hidden whenever portfolios
		/// are filtered out. Other connectors show only if each endpoint found in the map is
		/// activated, exists at the current step and passes its per-object filter.
		/// </summary>
		public void UpdateConnectorRepresentation(Connector p_connector, Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> p_dictBusinessObjectInstances)
		{
			bool shouldRender = true;

			if (p_connector.GetConnectorType() == Connector.ConnectorType.TRANSACTION_CONNECTOR && !_dictFilteredBusinessObjectTypes[BusinessObject.BusinessObjectType.PORTFOLIO])
			{
				bool portfolionSeclected = p_connector.DoesExistInStep((int)_cardData.currentStep);
				if (!portfolionSeclected || !_dictFilteredBusinessObjectTypes[BusinessObject.BusinessObjectType.PORTFOLIO])
				{
					shouldRender = false;
				}
			}
			else
			{
				for (int i = 0; i < p_connector.GetListConnectedBOInfo().Count; i++)
				{
					BusinessObject.BusinessObjectType businessObjectType = p_connector.GetListConnectedBOInfo()[i].businessObjectType;
					Dictionary<string, BusinessObject> dictBusinessObjectsPerType = null;
					// An endpoint whose type has no map at all is skipped and does not hide the
					// connector.
					if (p_dictBusinessObjectInstances.TryGetValue(businessObjectType, out dictBusinessObjectsPerType))
					{
						string businessObjectUniqueID = p_connector.GetListConnectedBOInfo()[i].businessObjectUniqueID;
						BusinessObject businessObject = null;
						if (dictBusinessObjectsPerType.TryGetValue(businessObjectUniqueID, out businessObject))
						{
							// This indexes the per-object filter directly, so each rendered
							// endpoint needs a filter entry under its own type and ID.
							if (businessObject.IsActivated() &&
								businessObject.DoesExistInStep(Mathf.CeilToInt(_cardData.roundedCurrentStepInPage)) &&
								_dictFilteredBusinessObjects[businessObject.GetBusinessObjectType()][businessObject.GetUniqueID()])
							{
								continue;
							}
							else
							{
								shouldRender = false;
								break;
							}
						}
						else
						{
							// A missing endpoint instance hides the connector; the loop continues,
							// but nothing sets the flag back to true.
							shouldRender = false;
						}
					}
				}
			}

			if (shouldRender)
			{
				// A connector that should render is activated whether or not portfolios are shown.
				p_connector.Activate(true);

				// Line points are refreshed only for connectors that will be drawn.
				p_connector.UpdateLinePoints();

				switch (p_connector.GetConnectorType())
				{
					// Equity pairs refresh their sigma text for the current step and reposition
					// their reliability label.
					case Connector.ConnectorType.EQUITY_PAIR_CONNECTOR:
						(p_connector as EquityPairConnector).UpdateSigmaVarianceText(_cardData.roundedCurrentStepInPage);
						(p_connector as EquityPairConnector).UpdateReliabilityTextPosition();
						break;
					case Connector.ConnectorType.TRANSACTION_CONNECTOR:
						TransactionConnector transactionConnector = p_connector as TransactionConnector;
						string connectedPositionUniqueId = transactionConnector.GetData().GetConnectedPositionUniqueID();
						// The connected position must be registered in this form's own instance
						// map, even when another map was passed in.
						Position connectedPositionInstance = _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.POSITION][connectedPositionUniqueId] as Position;
						// Takes the position's interior RGB while keeping the connector's current
						// alpha.
						transactionConnector.SetLineColor(new Color(
							connectedPositionInstance.GetShapeInteriorColor().r,
							connectedPositionInstance.GetShapeInteriorColor().g,
							connectedPositionInstance.GetShapeInteriorColor().b,
							transactionConnector.GetConnectorColor().a));
						break;
				}

				// Keep the connector lines inside the card data field
				Vector2 _sizeDeducingLine = _cardData.cardSize;
				// Same inset as in AddConnector: size reduced by 0.5775 per axis and position
				// shifted by 0.28875.
				_sizeDeducingLine.x -= 0.0825f * 7;// Magic number for Connector line seize deducing
				_sizeDeducingLine.y -= 0.0825f * 7;// Magic number for Connector line seize deducing
				Vector3 _positionDeducingLine = _cardData.cardPosition;
				_positionDeducingLine.x -= 0.0825f * 3.5f;// Magic number for Connector line seize deducing
				_positionDeducingLine.y -= 0.0825f * 3.5f;// Magic number for Connector line seize deducing
				p_connector.UpdateGraphicsRendering(_positionDeducingLine, _sizeDeducingLine);
			}
			else
			{
				// Hidden connectors are only deactivated; they stay registered and pooled.
				p_connector.Activate(false);
			}
		}

		public void SetConnectorCollidersEnabled(bool p_enabled)
		{
			_connectorCollidersEnabled = p_enabled;

			if (_dictConnectorInstances == null)
			{
				return;
			}

			foreach (var dict_connectorsPerType in _dictConnectorInstances)
			{
				foreach (var connectorInstance in dict_connectorsPerType.Value.Values)
				{
					connectorInstance.SetInputListenerColliderEnabled(p_enabled);
				}
			}
		}

		/// <summary>
		/// Re-resolves the endpoints of every connector, for use after objects are added or
		/// removed.
		/// </summary>
		public void UpdateConnectorsConnections()
		{
			if (_dictConnectorInstances == null)
			{
				return;
			}

			foreach (var dict_connectorsPerType in _dictConnectorInstances)
			{
				foreach (var connectorInstance in dict_connectorsPerType.Value.Values)
				{
					UpdateConnectorConnectedBusinessObjects(connectorInstance);
				}
			}
		}

		/// <summary>
		/// Resolves a connector's stored endpoint IDs to live instances, skipping any that are
		/// missing.
		/// </summary>
		public void UpdateConnectorConnectedBusinessObjects(Connector p_connector)
		{
			List<ConnectedBusinessObjectInfo> connectedBusinessObjectIDs = p_connector.GetListConnectedBOInfo();
			List<BusinessObject> connectedBusinessObjects = new List<BusinessObject>();

			for (int i = 0; i < connectedBusinessObjectIDs.Count; i++)
			{
				BusinessObject.BusinessObjectType businessObjectType = connectedBusinessObjectIDs[i].businessObjectType;
				string uniqueID = connectedBusinessObjectIDs[i].businessObjectUniqueID;
				BusinessObject businessObject = GetBusinessObjectByUniqueID(businessObjectType, uniqueID);
				if (businessObject != null)
				{
					connectedBusinessObjects.Add(businessObject);
				}
			}

			// With fewer than two live endpoints, the connector keeps whatever endpoint set it
			// already had.
			if (connectedBusinessObjects.Count < 2)
			{
				return;
			}

			p_connector.SetConnectedBusinessObjects(connectedBusinessObjects);
		}

		/// <summary>
		/// Scales each connector's own alpha. For example, a connector alpha of 0.5 with a p_alpha
		/// of 0.4 draws at 0.2.
		/// </summary>
		public void SetAllConnectorsAlpha(float p_alpha)
		{
			if (_dictConnectorInstances == null)
			{
				return;
			}

			foreach (var dict_connectorsPerType in _dictConnectorInstances)
			{
				foreach (var connectorInstance in dict_connectorsPerType.Value.Values)
				{
					connectorInstance.SetLineRendererColor(new Color(
						connectorInstance.GetConnectorColor().r,
						connectorInstance.GetConnectorColor().g,
						connectorInstance.GetConnectorColor().b,
						connectorInstance.GetConnectorAlpha() * p_alpha));
				}
			}
		}

		/// <summary>
		/// Unlike SetAllConnectorsAlpha, this writes p_alpha directly as the line alpha, ignoring
		/// the connector's own.
		/// </summary>
		public void SetConnectorsAlphaForType(Connector.ConnectorType p_connectorType, float p_alpha)
		{
			if (_dictConnectorInstances == null)
			{
				return;
			}

			if (!_dictConnectorInstances.ContainsKey(p_connectorType))
			{
				return;
			}

			foreach (var kv in _dictConnectorInstances[p_connectorType])
			{
				kv.Value.SetLineColor(new Color(
					kv.Value.GetConnectorColor().r,
					kv.Value.GetConnectorColor().g,
					kv.Value.GetConnectorColor().b,
					p_alpha));
			}
		}

		/// <summary>
		/// Switches every equity-pair connector into its sigma state; with none registered, even
		/// the flag is left unchanged.
		/// </summary>
		public void ShowSigma()
		{
			if (_dictConnectorInstances == null)
			{
				return;
			}

			if (!_dictConnectorInstances.ContainsKey(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR))
			{
				return;
			}

			_showSigma = true;

			foreach (var kv in _dictConnectorInstances[Connector.ConnectorType.EQUITY_PAIR_CONNECTOR])
			{
				(kv.Value as EquityPairConnector).SetConnectorState(EquityPairConnector.ConnectorState.SIGMA);
			}
		}

		/// <summary>
		/// Returns every equity-pair connector to the plain state, under the same precondition as
		/// ShowSigma.
		/// </summary>
		public void HideSigma()
		{
			if (_dictConnectorInstances == null)
			{
				return;
			}

			if (!_dictConnectorInstances.ContainsKey(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR))
			{
				return;
			}

			_showSigma = false;

			foreach (var kv in _dictConnectorInstances[Connector.ConnectorType.EQUITY_PAIR_CONNECTOR])
			{
				(kv.Value as EquityPairConnector).SetConnectorState(EquityPairConnector.ConnectorState.NONE);
			}
		}

		/// <summary>
		/// Finds or lazily creates the connector container under this form, with an identity local
		/// transform so children keep their local coordinates.
		/// </summary>
		private Transform GetConnectorsParentTransform()
		{
			// A plain name makes Transform.Find search direct children only.
			Transform parentTransform = transform.Find("ConnectorsParent");
			if (parentTransform == null)
			{
				parentTransform = new GameObject("ConnectorsParent").transform;
				parentTransform.parent = this.transform;
				parentTransform.localPosition = Vector3.zero;
				parentTransform.localRotation = Quaternion.identity;
				parentTransform.localScale = Vector3.one;
			}

			return parentTransform;
		}

		/// <summary>
		/// Creates one named child container per connector type under the shared connector
		/// container.
		/// </summary>
		private Transform GetConnectorsParentTransformForType(Connector.ConnectorType p_connectorType)
		{
			Transform connectorsParentTransform = GetConnectorsParentTransform();

			string parentTransformName = "";
			switch (p_connectorType)
			{
				case Connector.ConnectorType.EQUITY_PAIR_CONNECTOR:
					parentTransformName = "EquityPairConnectorsParent";
					break;
				case Connector.ConnectorType.GROUP_CONNECTOR:
					parentTransformName = "GroupConnectorsParent";
					break;
				case Connector.ConnectorType.TRANSACTION_CONNECTOR:
					parentTransformName = "TransactionConnectorsParent";
					break;
			}

			Transform parentTransform = connectorsParentTransform.Find(parentTransformName);
			if (parentTransform == null)
			{
				parentTransform = new GameObject(parentTransformName).transform;
				parentTransform.parent = connectorsParentTransform;
				parentTransform.localPosition = Vector3.zero;
				parentTransform.localRotation = Quaternion.identity;
				parentTransform.localScale = Vector3.one;
			}

			return parentTransform;
		}

		/// <summary>
		/// Finds or creates the business object container, in the same way as the connector
		/// container.
		/// </summary>
		private Transform GetBusinessObjectsParentTransform()
		{
			Transform parentTransform = transform.Find("BusinessObjectsParent");
			if (parentTransform == null)
			{
				parentTransform = new GameObject("BusinessObjectsParent").transform;
				parentTransform.parent = this.transform;
				parentTransform.localPosition = Vector3.zero;
				parentTransform.localRotation = Quaternion.identity;
				parentTransform.localScale = Vector3.one;
			}

			return parentTransform;
		}

		protected Transform GetBusinessObjectsParentTransformForType(BusinessObject.BusinessObjectType p_businessObjectType)
		{
			// Cash sits directly under the business object container, with no per-type child.
			if (p_businessObjectType == BusinessObject.BusinessObjectType.CASH)
			{
				return GetBusinessObjectsParentTransform();
			}

			Transform businessObjectsParentTransform = GetBusinessObjectsParentTransform();

			string parentTransformName = "";
			switch (p_businessObjectType)
			{
				case BusinessObject.BusinessObjectType.SECURITY:
					parentTransformName = "SecuritiesParent";
					break;
				case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
					parentTransformName = "CompositeIndexesParent";
					break;
				case BusinessObject.BusinessObjectType.PORTFOLIO:
					parentTransformName = "PortfoliosParent";
					break;
				case BusinessObject.BusinessObjectType.POSITION:
					parentTransformName = "PositionsParent";
					break;
			}

			Transform parentTransform = businessObjectsParentTransform.Find(parentTransformName);
			if (parentTransform == null)
			{
				parentTransform = new GameObject(parentTransformName).transform;
				parentTransform.parent = businessObjectsParentTransform;
				parentTransform.localPosition = Vector3.zero;
				parentTransform.localRotation = Quaternion.identity;
				parentTransform.localScale = Vector3.one;
			}

			return parentTransform;
		}

		/// <summary>
		/// Display label for an axis value type; unlisted types get an empty string.
		/// </summary>
		protected string GetNameForAxisValueType(Card.AxisValueType p_axisValueType)
		{
			switch (p_axisValueType)
			{
				case Card.AxisValueType.RISK:
					return "Risk";
				case Card.AxisValueType.RETURN:
					return "Return";
				case Card.AxisValueType.CORRELATION:
					return "Correlation";
				case Card.AxisValueType.SLOPE:
					return "Slope";
				case Card.AxisValueType.EARNINGS_TO_PRICE:
					return "Earnings/Price";
				case Card.AxisValueType.BOOK_TO_MARKET:
					return "Book/Market";
				case Card.AxisValueType.ACCRUAL:
					return "Accrual";
			}

			return "";
		}

		/// <summary>
		/// Recomputes the card's axis min/max from every instance at one step. When a security
		/// group exists at that step, ordinary securities are left out and only groups represent
		/// securities; other types always count.
		/// </summary>
		protected void RecalculateMinMaxAxisValuesFromInstancesForStep(int p_step)
		{
			_cardData.ResetMinMaxRiskReturn();

			bool isSecurityGroupExists = false;
			List<Security> _listSecurities = GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
			if (_listSecurities != null)
			{
				// Only the first group found is tested; if that group is absent at the step,
				// ordinary securities are included.
				Security securityGroup = _listSecurities.Find(x => x.GetSecurityType() == Security.SecurityType.SECURITY_GROUP);
				if (securityGroup != null && securityGroup.DoesExistInStep(p_step))
				{
					isSecurityGroupExists = true;
				}
			}

			// Reads the instance map without a null check, so this requires at least one add since
			// Activate.
			foreach (var dict_instancesPerBO in _dictBusinessObjectInstances)
			{
				foreach (var instance in dict_instancesPerBO.Value)
				{
					BusinessObject businessObject = instance.Value;
					if (businessObject != null)
					{
						if (businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
						{
							Security security = businessObject as Security;
							if (isSecurityGroupExists)
							{
								if (security.GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
								{
									continue;
								}
							}
						}

						//For every StepX and StepY of the BO's data
						float stepXValue = businessObject.GetAxisValueByStep(_cardData.xAxisValueType, p_step);
						float stepYValue = businessObject.GetAxisValueByStep(_cardData.yAxisValueType, p_step);

						_cardData.UpdateMinMaxAxisValues(stepXValue, stepYValue);
					}
				}
			}
		}

		/// <summary>
		/// Applies the complement state to equities that exist at the current step and are
		/// activated. Others pick it up later from card data when AddBusinessObject creates them.
		/// </summary>
		public override void ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType p_graphicComplementType, bool p_playShowAnimation, params object[] p_graphicComponentArgs)
		{
			base.ChangeEquityGraphicComplementState(p_graphicComplementType, p_playShowAnimation);

			if (_dictBusinessObjectInstances == null)
			{
				return;
			}

			if (!_dictBusinessObjectInstances.ContainsKey(BusinessObject.BusinessObjectType.SECURITY))
			{
				return;
			}

			foreach (var kv in _dictBusinessObjectInstances[BusinessObject.BusinessObjectType.SECURITY])
			{
				if ((kv.Value as Security).GetSecurityType() == Security.SecurityType.EQUITY
					&& kv.Value.DoesExistInStep(_cardData.roundedCurrentStepInPage) && kv.Value.IsActivated())
				{
					(kv.Value as Equity).ChangeGraphicComplementState(p_graphicComplementType, p_playShowAnimation, p_graphicComponentArgs);
				}
			}
		}

		/// <summary>
		/// Requests to the AxisForm the compositeIndexes to be added, if there are no composite indexes already present
		/// </summary>
		protected override void RequestCompositeIndexesToAdd()
		{
			// Composite indexes are requested only once, while none are on the card.
			if (GetBusinessObjectListByType<CompositeIndex>(BusinessObject.BusinessObjectType.COMPOSITE_INDEX).Count > 0)
			{
				return;
			}

			onRequestCompositeIndexesToAdd?.Invoke();
		}

		/// <summary>
		/// Adds a security to the card if it found a reason to be added
		/// </summary>
		public override void RequestSecuritiesToAdd()
		{
			// Collects the composite indexes whose first listed security is missing from the card,
			// then raises the request even if the list is empty.
			List<string> securitiesToAdd = new List<string>();
			List<CompositeIndex> compositeIndexes = GetBusinessObjectListByType<CompositeIndex>(BusinessObject.BusinessObjectType.COMPOSITE_INDEX);
			for (int i = 0; i < compositeIndexes.Count; i++) //Loops the CompositeIndex to populate the securitiesToAdd vector
			{
				//Checks for the CompositeIndex if it is rendered, if it has available data and if it has a security relevant
				if (compositeIndexes[i].IsActivated() && compositeIndexes[i].GetIsAvailable() && compositeIndexes[i].GetCompositeIndexVO().listSecurityCUSIP.Count > 0)
				{
					string cusip = compositeIndexes[i].GetCompositeIndexVO().listSecurityCUSIP[0];
					BusinessObject result = GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, cusip);
					if (result == null)//If the security of the index already is present it will not be added
					{
						// The index's own unique ID is sent, not the CUSIP.
						securitiesToAdd.Add(compositeIndexes[i].GetUniqueID());
					}
				}
			}

			onRequestSecuritiesToAdd?.Invoke(securitiesToAdd);
		}

		/// <summary>
		/// Removes a security if the latter has finished it's use
		/// </summary>
		public override void RequestSecuritiesToRemove()
		{
			// Removes each security of a deactivated, available composite index, unless another
			// activated, available index also lists that CUSIP. The entry goes from both the card
			// data list and the instance map.
			List<CompositeIndex> __listCompositeIndexes = GetBusinessObjectListByType<CompositeIndex>(BusinessObject.BusinessObjectType.COMPOSITE_INDEX);
			for (int i = 0; i < __listCompositeIndexes.Count; ++i)
			{
				if (!__listCompositeIndexes[i].IsActivated() && __listCompositeIndexes[i].GetIsAvailable()) //address case when the composite index is removed
				{
					for (int j = 0; j < __listCompositeIndexes[i].GetCompositeIndexVO().listSecurityCUSIP.Count; j++)
					{
						// Locates the CUSIP in the card's serialized security list; securities not
						// in that list are left alone.
						int indexInCardDataSecurityList = _cardData.GetListBusinessObjectDataForType<SecuritySerializedData>(BusinessObject.BusinessObjectType.SECURITY).FindIndex(x => x.cusip == __listCompositeIndexes[i].GetCompositeIndexVO().listSecurityCUSIP[j]);
						if (indexInCardDataSecurityList != -1)
						{
							bool indexIsStillBeingUsed = false;
							for (int k = 0; k < __listCompositeIndexes.Count; k++)
							{
								if (k != i)
								{
									if (__listCompositeIndexes[k].IsActivated() && __listCompositeIndexes[k].GetIsAvailable() && __listCompositeIndexes[k].GetCompositeIndexVO().listSecurityCUSIP.Contains(__listCompositeIndexes[i].GetCompositeIndexVO().listSecurityCUSIP[j]))
									{
										indexIsStillBeingUsed = true;
										break;
									}
								}
							}

							if (!indexIsStillBeingUsed)
							{
								// The card data entry is dropped first and then the instance,
								// which also refreshes every representation.
								_cardData.dictBusinessObjectsData[BusinessObject.BusinessObjectType.SECURITY].RemoveAt(indexInCardDataSecurityList);
								RemoveBusinessObject(BusinessObject.BusinessObjectType.SECURITY, __listCompositeIndexes[i].GetCompositeIndexVO().listSecurityCUSIP[j]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Cancels only the axis label tween; the text alpha tweens are cancelled by
		/// ChangeBusinessObjectTextsState.
		/// </summary>
		protected void ClearTweensAndTimers()
		{
			_axisLabelsAlphaTweenService.CancelTween();
		}
	}
}

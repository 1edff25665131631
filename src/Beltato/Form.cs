/*
 * An abstract Unity component base for a card view. It declares what a form offers: activation and
 * deactivation around a transition, adding, finding, recalculating and removing business objects,
 * card scaling, axis and graphic changes, and input toggling. Most virtual members here do nothing
 * or return null, zero or an empty list, so subclasses supply that behavior. The card data handed
 * to Activate is kept in _cardData, which the axis, graphic and request methods read or write, so
 * Activate has to run before them. The protected Despawn helpers clear an object's events and
 * return it to the matching PoolManager pool.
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
    public abstract class Form : MonoBehaviour
    {
        /// <summary>
        /// Assigned only in Activate. ChangeAxisValueTypes and ChangeEquityGraphicComplementState
        /// write into it, and both request methods query it, so all of them depend on Activate
        /// having run first.
        /// </summary>
        protected CardSerializedData _cardData;

        /// <summary>
        /// Created per form instance by AInitialize and null before that call. The base class
        /// itself starts no tweens with it.
        /// </summary>
        protected ITweenService _formTransitionTweenService;
        /// <summary>
        /// Of the events declared here, the base class raises only onRequestCompositeIndexesToAdd
        /// and onRequestSecuritiesToAdd. The rest are never raised in this class.
        /// </summary>
        public virtual event Action<FormType, FormType, float> onTransitionStep;
        public virtual event Action onRequestCompositeIndexesToAdd;
        public virtual event Action<List<string>> onRequestSecuritiesToAdd;
        public virtual event Action<Vector2, Vector2> onRequestCardSetMinMaxScaling;
        public virtual event Action<BusinessObject> onPressBusinessObject;
        public virtual event Action<BusinessObject> onReleaseBusinessObject;
        public virtual event Action<BusinessObject> onTapBusinessObject;
        public virtual event Action onRequestDisableInput;
        public virtual event Action onRequestEnableInput;

        /// <summary>
        /// Each form gets its own tween service from the factory on the
        /// RenderFrameRateServiceLocator singleton. An override that skips the base call leaves
        /// _formTransitionTweenService null.
        /// </summary>
        public virtual void AInitialize()
        {
            _formTransitionTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        }

        /// <summary>
        /// The base implementation only stores the card data. The previous form type, its args, the
        /// data args and the finish callback are ignored, so p_finishTransitionCallback is never
        /// invoked here.
        /// </summary>
        public virtual void Activate(ref CardSerializedData p_cardData, FormType p_previousFormType, object[] p_previousFormArgs, Action p_finishTransitionCallback, params object[] p_dataArgs)
        {
            _cardData = p_cardData;
        }

        /// <summary>
        /// The base returns null rather than an array, so callers of a form that does not override
        /// this must handle null.
        /// </summary>
        public virtual object[] Deactivate(FormType p_nextFormType = FormType.NONE)
        {
            return null;
        }

        public virtual BusinessObject AddBusinessObject(BusinessObjectSerializedData p_businessObjectData, params object[] p_dataArg)
        {
            return null;
        }

        public virtual void CreateFormBusinessObjects(CardSerializedData p_cardData, params object[] p_args)
        {
        }

        public virtual void RemoveBusinessObject(BusinessObject.BusinessObjectType p_businessObjectType, string p_businessObjectUniqueID, bool p_updateView = true)
        {
        }

        public virtual void RemoveBusinessObject(object p_businessObjectInstance, bool p_updateView = true)
        {
        }
        
        /// <summary>
        /// Returns a new empty list rather than null, so callers can iterate the result without a
        /// null check even on a form that does not override it.
        /// </summary>
        public virtual List<T> GetBusinessObjectListByType<T>(BusinessObject.BusinessObjectType p_businessObjectType)
        {
            return new List<T>();
        }

        public virtual List<T> GetListOfAllBusinessObjects<T>()
        {
            return new List<T>();
        }

        public virtual BusinessObject GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType p_businessObjectType, string p_uniqueID)
        {
            return null;
        }

        public virtual object GetActivePortfolioObject()
        {
            return null;
        }

        public virtual void RecalculateBusinessObjectDataForType(BusinessObject.BusinessObjectType p_businessObjectType,
            List<object> p_listBusinessObjectDataContainer, DataContainerType p_dataContainerType)
        {
        }

        public virtual void RecalculateBusinessObjectData(object p_businessObject, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
        }

        public virtual void ClearFormObjects()
        {
        }

        public virtual void UpdateCardData()
        {
        }

        public virtual int GetNumberOfActivatedTiles()
        {
            return 0;
        }

        public virtual void DeactivateAllActiveTiles()
        {
        }

        public virtual void ScaleCardToShowAllBusinessObjects(bool p_playTransition, float p_duration, EaseType p_ease, Action p_callbackTransitionFinish = null)
        {
        }

        public virtual void SetCardScaleAndRecalculateObjectsPositions(Vector2 p_minScale, Vector2 p_maxScale, bool p_playTransition,
            float p_duration, Action p_callbackTransitionFinish = null)
        {
        }

        public virtual void StopCardScaling()
        {
        }

        public virtual void SetAlpha(float p_alpha)
        {
        }

        /// <summary>
        /// Only the stored axis types are updated here. None of the three callbacks is invoked in
        /// the base implementation.
        /// </summary>
        public virtual void ChangeAxisValueTypes(Card.AxisValueType p_xAxisValueType, Card.AxisValueType p_yAxisValueType,
            Action<float> p_callbackTransitionAlpha = null, Action p_callbackChangeRulerText = null, Action p_callbackTransitionFinish = null)
        {
            _cardData.xAxisValueType = p_xAxisValueType;
            _cardData.yAxisValueType = p_yAxisValueType;
        }
        
        public virtual void ChangeAxisMinMaxForStep(float p_step)
        {
        }

        /// <summary>
        /// Records the complement type in _cardData only. p_playShowAnimation and the component
        /// args are unused at this level.
        /// </summary>
        public virtual void ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType p_graphicComplementType,
            bool p_playShowAnimation, params object[] p_graphicComponentArgs)
        {
            _cardData.equityGraphicComplementState = p_graphicComplementType;
        }

        protected virtual void RequestCompositeIndexesToAdd()
        {
            // Returns early when the card already holds at least one composite index entry, so the
            // event fires only for a card with none. With 0 entries the request is raised; with 2
            // it is skipped.
            if (_cardData.GetListBusinessObjectDataForType<CompositeIndexSerializedData>(BusinessObject.BusinessObjectType.COMPOSITE_INDEX).Count > 0)
            {
                return;
            }
            
            onRequestCompositeIndexesToAdd?.Invoke();
        }

        /// <summary>
        /// Builds the list of index codes to request securities for. A code is added only when its
        /// index is selected and the card has no securities at all. Example: indexes A (selected)
        /// and B (not selected) with no securities give [A.code]; the same indexes with one
        /// security give an empty list.
        /// </summary>
        public virtual void RequestSecuritiesToAdd()
        {
            List<string> _activeCodes = new List<string>();
            List<SecuritySerializedData> _securityListData = _cardData.GetListBusinessObjectDataForType<SecuritySerializedData>(BusinessObject.BusinessObjectType.SECURITY);
            List<CompositeIndexSerializedData> _indexListData =  _cardData.GetListBusinessObjectDataForType<CompositeIndexSerializedData>(BusinessObject.BusinessObjectType.COMPOSITE_INDEX);

            // If you have an index active, select its code to request securities for it, otherwise fetch all
            for (int i = 0; i < _indexListData.Count; i++)
            {
                // If you have securities activated, don't request their related indexes
                if (_indexListData[i].isSelected && _securityListData.Count == 0)
                {
                    _activeCodes.Add(_indexListData[i].code);
                }
            }

            // Fires even when the list is empty, for example when no index is selected or
            // securities already exist.
            onRequestSecuritiesToAdd?.Invoke(_activeCodes);
        }

        public virtual void RequestSecuritiesToRemove()
        {
        }

        public virtual void DisableFormAllInputs()
        {
        }

        public virtual void EnableAllFormInputs()
        {
        }

        /// <summary>
        /// Clears the object's events first so a pooled instance keeps no old handlers. The type
        /// switch then picks the pool. Every pooled branch disables child colliders before
        /// despawning, and an equity also despawns its current graphic complement. Security types
        /// and business object types not listed here have their events cleared but are not
        /// despawned.
        /// </summary>
        protected void DespawnBusinessObjectInstance(BusinessObject p_businessObject)
        {
            p_businessObject.ClearEvents();

            switch (p_businessObject.GetBusinessObjectType())
            {
                case BusinessObject.BusinessObjectType.SECURITY:
                    // The cast to Security is valid because this branch runs only for the SECURITY
                    // business object type. Each sub-branch reads the security type again to
                    // choose among the EQUITY, ETF, MUTUAL_FUND and SECURITY_GROUP pools.
                    if (((Security)p_businessObject).GetSecurityType() == Security.SecurityType.EQUITY)
                    {
                        ((Equity)p_businessObject).DespawnCurrentGraphicComplement();
                        p_businessObject.SetChildrenColliderEnabled(false);

                        PoolManager.Instance.Despawn(PoolManager.PoolType.EQUITY, p_businessObject.gameObject);
                    }
                    else if(((Security)p_businessObject).GetSecurityType() == Security.SecurityType.ETF)
                    {
                        p_businessObject.SetChildrenColliderEnabled(false);

                        PoolManager.Instance.Despawn(PoolManager.PoolType.ETF, p_businessObject.gameObject);
                    }
                    else if(((Security)p_businessObject).GetSecurityType() == Security.SecurityType.MUTUAL_FUNDS)
                    {
                        p_businessObject.SetChildrenColliderEnabled(false);

                        PoolManager.Instance.Despawn(PoolManager.PoolType.MUTUAL_FUND, p_businessObject.gameObject);
                    }
                    else if(((Security)p_businessObject).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                    {
                        p_businessObject.SetChildrenColliderEnabled(false);

                        PoolManager.Instance.Despawn(PoolManager.PoolType.SECURITY_GROUP, p_businessObject.gameObject);
                    }
                    break;

                case BusinessObject.BusinessObjectType.PORTFOLIO:
                    // Portfolios of any non-BLANK type share the PORTFOLIO pool. BLANK portfolios
                    // go back to their own BLANK_PORTFOLIO pool.
                    if(((Portfolio)p_businessObject).GetPortfolioData().portfolioType != PortfolioType.BLANK)
                    {
                        p_businessObject.SetChildrenColliderEnabled(false);

                        PoolManager.Instance.Despawn(PoolManager.PoolType.PORTFOLIO, p_businessObject.gameObject);
                    }
                    else
                    {
                        p_businessObject.SetChildrenColliderEnabled(false);

                        PoolManager.Instance.Despawn(PoolManager.PoolType.BLANK_PORTFOLIO, p_businessObject.gameObject);
                    }
                    break;

                case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
                    p_businessObject.SetChildrenColliderEnabled(false);

                    PoolManager.Instance.Despawn(PoolManager.PoolType.COMPOSITE_INDEX, p_businessObject.gameObject);
                    break;

                case BusinessObject.BusinessObjectType.POSITION:
                    p_businessObject.SetChildrenColliderEnabled(false);

                    PoolManager.Instance.Despawn(PoolManager.PoolType.POSITION, p_businessObject.gameObject);
                    break;

                case BusinessObject.BusinessObjectType.CASH:
                    p_businessObject.SetChildrenColliderEnabled(false);

                    PoolManager.Instance.Despawn(PoolManager.PoolType.CASH, p_businessObject.gameObject);
                    break;
            }
        }

        /// <summary>
        /// Connectors only have their events cleared and are despawned by connector type. Unlike
        /// business objects, no colliders are touched. Unlisted connector types are left
        /// undespawned.
        /// </summary>
        protected void DespawnConnector(Connector p_connector)
        {
            p_connector.ClearEvents();
            
            switch (p_connector.GetConnectorType())
            {
                case Connector.ConnectorType.EQUITY_PAIR_CONNECTOR:
                    PoolManager.Instance.Despawn(PoolManager.PoolType.EQUITY_PAIR_CONNECTOR, p_connector.gameObject);
                break;

                case Connector.ConnectorType.GROUP_CONNECTOR:
                    PoolManager.Instance.Despawn(PoolManager.PoolType.GROUP_CONNECTOR, p_connector.gameObject);
                break;

                case Connector.ConnectorType.TRANSACTION_CONNECTOR:
                    PoolManager.Instance.Despawn(PoolManager.PoolType.TRANSACTION_CONNECTOR, p_connector.gameObject);
                break;
            }                               
        }

        /// <summary>
        /// The pool is chosen from the tile's serializedData cast to SecuritySerializedData. EQUITY
        /// goes to STACKED_TILE and any other security type goes to ETF_STACKED_TILE. If
        /// serializedData is some other type, the cast throws InvalidCastException.
        /// </summary>
        protected void DespawnStackedTile(StackedTileData p_stackedTileObject)
        {
            p_stackedTileObject.ClearEvents();

            switch (((SecuritySerializedData)p_stackedTileObject.serializedData).securityType)
            {
                case Security.SecurityType.EQUITY:
                    PoolManager.Instance.Despawn(PoolManager.PoolType.STACKED_TILE, p_stackedTileObject.gameObject);

                    break;

                default:
                        PoolManager.Instance.Despawn(PoolManager.PoolType.ETF_STACKED_TILE, p_stackedTileObject.gameObject);

                    break;
            }
        }
        
        // TABLE
        protected void DespawnTableLine(GameObject p_tableLineObject)
        {
            // The line is detached from its parent and its highlight, data list and click
            // listeners are reset, so a reused line brings no earlier state or handlers with it.
            p_tableLineObject.transform.SetParent(null);
            p_tableLineObject.GetComponent<TableObjectManager>().SetHighlightState(false);
            p_tableLineObject.GetComponent<TableObjectManager>().ClearDataList();
            p_tableLineObject.GetComponent<Button>().onClick.RemoveAllListeners();
            
            PoolManager.Instance.Despawn(PoolManager.PoolType.TABLE_LINE, p_tableLineObject);
        }

        protected void DespawnTableTagTitle(GameObject p_tableTagTitleObject)
        {
            // Detached and stripped of its events and clone before pooling, in the same way as
            // table lines.
            p_tableTagTitleObject.transform.SetParent(null);
            p_tableTagTitleObject.GetComponent<DataGroupManager>().ClearEvents();
            p_tableTagTitleObject.GetComponent<DataGroupManager>().ClearClone();
            
            PoolManager.Instance.Despawn(PoolManager.PoolType.TABLE_TAG_TITTLE, p_tableTagTitleObject);
        }

        protected void DespawnTableTagData(GameObject p_tableTagDataObject)
        {
            // Only detached before despawning; this object type gets no further reset here.
            p_tableTagDataObject.transform.SetParent(null);

            PoolManager.Instance.Despawn(PoolManager.PoolType.TABLE_TAG_DATA, p_tableTagDataObject);
        }
    }
}

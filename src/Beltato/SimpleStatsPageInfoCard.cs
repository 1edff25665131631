/*
 * Opens an info card over a selected stats-page business object and closes it again with a
 * cross-fade. Opening hides the selected object, records its position, moves the card there and
 * spawns a pooled StatsPageBusinessObject copy parented to the card; the copy fades out as the
 * card fades in. Closing animates the copy back toward the recorded position. On completion it
 * disables the card, reactivates the original and despawns the copy. The portfolio name is built
 * from play mode, scenario, level and play date.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Beltato.Static;

namespace Beltato
{
	public class SimpleStatsPageInfoCard : SimpleInfoCard 
	{
		private List<SimpleBusinessObject> _listSimpleBO;
        private Vector3 _analysedSimpleBOOriginalPosition;
		private LevelToModuleTranslator _levelToModuleTranslator;
		
		public override void SetInteractable(bool p_value)
		{
			base.SetInteractable( p_value );
		}
		
		protected override void UpdatePorftolioNameText( UserPerformanceVO p_userPerformanceVO )
		{
			string strPortfolioName = "";
			
			// Enum.Parse throws if playMode names no ModeType member.
			ModeType playModeEnum = ( ModeType ) Enum.Parse( typeof( ModeType ), p_userPerformanceVO.playMode );
			string dateString = string.Empty;
			// The date is shown in yyyy/MM/dd form.
			string usedDate = p_userPerformanceVO.datePlayed.ToString( "yyyy-MM-dd" ).Replace( "-", "/" );
			// Only LEARN plays with a non-negative scenario get the "Lab {level}" prefix. For
			// example, scenario 1 at level 3 yields "Momentum " followed by "Lab 3 - " and the
			// date.
			if (playModeEnum == ModeType.LEARN && p_userPerformanceVO.scenario >= 0)
			{
				var nameOfLab = string.Format( "{0} {1}", "Lab", p_userPerformanceVO.level.ToString() );
				dateString = string.Format(  "{0} - {1}", nameOfLab, usedDate );
			}
			else
			{
				dateString = string.Format(  " - {0}", usedDate);
			}

			switch( p_userPerformanceVO.scenario )
			{
				case 0: 
					strPortfolioName = "Freeform Investing" + dateString;
					break;
				case 1: 
					strPortfolioName = "Momentum " + dateString;
					break;
				case 2: 
					strPortfolioName = "Pairs Trading " + dateString;
					break;
				case 3: 
					strPortfolioName = "Value Investing " + dateString;
					break;
				case 4: 
					strPortfolioName = "Accrual Investing " + dateString;
					break;
				// Any scenario outside 0–4, including negatives, builds the name from the level
				// through the translator that OpenSimpleInfoCard creates, so this branch needs a
				// prior open.
				default:
					strPortfolioName = _levelToModuleTranslator.GetExperimentModuleNameByLevel(p_userPerformanceVO.level) + " Lab " + _levelToModuleTranslator.GetExperimentModuleLabNumberByLevel(p_userPerformanceVO.level) + dateString;
					break;
			}

			_portfolioNameText.text = strPortfolioName;
		}
		
		protected override void UpdatePopupInformation( UserPerformanceVO p_userPerformanceVO )
		{	
			base.UpdatePopupInformation( p_userPerformanceVO );
		}
		
		public void OpenSimpleInfoCard( StatsPageBusinessObject p_simpleBusinessObject, StrategyType p_strategyType )
		{	
			OpenInfoCard();

			// Created lazily on the first open and reused on later opens.
			if (_levelToModuleTranslator == null)
            {
                _levelToModuleTranslator = new LevelToModuleTranslator();
            }

			if ( onStartOpenInfoCard != null )
			{
				onStartOpenInfoCard();
			}
			
			// The selected object is stored before the animation starts, because the animation
			// reads _analysedSimpleBO.
			_isOpened = true;
			
			_analysedSimpleBO = p_simpleBusinessObject;
			_strategyType = p_strategyType;
			
			UpdatePopupInformation( _analysedSimpleBO.GetBusinessObjectUserPerformanceVO() );
			
			StartOpenSimpleInfoCardAnimation();
		}
		
		private void StartOpenSimpleInfoCardAnimation()
		{
			// The original is hidden while the pooled copy stands in for it, and its position is
			// saved so closing can return there.
			_analysedSimpleBO.gameObject.SetActive( false );
			
			_analysedSimpleBOOriginalPosition = _analysedSimpleBO.transform.position;
			
			Vector3 openPosition = _analysedSimpleBO.transform.position;
			
			transform.position = openPosition;
			
			EnableInfoCard( true );
			
			_listSimpleBO = new List<SimpleBusinessObject>();
			
			// The copy is built from the same performance data and parented to the card so it
			// moves with it; its info text is hidden.
			StatsPageBusinessObject simpleBO = PoolManager.Instance.Spawn<StatsPageBusinessObject>( PoolManager.PoolType.STATS_PAGE_BUSINESS_OBJECT );
			simpleBO.AInitialize(_analysedSimpleBO.GetBusinessObjectUserPerformanceVO() );
			simpleBO.transform.SetParent( transform );
			simpleBO.transform.position = _analysedSimpleBO.transform.position;
			simpleBO.ShowInfoText( false );
			_listSimpleBO.Add( simpleBO );
			
			List<Vector3> listSimpleBOOpenPosition1 = new List<Vector3>();
			listSimpleBOOpenPosition1.Add( _investmentStrategyIcon.transform.localPosition );
			
			List<Vector3> listSimpleBOOpenScale = new List<Vector3>();
			listSimpleBOOpenScale.Add( Vector3.one );
			
			if ( _closeButton != null )
			{
				// The close button stays disabled during the open animation and is re-enabled in
				// its completion callback, so closing cannot start mid-open.
				_closeButton.IsEnabled = false;
				_closeButtonIconMaterial.enabled = true;
			}

			StartShowInfoCardAnimationWithSimpleBO( openPosition, _listSimpleBO, listSimpleBOOpenScale, 
				() =>
				{
					if ( _closeButton != null )
					{
						_closeButton.IsEnabled = true;
					}

					if ( onFinishOpenInfoCard != null )
					{
						onFinishOpenInfoCard();
					}
				}, 
				( p_value ) =>
				{
					( _listSimpleBO[0] as StatsPageBusinessObject ).SetAlpha( 1 - p_value );
					// Cross-fade: at progress 0.25 the copy has alpha 0.75 and the card 0.25.
					SetAlpha( p_value );
				} );
		}
		
		
		public override void CloseInfoCard()
		{
			if ( onStartCloseInfoCard != null )
			{
				onStartCloseInfoCard();
			}
			
			StartCloseInfoCardAnimation();
		}
		
		private void StartCloseInfoCardAnimation()
		{
			List<Vector3> listSimpleBOClosePosition = new List<Vector3>();
			listSimpleBOClosePosition.Add( _analysedSimpleBOOriginalPosition );
			
			List<Vector3> listSimpleBOCloseScale = new List<Vector3>();
			// The target scale is the original object's local scale.
			listSimpleBOCloseScale.Add( _analysedSimpleBO.transform.localScale );
			
			StartCloseInfoCardAnimationWithSimpleBO( _analysedSimpleBOOriginalPosition, _listSimpleBO, listSimpleBOClosePosition, listSimpleBOCloseScale, 
				() =>
				{
					EnableInfoCard( false );
					
					// The original is shown again and the reference cleared, so
					// GetStatsPageBusinessObject returns null while the card is closed.
					_analysedSimpleBO.gameObject.SetActive( true );
					_analysedSimpleBO = null;
					
					for( int i = 0; i < _listSimpleBO.Count; i++ )
					{
						PoolManager.Instance.Despawn( PoolManager.PoolType.STATS_PAGE_BUSINESS_OBJECT, _listSimpleBO[i].gameObject );
					}
					_listSimpleBO.Clear();
					
					// _isOpened is cleared only after the close fade finishes, not when closing
					// starts.
					_isOpened = false;
					
					if ( onFinishCloseInfoCard != null )
					{
						onFinishCloseInfoCard();
					}
				}, 
				( p_value ) =>
				{
					_listSimpleBO[0].SetAlpha( 1 - p_value );
					SetAlpha( p_value );
				} );
		}
		
		
		public override void SetAlpha( float p_alpha )
		{
			base.SetAlpha( p_alpha );
		}
		
		public StatsPageBusinessObject GetStatsPageBusinessObject()
		{
			// The cast expects the StatsPageBusinessObject that OpenSimpleInfoCard stored.
			return ( StatsPageBusinessObject ) _analysedSimpleBO;
		}
	}
	
	
}

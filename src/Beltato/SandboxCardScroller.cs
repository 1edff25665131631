/* 
	Sandbox Card Scroller
*/
	
using System;
using UnityEngine;

using System.Collections.Generic;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;
using Beltato.Static;

namespace Beltato
{
	public class SandboxCardScroller : MonoBehaviour
	{
	
	/// <summary>
	/// Separate tween service for the intro slide of card copies. StartCardScroller and
	/// CreateCardCopy cancel only this one, so a running hide tween is not touched by them.
	/// </summary>
	private ITweenService _startingAnimationTweenService;
	private ITweenService _hideScrollerCardsTweenService;
	
	//Initialization
	
	
	public event Action onFinishedStartScrollerAnimation;
	
	/// <summary>
	/// Raised by HandleDragOnCard on a quick rightward drag, after input on every scroller card has
	/// been switched off.
	/// </summary>
	public event Action onSwipeRight;
	
	
	
	
	
	private float _distanceBetweenCards = 8.3f;
	/// <summary>
	/// The y value that HideScrollerCards starts its tween from, so cards snap to this height when
	/// hiding begins.
	/// </summary>
	private float _cardsPositionY = -4.4f; // (cards height is 2.8)
	
	
	
	private float _hiddenCardsPositionY = -12; 
	
	
	/// <summary>
	/// Stop count for the chain of copies in CreateCardCopy: once _listCards holds this many cards,
	/// no further copy is made.
	/// </summary>
	private int _numberOfVisibleCards = 3;
	
	
	private List<Card> _listCards = new List<Card> ();
	
	/// <summary>
	/// The copy that is still sliding and not yet in _listCards. It is tracked on its own so a
	/// restart can despawn it, and pending callbacks compare against it to detect that they are
	/// stale.
	/// </summary>
	private Card _slidingCardCopy;
	
	public List<Card> scrollerCards{
		get{return _listCards;}
	}
	
	
	
	
	
	
	/// <summary>
	/// Must run before StartCardScroller, since that method and CreateCardCopy use both tween
	/// services created here.
	/// </summary>
	public void AInitialize ()
	{
		_startingAnimationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create ();
		_hideScrollerCardsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create ();
		_listCards = new List<Card> ();
	}
		
		
		
		
		
		/// <summary>
		/// Returns all earlier cards to the pool and spawns the newest card at p_startingPosition.
		/// It then lets CreateCardCopy build copies one step earlier each, sliding left. Drag input
		/// is enabled and onFinishedStartScrollerAnimation is raised only once that chain ends.
		/// </summary>
		public void StartCardScroller(CardSerializedData p_cardData, Vector3 p_startingPosition){
		
			
			gameObject.SetActive (true);
			
			// Clear cards:
			_startingAnimationTweenService.CancelTween();
			// A copy in mid-slide is not in _listCards yet, so it is despawned here. Setting the
			// field to null makes its pending WaitFrames callback return early.
			if (_slidingCardCopy != null) {
				_slidingCardCopy.Clean ();
				PoolManager.Instance.Despawn (PoolManager.PoolType.CARD, _slidingCardCopy.gameObject);
				_slidingCardCopy = null;
			}
			for (int i = 0; i < _listCards.Count; i++) {
				_listCards [i].Clean ();
				PoolManager.Instance.Despawn (PoolManager.PoolType.CARD, _listCards [i].gameObject);
			}
			_listCards.Clear ();
			
			
			Card __card = PoolManager.Instance.Spawn (PoolManager.PoolType.CARD, null).GetComponent<Card> ();
			
			__card.AInitialize (Card.CardBackgroundType.DEFAULT, Card.BusinessObjectTextsShowType.TICKER, Card.DateShowType.HIDDEN, Card.DateSizeType.SMALL, true, false, false, p_cardData);
			__card.transform.parent = transform;
			__card.transform.localPosition = p_startingPosition; 
			
			
			var eq = __card.GetBusinessObjectListByType<Equity> (BusinessObject.BusinessObjectType.SECURITY);
			for (int i = 0; i < eq.Count; i++) {
				eq [i].ChangeShapeByStep (__card.GetCardCurrentStepInPeriod (), Equity.EquityShapeType.RECTANGLE);
			}
			
			
			_listCards.Add (__card);
			
			
			// Copies are only made while an earlier step exists. At step 0 the scroller finishes
			// at once with this single card.
			if (__card.GetCardCurrentStepInPeriod () - 1 >= 0) {
				CreateCardCopy (0);
			}
			
			// No card copy was created
			else {
				
				EnableCardsInputEvents ();
				if (onFinishedStartScrollerAnimation != null)
					onFinishedStartScrollerAnimation ();
				
			}
				
		}
	
	
		/// <summary>
		/// Makes a copy of the card at p_previousCardIndex, set one step earlier (floored, so step
		/// 4.0 gives 3). The copy slides 8.3 units left, is appended, and the method calls itself
		/// for the next copy. For example, starting at step 5 gives copies at steps 4 and 3,
		/// stopping at three cards. Starting at step 1 gives one copy at step 0 and stops with two
		/// cards.
		/// </summary>
		private void CreateCardCopy(int p_previousCardIndex){
			
			Card __cardCopy = PoolManager.Instance.Spawn (PoolManager.PoolType.CARD, null).GetComponent<Card> ();
			_slidingCardCopy = __cardCopy;
			__cardCopy.AInitialize (Card.CardBackgroundType.DEFAULT, Card.BusinessObjectTextsShowType.TICKER, Card.DateShowType.HIDDEN, Card.DateSizeType.SMALL, true, false, false, _listCards[p_previousCardIndex].GetCardData (true));
			__cardCopy.SetCardCurrentStepInPeriod (Mathf.FloorToInt(__cardCopy.GetCardCurrentStepInPeriod ())-1);
			__cardCopy.UpdateCardObjectsRepresentation ();
			
			var eq = __cardCopy.GetBusinessObjectListByType<Equity> (BusinessObject.BusinessObjectType.SECURITY);
			for (int i = 0; i < eq.Count; i++) {
				eq [i].ChangeShapeByStep (__cardCopy.GetCardCurrentStepInPeriod(), Equity.EquityShapeType.RECTANGLE);
			}
			
			__cardCopy.transform.parent = transform;
			// The copy starts exactly over its source card. The 0.4 z offset keeps the two from
			// overlapping until the slide ends.
			__cardCopy.transform.localPosition = new Vector3 (_listCards [p_previousCardIndex].transform.localPosition.x, _listCards [p_previousCardIndex].transform.localPosition.y, _listCards [p_previousCardIndex].transform.localPosition.z + 0.4f);  // Add a little depth to avoid card overlapping
			
			
			_startingAnimationTweenService.CancelTween();
			
			float __startingPositionX = __cardCopy.transform.localPosition.x;
			float __finalPositionX = __cardCopy.transform.localPosition.x - _distanceBetweenCards; 
				
			// The slide waits three frames, so a restart in between can make this copy stale.
			Timer.WaitFrames(3, () => {
			
			// StartCardScroller despawns and nulls the copy if it runs again during the wait, so
			// this stale callback stops here.
			if (_slidingCardCopy != __cardCopy)
				return;
			
			AudioManager.instance.PlaySwipeLow();
			
			_startingAnimationTweenService.StartNewTween (__startingPositionX, __finalPositionX, 0.45f, EaseType.QUAD_OUT,
			
				(float p_value) => {
					__cardCopy.transform.localPosition = new Vector3(p_value, __cardCopy.transform.localPosition.y, __cardCopy.transform.localPosition.z);
				},
				() => {
					// After the slide the copy no longer overlaps its source, so its z can match
					// the source card again.
					__cardCopy.transform.localPosition = new Vector3(__cardCopy.transform.localPosition.x, __cardCopy.transform.localPosition.y, _listCards [p_previousCardIndex].transform.localPosition.z);  // Restore the original distance to card
					_slidingCardCopy = null;
					_listCards.Add (__cardCopy);
					// The chain ends at the visible-card limit or when the new copy is at step 0,
					// whichever comes first.
					if (_listCards.Count == _numberOfVisibleCards || __cardCopy.GetCardCurrentStepInPeriod () - 1 < 0) {
						EnableCardsInputEvents ();
						if (onFinishedStartScrollerAnimation != null){
							onFinishedStartScrollerAnimation ();
						}
					} else { // There are less card copies than visible cards
						// The next copy is made from the card just appended, so each copy is one
						// step earlier than the last.
						CreateCardCopy (_listCards.Count - 1);
					}
				}
			,TweenLoopType.NONE, UpdateTimeType.UPDATE);
			});
		}




		/// <summary>
		/// Removing before adding keeps each card at exactly one HandleDragOnCard subscription,
		/// even if a card already had one.
		/// </summary>
		private void EnableCardsInputEvents(){
		
			for (int i = 0; i < _listCards.Count; i++) {
				_listCards[i].onDrag -= HandleDragOnCard;
				_listCards[i].onDrag += HandleDragOnCard;
			}
		
		}
		
		private void DisableCardsInputEvents(){
			Debug.Log ("DisableCardsInputEvents");
			for (int i = 0; i < _listCards.Count; i++) {
				_listCards[i].onDrag -= HandleDragOnCard;
			}
		
		}
	
		/// <summary>
		/// A swipe counts only while the drag is updating, within its first 0.3 seconds, with more
		/// than 100 units of rightward movement. Input is then switched off on every card, so one
		/// swipe fires onSwipeRight once. Only StartCardScroller's chain switches input back on.
		/// </summary>
		private void HandleDragOnCard(DragGesture p_dragGesture){
		
			if (p_dragGesture.Phase == ContinuousGesturePhase.Updated && p_dragGesture.ElapsedTime < 0.3f && p_dragGesture.TotalMove.x > 100f) {
				
				AudioManager.instance.PlaySwipeLow();
				
				DisableCardsInputEvents ();
				
				if(onSwipeRight != null)
				onSwipeRight();
				
			}
		
		}
		
		
		/// <summary>
		/// Moves every scroller card from y -4.4 down to -12 over 0.7 seconds, keeping each card's
		/// x and z. It then deactivates the scroller, and StartCardScroller activates it again.
		/// </summary>
		public void HideScrollerCards(){
			
			_hideScrollerCardsTweenService.StartNewTween (_cardsPositionY, _hiddenCardsPositionY, 0.7f, EaseType.LINEAR,
				
				(float p_value) => {
					for(int i=0;i<_listCards.Count;i++){
					
					_listCards[i].transform.localPosition = new Vector3(_listCards[i].transform.localPosition.x, p_value, _listCards[i].transform.localPosition.z);
					}
				},
				() => {
				gameObject.SetActive(false);
				}
			,TweenLoopType.NONE, UpdateTimeType.UPDATE);
			
		}
		
		/// <summary>
		/// Returns the live list itself, the same object exposed through scrollerCards.
		/// </summary>
		public List<Card> GetListCards(){
		
			return _listCards;
		}
	
	public float GetDistanceBetweenCards(){
		
		return _distanceBetweenCards;
	}
	
	public float GetCardsPositionY(){
		
		return _cardsPositionY;
	}
	
}
}

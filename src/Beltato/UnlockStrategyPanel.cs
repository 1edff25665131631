/*
 * Plays an unlock screen for a strategy: fades a panel in, types out its header and description,
 * and animates a dial of two bar groups that slide in, then pulse in width while the dial turns.
 * AInitialize must run before Show, since it creates the two tween services and the type-to-icon
 * table. One tween service drives the panel fade and the other the dial, so StopDialAnimations can
 * cancel the dial loop alone. The owner's AUpdate calls turn the dial once the slide-in has
 * finished, and the continue button stops the typing and raises onContinueClick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;

namespace Beltato {
	public class UnlockStrategyPanel : MonoBehaviour {
		/// <summary>
		/// Inspector pairing of a strategy type with its icon, copied into _dictStrategyUI at
		/// start.
		/// </summary>
		[Serializable]
		public struct StrategyUI {
			public StrategyType strategyType;
			public Sprite strategyIcon;
		}

		/// <summary>
		/// Fraction of the slide-in progress after which the second group starts moving.
		/// </summary>
		const float _secondDialGroupStartAnimationPercentage = 0.2f;

		/// <summary>
		/// Bar widths in the pulse loop run between these two values, 30 to 70.
		/// </summary>
		const float _dialCillinderMaxWidth = 70f;
		const float _dialCillinderMinWidth = 30f;


		[Header("UI")]
		[SerializeField] CanvasGroup _canvasGroup = null;
		[SerializeField] GameObject _dial = null;
		[SerializeField] List<GameObject> _dialGroup1 = null;
		[SerializeField] List<GameObject> _dialGroup2 = null;
		[SerializeField] Image _backgroundImage = null;
		[SerializeField] Image _strategyIconImage = null;
		[SerializeField] Text _headerText = null;
		[SerializeField] Text _descriptionText = null;
		[SerializeField] Button _continueButton = null;

		[Header("Strategy Data")]
		[SerializeField] List<StrategyUI> _listStrategyUI = new List<StrategyUI>();
		Dictionary<StrategyType, StrategyUI> _dictStrategyUI = new Dictionary<StrategyType, StrategyUI>();
        
		/// <summary>
		/// Handles returned by TypeTextByTotalDuration, kept so the continue click can stop both
		/// typing animations.
		/// </summary>
		int _keyTypeText1;
		int _keyTypeText2;

		/// <summary>
		/// Set when the slide-in ends; from then on AUpdate turns the dial.
		/// </summary>
		bool _dialAnimationEnded;

		public event Action onContinueClick;

		ITweenService _animationTweenService;
		ITweenService _dialGroupTweenService;

		/// <summary>
		/// Panel, dial and continue button start hidden or disabled until Show.
		/// </summary>
		public void AInitialize() {
			_animationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_dialGroupTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			
			InitializeStrategyUIDictionary();

			SetContinueInteractable(false);
			_dial.GetComponent<CanvasGroup>().alpha = 0f;
			_canvasGroup.alpha = 0f;

			ListenEvents();
		}

		void InitializeStrategyUIDictionary() {
			// A strategy type listed twice in the inspector makes Add throw ArgumentException, as
			// does a second AInitialize call.
			for (int i = 0; i < _listStrategyUI.Count; i++) {
				_dictStrategyUI.Add(_listStrategyUI[i].strategyType, _listStrategyUI[i]);
			}
		}

		public void AUpdate() {
			if(_dialAnimationEnded) {
				RotateDial();
			}
		}

		/// <summary>
		/// The content is filled before the object is activated; the half-second fade from 0 to 1
		/// and the dial slide-in start together, and p_callbackFinish runs when the fade ends.
		/// </summary>
		public void Show(StrategyType p_strategyType, Action p_callbackFinish = null) {
			ChangeStrategyType(p_strategyType);
			gameObject.SetActive(true);
			
			_animationTweenService.StartNewTween(0, 1, 0.5f, EaseType.CUBIC_OUT, 
				delegate (float p_value) {
					_canvasGroup.alpha = p_value;
				}, p_callbackFinish, TweenLoopType.NONE, UpdateTimeType.UPDATE);
			
			StartDialAnimation();
		}

		/// <summary>
		/// Deactivation and p_callbackFinish wait for the half-second fade to 0, so the fade stays
		/// visible.
		/// </summary>
		public void Hide(Action p_callbackFinish = null) {
			_animationTweenService.StartNewTween(1, 0, 0.5f, EaseType.CUBIC_OUT, 
				delegate (float p_value) {
					_canvasGroup.alpha = p_value;
				}, delegate () {
					gameObject.SetActive(false);
					if (p_callbackFinish != null) {
						p_callbackFinish();
					}
				}, TweenLoopType.NONE, UpdateTimeType.UPDATE);
		}

		void ListenEvents() {
			// Clearing listeners first keeps a repeated ListenEvents call from stacking handlers.
			_continueButton.onClick.RemoveAllListeners();
			_continueButton.onClick.AddListener(
				delegate () {
					ExtensionMethods.StopTextTweenNodule(_keyTypeText1);
					ExtensionMethods.StopTextTweenNodule(_keyTypeText2);

					if(onContinueClick != null) {
						onContinueClick();
					}
				}
			);
		}

		/// <summary>
		/// Change UI for unlocking the specified Strategy type.UI.
		/// </summary>
		/// <param name="p_strategyType">Strategy type.</param>
		public void ChangeStrategyType(StrategyType p_strategyType, Action p_callbackFinish = null) {
			if (!_dictStrategyUI.ContainsKey(p_strategyType)) {
				Debug.LogError(string.Format("Strategy {0} not found.", p_strategyType));
			}

			_strategyIconImage.sprite = _dictStrategyUI[p_strategyType].strategyIcon;

			// Only MOMENTUM sets text: the header types over 2 seconds, then the description is
			// set and typed over 2.5 seconds, and only then is the continue button enabled; the
			// other cases change only the icon.
			switch (p_strategyType) {
				case StrategyType.MOMENTUM:
					_headerText.text = "You have unlocked Momentum Strategy!";

					_keyTypeText1 = _headerText.TypeTextByTotalDuration(0, 2, delegate {
						_descriptionText.text = "Whenever you are ready, you can use this strategy to seek out stocks that are\nmoving significantly in one direction on high volume.\n\nYou now have unlimited access to all lessons for momentum and you can use\nthis strategy in compete mode.";

						_keyTypeText2 = _descriptionText.TypeTextByTotalDuration(0, 2.5f, delegate {
							_continueButton.interactable = true;
						});
					});

					break;
                case StrategyType.PAIRS_TRADING:
                    break;
                case StrategyType.VALUE_INVESTING:
                    break;
                case StrategyType.ACCRUAL:
                    break;
            }
		}

		void SetContinueInteractable(bool p_isInterectable) {
			_continueButton.interactable = p_isInterectable;
		}

		/// <summary>
		/// The current anchored positions are taken as resting places and each is doubled to get
		/// the start, so bars begin twice as far from the anchor; _dialGroup2 needs at least as
		/// many entries as _dialGroup1.
		/// </summary>
		void StartDialAnimation() {
			List<Vector2> _listInitialPosition1 = new List<Vector2>();
			List<Vector2> _listInitialPosition2 = new List<Vector2>();
			List<Vector2> _listFinalPosition1 = new List<Vector2>();
			List<Vector2> _listFinalPosition2 = new List<Vector2>();

			// Save start and final background position for each dial group
			for (int i = 0; i < _dialGroup1.Count; ++i) {
				_listFinalPosition1.Add(_dialGroup1[i].GetComponent<RectTransform>().anchoredPosition);
				_listFinalPosition2.Add(_dialGroup2[i].GetComponent<RectTransform>().anchoredPosition);

				_dialGroup1[i].GetComponent<RectTransform>().anchoredPosition *= 2;
				_dialGroup2[i].GetComponent<RectTransform>().anchoredPosition *= 2;

				_listInitialPosition1.Add(_dialGroup1[i].GetComponent<RectTransform>().anchoredPosition);
				_listInitialPosition2.Add(_dialGroup2[i].GetComponent<RectTransform>().anchoredPosition);
			}

			_dialGroupTweenService.StartNewTween(0, 1, 1, EaseType.LINEAR,
				delegate (float p_value) {
					for (int i = 0; i != _dialGroup1.Count; ++i) {
						// Because the start is twice the rest, start - rest * p equals rest * (2 -
						// p): p = 0 gives twice the rest and p = 1 the rest.
						Vector2 __newAnchoredPosition = _listInitialPosition1[i] - _listFinalPosition1[i] * p_value;
						_dialGroup1[i].GetComponent<RectTransform>().anchoredPosition = __newAnchoredPosition;
						
						// The second group waits until p passes 0.2, then uses 0.2 + p * 0.8, so
						// it jumps to 0.36 of its travel and reaches 1 at p = 1.
						if(p_value > _secondDialGroupStartAnimationPercentage) {
							float __newPercentage = _secondDialGroupStartAnimationPercentage + p_value * (1- _secondDialGroupStartAnimationPercentage);
							__newAnchoredPosition = _listInitialPosition2[i] - _listFinalPosition2[i] * __newPercentage;
							_dialGroup2[i].GetComponent<RectTransform>().anchoredPosition = __newAnchoredPosition;
						}
					}

					_dial.GetComponent<CanvasGroup>().alpha = p_value;
				}, delegate {
					// Rotation starts and the width loop begins with DecreaseDial, whose first run
					// leaves the second group unchanged until p falls to 0.6.
					_dialAnimationEnded = true;
					DecreaseDial(true);
				}, TweenLoopType.NONE, UpdateTimeType.UPDATE
			);
		}

		/// <summary>
		/// Over 0.4 s group one widens from 30 to 70; group two lags, going 46 down to 30 while p
		/// &lt; 0.4, then 30 up to 54. The finish starts DecreaseDial, so the two alternate until
		/// cancelled.
		/// </summary>
		void IncreaseDial(bool p_isFirstAnimation = false) {
			_dialGroupTweenService.StartNewTween(0, 1, 0.4f, EaseType.LINEAR,
				delegate (float p_value) {
					for (int i = 0; i != _dialGroup1.Count; ++i) {
						Vector2 __newSizedelta = new Vector2(_dialCillinderMinWidth + (_dialCillinderMaxWidth-_dialCillinderMinWidth)*p_value, _dialGroup1[i].GetComponent<RectTransform>().sizeDelta.y);
						_dialGroup1[i].GetComponent<RectTransform>().sizeDelta = __newSizedelta;

						Vector2 __auxSizeDelta = new Vector2();
						if (p_value >= 0.4f) {
							__auxSizeDelta = new Vector2(_dialCillinderMinWidth + (_dialCillinderMaxWidth - _dialCillinderMinWidth) * (p_value - 0.4f), _dialGroup2[i].GetComponent<RectTransform>().sizeDelta.y);
							_dialGroup2[i].GetComponent<RectTransform>().sizeDelta = __auxSizeDelta;
						}
						else if (!p_isFirstAnimation) {
							__auxSizeDelta = new Vector2(_dialCillinderMinWidth + (_dialCillinderMaxWidth - _dialCillinderMinWidth) * (1 - (0.6f + p_value)), _dialGroup2[i].GetComponent<RectTransform>().sizeDelta.y);
							_dialGroup2[i].GetComponent<RectTransform>().sizeDelta = __auxSizeDelta;
						}
					}
				}, delegate {
					DecreaseDial();
				}, TweenLoopType.NONE, UpdateTimeType.UPDATE
			);
		}

		/// <summary>
		/// Over 0.4 s p runs from 1 to 0 and group one narrows from 70 to 30; group two goes 54 up
		/// to 70 above 0.6, then 70 down to 46, matching IncreaseDial's 46 start and 54 end so its
		/// width stays continuous.
		/// </summary>
		void DecreaseDial(bool p_isFirstAnimation = false) {
			_dialGroupTweenService.StartNewTween(1, 0, 0.4f, EaseType.LINEAR,
				delegate (float p_value) {
					for (int i = 0; i != _dialGroup1.Count; ++i) {
						Vector2 __newSizedelta = new Vector2(_dialCillinderMinWidth + (_dialCillinderMaxWidth - _dialCillinderMinWidth) * p_value, _dialGroup1[i].GetComponent<RectTransform>().sizeDelta.y);
						_dialGroup1[i].GetComponent<RectTransform>().sizeDelta = __newSizedelta;

						Vector2 __auxSizeDelta = new Vector2();
						if (p_value <= 0.6f) {
							__auxSizeDelta = new Vector2(_dialCillinderMinWidth + (_dialCillinderMaxWidth - _dialCillinderMinWidth) * (p_value + 0.4f), _dialGroup2[i].GetComponent<RectTransform>().sizeDelta.y);
							_dialGroup2[i].GetComponent<RectTransform>().sizeDelta = __auxSizeDelta;
						}
						else if (!p_isFirstAnimation) {
							__auxSizeDelta = new Vector2(_dialCillinderMinWidth + (_dialCillinderMaxWidth - _dialCillinderMinWidth) * (1.6f - p_value), _dialGroup2[i].GetComponent<RectTransform>().sizeDelta.y);
							_dialGroup2[i].GetComponent<RectTransform>().sizeDelta = __auxSizeDelta;
						}
					}
				}, delegate {
					IncreaseDial();
				}, TweenLoopType.NONE, UpdateTimeType.UPDATE
			);
		}

		/// <summary>
		/// Time.deltaTime makes the turn 5 degrees per second on z, whatever the frame rate.
		/// </summary>
		void RotateDial() {
			Vector3 vec = new Vector3(0f, 0f, 5f * Time.deltaTime);
			_dial.transform.eulerAngles -= vec;
		}

		/// <summary>
		/// Only the tween on _dialGroupTweenService is cancelled; the panel fade runs on its own
		/// service and is untouched.
		/// </summary>
		public void StopDialAnimations() {
			_dialGroupTweenService.CancelTween();
		}
	}
}

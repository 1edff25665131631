/*
 * Fades a grid panel in on start and keeps a securities counter and two selection buttons in step
 * with each other. Start runs AInitialize, which creates a tween service, caches the CanvasGroup,
 * hooks up the buttons and dropdowns and then fades in. The CanvasGroup must therefore be on the
 * same object before Start runs. Select None and Select All each disable themselves, enable the
 * other button and rewrite the counter text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Beltato.Optimization.Render;
using Albeza.TweenService;


namespace Beltato
{
    public class GridViewCanvasManager : CanvasScreen
    {
        [Header("Top Panel")]
        [SerializeField] private Dropdown _sectorDropdown;
        [SerializeField] private Dropdown _marketCapDropdown;

        [Header("Bottom Panel")]
        [SerializeField] private Button _selectNoneButton;
        [SerializeField] private Button _selectAllButton;
        [SerializeField] private Text _securitiesCounterText;

        private ITweenService _fadeInOutTweenService;
        private CanvasGroup _gridCanvasGroup;


        private void Start()
        {
            AInitialize();
        }

        /// <summary>
        /// The tween service and CanvasGroup are fetched before Show because the fade reads both;
        /// the arguments are ignored.
        /// </summary>
        public override void AInitialize(params System.Object[] p_args)
        {
            _fadeInOutTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _gridCanvasGroup = GetComponent<CanvasGroup>();
            ListenToButtonsEvents();
            ListenToDropdownsEvents();
            Show();
		}

        public override void Show(params System.Object[] p_args)
        {
            FadeIn();
        }

        public override void Hide(bool p_animated, Action p_callbackFinish)
        {
           
        }

        /// <summary>
        /// Starts from alpha 0 with input blocked, then tweens alpha from 0 to 1 over a duration of
        /// 1 with linear easing. Only the finish callback makes the group interactable again, so
        /// clicks during the fade have no effect.
        /// </summary>
        private void FadeIn()
        {
            _gridCanvasGroup.alpha = 0f;
            _gridCanvasGroup.interactable = false;

            _fadeInOutTweenService.StartNewTween(0f, 1f, 1f, EaseType.LINEAR, p_alpha =>
            {
                _gridCanvasGroup.alpha = p_alpha;

            }, () =>
            {
                _gridCanvasGroup.interactable = true;
            });
        }

        /// <summary>
        /// Produces text such as "0 securities selected" from the given count.
        /// </summary>
        private void ChangeSecuritiesCounterText(int quantity)
        {
            _securitiesCounterText.text = quantity + " securities selected";
        }

        private void ListenToButtonsEvents()
        {
            _selectNoneButton.onClick.AddListener(HandleSelectNoneClick);
            _selectAllButton.onClick.AddListener(HandleSelectAllClick);
        }

        private void ListenToDropdownsEvents()
        {
            _sectorDropdown.onValueChanged.AddListener(HandleSectorDropdownValueChange);
            _marketCapDropdown.onValueChanged.AddListener(HandleMarketCapDropdownValueChange);
        }

        /// <summary>
        /// After either click exactly one of the two buttons stays clickable, so the same choice
        /// cannot be made twice in a row until the other button is used.
        /// </summary>
        private void HandleSelectNoneClick()
        {
            _selectNoneButton.interactable = false;
            _selectAllButton.interactable = true;

            ChangeSecuritiesCounterText(0);
        }

        private void HandleSelectAllClick()
        {
            _selectAllButton.interactable = false;
            _selectNoneButton.interactable = true;

            ChangeSecuritiesCounterText(12);
        }

        private void HandleSectorDropdownValueChange(Int32 p_chosenValue)
        {
        }

        private void HandleMarketCapDropdownValueChange(Int32 p_chosenValue)
        {
        }
    }
}

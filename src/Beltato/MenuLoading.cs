/*
 * Shows a loading message with a percentage that animates toward each reported progress value.
 * Show resets progress to zero and creates the tween service, so it must run before
 * UpdateProgress; tab changes only recolor both texts.
 */
namespace Beltato {
    using Albeza.TweenService;
    using UnityEngine.UI;
    using UnityEngine;
    using Albeza;
    using Optimization.Render;

    /// <summary>
    /// Carries the message that MenuLoadingState.Show displays.
    /// </summary>
    public class MenuLoadingArgs : BaseMenuBodyStateArgs {
        public ModeType mode { get; private set; }

        public string message { get; private set; }

        public MenuLoadingArgs (string p_message) {
            message = p_message;
        }
    }

    public class MenuLoadingState : BaseMenuBodyState {
        [SerializeField] Text _text = null;
        [SerializeField] Text _textProgress = null;

        private ITweenService _tweenService;
        private float _currentProgress;
        private ModeType _currrentTab;
        
        /// <summary>
        /// p_args must be a MenuLoadingArgs; otherwise the as cast yields null and reading message
        /// throws.
        /// </summary>
        public override void Show (BaseMenuBodyStateArgs p_args) {
            _tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            base.Show (p_args);
            _currentProgress = 0;
            UpdateText((p_args as MenuLoadingArgs).message);
            UpdateProgress(_currentProgress);
        }
        public override void SetMenuTab (ModeType p_currentTab) {
            ChangeCurrentTab(p_currentTab);
        }

        public override void ChangeMenuTab (ModeType p_currentTab) {
            ChangeCurrentTab(p_currentTab);
        }

        public void UpdateText (string p_text) {
            _text.text = p_text;
        }

        /// <summary>
        /// Tween duration equals the progress gained: from 0.2 to 0.7, it runs for 0.5. Each step
        /// stores the value so the next call continues from it, and {0:00%} prints 0.07 as 07%.
        /// </summary>
        public void UpdateProgress (float p_progress) {
            float duration = p_progress - _currentProgress;
            _tweenService.StartNewTween(_currentProgress, p_progress, duration, EaseType.LINEAR, (p_value) => {
                _currentProgress = p_value;
                _textProgress.text = string.Format("{0:00%}", _currentProgress);
            }, null, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }


        private void SetTextColors() {
            _text.color = Colors.ui_body_element_text(_currrentTab, false);
            _textProgress.color = Colors.ui_body_element_text(_currrentTab, false);
        }

        private void ChangeCurrentTab(ModeType p_currentTab) {
            _currrentTab = p_currentTab;
            SetTextColors();
        }

    }
}

namespace Beltato.Hub
{
    /// <summary>
    /// The subscription screen as the compete view opens it: over the game, closed again by a tap
    /// on the input blocker around it.
    /// </summary>
    public class CompeteSubscriptionScreenController : ISubscriptionScreenController
    {
        public bool isShowing { get { return _screenController.isShowing; } }

        private readonly ISubscriptionScreenController _screenController;
        private readonly IButton _inputBlocker;

        public CompeteSubscriptionScreenController(ISubscriptionScreenController p_screenController, IButton p_inputBlocker)
        {
            _screenController = p_screenController;
            _inputBlocker = p_inputBlocker;
        }

        public void Show()
        {
            // Removing first keeps a single Hide listener over repeated shows.
            _inputBlocker.onClick.RemoveListener(Hide);
            _inputBlocker.onClick.AddListener(Hide);
            _screenController.Show();
        }

        public void Hide()
        {
            _inputBlocker.onClick.RemoveListener(Hide);
            _screenController.Hide();
        }

        public bool IsShowingWithSameInfo(TOCVO p_tocVO)
        {
            return _screenController.IsShowingWithSameInfo(p_tocVO);
        }

        public void SetInfo(TOCVO p_tocVO)
        {
            _screenController.SetInfo(p_tocVO);
        }

        public void SetMode(ModeType p_mode)
        {
            _screenController.SetMode(p_mode);
        }
    }
}

using UnityEngine;

namespace Beltato.Hub
{
    /// <summary>
    /// Shows the refresh button's icon for the data refresh state, one icon object per state.
    /// </summary>
    public class RefreshIconStateSwitcher : MonoBehaviour, IRefreshIconStateSwitcher
    {
        [SerializeField] private GameObject _iconEnabled;
        [SerializeField] private GameObject _iconInProgress;
        [SerializeField] private GameObject _iconError;

        public void SetState(RefreshIconStateType p_stateType)
        {
            _iconEnabled.SetActive(p_stateType == RefreshIconStateType.ENABLED);
            _iconInProgress.SetActive(p_stateType == RefreshIconStateType.IN_PROGRESS);
            _iconError.SetActive(p_stateType == RefreshIconStateType.ERROR);
        }
    }
}

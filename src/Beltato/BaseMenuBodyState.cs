/*
 * Base component for a menu body state: Show and Hide switch its GameObject on and off, and the
 * other hooks do nothing unless a subclass overrides them.
 */
using UnityEngine;

namespace Beltato
{
    public abstract class BaseMenuBodyState : MonoBehaviour
    {
        /// <summary>
        /// Set in the Inspector and read-only at runtime.
        /// </summary>
        [SerializeField]
        private MenuStateType _menuStateType;

        public MenuStateType menuStateType
        {
            get
            {
                return _menuStateType;
            }
        }

        public virtual void Init(ModeType p_menuTab) { }

        /// <summary>
        /// The base ignores p_args, so an override should call base to get activated.
        /// </summary>
        public virtual void Show(BaseMenuBodyStateArgs p_args)
        {
            gameObject.SetActive(true);
        }

        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }

        public virtual void EnableInputs(bool p_enable) { }

        public virtual void OnUpdate() { }

        public virtual void SetMenuTab(ModeType p_currentTab) { }

        public virtual void ChangeMenuTab(ModeType p_currentTab) { }
    }
}

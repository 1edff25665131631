/*
 * Holds the menu body's states, keyed by MenuStateType, with SetState tracking one current state.
 * Init moves the serialized states into a dictionary, initializes each with the starting tab, and
 * wires the table-of-contents state's click and purchase events, which are re-raised here for
 * Menu. SetState hides the current state before showing the next one, and tab changes fan out to
 * every registered state.
 */
namespace Beltato {
    using System;
    using Albeza.TweenService;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Albeza;

    public class MenuBody : MonoBehaviour {
        #region Events
        public EventHandler<OnClickTOCElementArgs> onClickTOCElement;
        public event Action<TOCVO> onProductPurchase;
        #endregion
        #region Editor Fields
        [SerializeField] private Image _background;
        [SerializeField] public MenuTOCState MenuScrollTOCElement;
        [SerializeField] public MenuLoadingState MenuLoading;
        [SerializeField] public List<BaseMenuBodyState> listMenuBodyStates;
        #endregion
        #region Fields
        private MenuStateType _currentMenuState;
        public MenuStateType currentMenuState { get { return _currentMenuState; } }
        private Dictionary<MenuStateType, BaseMenuBodyState> _dictMenuStates;
        #endregion

        #region Methods
        /// <summary>
        /// Dictionary.Add throws if two states share a menuStateType. The list is cleared
        /// afterwards, leaving the dictionary as the only registry, so a second Init would register
        /// nothing.
        /// </summary>
        public void Init (ModeType p_currentTab) {
			_dictMenuStates = new Dictionary<MenuStateType, BaseMenuBodyState>();
			listMenuBodyStates.ForEach((x) => {
                x.Init(p_currentTab);
                MenuStateType menuState = x.menuStateType;
				switch (menuState) {
					case MenuStateType.TABLE_OF_CONTENTS :
						(x as MenuTOCState).onClickTOCElement = MenuTOCState_OnClickTOCElement;
                        (x as MenuTOCState).onProductPurchase -= MenuTOCState_OnProductPurchase;
                        (x as MenuTOCState).onProductPurchase += MenuTOCState_OnProductPurchase;
                        break;
				}
				_dictMenuStates.Add(x.menuStateType, x);
			});
			listMenuBodyStates.Clear();
		}

		public void OnUpdate () {
			if (_dictMenuStates != null && _dictMenuStates.ContainsKey(_currentMenuState)) {
				_dictMenuStates[_currentMenuState].OnUpdate();
			}
		}

		/// <summary>
		/// The old state is hidden before the switch. An unregistered state still becomes current
		/// after the warning, and OnUpdate then skips it through its ContainsKey check.
		/// </summary>
		public void SetState (MenuStateType p_nextMenuState, BaseMenuBodyStateArgs p_args) {
			if (_currentMenuState != MenuStateType.NONE) {
				_dictMenuStates[_currentMenuState].Hide();
			}
			_currentMenuState = p_nextMenuState;
			if (p_nextMenuState != MenuStateType.NONE) {
				if (_dictMenuStates.ContainsKey(p_nextMenuState)) {
					_dictMenuStates[_currentMenuState].Show(p_args);
				} else {
					Debug.LogWarning($"State does not exist in the dictionary {p_nextMenuState}");
				}
			}
		}

		/// <summary>
		/// NONE yields null; any other key must be registered, and T must match the stored state's
		/// type or the cast throws.
		/// </summary>
		public T GetState<T> (MenuStateType p_menuState) where T : BaseMenuBodyState {
			if (p_menuState == MenuStateType.NONE) {
				return null;
			} else {
				return (T)_dictMenuStates[p_menuState];
			}
		}

		/// <summary>
		/// SetMenuTab and ChangeTab both recolor the background; they differ only in which state
		/// method they call.
		/// </summary>
		public void SetMenuTab (ModeType p_modeType) {
			_background.color = Colors.ui_background(p_modeType);
			if (_dictMenuStates != null) {
				foreach (BaseMenuBodyState menu in _dictMenuStates.Values) {
					menu.SetMenuTab(p_modeType);
				}
			}
		}

		public void ChangeTab (ModeType p_modeType) {
			_background.color = Colors.ui_background(p_modeType);
			if (_dictMenuStates != null) {
				foreach (BaseMenuBodyState menu in _dictMenuStates.Values) {
					menu.ChangeMenuTab(p_modeType);
				}
			}
		}

		/// <summary>
		/// Requires the table-of-contents state to be registered, or the lookup throws.
		/// </summary>
		public void SetTOCElementIsValidState (bool p_isValid) {
			(_dictMenuStates[MenuStateType.TABLE_OF_CONTENTS] as MenuTOCState).SetTOCElementsIsValidState(p_isValid);
		}

		void MenuTOCState_OnClickTOCElement (object p_source, OnClickTOCElementArgs p_args) {
			onClickTOCElement?.Invoke(p_source, p_args);
		}

        void MenuTOCState_OnProductPurchase(TOCVO p_tocVO) {
            onProductPurchase?.Invoke(p_tocVO);
        }
        #endregion
    }
}

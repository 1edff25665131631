/*
 * A Unity UI tile that shows a security's symbol, company name and group, and draws a selection
 * state through alpha and the lock, unlock and checkmark objects. Initialize has to run first: it
 * creates the tween service used by TranslateToPosition, redraws the serialized state and wires
 * the select button. A click does not change the state itself. It raises
 * onRequestChangeActiveState with the tile's index and the requested selection, and the state then
 * changes through ChangeIsActivatedState or ChangeTileState. Form.DespawnStackedTile calls
 * ClearEvents and picks a pool from serializedData.
 */
using System;
using Beltato.Optimization.Render;
using UnityEngine;
using UnityEngine.UI;
using Albeza.TweenService;

namespace Beltato
{
    public class StackedTileData : MonoBehaviour
    {
        [Header("Security Data")]
        public Image tileImage;

        public Text symbolText;
        public Text companyNameText;
        public Sprite compositeIndexSprite;

        [Header("Toggle References")]
        public Toggle checkToggle;

        [SerializeField] private Button _tileSelectButton;
        [SerializeField] private Text _groupText;
        [SerializeField] private GameObject _lockedGameObject;
        [SerializeField] private GameObject _unlockedGameObject;
        [SerializeField] private GameObject _checkmarkGameObject;
        /// <summary>
        /// This is serialized, so a state set in the inspector is drawn when Initialize passes it
        /// to ChangeTileState.
        /// </summary>
        [SerializeField] private TileState _currentState;

        public string cusip;

        /// <summary>
        /// Form.DespawnStackedTile casts this to SecuritySerializedData to choose the pool, so it
        /// must hold that type when the tile is despawned.
        /// </summary>
        public BusinessObjectSerializedData serializedData;

        public TileState currentState
        {
            get { return _currentState; }
        }

        /// <summary>
        /// Only SELECTED, BLOCKED_SELECTED and BLOCKED_GROUP_SELECTED count as selected. Every
        /// not-selected state and UNAVAILABLE return false.
        /// </summary>
        public bool isSelected
        {
            get 
            { 
                switch (_currentState)
                { 
                    case TileState.SELECTED:
                    case TileState.BLOCKED_SELECTED:
                    case TileState.BLOCKED_GROUP_SELECTED:
                        return true;
                }
                return false;            
            }
        }
        
        /// <summary>
        /// Changed only through ChangeType; nothing in this class reads it.
        /// </summary>
        public TileType currentType { get; private set; }

        /// <summary>
        /// The setter forces alpha to 1 whatever the state. Setting a color on a NOT_SELECTED tile
        /// shows it fully opaque until ChangeTileState or SetAlpha runs again.
        /// </summary>
        public Color objectColor
        {
            get { return tileImage.color; }
            set
            {
                Color _tempColor = value;
                _tempColor.a = 1f;
                tileImage.color = _tempColor;             
            }
        }

        /// <summary>
        /// Write-only. It sets the visible text and does not update the separate symbolName field.
        /// </summary>
        public string displaySymbolName
        {
            set { symbolText.text = value; }
        }

        /// <summary>
        /// A plain field that nothing here keeps in sync with symbolText.
        /// </summary>
        public string symbolName;

        public string companyName
        {
            get { return companyNameText.text; }
            set { companyNameText.text = value; }
        }

        public Text groupText
        {
            get { return _groupText; }
        }

        public string groupTextString
        {
            get { return _groupText.text; }
            set { _groupText.text = value; }
        }

        private int _index;
        public int index 
        { 
            get { return _index; } 
            set { _index = value; }
        }

        private bool _hasPosition;
        public bool hasPosition 
        {
            get { return _hasPosition; } 
            set { _hasPosition = value; }
        }

        private bool _hasPairs;

        /// <summary>
        /// The arguments are the tile's index and the selection state the click asks for.
        /// </summary>
        public event Action<int, bool> onRequestChangeActiveState;

        private ITweenService _transitionTweenService;

        public void Initialize()
        {          
            _transitionTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            // Redraws the current state so the alpha, toggle and lock objects match _currentState
            // before any interaction.
            ChangeTileState(_currentState);

            _groupText.transform.localScale = Vector3.one;

            ListenToButtonEvents();
        }
      
        private void ListenToButtonEvents()
        {
            // Existing listeners are removed before adding, so calling Initialize more than once
            // leaves exactly one click handler.
            _tileSelectButton.onClick.RemoveAllListeners();
            _tileSelectButton.onClick.AddListener(HandleOnToggleClick);                
        }

        /// <summary>
        /// Shrinks the symbol text when the string is longer than 5 characters, using a
        /// per-character step that gets smaller as the string grows. Length 7 gives difference 2
        /// and scale 1 - 2 × 0.135 = 0.73. Length 9 gives 1 - 4 × 0.115 = 0.54. Length 12 gives 1 -
        /// 7 × 0.0725 = 0.4925. Length 16 gives 1 - 11 × 0.059 = 0.351. At 5 characters or fewer
        /// the scale is left as it was, not reset to 1.
        /// </summary>
        private void ScaleSymbolTextGameObject(string p_value)
        {
            if (p_value.Length > 5)
            {
                int difference = p_value.Length - 5;
                float scale = 1;

                if (difference <= 3)
                    scale -= Mathf.Clamp(difference, 1, 3) * (1.35f / 10);
                else if (difference <= 6)
                    scale -= Mathf.Clamp(difference, 4, 6) * (1.15f / 10);
                else if (difference <= 9)
                    scale -= Mathf.Clamp(difference, 7, 9) * (0.725f / 10);
                else
                    scale -= difference * (0.59f / 10);

                // Only x and y are scaled; z stays 1.
                symbolText.transform.localScale = new Vector3(scale, scale, 1);
            }
        }

        /// <summary>
        /// Selected states get full alpha and not-selected states and UNAVAILABLE get half alpha.
        /// Blocked states show the lock object instead of the unlock and checkmark objects, and
        /// UNAVAILABLE hides all three. checkToggle.isOn always matches isSelected, and setting it
        /// raises the Toggle's onValueChanged when the value changes.
        /// </summary>
        public void ChangeTileState(TileState p_state)
        {
            _currentState = p_state;

            // Working on copies of the colors changes only alpha and keeps each element's RGB.
            Color _image = tileImage.color;
            Color _symbol = symbolText.color;
            Color _companyName = companyNameText.color;

            switch (_currentState)
            {
                case TileState.SELECTED:
                    _image.a = 1;
                    _symbol.a = 1;
                    _companyName.a = 1;

                    tileImage.color = _image;
                    symbolText.color = _symbol;
                    companyNameText.color = _companyName;

                    _lockedGameObject.SetActive(false);
                    _unlockedGameObject.SetActive(true);
                    _checkmarkGameObject.SetActive(true);

                    checkToggle.isOn = true;
                    break;

                case TileState.NOT_SELECTED:
                    _image.a = 0.5f;
                    _symbol.a = 0.5f;
                    _companyName.a = 0.5f;

                    tileImage.color = _image;
                    symbolText.color = _symbol;
                    companyNameText.color = _companyName;

                    _lockedGameObject.SetActive(false);
                    _unlockedGameObject.SetActive(true);
                    _checkmarkGameObject.SetActive(true);

                    checkToggle.isOn = false;
                    break;

                case TileState.BLOCKED_GROUP_SELECTED:
                    _image.a = 1f;
                    _symbol.a = 1f;
                    _companyName.a = 1f;

                    tileImage.color = _image;
                    symbolText.color = _symbol;
                    companyNameText.color = _companyName;

                    _lockedGameObject.SetActive(true);
                    _unlockedGameObject.SetActive(false);
                    _checkmarkGameObject.SetActive(false);

                    checkToggle.isOn = true;
                    break;

                case TileState.BLOCKED_GROUP_NOT_SELECTED:
                    _image.a = 0.5f;
                    _symbol.a = 0.5f;
                    _companyName.a = 0.5f;

                    tileImage.color = _image;
                    symbolText.color = _symbol;
                    companyNameText.color = _companyName;

                    _lockedGameObject.SetActive(true);
                    _unlockedGameObject.SetActive(false);
                    _checkmarkGameObject.SetActive(false);

                    checkToggle.isOn = false;
                    break;

                case TileState.BLOCKED_SELECTED:
                    _image.a = 1f;
                    _symbol.a = 1f;
                    _companyName.a = 1f;

                    tileImage.color = _image;
                    symbolText.color = _symbol;
                    companyNameText.color = _companyName;

                    // The plain blocked states clear the group label. The BLOCKED_GROUP states
                    // keep it.
                    _groupText.text = string.Empty;
                    _lockedGameObject.SetActive(true);
                    _unlockedGameObject.SetActive(false);
                    _checkmarkGameObject.SetActive(false);

                    checkToggle.isOn = true;
                    break;

                case TileState.BLOCKED_NOT_SELECTED:
                    _image.a = 0.5f;
                    _symbol.a = 0.5f;
                    _companyName.a = 0.5f;

                    tileImage.color = _image;
                    symbolText.color = _symbol;
                    companyNameText.color = _companyName;

                    _groupText.text = string.Empty;
                    _lockedGameObject.SetActive(true);
                    _unlockedGameObject.SetActive(false);
                    _checkmarkGameObject.SetActive(false);

                    checkToggle.isOn = false;
                    break;
                
                case TileState.UNAVAILABLE:
                    _image.a = 0.5f;
                    _symbol.a = 0.5f;
                    _companyName.a = 0.5f;

                    tileImage.color = _image;
                    symbolText.color = _symbol;
                    companyNameText.color = _companyName;
                    
                    _lockedGameObject.SetActive(false);
                    _unlockedGameObject.SetActive(false);
                    _checkmarkGameObject.SetActive(false);

                    checkToggle.isOn = false;
                    break;
            }
        }

        public void ChangeType(TileType p_type)
        {
            currentType = p_type;
        }

        /// <summary>
        /// Everything except the three not-selected states counts as active, including UNAVAILABLE.
        /// So NOT_SELECTED requests (index, true), while SELECTED and UNAVAILABLE both request
        /// (index, false).
        /// </summary>
        public void HandleOnToggleClick()
        {
            bool _currentActiveState = true;
            
            switch (_currentState)
            {
                case TileState.NOT_SELECTED:
                case TileState.BLOCKED_GROUP_NOT_SELECTED:
                case TileState.BLOCKED_NOT_SELECTED:
                    _currentActiveState = false;
                    break;
            }

            onRequestChangeActiveState?.Invoke(_index, !_currentActiveState);
        }

        /// <summary>
        /// Moves the tile between the matching selected and not-selected state within its family
        /// (plain, blocked or group-blocked) and returns true. It returns false and changes nothing
        /// when the tile is already in the requested state or is UNAVAILABLE. For example, true on
        /// SELECTED returns false.
        /// </summary>
        public bool ChangeIsActivatedState(bool p_state)
        {
            if (p_state)
            {
                switch (_currentState)
                {
                    case TileState.NOT_SELECTED:
                        ChangeTileState(TileState.SELECTED);
                        return true;

                    case TileState.BLOCKED_GROUP_NOT_SELECTED:
                        ChangeTileState(TileState.BLOCKED_GROUP_SELECTED);
                        return true;

                    case TileState.BLOCKED_NOT_SELECTED:
                        ChangeTileState(TileState.BLOCKED_SELECTED);
                        return true;
                }
            }
            else
            {
                switch (_currentState)
                {
                    case TileState.SELECTED:
                        ChangeTileState(TileState.NOT_SELECTED);
                        return true;

                    case TileState.BLOCKED_GROUP_SELECTED:
                        ChangeTileState(TileState.BLOCKED_GROUP_NOT_SELECTED);
                        return true;

                    case TileState.BLOCKED_SELECTED:
                        ChangeTileState(TileState.BLOCKED_NOT_SELECTED);
                        return true;               
                }
            }

            return false;
        }
        
        public void TranslateToPosition(Vector3 p_newPosition)
        {
            RectTransform _rectTransform = this.GetComponent<RectTransform>();

            // Tweens anchoredPosition3D from its current value over 0.3 seconds with cubic ease
            // in-out, with no completion callback. This needs Initialize to have created
            // _transitionTweenService.
            _transitionTweenService.StartNewTween(_rectTransform.anchoredPosition3D, p_newPosition, 0.3f,
                EaseType.CUBIC_IN_OUT, delegate (Vector3 p_interpolatedPosition)
                {
                    _rectTransform.anchoredPosition3D = p_interpolatedPosition;
                }, null);
        }

        public float GetAlpha()
        {
            return tileImage.color.a;
        }

        // Alpha change for the entire tile.
        public void SetAlpha(float p_value)
        {
            // Unlike ChangeTileState, this leaves the lock, unlock and checkmark objects and the
            // toggle as they are.
            Color _objectColor = tileImage.color;
            _objectColor.a = p_value;
            tileImage.color = _objectColor;

            Color _textColor = symbolText.color;
            _textColor.a = p_value;
            symbolText.color = _textColor;

            _textColor = companyNameText.color;
            _textColor.a = p_value;
            companyNameText.color = _textColor;

            // An alpha of 0 or less deactivates the whole GameObject, and any positive alpha
            // reactivates it.
            if (p_value > 0)
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        #region Events

        /// <summary>
        /// Drops all subscribers, so a pooled tile raises nothing for an earlier owner.
        /// Form.DespawnStackedTile calls this before despawning.
        /// </summary>
        public void ClearEvents()
        {
            onRequestChangeActiveState = null;
        }

        #endregion

        #region Enums

        /// <summary>
        /// Unity stores the serialized _currentState as this enum's integer value, so reordering
        /// these members changes what saved inspector values mean.
        /// </summary>
        public enum TileState
        {
            SELECTED,
            NOT_SELECTED,
            BLOCKED_GROUP_SELECTED,
            BLOCKED_SELECTED,
            BLOCKED_GROUP_NOT_SELECTED,
            BLOCKED_NOT_SELECTED,
            UNAVAILABLE
        }

        public enum TileType
        {
            COMPOSITE_INDEX,
            SECURITY
        }

        #endregion
    }
}

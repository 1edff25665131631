/*
 * Handles dragging for a UI tag. Starting a drag shows a translucent clone of tagGroup that
 * follows the first touch each frame, and listeners receive onStartDrag, onUpdateDrag and onDrop.
 * The drag stays active after the drop event until TittleBackAnimation or TittleFadeAnimation ends
 * it. The first slides the clone home while fading it, and the second only fades it. interactable
 * becomes true again only when that tween completes. Both tween services are created lazily from
 * RenderFrameRateServiceLocator and then reused.
 */
using System;
using Beltato.Optimization.Render;
using UnityEngine;
using UnityEngine.UI;
using Albeza.TweenService;

public class DataGroupManager : MonoBehaviour
{
    public event Action onStartDrag;
    public event Action<Vector2> onUpdateDrag;
    public event Action<Vector2, GameObject, int> onDrop;

    public CanvasGroup tagGroup;

    /// <summary>
    /// True from StartDrag until one of the return animations starts; it gates Update, DropDrag and
    /// both animations.
    /// </summary>
    private bool _isBeingDragged;
    /// <summary>
    /// Created on the first drag and reused afterwards; between drags it is hidden rather than
    /// destroyed.
    /// </summary>
    private CanvasGroup _dragClone;
    private Vector2 _currentMousePosition = new Vector2(0, 0);

    public int index;

    private ITweenService _positionTweenService;
    private ITweenService _alphaTweenService;

    private Vector3 _startPosition;

    public Vector3 startPosition
    {
        get
        {
            return _startPosition;
        }
        set
        {
            _startPosition = value;
        }
    }

    public Text dataTagNameText;

    public string dataTagNameString
    {
        get
        {
            return dataTagNameText.text;
        }
        set
        {
            dataTagNameText.text = value;
        }
    }

    private bool _inverseOrder;
    public bool inverseOrder
    {
        get
        {
            return _inverseOrder;
        }
        set
        {
            _inverseOrder = value;
        }
    }

    private string _dataKey;
    public string dataKey
    {
        get
        {
            return _dataKey;
        }
        set
        {
            _dataKey = value;
        }
    }

    /// <summary>
    /// Blocks StartDrag. StartDrag itself clears it, and it comes back only when a return animation
    /// finishes or ActivatedDrag is called.
    /// </summary>
    public bool interactable = true;

    public void StartDrag()
    {
        if (interactable)
        {
            if (!_isBeingDragged)
            {
                if (this._dragClone == null)
                {
                    // The clone starts at tagGroup's world position and rotation, under the same
                    // parent, with unit scale.
                    this._dragClone = Instantiate(this.tagGroup.gameObject, this.tagGroup.transform.position, this.tagGroup.transform.rotation).GetComponent<CanvasGroup>();
                    this._dragClone.transform.SetParent(this.tagGroup.transform.parent);
                    this._dragClone.transform.localScale = new Vector3(1, 1, 1);
                }
                _currentMousePosition = Input.mousePosition;
                // Read from the clone, which both animations leave at this same spot, so every
                // later drag returns to the same place.
                startPosition = this._dragClone.GetComponent<RectTransform>().anchoredPosition3D;
                _isBeingDragged = true;
                this._dragClone.gameObject.SetActive(true);
                this._dragClone.alpha = 0.9f;
                interactable = false;
                if (onStartDrag != null)
                {
                    onStartDrag();
                }
            }
        }
    }

    private void Update()
    {
        if (_isBeingDragged)
        {
            Vector2 objectPosition;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.gameObject.transform.parent.GetComponent<RectTransform>(), FingerGestures.Touches[0].Position, Camera.main, out objectPosition);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.gameObject.GetComponent<RectTransform>(), FingerGestures.Touches[0].Position, Camera.main, out objectPosition);
            // The touch point is converted into this object's local rectangle space and applied to
            // the clone with z set to 0.
            this._dragClone.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(objectPosition.x, objectPosition.y, 0);

            if (onUpdateDrag != null)
            {
                onUpdateDrag(FingerGestures.Touches[0].Position);
            }

            // Kept so that DropDrag can report where the touch last was.
            this._currentMousePosition = FingerGestures.Touches[0].Position;

            // While a second touch is present, onDrop is raised directly on every frame of the
            // active drag.
            if (FingerGestures.Touches.Count > 1)
            {
                onDrop(this._currentMousePosition, this.gameObject, index);
            }
        }
    }

    /// <summary>
    /// Only raises onDrop and leaves _isBeingDragged set, so a caller follows up with one of the
    /// two animations.
    /// </summary>
    public void DropDrag()
    {
        if (_isBeingDragged)
        {
            if (onDrop != null)
            {
                onDrop(this._currentMousePosition, this.gameObject, index);
            }
        }
    }

    public void TittleBackAnimation()
    {
        if (_isBeingDragged)
        {
            _isBeingDragged = false;
            Vector3 initialPosition = this._dragClone.GetComponent<RectTransform>().anchoredPosition3D;
            if (_positionTweenService == null)
            {
                _positionTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            }
            // A 0.85 s cubic-out slide from the clone's current position back to startPosition,
            // running alongside the 1 s alpha fade below.
            _positionTweenService.StartNewTween(initialPosition, this._startPosition, 0.85f, EaseType.CUBIC_OUT, (value) =>
            {
                this._dragClone.GetComponent<RectTransform>().anchoredPosition3D = value;
            });

            if (_alphaTweenService == null)
            {
                _alphaTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            }
            _alphaTweenService.StartNewTween(0.9f, 0, 1, EaseType.CUBIC_IN, (value) =>
            {
                this._dragClone.alpha = value;
            },
            () =>
            {
                this._dragClone.gameObject.SetActive(false);
                this._dragClone.alpha = 1;
                interactable = true;
            });
        }
    }

    /// <summary>
    /// A shorter 0.3 s fade with no slide; the clone is snapped back to startPosition only once it
    /// is invisible.
    /// </summary>
    public void TittleFadeAnimation()
    {
        if (_isBeingDragged)
        {
            _isBeingDragged = false;
            if (_alphaTweenService == null)
            {
                _alphaTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            }
            _alphaTweenService.StartNewTween(0.9f, 0, 0.3f, EaseType.CUBIC_IN, (value) =>
            {
                this._dragClone.alpha = value;
            },
            () =>
            {
                this._dragClone.GetComponent<RectTransform>().anchoredPosition3D = _startPosition;
                this._dragClone.gameObject.SetActive(false);
                this._dragClone.alpha = 1;
                interactable = true;
            });
        }
    }

    /// <summary>
    /// Hides the clone without changing drag state or interactable.
    /// </summary>
    public void ClearClone()
    {
        if (this._dragClone != null)
        {
            this._dragClone.gameObject.SetActive(false);
        }
    }

    public void DeactivateDrag()
    {
        interactable = false;
    }

    public void ActivatedDrag()
    {
        interactable = true;
    }

    public void ClearEvents()
    {
        onStartDrag = null;
        onUpdateDrag = null;
        onDrop = null;
    }

    /// <summary>
    /// Sets the group, any existing clone and the label text to the same alpha; GetAlpha reads back
    /// only the text's alpha.
    /// </summary>
    public void SetAlpha(float p_alpha)
    {
        this.tagGroup.alpha = p_alpha;
        if (this._dragClone != null)
        {
            this._dragClone.alpha = p_alpha;
        }
        Color tempColor = this.dataTagNameText.color;
        tempColor.a = p_alpha;
        this.dataTagNameText.color = tempColor;
    }

    public float GetAlpha()
    {
        return this.dataTagNameText.color.a;
    }
}

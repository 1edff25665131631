/*
 * Turns the raw finger events passed on by FingerGestureListener into button behaviour: a press
 * scales a set of transforms up with a spring tween, and a release, tap or leaving the button
 * scales them back to their recorded base scales. AInitialize must run before any touch, because
 * it creates the tween service, records each reaction transform's base scale and hooks the private
 * handlers onto the base events. A static current-button field shared by all instances lets a
 * locking button hold the touch from finger down until finger up, tap or drag end. While that
 * field is set, other locking buttons ignore finger down. Finger-up, press, hover and long-press
 * callbacks are passed on to outside listeners only while the button is enabled.
 */
using System;
using System.Collections.Generic;
using Albeza;
using Beltato.Optimization.Render;
using UnityEngine;

public class ButtonFingerGesture : FingerGestureListener, IButtonFingerGesture
{
 public float ScalingMultiplier = 1.1f; //How much should the button be scaled when pressed
 protected static readonly float TimeToScaleInSeconds = .1f; //How fast shoudl the button be scaled when pressed
 protected float CurrentScaleValue = 1f; //Holds on to the current scale, to be used for scaling back and forth
 [SerializeField] protected List<Transform> _reactionTransforms = new List<Transform>(); //A list of transforms that should scale along with this button
 /// <summary>
 /// Built in AInitialize; each entry pairs a transform with the scale treated as 1.0, and every
 /// tween step multiplies this stored scale, so it must be refreshed through ResetTransformScales
 /// when other code changes a transform's scale.
 /// </summary>
 protected List<KeyValuePair<Transform,Vector3>> _reactionTransformsAndBaseScale; //A list of transforms and their original scales that they go back to.
 [SerializeField] protected bool _lockOutOtherTouchReacts = true; 
 protected bool _buttonPressed;
 protected bool _fingerOverButton;
 /// <summary>
 /// Static, so one value is shared by every button; it is set by FingerDown on locking buttons and
 /// cleared by FingerUp, Tap, drag end, disabling, or the static size-reset request.
 /// </summary>
 static ButtonFingerGesture _currentButton = null; //if this is set, then only this button can react to touches
 protected Albeza.TweenService.ITweenService _scaleTweenService;
 protected bool _isEnabled = true;

 public Action<LongPressGesture> onButtonLongPress;
 public Action<FingerUpEvent> onButtonFingerUp;
 public Action<FingerHoverEvent> onButtonHover;
 public Action<FingerUpEvent> onButtonPress;
 /// <summary>
 /// An event view of the public onButtonPress field; adding or removing through it edits the same
 /// delegate, so ClearEvents and ClearListenerOnButtonPress also drop click handlers.
 /// </summary>
 public event Action<FingerUpEvent> onClick
 {
  add { onButtonPress += value; }
  remove { onButtonPress -= value; }
 } 
 public Action onFingerStartPressing; //Triggers when the finger starts pressing down on the button, including when they've already pressed down and move off the button, then move back on (essentially entering the button while pressed).
 public Action onFingerStopPressing; //Triggers when the finger is lifted OR when the finger moves off the button while pressed.
 public Action onStartPressedScalingDone;
 public Action onStopPressedScalingDone;
 /// <summary>
 /// Static, so each AInitialize overwrites it; invoking it shrinks only the button initialized last
 /// and releases the touch lock whichever button holds it.
 /// </summary>
 public static Action onRequestChangeButtonToOriginalSize;
 public static ButtonFingerGesture currentButton{set{_currentButton = value;}}

 public override void AInitialize()
 {
  // The tween service has to exist before the handlers are hooked, since every SizeChange cancels
  // and starts tweens on it.
  _scaleTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

  base.AInitialize();

  if (_reactionTransformsAndBaseScale == null)
  {
   _reactionTransformsAndBaseScale = new List<KeyValuePair<Transform, Vector3>>();
  }
  for (int i = 0; i < _reactionTransforms.Count; i++)
  {
   var th = new KeyValuePair<Transform, Vector3>(_reactionTransforms[i], _reactionTransforms[i].localScale);
   // Contains compares both the transform and the scale, so calling AInitialize again while scales
   // are unchanged adds no duplicate entries.
   if (!_reactionTransformsAndBaseScale.Contains(th))
   {
    _reactionTransformsAndBaseScale.Add(th);
   }
  }

  // Removing the handlers before re-adding them keeps one subscription each across repeated
  // AInitialize calls; this also drops any outside listeners on the button callbacks.
  ClearEvents();

  //Subscribe to various Event calls from the FingerGestureListener
  this.onTap += Tap;
  this.onFingerDown += FingerDown;
  this.onFingerUp += FingerUp;
  this.onFingerHover += Hover;
  this.onDrag += Drag;
  this.onLongPress += LongPress;

  onRequestChangeButtonToOriginalSize =
   () =>
   {
    SizeChange(false);
    _currentButton = null;
   };
 }

 private void ClearEvents()
 {
  this.onTap -= this.Tap;
  this.onFingerDown -= this.FingerDown;
  this.onFingerUp -= this.FingerUp;
  this.onFingerHover -= this.Hover;
  this.onDrag -= this.Drag;
  this.onLongPress -= this.LongPress;

  onButtonPress = null;
  onButtonFingerUp = null;
  onButtonHover = null;
  onButtonLongPress = null;
 }

 /// <summary>
 /// Same callback reset as ClearEvents, but the handlers on the base gesture events stay
 /// subscribed.
 /// </summary>
 public void ClearListenerOnButtonPress()
 {
  onButtonPress = null;
  onButtonFingerUp = null;
  onButtonHover = null;
  onButtonLongPress = null;
 }

 /// <summary>
 /// Re-bases each entry whose recorded scale differs from the transform's current localScale; for
 /// example, a transform set to scale 2 by other code while idle gets base 2, so the next press
 /// grows it to 2.2 instead of 1.1.
 /// </summary>
 public void ResetTransformScales()
 {
  for (int i = 0; i < _reactionTransformsAndBaseScale.Count; i++)
  {
   if (_reactionTransformsAndBaseScale[i].Value != _reactionTransformsAndBaseScale[i].Key.localScale)
   {
    var th = new KeyValuePair<Transform, Vector3>(_reactionTransformsAndBaseScale[i].Key,
     _reactionTransformsAndBaseScale[i].Key.localScale);
    // KeyValuePair is immutable, so the pair is replaced at the same index, keeping list order for
    // the loop.
    _reactionTransformsAndBaseScale.RemoveAt(i);
    _reactionTransformsAndBaseScale.Insert(i, th);
   }
  }
 }

 public void AddTransformToReactions(Transform p_newTransform)
 {
  // Records the current scale as the base, with no duplicate check, so adding the same transform
  // twice stores it twice.
  _reactionTransformsAndBaseScale.Add(new KeyValuePair<Transform, Vector3>(p_newTransform,p_newTransform.localScale));
 }

 public void RemoveTransformFromReactions(Transform p_removeTransform)
 {
  for (int i = 0; i < _reactionTransformsAndBaseScale.Count; i++)
  {
   if (_reactionTransformsAndBaseScale[i].Key == p_removeTransform)
   {
    _reactionTransformsAndBaseScale.RemoveAt(i);
    // Only the first matching entry is removed.
    return;
   }
  }
 }

 private void FingerDown(FingerDownEvent p_fingerDownEvent)
 {
  if(!_isEnabled) return;

  // A second finger down while already pressed changes nothing.
  if (!_buttonPressed)
  {
   // A locking button ignores the press while any button holds the lock; a button with the flag
   // off still reacts.
   if (_lockOutOtherTouchReacts && _currentButton != null)
    return;

   _buttonPressed = true;
   _fingerOverButton = true;
   if (onFingerStartPressing != null)
   {
    onFingerStartPressing();
   }
   SizeChange(_fingerOverButton);
   if (_lockOutOtherTouchReacts)
   {
    _currentButton = this;
   }
  }
 }

 private void LongPress(LongPressGesture p_longPressEvent)
 {
  if(!_isEnabled) return;

  if (onButtonLongPress != null)
  {
   onButtonLongPress(p_longPressEvent);
  }
 }

 private void Hover(FingerHoverEvent p_hoverEvent)
 {
  if(!_isEnabled) return;

  // Only a pressed button tracks enter and exit: press, slide off (Exit) raises
  // onFingerStopPressing and shrinks; slide back on (Enter) raises onFingerStartPressing and grows
  // again.
  if (_buttonPressed)
  {
   if (p_hoverEvent.Phase == FingerHoverPhase.Enter && !_fingerOverButton)
   {
    _fingerOverButton = true;
    if (onFingerStartPressing != null)
    {
     onFingerStartPressing();
    }
   }
   else if (p_hoverEvent.Phase == FingerHoverPhase.Exit && _fingerOverButton)
   {
    _fingerOverButton = false;
    if (onFingerStopPressing != null)
    {
     onFingerStopPressing();
    }
   }
   // Runs on every hover event while pressed, restarting the tween even when the phase left the
   // state unchanged.
   SizeChange(_fingerOverButton);
  }

  // Outside hover listeners get every hover event while enabled, whether pressed or not.
  if (onButtonHover != null)
  {
   onButtonHover(p_hoverEvent);
  }
 }

 private void FingerUp(FingerUpEvent p_fingerUpEvent)
 {
  if(_isEnabled)
  {
   if (onButtonFingerUp != null)
   {
    onButtonFingerUp(p_fingerUpEvent);
   }

   // A non-locking button always raises onButtonPress on finger up; a locking one only when it
   // holds the lock, so a locking button refused at finger down raises no press, and its
   // _buttonPressed is cleared only on this path.
   if (!_lockOutOtherTouchReacts || (_lockOutOtherTouchReacts && _currentButton == this))
   {
    if (onButtonPress != null)
    {
     onButtonPress(p_fingerUpEvent);
    }
    _buttonPressed = false;

    if (_lockOutOtherTouchReacts && _currentButton == this)
    {
     _currentButton = null;
    }
   }
  
   SizeChange(false);
  }

  // Runs even while disabled, so a disabled button cannot keep holding the lock.
  if (_currentButton == this) _currentButton = null;
 }

 private void Tap(TapGesture p_tapEvent)
 {
  if(!_isEnabled) return;

  // A tap ends the press; the shrink runs only if the finger was over the button, but
  // onFingerStopPressing is raised in every enabled case.
  _buttonPressed = false;
  if (_fingerOverButton)
  {
   SizeChange(_buttonPressed);
  }

  _fingerOverButton = false;

  if (onFingerStopPressing != null)
  {
   onFingerStopPressing();
  }


  if (_lockOutOtherTouchReacts && _currentButton == this)
  {
   _currentButton = null;
  }
 }

 private void Drag(DragGesture p_dragGesture)
 {
  if(!_isEnabled) return;

  if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
  {
   // At drag end a finger that left the button ends the press; one still over it keeps
   // _buttonPressed until finger up.
   if (!_fingerOverButton)
   {
    _buttonPressed = false;
   }

   if (_lockOutOtherTouchReacts && _currentButton == this)
   {
    _currentButton = null;
   }
  }
 }

 private void SizeChange(bool p_increaseSize)
 {
  // Cancelling first keeps one tween at a time, and the new one starts from CurrentScaleValue,
  // where the cancelled one left off, so reversing mid-way has no jump.
  _scaleTweenService.CancelTween();
  if (p_increaseSize)
  {
   // Re-basing only at rest (value at or below 1) keeps scales this class set mid-press from being
   // recorded as base.
   if (CurrentScaleValue <= 1)
   {
    ResetTransformScales();
   }
   // Grows from the current value to ScalingMultiplier over 0.1 s; each step sets every live
   // transform to base times value, e.g. base (2,2,2) at 1.05 gives (2.1,2.1,2.1), and null keys
   // are skipped.
   _scaleTweenService.StartNewTween(CurrentScaleValue, ScalingMultiplier, TimeToScaleInSeconds, EaseType.SPRING,
    p_value =>
    {
     CurrentScaleValue = p_value;
     for (int i = 0; i < _reactionTransformsAndBaseScale.Count; i++)
     {
      if (_reactionTransformsAndBaseScale[i].Key != null)
      {
       _reactionTransformsAndBaseScale[i].Key.localScale = _reactionTransformsAndBaseScale[i].Value * p_value;
      }
     }
    },
    () =>
    {
     for (int i = 0; i < _reactionTransformsAndBaseScale.Count; i++)
     {
      if (_reactionTransformsAndBaseScale[i].Key != null)
      {
       // Completion snaps each transform to exactly base times ScalingMultiplier.
       _reactionTransformsAndBaseScale[i].Key.localScale = _reactionTransformsAndBaseScale[i].Value * ScalingMultiplier;
      }
     }
     if (onStartPressedScalingDone != null)
     {
      onStartPressedScalingDone();
     }
    },
    TweenLoopType.NONE,
    UpdateTimeType.UPDATE);
  }
  else
  {
   // Shrinks back to 1 with a cubic-in ease; completion restores each exact base scale.
   _scaleTweenService.StartNewTween(CurrentScaleValue, 1, TimeToScaleInSeconds, EaseType.CUBIC_IN,
    p_value =>
    {
     CurrentScaleValue = p_value;
     for (int i = 0; i < _reactionTransformsAndBaseScale.Count; i++)
     {
      if (_reactionTransformsAndBaseScale[i].Key != null)
      {
       _reactionTransformsAndBaseScale[i].Key.localScale = _reactionTransformsAndBaseScale[i].Value * p_value;
      }
     }
    },
    () =>
    {
     for (int i = 0; i < _reactionTransformsAndBaseScale.Count; i++)
     {
      if (_reactionTransformsAndBaseScale[i].Key != null)
      {
       _reactionTransformsAndBaseScale[i].Key.localScale = _reactionTransformsAndBaseScale[i].Value;
      }
     }
     if (onStopPressedScalingDone != null)
     {
      onStopPressedScalingDone();
     }
    },
    TweenLoopType.NONE,
    UpdateTimeType.UPDATE);
  }
 }

 /// <summary>
 /// Read access only; writing goes through the separate static currentButton setter.
 /// </summary>
 public static ButtonFingerGesture CurrentButton
 {
  get { return _currentButton; }
 }

 public bool LockOutOtherTouchReacts
 {
  get { return _lockOutOtherTouchReacts; }
  set { _lockOutOtherTouchReacts = value; }
 }

 public bool IsEnabled
 {
  get { return _isEnabled; }
  // Disabling shrinks the button and releases the lock, but leaves _buttonPressed and
  // _fingerOverButton as they were; enabling does nothing more.
  set
  {
   _isEnabled = value;
   if (!_isEnabled)
   {
    SizeChange(false);
    if (_currentButton == this)
    {
     _currentButton = null;
    }
   }
  }
 }
}

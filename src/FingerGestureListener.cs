/*
 * Receives gesture events through the public On...Listener methods and raises them again through
 * C# events to subscribers such as ButtonFingerGesture. Every forwarder drops events while
 * ScreenRaycaster reports the pointer over UI. Finger down, tap, drag and hover are also dropped
 * once two or more touches are active, while finger up, pinch, no-hit pinch, twist and long press
 * are not. AInitialize falls back to this object's own Collider when none is assigned, and the
 * collider toggles depend on it being set. Clear methods and GetEventListeners let callers reset
 * or inspect subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FingerGestureListener : MonoBehaviour
{
 public delegate void HandlerDrag(DragGesture p_dragEvent);
 public delegate void HandlerFingerDown(FingerDownEvent p_fingerDownEvent);
 public delegate void HandlerFingerUp(FingerUpEvent p_fingerUpEvent);
 public delegate void HandlerHover(FingerHoverEvent p_hoverEvent);
 public delegate void HandlerLongPress(LongPressGesture p_longPressEvent);
 public delegate void HandlerPinch(PinchGesture p_pinchEvent);
 public delegate void HandlerPinchNoHit(PinchGesture p_pinchEvent);
 public delegate void HandlerTap(TapGesture p_tapEvent);
 public delegate void HandlerTwist(TwistGesture p_twistEvent);

 //Event handlers - Public delegate that we'll use for hooking for events.
 public event HandlerFingerDown onFingerDown;
 public event HandlerFingerUp onFingerUp;
 public virtual event HandlerTap onTap;
 public event HandlerDrag onDrag;
 public event HandlerPinch onPinch;
 public event HandlerHover onFingerHover;
 public event HandlerTwist onTwist;
 public event HandlerLongPress onLongPress;
 public event HandlerPinchNoHit onPinchNoHit;

 /// <summary>
 /// Assigned in the inspector; AInitialize fills it only when left empty.
 /// </summary>
 [SerializeField] protected Collider _collider; //When set, provides the hit testing mechanism. Otherwise, the Collider in the GameObject is used.

 /// <summary>
 /// Despite the field-like name, this is recomputed on every read from the UI raycast state.
 /// </summary>
 public static bool _gesturesEnabled
 {
  get { return !ScreenRaycaster.IsRaycastOverUI; }
 }

 public virtual void AInitialize()
 {

  // tries to use the local Collider
  if (_collider == null)
  {
   // Stays null if the object has no Collider.
   _collider = gameObject.GetComponent<Collider>();
  }
 }

 public void OnFingerDownListener(FingerDownEvent p_fingerDown)
 {
  if(!_gesturesEnabled)
   return;

  // Only single-touch presses go through; finger up is not filtered this way, so a press that
  // starts with one finger still gets its release.
  if(FingerGestures.Touches.Count < 2)
  {
   if(onFingerDown != null)
   {
    onFingerDown.Invoke(p_fingerDown);
   }
  }
 }

 public void OnFingerUpListener(FingerUpEvent p_fingerUp)
 {
  // Finger up is still dropped over UI, so a release there reaches no subscriber.
  if(!_gesturesEnabled)
   return;

  if(onFingerUp != null)
  {
   onFingerUp.Invoke(p_fingerUp);
  }
 }

 public void OnTapListener(TapGesture p_tap)
 {
  if(!_gesturesEnabled) return;

  if(FingerGestures.Touches.Count < 2)
  {
   if(onTap != null)
   {
    onTap.Invoke(p_tap);
   }
  }
 }

 public void OnDragListener(DragGesture p_drag)
 {
  if(!_gesturesEnabled)
   return;

  if(FingerGestures.Touches.Count < 2)
  {
   if(onDrag != null)
   {
    onDrag.Invoke(p_drag);
   }
  }
 }

 public void OnPinchListener(PinchGesture p_pinch)
 {
  if(!_gesturesEnabled)
   return;

  if(onPinch != null)
  {
   onPinch.Invoke(p_pinch);
  }
 }

 public void OnPinchNoHitListener(PinchGesture p_pinch)
 {
  if(!_gesturesEnabled)
   return;

  if(onPinchNoHit != null)
  {
   onPinchNoHit.Invoke(p_pinch);
  }
 }

 public void OnFingerHoverListener(FingerHoverEvent p_hoverEvent)
 {
  if(!_gesturesEnabled)
   return;

  if(FingerGestures.Touches.Count < 2)
  {
   if(onFingerHover != null)
   {
    onFingerHover.Invoke(p_hoverEvent);
   }
  }
 }

 public void OnTwistListener(TwistGesture p_twistEvent)
 {
  if(!_gesturesEnabled)
   return;

  if(onTwist != null)
  {
   onTwist.Invoke(p_twistEvent);
  }
 }

 public void OnLongPressListener(LongPressGesture p_longPressEvent)
 {
  if(!_gesturesEnabled)
   return;

  if(onLongPress != null)
  {
   onLongPress.Invoke(p_longPressEvent);
  }
 }

 /// <summary>
 /// Each clear method removes every subscriber of one event, including handlers added by other
 /// components such as ButtonFingerGesture.
 /// </summary>
 public void ClearListenerTapEvent()
 {
  onTap = null;
 }

 public void ClearListenerDragEvent()
 {
  onDrag = null;
 }

 public void ClearListenerFingerDownEvent()
 {
  onFingerDown = null;
 }

 public void ClearListenerFingerUpEvent()
 {
  onFingerUp = null;
 }

 public void ClearListenerFingerHoverEvent()
 {
  onFingerHover = null;
 }

 public void ClearListenerTwistEvents()
 {
  onTwist = null;
 }

 public void ClearListenerLongPressEvents()
 {
  onLongPress = null;
 }

 public void EnableInputCollider()
 {
  _collider.enabled = true;
 }

 public void DisableInputCollider()
 {
  _collider.enabled = false;
 }

 /// <summary>
 /// Returns one flat list in order down, up, tap, drag, pinch, hover, twist, long press;
 /// onPinchNoHit subscribers are not included.
 /// </summary>
 public List<Delegate> GetEventListeners()
 {
  List<Delegate> genericListDelegates = new List<Delegate>();
  if(onFingerDown != null)
  {
   genericListDelegates = AddToDelegateList(onFingerDown.GetInvocationList(), genericListDelegates);
  }
  if(onFingerUp != null)
  {
   genericListDelegates = AddToDelegateList(onFingerUp.GetInvocationList(), genericListDelegates);
  }
  if(onTap != null)
  {
   genericListDelegates = AddToDelegateList(onTap.GetInvocationList(), genericListDelegates);
  }
  if(onDrag != null)
  {
   genericListDelegates = AddToDelegateList(onDrag.GetInvocationList(), genericListDelegates);
  }
  if(onPinch != null)
  {
   genericListDelegates = AddToDelegateList(onPinch.GetInvocationList(), genericListDelegates);
  }
  if(onFingerHover != null)
  {
   genericListDelegates = AddToDelegateList(onFingerHover.GetInvocationList(), genericListDelegates);
  }
  if(onTwist != null)
  {
   genericListDelegates = AddToDelegateList(onTwist.GetInvocationList(), genericListDelegates);
  }
  if(onLongPress != null)
  {
   genericListDelegates = AddToDelegateList(onLongPress.GetInvocationList(), genericListDelegates);
  }

  return genericListDelegates;
 }

 /// <summary>
 /// Appends to the given list in place and returns that same list.
 /// </summary>
 private List<Delegate> AddToDelegateList(Delegate[] p_delegateList, List<Delegate> p_genericListDelegates)
 {
  for(int i = 0; i < p_delegateList.Length; i++)
  {
   p_genericListDelegates.Add(p_delegateList[i]);
  }
  return p_genericListDelegates;
 }
}

/*
 * Drives the look of a Unity UI text field and wraps the InputField component on the same
 * GameObject. ChangeFieldState chooses which child graphics are active. It then passes target
 * alphas either to ChangeToStateSmooth, which fades them with a tween, or to ChangeToStateOpaque,
 * which applies them at once. The shared _transitionId counter lets the latest call win over any
 * fade still running. TurnPassowordTextToAsterisk keeps maskText in step with the input text,
 * leaving the newest character visible for a moment before it becomes '*'; the pending timer it
 * keeps in _passwordCharNodule is also checked by ChangeFieldState. The other methods read and
 * write the InputField's text, interactivity and listeners, and raise onSelect and onClick from
 * EventSystem callbacks.
 */
using Beltato.Optimization.Render;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class TextFieldController : MonoBehaviour, ISelectHandler, IPointerClickHandler, IDeselectHandler
{
    /// <summary>
    /// The two _TRANSPARENT states differ from NORMAL and VALIDATED only in the CanvasGroup alpha
    /// they target, 0.5 instead of 1. DISABLED fades everything to 0 and then deactivates the whole
    /// GameObject.
    /// </summary>
    public enum TextFieldStateType
    {
        NORMAL,
        NORMAL_TRANSPARENT,
        VALIDATED,
        VALIDATED_TRANSPARENT,
        FAILED,
        DISABLED
    }

    /// <summary>
    /// Raised from OnSelect when the EventSystem selects this object. ClearInputFieldListeners
    /// drops every subscriber.
    /// </summary>
    public event Action onSelect;
    /// <summary>
    /// Raised from OnPointerClick. ClearInputFieldListeners also resets it to null.
    /// </summary>
    public event Action onClick;

    public Image failureFieldBackground;
    public Image validatedSymbol;
    public Image failedSymbol;
    public Image boxOutline;
    public Text placeHolder;
    public Text typedText;
    public Text fieldNameText;
    public Text alertText;
    public Text maskText;

    /// <summary>
    /// May be left unassigned in the Inspector, because ChangeFieldState looks it up with
    /// GetComponent on first use. Both transition helpers read it without a null check, so a
    /// CanvasGroup must exist before any state change.
    /// </summary>
    [SerializeField] private CanvasGroup _canvasGroup;

    /// <summary>
    /// Records the state last requested, not the state currently shown. It is set as soon as
    /// ChangeFieldState returns, even while a smooth fade is still running.
    /// </summary>
    TextFieldController.TextFieldStateType _currentState;
    /// <summary>
    /// Non-null while a masked character is waiting to be replaced by '*'. While it is set,
    /// ChangeFieldState leaves the maskText/typedText visibility alone, because the timer callback
    /// restores it.
    /// </summary>
    Albeza.TimerNode _passwordCharNodule;
    /// <summary>
    /// Holds only one callback; each OnValueChange call replaces the previous one.
    /// </summary>
    Action _callbackOnValueChange;
    /// <summary>
    /// Generation counter for transitions. Each smooth or opaque change increments it. A running
    /// tween compares its captured copy against it and stops touching the graphics once a newer
    /// change has started.
    /// </summary>
    int _transitionId;

    /// <summary>
    /// Sets graphics active before a smooth fade so they can fade in. Graphics that must disappear
    /// are deactivated only in the finish callback, after they have faded out. Without a smooth
    /// transition they are deactivated first and the alphas are applied directly.
    /// </summary>
    public void ChangeFieldState(TextFieldController.TextFieldStateType p_state, bool p_smoothTransition = false)
    {
        AlbezaDebug.Log(DebugTagType.TEXT_FIELD_CONTROLLERT, "ChangeFieldState: " + p_state, gameObject);
        // The lazy lookup must come before either helper runs, because both write
        // _canvasGroup.alpha.
        if (_canvasGroup == null) _canvasGroup = GetComponent<CanvasGroup>();
        switch (p_state)
        {
            case TextFieldController.TextFieldStateType.NORMAL:
                gameObject.SetActive(true);
                boxOutline.gameObject.SetActive(true);
                fieldNameText.gameObject.SetActive(true);
                // Skipped while a reveal timer is pending, so that the briefly shown mask is not
                // hidden before the timer swaps it back itself.
                if (_passwordCharNodule == null)
                {
                    if(maskText != null) maskText.gameObject.SetActive(false);
                    if (typedText != null) typedText.gameObject.SetActive(true);
                }
                if (p_smoothTransition)
                {
                    // Fades the CanvasGroup, outline, name and text to 1 and the failure graphics
                    // to 0. The background is switched off only after its alpha reaches 0, so it
                    // fades out rather than vanishing.
                    ChangeToStateSmooth(p_finalCanvasGroupAlpha: 1f, p_finalFailureFieldBackgroundAlpha: 0f, p_finalFailedSymbolAlpha: 0f, p_finalValidatedSymbolAlpha: 0f, p_finalAlertTextAlpha: 0f, p_finalBoxOutlineAlpha: 1f, p_finalFieldNameTextAlpha: 1f, p_finalMaskTypedTextAlpha: 1f, 
                        p_onTransitionFinished: delegate() { failureFieldBackground.enabled = false; if (failedSymbol != null) failedSymbol.gameObject.SetActive(false); if (validatedSymbol != null) validatedSymbol.gameObject.SetActive(false); if (alertText != null) alertText.gameObject.SetActive(false); });
                }
                else
                {
                    if(failedSymbol != null) failedSymbol.gameObject.SetActive(false);
                    if(validatedSymbol != null) validatedSymbol.gameObject.SetActive(false);
                    if(alertText != null) alertText.gameObject.SetActive(false);
                    ChangeToStateOpaque(1, 0, 0, 0, 0, 1, 1, 1);
                    // This has to come after ChangeToStateOpaque, because that helper always
                    // re-enables failureFieldBackground.
                    failureFieldBackground.enabled = false;
                }
                break;

            case TextFieldController.TextFieldStateType.NORMAL_TRANSPARENT:
                failureFieldBackground.enabled = false;
                gameObject.SetActive(true);
                boxOutline.gameObject.SetActive(true);
                fieldNameText.gameObject.SetActive(true);
                if (_passwordCharNodule == null)
                {
                    if (maskText != null) maskText.gameObject.SetActive(false);
                    if (typedText != null) typedText.gameObject.SetActive(true);
                }
                if (p_smoothTransition)
                {
                    ChangeToStateSmooth(0.5f, 0f, 0f, 0f, 0f, 1f, 1f, 1f, 
                        delegate () { if (failedSymbol != null) failedSymbol.gameObject.SetActive(false); if (validatedSymbol != null) validatedSymbol.gameObject.SetActive(false); if (alertText != null) alertText.gameObject.SetActive(false); });
                }
                else
                {
                    if(failedSymbol != null) failedSymbol.gameObject.SetActive(false);
                    if(validatedSymbol != null) validatedSymbol.gameObject.SetActive(false);
                    if(alertText != null) alertText.gameObject.SetActive(false);
                    ChangeToStateOpaque(0.5f, 0, 0, 0, 0, 1, 1, 1);
                }
                break;

            case TextFieldController.TextFieldStateType.VALIDATED:
                failureFieldBackground.enabled = false;
                gameObject.SetActive(true);
                boxOutline.gameObject.SetActive(true);
                fieldNameText.gameObject.SetActive(true);
                if (_passwordCharNodule == null)
                {
                    if (maskText != null) maskText.gameObject.SetActive(false);
                    if (typedText != null) typedText.gameObject.SetActive(true);
                }
                // The checkmark is activated before the fade so it can fade in from its current
                // alpha to 1.
                if (validatedSymbol != null) validatedSymbol.gameObject.SetActive(true);
                if (p_smoothTransition)
                {
                    ChangeToStateSmooth(p_finalCanvasGroupAlpha: 1f, p_finalFailureFieldBackgroundAlpha: 0f, p_finalFailedSymbolAlpha: 0f, p_finalValidatedSymbolAlpha: 1f, p_finalAlertTextAlpha: 0f, p_finalBoxOutlineAlpha: 1f, p_finalFieldNameTextAlpha: 1f, p_finalMaskTypedTextAlpha: 1f, 
                        p_onTransitionFinished: delegate() { if (failedSymbol != null) failedSymbol.gameObject.SetActive(false); if (alertText != null) alertText.gameObject.SetActive(false); });
                }
                else
                {
                    if(failedSymbol != null) failedSymbol.gameObject.SetActive(false);
                    if(alertText != null) alertText.gameObject.SetActive(false);
                    ChangeToStateOpaque(1f, 0f, 0f, 1f, 0f, 1f, 1f, 1f);
                    
                }
                break;

            case TextFieldController.TextFieldStateType.VALIDATED_TRANSPARENT:
                failureFieldBackground.enabled = false;
                gameObject.SetActive(true);
                boxOutline.gameObject.SetActive(true);
                fieldNameText.gameObject.SetActive(true);
                if (maskText != null) maskText.gameObject.SetActive(false);
                if (typedText != null) typedText.gameObject.SetActive(true);
                if (validatedSymbol != null) validatedSymbol.gameObject.SetActive(true);
                if (p_smoothTransition)
                {
                    ChangeToStateSmooth(0.5f, 0f, 0f, 1f, 0f, 1f, 1f, 1f,
                        delegate () { if (failedSymbol != null) failedSymbol.gameObject.SetActive(false); if (alertText != null) alertText.gameObject.SetActive(false); });
                }
                else
                {
                    if(failedSymbol != null) failedSymbol.gameObject.SetActive(false);
                    if(alertText != null) alertText.gameObject.SetActive(false);
                    ChangeToStateOpaque(0.5f, 0f, 0f, 1f, 0f, 1f, 1f, 1f);
                    
                }
                break;

            case TextFieldController.TextFieldStateType.FAILED:
                // The failure background, symbol and alert are all enabled up front so they can
                // fade in to 1 together.
                failureFieldBackground.enabled = true;
                gameObject.SetActive(true);
                boxOutline.gameObject.SetActive(true);
                fieldNameText.gameObject.SetActive(true);
                if (failedSymbol != null) failedSymbol.gameObject.SetActive(true);
                if (alertText != null) alertText.gameObject.SetActive(true);
                if (p_smoothTransition)
                {
                    ChangeToStateSmooth(p_finalCanvasGroupAlpha: 1f, p_finalFailureFieldBackgroundAlpha: 1f, p_finalFailedSymbolAlpha: 1f, p_finalValidatedSymbolAlpha: 0f, p_finalAlertTextAlpha: 1f, p_finalBoxOutlineAlpha: 1f, p_finalFieldNameTextAlpha: 1f, p_finalMaskTypedTextAlpha: 1f, 
                        p_onTransitionFinished: delegate() { if (validatedSymbol != null) validatedSymbol.gameObject.SetActive(false);if (_passwordCharNodule == null) { if(maskText != null) maskText.gameObject.SetActive(false); if (typedText != null) typedText.gameObject.SetActive(true); } });
                }
                else
                {
                    if(validatedSymbol != null) validatedSymbol.gameObject.SetActive(false);
                    if (_passwordCharNodule == null) { if(maskText != null) maskText.gameObject.SetActive(false); if (typedText != null) typedText.gameObject.SetActive(true); }
                    ChangeToStateOpaque(1f, 1f, 1f, 0f, 1f, 1f, 1f, 1f);
                }
                break;

            case TextFieldController.TextFieldStateType.DISABLED:
                // There are no activation changes before the fade, so the field stays visible
                // while it fades to 0. Only the finish callback deactivates the GameObject and its
                // children.
                if (p_smoothTransition)
                {
                    ChangeToStateSmooth(p_finalCanvasGroupAlpha: 0f, p_finalFailureFieldBackgroundAlpha: 0f, p_finalFailedSymbolAlpha: 0f, p_finalValidatedSymbolAlpha: 0f, p_finalAlertTextAlpha: 0f, p_finalBoxOutlineAlpha: 0f, p_finalFieldNameTextAlpha: 0f, p_finalMaskTypedTextAlpha: 0f, 
                        p_onTransitionFinished: delegate() { failureFieldBackground.enabled = false; gameObject.SetActive(false); boxOutline.gameObject.SetActive(false); fieldNameText.gameObject.SetActive(false); if (failedSymbol != null) failedSymbol.gameObject.SetActive(false); if (validatedSymbol != null) validatedSymbol.gameObject.SetActive(false); if (alertText != null) alertText.gameObject.SetActive(false); if (maskText != null) maskText.gameObject.SetActive(false); if (typedText != null) typedText.gameObject.SetActive(false); });
                }
                else
                {
                    // All children are switched off before the alphas are written, so the zero
                    // alphas are already in place if the field is shown again.
                    failureFieldBackground.enabled = false; gameObject.SetActive(false); boxOutline.gameObject.SetActive(false); fieldNameText.gameObject.SetActive(false); if (failedSymbol != null) failedSymbol.gameObject.SetActive(false); if (validatedSymbol != null) validatedSymbol.gameObject.SetActive(false); if (alertText != null) alertText.gameObject.SetActive(false); if (maskText != null) maskText.gameObject.SetActive(false); if (typedText != null) typedText.gameObject.SetActive(false);
                    ChangeToStateOpaque(0, 0, 0, 0, 0, 0, 0, 0);
                }
                break;
        }

        // Written even for a smooth transition, so GetTextFieldStateType returns the target state
        // while the fade is still running.
        _currentState = p_state;
    }

    /// <summary>
    /// Captures every graphic's current alpha and runs a tween whose value goes from 0 to 1. On
    /// each update it sets alpha = start + (final - start) * value. For example, a CanvasGroup at
    /// 0.5 heading for 1 reaches 0.7 at value 0.4. The finish callback runs only if no newer
    /// transition has started.
    /// </summary>
    private void ChangeToStateSmooth(float p_finalCanvasGroupAlpha, float p_finalFailureFieldBackgroundAlpha, float p_finalFailedSymbolAlpha, float p_finalValidatedSymbolAlpha, float p_finalAlertTextAlpha,
        float p_finalBoxOutlineAlpha, float p_finalFieldNameTextAlpha, float p_finalMaskTypedTextAlpha, Action p_onTransitionFinished)
    {
        Color __color;
        // This copy of the counter is captured by both tween delegates. It is how a later
        // ChangeFieldState call cancels this fade, since a mismatch makes both delegates return
        // without doing anything.
        int __transitionId = ++_transitionId;
        // The background is enabled even when its target alpha is 0, so it can fade out visibly.
        // States that want it off disable it in their finish callbacks.
        if (failureFieldBackground.enabled == false) failureFieldBackground.enabled = true;

        //Current componentes alpha value
        float __startCanvasGroupAlpha = _canvasGroup.alpha;
        float __startFailureFieldBackgroundAlpha = failureFieldBackground.color.a;
        // A default of 1 for a missing graphic is never used, because the update delegate skips
        // null graphics.
        float __startFailedSymbolAlpha = 1f; if (failedSymbol != null) __startFailedSymbolAlpha = failedSymbol.color.a;
        float __startValidatedSymbolAlpha = 1f; if (validatedSymbol != null) __startValidatedSymbolAlpha = validatedSymbol.color.a;
        float __startAlertTextAlpha = 1f; if (alertText != null) __startAlertTextAlpha = alertText.color.a;
        float __startBoxOutlineAlpha = boxOutline.color.a;
        float __startFieldNameTextAlpha = fieldNameText.color.a;
        float __startMaskTypedTextAlpha;
        // One alpha covers whichever text is animated: maskText when it is assigned, otherwise
        // typedText.
        if (maskText != null) __startMaskTypedTextAlpha = maskText.color.a; else __startMaskTypedTextAlpha = typedText.color.a;

        RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(0f,
                    1.0f, 0.35f, EaseType.LINEAR, delegate (float p_value)
                    {
                        // Ignores updates from a fade that a newer transition has replaced.
                        // Without this, two tweens could fight over the same alphas.
                        if (__transitionId != _transitionId) return;
                        //CanvasGroup transition
                        _canvasGroup.alpha = __startCanvasGroupAlpha + (p_finalCanvasGroupAlpha - __startCanvasGroupAlpha) * p_value;

                        //FailureFieldBackground transition
                        __color = new Color(failureFieldBackground.color.r, failureFieldBackground.color.g, failureFieldBackground.color.b, __startFailureFieldBackgroundAlpha + (p_finalFailureFieldBackgroundAlpha - __startFailureFieldBackgroundAlpha) * p_value);
                        failureFieldBackground.color = __color;

                        //FailedSymbol transition
                        if (failedSymbol != null)
                        {
                            __color = new Color(failedSymbol.color.r, failedSymbol.color.g, failedSymbol.color.b, __startFailedSymbolAlpha + (p_finalFailedSymbolAlpha - __startFailedSymbolAlpha) * p_value);
                            failedSymbol.color = __color;
                        }

                        //ValidatedSymbol transition
                        if (validatedSymbol != null)
                        {
                            validatedSymbol.color = new Color(validatedSymbol.color.r, validatedSymbol.color.g, validatedSymbol.color.b, __startValidatedSymbolAlpha + (p_finalValidatedSymbolAlpha - __startValidatedSymbolAlpha) * p_value);
                        }

                        //AlertText transition
                        if (alertText != null)
                            alertText.color = new Color(alertText.color.r, alertText.color.g, alertText.color.b, __startAlertTextAlpha + (p_finalAlertTextAlpha - __startAlertTextAlpha) * p_value);

                        //BoxOutline transition
                        boxOutline.color = new Color(boxOutline.color.r, boxOutline.color.g, boxOutline.color.b, __startBoxOutlineAlpha + (p_finalBoxOutlineAlpha - __startBoxOutlineAlpha) * p_value);

                        //FieldNameText transition
                        fieldNameText.color = new Color(fieldNameText.color.r, fieldNameText.color.g, fieldNameText.color.b, __startFieldNameTextAlpha + (p_finalFieldNameTextAlpha - __startFieldNameTextAlpha) * p_value);
                        
                        //MaskTypedText transition
                        if (maskText != null)
                            maskText.color = new Color(maskText.color.r, maskText.color.g, maskText.color.b, __startMaskTypedTextAlpha + (p_finalMaskTypedTextAlpha - __startMaskTypedTextAlpha) * p_value);
                        else
                            typedText.color = new Color(typedText.color.r, typedText.color.g, typedText.color.b, __startMaskTypedTextAlpha + (p_finalMaskTypedTextAlpha - __startMaskTypedTextAlpha) * p_value);

                    }, delegate () { if (__transitionId == _transitionId && p_onTransitionFinished != null) p_onTransitionFinished(); }, Albeza.TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE);
    }

    /// <summary>
    /// Applies the target alphas immediately. Incrementing _transitionId makes any smooth tween
    /// still running stop writing and skip its finish callback.
    /// </summary>
    private void ChangeToStateOpaque(float p_canvasGroupAlpha, float p_failureFieldBackgroundAlpha, float p_failedSymbolAlpha, float p_validatedSymbolAlpha, float p_alertTextAlpha,
        float p_boxOutlineAlpha, float p_fieldNameTextAlpha, float p_maskTypedTextAlpha)
    {
        Color __color;
        _transitionId++;
        // Like the smooth path, this leaves the background enabled. Callers that want it off must
        // disable it after this call.
        if (failureFieldBackground.enabled == false) failureFieldBackground.enabled = true;

        //CanvasGroup transition
        _canvasGroup.alpha = p_canvasGroupAlpha;

        //FailureFieldBackground transition
        __color = new Color(failureFieldBackground.color.r, failureFieldBackground.color.g, failureFieldBackground.color.b, p_failureFieldBackgroundAlpha);
        failureFieldBackground.color = __color;

        //FailedSymbol transition
        if (failedSymbol != null)
        {
            __color = new Color(failedSymbol.color.r, failedSymbol.color.g, failedSymbol.color.b, p_failedSymbolAlpha);
            failedSymbol.color = __color;
        }

        //ValidatedSymbol transition
        if (validatedSymbol != null)
        {
            validatedSymbol.color = new Color(validatedSymbol.color.r, validatedSymbol.color.g, validatedSymbol.color.b, p_validatedSymbolAlpha);
        }

        //AlertText transition
        if (alertText != null)
            alertText.color = new Color(alertText.color.r, alertText.color.g, alertText.color.b, p_alertTextAlpha);

        //BoxOutline transition
        boxOutline.color = new Color(boxOutline.color.r, boxOutline.color.g, boxOutline.color.b, p_boxOutlineAlpha);

        //FieldNameText transition
        fieldNameText.color = new Color(fieldNameText.color.r, fieldNameText.color.g, fieldNameText.color.b, p_fieldNameTextAlpha);

        //MaskTypedText transition
        if (maskText != null)
            maskText.color = new Color(maskText.color.r, maskText.color.g, maskText.color.b, p_maskTypedTextAlpha);
        else
            typedText.color = new Color(typedText.color.r, typedText.color.g, typedText.color.b, p_maskTypedTextAlpha);
    }

    public TextFieldController.TextFieldStateType GetTextFieldStateType()
    {
        return _currentState;
    }

    public string GetText()
    {
        // Every InputField accessor looks the component up with GetComponent on each call. A
        // missing InputField therefore throws a NullReferenceException here.
        return GetComponent<InputField>().text;
    }

    public void EnableInput()
    {
        GetComponent<InputField>().interactable = true;
    }

    public void DisableInput()
    {
        GetComponent<InputField>().interactable = false;
    }

    public void SetText(string p_text)
    {
        GetComponent<InputField>().text = p_text;
    }

    public void SetTextComponent(string p_textComponent)
    {
        // Writes the mask label directly. TurnPassowordTextToAsterisk overwrites it on its next
        // run.
        maskText.text = p_textComponent;
    }

    public string GetTextComponent()
    {
        return maskText.text;
    }

    public InputField.ContentType GetInputFieldType()
    {
        InputField __inputField = GetComponent<InputField>();
        return __inputField.contentType;
    }

    /// <summary>
    /// Input text as of the previous TurnPassowordTextToAsterisk call. Comparing against it locates
    /// the character just typed or deleted.
    /// </summary>
    string _storedText = string.Empty;
    /// <summary>
    /// Finds the first index where the new input text differs from _storedText, copies the text
    /// into maskText and replaces every character with '*'. The character at that index is the
    /// exception when text was added: it stays readable in maskText for 0.5 seconds of timer.
    /// Example: stored "ab", new "abc" gives index 2, so maskText shows "**c" and the timer later
    /// makes it "***".
    /// </summary>
    public void TurnPassowordTextToAsterisk()
    {
        InputField __inputField = GetComponent<InputField>();
        string __currentText = __inputField.text;
        char[] __currentTextArray = __currentText.ToCharArray();
        char[] __storedTextArray = _storedText.ToCharArray();
        bool __deletingLetters = false;
        int __charIndex = 0;

        for(int i = 0; i < __storedTextArray.Length; i++)
        {
            // The new text is shorter than the stored text, so a character was removed. Example:
            // stored "abc", new "ab" stops at i = 2 and sets the index to 1.
            if(i >= __currentTextArray.Length) { __charIndex = i - 1; __deletingLetters = true; break; }
            if (__currentTextArray[i] != __storedTextArray[i]) { __charIndex = i; break; }
            // Reached when every stored character matches, meaning text was appended. The changed
            // index is the one just past the old text. If _storedText is empty the loop does not
            // run and the index stays 0.
            if (i >= __storedTextArray.Length - 1) { __charIndex = i + 1; break; }
        }
        // This also marks a deletion when the texts first differ inside the shorter string, for
        // example when a middle character was removed.
        if (__currentTextArray.Length < __storedTextArray.Length) __deletingLetters = true;

        _storedText = __currentText;

        // maskText now has the same length as the input text. Every ChangeTextCharIndexToChar call
        // in the loop below therefore replaces a character in place.
        maskText.text = _storedText;

        int __count = __currentText.ToCharArray().Length;
        for (int i = 0; i < __count; i++)
        {
            if (i == __charIndex)
            {
                int __tempI = i;
                if (__deletingLetters == false)
                {
                    // Shows maskText, with the new character still readable, instead of typedText,
                    // and hides the caret by setting its width to 0. Any earlier pending reveal is
                    // cancelled, so only the newest character waits.
                    typedText.gameObject.SetActive(false); maskText.gameObject.SetActive(true); __inputField.caretWidth = 0;
                    if (_passwordCharNodule != null) _passwordCharNodule.Cancel();
                    // When the timer fires, it clears the pending reference, restores typedText
                    // and a caret width of 2, and masks the captured index. The index is copied
                    // into __tempI so the closure keeps this value.
                    _passwordCharNodule = Albeza.Timer.WaitSeconds(0.5f, () => { _passwordCharNodule = null; typedText.gameObject.SetActive(true); maskText.gameObject.SetActive(false); __inputField.caretWidth = 2; ChangeTextCharIndexToChar(__tempI, '*'); });
                }
                else
                {
                    // On deletion, any pending reveal is cancelled and the normal visibility and
                    // caret are restored immediately. No character is left readable.
                    if (_passwordCharNodule != null) { _passwordCharNodule.Cancel(); _passwordCharNodule = null; typedText.gameObject.SetActive(true); maskText.gameObject.SetActive(false); __inputField.caretWidth = 2; }
                    ChangeTextCharIndexToChar(i, '*');
                }
            }
            else
            {
                ChangeTextCharIndexToChar(i, '*');
            }
            
        }
    }

    /// <summary>
    /// Edits maskText at p_index according to how its length compares with the input text. Equal
    /// and non-empty lengths replace the character (Remove then Insert), a shorter mask inserts
    /// p_char, and a longer one removes the character. When both are empty, nothing changes.
    /// </summary>
    private void ChangeTextCharIndexToChar(int p_index, char p_char)
    {
        StringBuilder __sb = new StringBuilder(maskText.text);

        if (maskText.text.Length == GetComponent<InputField>().text.Length && maskText.text.Length > 0)
        {
            __sb.Remove(p_index, 1);
            __sb.Insert(p_index, p_char);
        }
        else if (maskText.text.Length < GetComponent<InputField>().text.Length)
        {
            __sb.Insert(p_index, p_char);
        }
        else if (maskText.text.Length > GetComponent<InputField>().text.Length)
        {
            __sb.Remove(p_index, 1);
        }

        maskText.text = __sb.ToString();
    }

    public void SetAlertText(string p_text)
    {
        // Only sets the message. Its visibility and alpha come from ChangeFieldState; the FAILED
        // state shows it.
        alertText.text = p_text;
    }

    public bool IsInteractable()
    {
        return gameObject.GetComponent<InputField>().IsInteractable();
    }

    /// <summary>
    /// Detaches the InputField's end-edit event object and calls p_endEditEventMethod with the
    /// GameObject's name. After two frames it puts the saved event object back, so listeners on
    /// that saved object are not reached through the field while it is detached.
    /// </summary>
    public void ForceEndEditEvent(Action<string> p_endEditEventMethod)
    {
        InputField __inputField = gameObject.GetComponent<InputField>();
        InputField.SubmitEvent __onEndEditEvent = __inputField.onEndEdit;
        __inputField.onEndEdit = null;

        if (p_endEditEventMethod != null) p_endEditEventMethod(gameObject.name);

        Albeza.Timer.WaitFrames(2, () => { __inputField.onEndEdit = __onEndEditEvent; });
    }

    public void OnValueChange(Action p_finishCallback)
    {
        // Adds HandleOnValueChange to the InputField's value-changed event. That handler calls
        // whichever callback was stored most recently.
        _callbackOnValueChange = p_finishCallback;
        GetComponent<InputField>().onValueChanged.AddListener(HandleOnValueChange);
    }

    void HandleOnValueChange(string p_value)
    {
        if(_callbackOnValueChange != null) _callbackOnValueChange();
    }

    public void OnSelect(BaseEventData p_eventData)
    {
        if(onSelect != null) onSelect();
    }

    public void OnDeselect(BaseEventData p_eventData)
    {
        
    }
  
    /// <summary>
    /// Each OnEndEdit overload ignores the submitted string and goes through AddOnEditEvent, so
    /// only the callback registered last stays attached.
    /// </summary>
    public void OnEndEdit(Action p_finishCallback)
    {
        AddOnEditEvent((string a) => p_finishCallback?.Invoke());
    }

    public void OnEndEdit(Action<TextFieldController> p_finishCallback)
    {
        AddOnEditEvent((string a) => p_finishCallback?.Invoke(this));
    }

    public void OnEndEdit(Action<bool> p_finishCallback)
    {
        AddOnEditEvent((string a) => 
        {
            bool __isEmailFilled = false;
            p_finishCallback?.Invoke(__isEmailFilled);
        });
    }

    private void AddOnEditEvent(UnityAction<string> p_callback)
    {
        var inputField = GetComponent<InputField>();
        // RemoveAllListeners removes only listeners added from script, not persistent ones set in
        // the Inspector. Any earlier OnEndEdit callback is therefore dropped before the new one is
        // added.
        inputField.onEndEdit.RemoveAllListeners();
        inputField.onEndEdit.AddListener(p_callback);
    }

    public void OnEndEdit(Action<TextFieldController, bool> p_finishCallback)
    {
        AddOnEditEvent((string a) => 
        {
            bool __isEmailFilled = false;
            p_finishCallback?.Invoke(this, __isEmailFilled);
        });
    }

    public void SelectInputField()
    {
        GetComponent<InputField>().Select();
    }

    /// <summary>
    /// Clears the two events and removes the value-changed handler. Callbacks registered through
    /// OnEndEdit stay on the InputField, and _callbackOnValueChange keeps its last value.
    /// </summary>
    public void ClearInputFieldListeners()
    {
        onSelect = null;
        onClick = null;
        GetComponent<InputField>().onValueChanged.RemoveListener(HandleOnValueChange);
    }

    public void OnPointerClick(PointerEventData p_data)
    {
        // Called by the EventSystem for clicks on this object. It forwards the click to onClick
        // subscribers only when there is at least one.
        if (onClick != null) onClick();
    }
}

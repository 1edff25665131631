/*
 * Collects a password from Input.inputString while the field is active and shows it masked, with
 * the most recently typed character visible for about a second. NewKeyboardRequest starts the
 * RequestKeyboard coroutine, which each frame applies backspaces, submits on Enter or Return
 * through onSubmitPassword and appends characters up to 16; a left mouse press ends it and hides
 * the highlight. Each append restarts WaitAndConvertLastCharToAsterisk, so only the last
 * keystroke's timer masks the text.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is the class that handles manual replacements of TouchScreen keyboards for Input Fields
/// </summary>
public class InputFieldReplacement : MonoBehaviour
{
    [HideInInspector] public InputField LoginField;
    /// <summary>
    /// Entry n-1 holds n asterisks, covering lengths 1 to MaxPasswordLength, so the length cap
    /// keeps every index in range.
    /// </summary>
    private static readonly string[] CreatePasswordAssteriksStrings = new[]
    {
        "*", 
        "**",
        "***",
        "****",
        "*****",
        "******",
        "*******",
        "********", 
        "*********",
        "**********",
        "***********",
        "************",
        "*************",
        "**************",
        "***************",
        "****************",
    };


    /// <summary>
    /// The typed password itself; passwordSpaceText only ever shows its masked form.
    /// </summary>
    private string ReplacementFieldText = string.Empty;
    public string text => ReplacementFieldText;

    public Action<string> onSubmitPassword;

    [SerializeField] private Image BackgroundImage;
    [SerializeField] private Text passwordSpaceText;
    [SerializeField] private GameObject passwordPlaceholderGameObject;

    private TouchScreenKeyboard touchKeyboard;

    private const int MaxPasswordLength = 16;

    public void SetInvalidPassword()
    {
        BackgroundImage.enabled = true;
        BackgroundImage.color = Beltato.GridColors.ShortPositionColor;
        passwordSpaceText.color = Color.black;
    }

    /// <summary>
    /// Returns without starting anything when touchKeyboard is set.
    /// </summary>
    public void NewKeyboardRequest()
    {
        if (touchKeyboard != null)
        {
            return;
        }
        StartCoroutine("RequestKeyboard");
    }

    /// <summary>
    /// Coroutine that goes on while the field is active on screen
    /// </summary>
    private IEnumerator RequestKeyboard()
    {
        //Backround Image Activated, Text Color to gray
        BackgroundImage.enabled = true;
        BackgroundImage.color = Color.white;
        passwordSpaceText.color = Color.gray;

        bool hasConfigureInputField = true;

        while (hasConfigureInputField)
        {
            if (Input.inputString != null && Input.inputString.Length > 0)
            {
                string inputStr = Input.inputString;
                for (int i = 0; i < inputStr.Length; i++)
                {
                    // A backspace on an empty password does nothing.
                    if (inputStr[i] == "\b"[0])
                    {
                        if (ReplacementFieldText.Length != 0)
                        {
                            ReplacementFieldText = ReplacementFieldText.Substring(0, ReplacementFieldText.Length - 1);
                            TurnPasswordIntoAstericks(ReplacementFieldText.Length);
                        }
                    }
                    else if (inputStr[i] == "\n"[0] || inputStr[i] == "\r"[0])
                    {
                        // Submitting skips the rest of this frame's characters but keeps the
                        // coroutine running, so the field stays active.
                        onSubmitPassword?.Invoke(ReplacementFieldText);
                        break;
                    }
                    else if (ReplacementFieldText.Length >= MaxPasswordLength)
                    {
                        // At 16 characters the rest of this frame's input is dropped, backspaces
                        // included.
                        break;
                    }
                    else
                    {
                        ReplacementFieldText += inputStr[i];
                        // E.g. typing c after ab shows **c; the restarted timer turns it into ***
                        // one second after the last keystroke.
                        TurnPasswordIntoAstericks(ReplacementFieldText.Length, inputStr[i]);

                        StopCoroutine("WaitAndConvertLastCharToAsterisk");
                        StartCoroutine("WaitAndConvertLastCharToAsterisk");
                    }
                }
            }

            // The frame the coroutine starts in is never checked for a mouse press, so a press in
            // that frame does not end it.
            yield return 0;
            //OutOFField -> Backround Image desactivated, Text Color to White
            if (Input.GetMouseButtonDown(0))
            {
                hasConfigureInputField = false;
            }
        }
        BackgroundImage.enabled = false;
        passwordSpaceText.color = Color.white;
    }

    private IEnumerator WaitAndConvertLastCharToAsterisk()
    {
        // Uses the length when the second ends, so backspaces typed during the wait are reflected.
        float endTime = Time.time + 1;
        while (Time.time < endTime)
            yield return 0;
        TurnPasswordIntoAstericks(ReplacementFieldText.Length);
    }

    private void TurnPasswordIntoAstericks(int p_passwordLength)
    {
        if (p_passwordLength > 0)
        {
            passwordSpaceText.text = CreatePasswordAssteriksStrings[p_passwordLength - 1];
            passwordPlaceholderGameObject.SetActive(false);
            return;
        }
        passwordSpaceText.text = string.Empty;
        passwordPlaceholderGameObject.SetActive(true);
    }

    /// <summary>
    /// Masks all but the last character, e.g. length 3 with c gives **c.
    /// </summary>
    private void TurnPasswordIntoAstericks(int p_passwordLength, char p_lastChar)
    {
        
        if (p_passwordLength > 0)
        {
            if (p_passwordLength > 1)
            {
                passwordSpaceText.text = CreatePasswordAssteriksStrings[p_passwordLength - 2] + p_lastChar;
            }
            else
            {
                passwordSpaceText.text = p_lastChar.ToString();
            }
            passwordPlaceholderGameObject.SetActive(false);
            return;
        }
        passwordSpaceText.text = string.Empty;
        passwordPlaceholderGameObject.SetActive(true);
    }
}

/*
 * Extension helpers for Unity text components, number and byte conversion, and typewriter-style
 * text reveals. Each typing method saves the component's text and clears it. It then starts a
 * linear 0-to-1 tween that grows the visible prefix on each update and writes the full text back
 * on completion. Running tweens are stored in a static dictionary under a key from an ever-growing
 * counter. The methods return that key so a caller can later pass it to StopTextTweenNodule to
 * cancel the tween. The dictionary and counter are static, so every caller in the program shares
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class responsible for all text tween type services. Must be used globally along the entire application.
/// </summary>
public static class ExtensionMethods
{
    /// <summary>
    /// Maps a key returned by the typing methods to its running tween service. Entries leave the
    /// dictionary through StopTextTweenNodule or the completion handlers.
    /// </summary>
    private static Dictionary<int, Albeza.TweenService.ITweenService> _dictTweenServices = new Dictionary<int, Albeza.TweenService.ITweenService>();
    /// <summary>
    /// The counter is read for Add and then post-incremented in the return statement, so each
    /// typing call returns exactly the key it registered, and keys are never handed out twice.
    /// </summary>
    private static int _nextNoduleIndex = 0;

    /// <summary>
    /// Gets the text from a string by a given progress (between 0 and 1).
    /// </summary>
    /// <param name="p_text">String to be subtracted.</param>
    /// <param name="p_progress">Given progress.</param>
    public static string GetTypedTextByProgress(this string p_text, float p_progress)
    {
        if(p_progress > 1 ||  p_progress < 0)
        {
            throw new ArgumentOutOfRangeException("p_progress should be a value between 0 and 1.");
        }

        // An empty string also throws here, with ArgumentNullException rather than returning an
        // empty result.
        if(string.IsNullOrEmpty(p_text))
        {
            throw new ArgumentNullException("p_textMesh.text is null or empty.");
        }
        
        // Progress 1 is handled apart because the formula below always stops one character short
        // of the full string.
        if(p_progress == 1)
        {
            return p_text;
        }
        // For example, "Hello" at 0.5 gives (5-1)*0.5 = 2, so Remove(2) keeps "He", and progress 0
        // keeps nothing. A NaN progress passes the range check, fails the >= 0 test and returns an
        // empty string.
        float visibleLength = (float)((p_text.Length - 1) * p_progress);
        return (!(visibleLength >= 0f)) ? string.Empty : p_text.Remove((int)visibleLength);
    }

    public static int TypeTextByTotalDuration(this TextMesh p_textMesh, float p_duration, Action p_callbackFinish)
    {        
        string __text = p_textMesh.text;

        // The text is cleared before the tween so the reveal starts from nothing. The original was
        // captured just above and is restored on completion.
        p_textMesh.text = "";
        
        Albeza.TweenService.ITweenService service = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        service.StartNewTween(0, 1, p_duration, EaseType.LINEAR, (p_value) => 
        {
            // For a 10-character text at value 0.55, this gives floor(5.5)-1 = 4, so four
            // characters show. The check below only lets the text grow and caps it at length-1
            // characters, so the last character appears only when the completion handler restores
            // the full text.
            float visibleLength = Mathf.Floor(__text.Length * p_value) - 1;
            if (p_textMesh.text.Length < visibleLength && visibleLength <= __text.Length - 1)
            {
                p_textMesh.text = __text.Remove((int)visibleLength);
            }
        }, () =>
        {
            p_textMesh.text = __text;

            int key = ExtensionMethods._nextNoduleIndex;

            if (_dictTweenServices.ContainsKey(key))
            {
                if (_dictTweenServices[key] != null)
                {
                    _dictTweenServices[key].CancelTween();
                }
                _dictTweenServices.Remove(key);
            }

            if (p_callbackFinish != null)
            {
                p_callbackFinish();
            }
        }, Albeza.TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE);

        // The service is registered after the tween starts, so the returned key can stop it
        // through StopTextTweenNodule.
        _dictTweenServices.Add(ExtensionMethods._nextNoduleIndex, service);

        return ExtensionMethods._nextNoduleIndex++;
    }

    public static int TypeTextByTotalDuration(this Text p_text, int p_startIndex, float p_duration, Action p_callbackFinish = null)
    {        
        string __text = p_text.text;

        p_text.text = "";
        
        Albeza.TweenService.ITweenService service = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        service.StartNewTween(0, 1, p_duration, EaseType.LINEAR, (p_value) => 
        {
            // The first p_startIndex characters are treated as already typed, and only the rest is
            // spread over the duration. With 10 characters, start 4 and value 0.5, this gives
            // floor(3)-1+4 = 6 characters, and value 0 already shows p_startIndex-1 characters.
            float visibleLength = Mathf.Floor((__text.Length - p_startIndex) * p_value) - 1 + p_startIndex;
            if (p_text.text.Length < visibleLength && visibleLength <= __text.Length - 1)
            {
                p_text.text = __text.Remove((int)visibleLength);
            }
        }, () =>
        {
            p_text.text = __text;

            int key = ExtensionMethods._nextNoduleIndex;

            if (_dictTweenServices.ContainsKey(key))
            {
                if (_dictTweenServices[key] != null)
                {
                    _dictTweenServices[key].CancelTween();
                }
                _dictTweenServices.Remove(key);
            }

            if (p_callbackFinish != null)
            {
                p_callbackFinish();
            }
        }, Albeza.TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE);

        _dictTweenServices.Add(ExtensionMethods._nextNoduleIndex, service);
        return ExtensionMethods._nextNoduleIndex++;
    }

    public static int TypeTextByLetterDuration(this Text p_text, int p_startIndex, float p_duration, Action p_callbackFinish)
    {
        string __text = p_text.text;

        p_text.text = "";

        // Total time grows with the characters still to reveal. For example, 0.05 per letter over
        // 20 characters from index 0 lasts 1.0.
        float __duration = p_duration * (__text.Length - p_startIndex);
        
        Albeza.TweenService.ITweenService service = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        service.StartNewTween(0, 1, __duration, EaseType.LINEAR, (p_value) => 
        {
            // Unlike the total-duration overloads, no 1 is subtracted here, so value 0 already
            // yields the first p_startIndex characters.
            float visibleLength = Mathf.Floor((__text.Length - p_startIndex) * p_value) + p_startIndex;
            if (p_text.text.Length < visibleLength && visibleLength <= __text.Length - 1)
            {
                p_text.text = __text.Remove((int)visibleLength);
            }
        }, () =>
        {
            p_text.text = __text;

            int key = ExtensionMethods._nextNoduleIndex;

            if (_dictTweenServices.ContainsKey(key))
            {
                if (_dictTweenServices[key] != null)
                {
                    _dictTweenServices[key].CancelTween();
                }
                _dictTweenServices.Remove(key);
            }

            if (p_callbackFinish != null)
            {
                p_callbackFinish();
            }
        }, Albeza.TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE);

        _dictTweenServices.Add(ExtensionMethods._nextNoduleIndex, service);
        return ExtensionMethods._nextNoduleIndex++;
    }

    public static string TruncateText(this Text p_text)
    {
        // A result of -1 means the text fits the rect width, so the text is returned unchanged.
        int __index = GetLastIndexBeforeOverflow(p_text);

        // Removing from index - 1 keeps index - 1 characters before the ellipsis; an index of 0
        // keeps no characters.
        return (__index != -1) ? p_text.text.Remove(Math.Max(__index - 1, 0)) + "..." : p_text.text;
    }

    /// <summary>
    /// Adds up the advance of each character at the Text's font size. It stops at the first
    /// character that pushes the running total past the RectTransform width and returns the index
    /// just before that character.
    /// </summary>
    public static int GetLastIndexBeforeOverflow(this Text p_text)
    {
        int width = 0;

        Font __font = p_text.font;

        CharacterInfo __characterInfo = new CharacterInfo();

        RectTransform __rectTransform = p_text.GetComponent<RectTransform>();

        char[] __arrayChar = p_text.text.ToCharArray();


        for (int i = 0; i < __arrayChar.Length; i++)
        {
            __font.GetCharacterInfo(__arrayChar[i], out __characterInfo, p_text.fontSize);

            width += __characterInfo.advance;
            
            if (width > __rectTransform.rect.width)
            {
                // For example, advances of 10 in a rect 25 wide overflow at i = 2 (total 30),
                // which returns 1.
                return i - 1;
            }
        }
        return -1;
    }

    public static float CalculateLengthOfMessage(TextMesh mesh)
    {
        float strLen = 0.0f;

        string str = mesh.text;

        for (int i = 0; i < str.Length; ++i)
        {
            char __char = str[i];

            CharacterInfo __info;
            // Only characters for which the font reports glyph info add to the total. Unlike the
            // Text overload, this one also passes the font style.
            if (mesh.font.GetCharacterInfo(__char, out __info, mesh.fontSize, mesh.fontStyle))
            {
                strLen += __info.advance;
            }
        }
        // The summed advances are scaled by characterSize times 0.1, so a total of 200 at
        // characterSize 1 gives 20.
        strLen *= mesh.characterSize * 0.1f;

        return strLen;
    }

    /// <summary>
    /// Returns the raw integer sum of advances at the Text's font size, with no style and no
    /// scaling.
    /// </summary>
    public static int CalculateLengthOfMessage(this Text p_text)
    {
        int width = 0;

        Font __font = p_text.font;

        CharacterInfo __characterInfo = new CharacterInfo();
        
        char[] __arrayChar = p_text.text.ToCharArray();

        foreach (var __char in __arrayChar)
        {
            __font.GetCharacterInfo(__char, out __characterInfo, p_text.fontSize);
            width += __characterInfo.advance;
        }
        return width;
    }

    /// <summary>
    /// Mathf.RoundToInt rounds ties to even, so 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public static int xRoundToInt(this float p_value)
    {
        return Mathf.RoundToInt(p_value);
    }

    public static byte[] ConvertToByte(this string p_source)
    {
        return System.Text.Encoding.UTF8.GetBytes(p_source);
    }
    /// <summary>
    /// Produces four bytes in the platform's native byte order.
    /// </summary>
    public static byte[] ConvertToByte(this int p_source)
    {
        return BitConverter.GetBytes(p_source);
    }

    public static string ConvertToString(this byte[] p_source)
    {
        return System.Text.Encoding.UTF8.GetString(p_source);
    }

    /// <summary>
    /// Cancels and forgets the tween registered under a key returned by a typing method. A key that
    /// is unknown or already removed does nothing.
    /// </summary>
    public static void StopTextTweenNodule(this int p_key)
    {
        if (_dictTweenServices.ContainsKey(p_key))
        {
            if (_dictTweenServices[p_key] != null)
            {
                _dictTweenServices[p_key].CancelTween();
            }
            _dictTweenServices.Remove(p_key);
        }
    }

    /// <summary>
    /// T must be an enum type, or Enum.GetValues throws. Values come out sorted by their underlying
    /// value.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<T> GetEnumeratorValues<T>()
    {
        return System.Enum.GetValues (typeof(T)).Cast<T>();
    }

    /// <summary>
    /// A tens digit of 1 forces "th", so 11, 12, 13 and 111 read 11th, 12th, 13th and 111th.
    /// Otherwise the last digit picks the suffix, so 22 gives 22nd. A negative number has a
    /// negative remainder and falls to "th".
    /// </summary>
    public static string ToOrdinalSufix(this int p_number)
    {
        int label = p_number % 10;
        if (p_number / 10 % 10 == 1)
        {
            return p_number + "th";
        }
        switch (label)
        {
            case 1:
                return p_number + "st";
            case 2:
                return p_number + "nd";
            case 3:
                return p_number + "rd";
            default:
                return p_number + "th";
        }
    }

    /// <summary>
    /// Relies on Unity's JsonUtility, so only fields it can serialize appear in the output.
    /// </summary>
    public static string ConvertToJson(this object p_source)
    {
        return JsonUtility.ToJson(p_source);
    }
}

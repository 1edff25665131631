/*
 * Drives one header line of an info card: three texts, a label background and a ruler.
 * InitializeLine fills the texts, caches the first two strings and activates the object.
 * DoTypeTextAnimation then reveals the cached strings according to a progress value. SetAlpha and
 * SetTextsAlpha change Graphic colors. The background and ruler alpha methods write material
 * colors instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsInfoCardInformationHeader : MonoBehaviour
{
    #region Inspector
    [SerializeField] private Image _labelBackground;
    [SerializeField] private Image _ruler;

    [SerializeField] private Text _firstFieldText;
    [SerializeField] private Text _secondFieldText;

    [SerializeField] private Text _thirdFieldText;
    #endregion

    /// <summary>
    /// Full strings for the first two fields. DoTypeTextAnimation reads them, so InitializeLine
    /// must run first; otherwise Length is read on null.
    /// </summary>
    private string _firstFieldString, _secondFieldString; // For animations

    public void InitializeLine(string p_firstValue, string p_secondValue, string p_thirdValue)
    {
        _firstFieldText.text        = p_firstValue;
        _firstFieldString           = p_firstValue;
        _secondFieldText.text       = p_secondValue;
        _secondFieldString          = p_secondValue;
        _thirdFieldText.text        = p_thirdValue;
        
        // Activated only after the texts are set.
        gameObject.SetActive(true);
    }

    public void SetTextColor(Color p_colorText)
    {
        _firstFieldText.color       = p_colorText;
        _secondFieldText.color      = p_colorText;
        _thirdFieldText.color       = p_colorText;
    }

    public void SetAlpha(float p_alpha)
    {
        var _rulerColor             = _ruler.color;
        var _firstFieldTextColor    = _firstFieldText.color;
        var _secondFieldTextColor   = _secondFieldText.color;
        var _thirdFieldTextColor    = _thirdFieldText.color;

        // Color is a struct, so the copies get one shared alpha and are then written back in full.
        _rulerColor.a = _firstFieldTextColor.a = _secondFieldTextColor.a = _thirdFieldTextColor.a = p_alpha;

        _ruler.color                = _rulerColor;
        _firstFieldText.color       = _firstFieldTextColor;
        _secondFieldText.color      = _secondFieldTextColor;
        _thirdFieldText.color       = _thirdFieldTextColor;
    }

    public float GetLineHeight()
    {
        // Reports the label background's rect height as the line height.
        return this._labelBackground.GetComponent<RectTransform>().rect.height;
    }

    public void DoTypeTextAnimation(float p_progress)
    {
        // Example: progress 0.5 with "Rank 12" (7 chars) gives floor(3.5) = 3, which shows "Ran".
        // Progress 0 shows an empty string, and progress 1 or more shows the full string. A
        // negative progress makes Remove throw.
        var _currentLenght      = Mathf.FloorToInt(p_progress * _firstFieldString.Length);
        _firstFieldText.text    = _currentLenght < _firstFieldString.Length ? _firstFieldString.Remove(_currentLenght) : _firstFieldString;
        
        _currentLenght          = Mathf.FloorToInt(p_progress * _secondFieldString.Length);
        _secondFieldText.text   = _currentLenght < _secondFieldString.Length ? _secondFieldString.Remove(_currentLenght) : _secondFieldString;
    }

    public void SetTextsAlpha(float p_alpha)
    {
        _firstFieldText.color = new Color(this._firstFieldText.color.r, this._firstFieldText.color.g, this._firstFieldText.color.b, p_alpha);
        _secondFieldText.color = new Color(this._secondFieldText.color.r, this._secondFieldText.color.g, this._secondFieldText.color.b, p_alpha);
        _thirdFieldText.color = new Color(this._thirdFieldText.color.r, this._thirdFieldText.color.g, this._thirdFieldText.color.b, p_alpha);
    }

    public void SetBackgroundAlpha(float p_alpha)
    {
        // Writes the material's color, not the Image's own color, so every graphic rendering with
        // that material is affected.
        _labelBackground.material.color = new Color(this._labelBackground.material.color.r, this._labelBackground.material.color.g, this._labelBackground.material.color.b, p_alpha);
    }

    public void SetRulerAlpha(float p_alpha)
    {
        _ruler.material.color = new Color(this._ruler.material.color.r, this._ruler.material.color.g, this._ruler.material.color.b, p_alpha);
    }
}

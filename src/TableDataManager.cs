/*
 * Displays one table cell's text and formats it on assignment according to tagGroup. Return and
 * gain/loss values turn red or green by sign, share counts are shown in millions, and gain/loss
 * percentages get a percent sign. The unformatted share and percentage strings are kept in
 * separate properties, so tagGroup must be set before data. SetAlpha fades the text and the
 * highlight image together.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TableDataManager : MonoBehaviour
{
    /// <summary>
    /// Both stay empty until a matching tag group's data is assigned.
    /// </summary>
    private string _realShareValue = "";
    private string _realGainLossValue = "";

    public string tagGroup
    {
        get
        {
            return _tagGroup;
        }
        set
        {
            _tagGroup = value;
        }
    }

    public string realShareValue
    {
        get
        {
            return _realShareValue;
        }
        set
        {
            _realShareValue = value;
        }
    }

    public string realGainLossValue
    {
        get
        {
            return _realGainLossValue;
        }
        set
        {
            _realGainLossValue = value;
        }
    }

    private string _tagGroup;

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

    public Text dataText;

    public string data
    {
        get
        {
            return dataText.text;
        }
        set
        {
            dataText.text = value;
            if (this._tagGroup == "Return")
            {
                float floatReturnValue = (float)System.Convert.ToDouble(dataText.text);
                if (floatReturnValue < 0)
                {
                    dataText.color = Color.red;
                }
                else if (floatReturnValue > 0)
                {
                    dataText.color = Color.green;
                }
            }
            else if (this._tagGroup == "Shares")
            {
                realShareValue = dataText.text;
                float sharesFloat = (float)System.Convert.ToDouble(dataText.text);
                // Example: "3400000" becomes 3.4, which rounds to 3 and displays as "3 m.", while
                // realShareValue keeps "3400000".
                sharesFloat = Mathf.RoundToInt(sharesFloat / 1000000);
                dataText.text = sharesFloat + " m.";
            }
            else if (this._tagGroup == "GainLoss%")
            {
                // Empty text skips parsing, coloring and the percent suffix, and leaves
                // realGainLossValue unchanged.
                if (dataText.text != String.Empty)
                {
                    realGainLossValue = dataText.text;
                    float floatGianValue = (float)System.Convert.ToDouble(dataText.text);
                    if (floatGianValue < 0)
                    {
                        dataText.color = Color.red;
                    }
                    else if (floatGianValue > 0)
                    {
                        dataText.color = Color.green;
                    }
                    dataText.text += "%";
                }
            }

            // A separate if rather than part of the chain above: GainLoss gets the same sign
            // coloring but no suffix and no stored raw value.
            if (this._tagGroup == "GainLoss")
            {
                if (dataText.text != String.Empty)
                {
                    float floatGianValue = (float)System.Convert.ToDouble(dataText.text);
                    if (floatGianValue < 0)
                    {
                        dataText.color = Color.red;
                    }
                    else if (floatGianValue > 0)
                    {
                        dataText.color = Color.green;
                    }
                }
            }
        }
    }
    public bool highlightState
    {
        set
        {
            this.highlightObject.gameObject.SetActive(value);
        }
    }
    public Image highlightObject;

    public void SetAlpha(float p_alpha)
    {
        Color tempColor = this.dataText.color;
        tempColor.a = p_alpha;
        this.dataText.color = tempColor;

        Color tempHighlightColor = this.highlightObject.color;
        // The highlight gets a reduced alpha, so p_alpha 1 gives about 0.235 and the highlight
        // stays faint.
        tempHighlightColor.a = p_alpha * 0.23529412f;
        this.highlightObject.color = tempHighlightColor;
    }

    public float GetAlpha()
    {
        // Reports only the text alpha, since the highlight alpha is derived from it.
        return this.dataText.color.a;
    }
}

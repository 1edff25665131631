/*
 * Holds inspector-assigned references to a hint's background image, tip text and rect transform.
 */
using UnityEngine;

public class HintObject : MonoBehaviour {

    public UnityEngine.UI.Image imageBackground;
    public UnityEngine.UI.Text textTip;
    public RectTransform rectTransform;
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The four border images around a dropdown item; the items show, hide and fade them.
/// </summary>
public class Outlines : MonoBehaviour
{
    public Image outlineUp;
    public Image outlineDown;
    public Image outlineLeft;
    public Image outlineRight;
}

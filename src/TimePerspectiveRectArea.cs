/*
 * Serialized holder for a RectTransform and a Text label. Reading or writing `text` goes straight
 * to the label's text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimePerspectiveRectArea : MonoBehaviour
{
     [SerializeField] private RectTransform _rectTransform;
     [SerializeField] private Text _textBox;

     public RectTransform rectTransform => _rectTransform;

     public string text
     {
         get => _textBox.text;
         set => _textBox.text = value;
     }
}

/*
 * Pairs a renderer with a TextMesh for one text element.
 */
using UnityEngine;

public class ShapeMesh : MonoBehaviour
{
    public Renderer meshRenderer;
    public TextMesh meshText;
}

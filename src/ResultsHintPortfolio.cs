/*
 * Positions a hint's background and text either to the right of the parent or mirrored to the
 * left. It also writes the shader position, scale and card scale vectors into both materials. Each
 * position vector is the parent position plus that child's own local offset on all three axes.
 */
using UnityEngine;

public class ResultsHintPortfolio : MonoBehaviour
{
    public MeshRenderer backgroundRenderer;
    public MeshRenderer textRenderer;

    public void Initialize(bool p_toTheRight = true)
    {
        Vector3 backgroundLocalPosition = new Vector3(1.502106f, 0, 0f);
        Vector3 textLocalPosition = new Vector3(0.6771057f, 0, -0.025f);
        // Mirroring negates x only, for example text x = -0.6771057. The anchor flips to
        // MiddleRight on the left and MiddleLeft on the right, so the text grows away from the
        // parent.
        if (!p_toTheRight)
        {
            backgroundLocalPosition.x *= -1;
            textLocalPosition.x *= -1;
            textRenderer.gameObject.GetComponent<TextMesh>().anchor = TextAnchor.MiddleRight;
        }else
        {
            textRenderer.gameObject.GetComponent<TextMesh>().anchor = TextAnchor.MiddleLeft;
        }
        backgroundRenderer.transform.localPosition = backgroundLocalPosition;
        textRenderer.transform.localPosition = textLocalPosition;
    }

    public void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_parentPosition)
    {
        backgroundRenderer.material.SetVector("_TransformLocalPosition", new Vector4(p_parentPosition.x + backgroundRenderer.transform.localPosition.x, p_parentPosition.y + backgroundRenderer.transform.localPosition.y, p_parentPosition.z + backgroundRenderer.transform.localPosition.z, 1));
        backgroundRenderer.material.SetVector("_TransformLocalScale", new Vector4(backgroundRenderer.transform.localScale.x, backgroundRenderer.transform.localScale.y, backgroundRenderer.transform.localScale.z, 1));

        textRenderer.material.SetVector("_TransformLocalPosition", new Vector4(p_parentPosition.x + textRenderer.transform.localPosition.x, p_parentPosition.y + textRenderer.transform.localPosition.y, p_parentPosition.z + textRenderer.transform.localPosition.z, 1));
        textRenderer.material.SetVector("_TransformLocalScale", new Vector4(textRenderer.transform.localScale.x, textRenderer.transform.localScale.y, textRenderer.transform.localScale.z, 1));
    }

    /// <summary>
    /// The card scale is passed through unchanged, so the caller supplies its w component.
    /// </summary>
    public void UpdateGraphicsRenderingCardLocalScale(Vector4 p_cardScale)
    {
        backgroundRenderer.material.SetVector("_CardLocalScale", p_cardScale);
        textRenderer.material.SetVector("_CardLocalScale", p_cardScale);
    }

    /// <summary>
    /// Writes the same fixed vector that PortfolioShape's reset methods use into both materials.
    /// </summary>
    public void ResetGraphicsRendering()
    {
        backgroundRenderer.material.SetVector("_CardLocalScale", new Vector4(999, 999, 999, 1));
        textRenderer.material.SetVector("_CardLocalScale", new Vector4(999, 999, 999, 1));
    }
}

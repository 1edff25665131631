/*
 * Controls the visible parts of a portfolio card: return, number and name texts plus symbol and
 * selection images. Initialize must run first, because it builds the renderer list that the bulk
 * methods iterate. That list leaves out the return text, which has its own methods. Each part can
 * be shown, colored and faded, and can have its shader card scale and local position written into
 * its material. The reset methods write a fixed (999, 999, 999, 1) in place of the card scale.
 */
using System.Collections.Generic;
using UnityEngine;

public class PortfolioShape : MonoBehaviour
{
    [SerializeField]
    private ShapeMesh returnText;
    [SerializeField]
    private ShapeMesh numberText;
    [SerializeField]
    private ShapeMesh nameText;
    [SerializeField]
    private MeshRenderer portfolioSymbolImage;
    [SerializeField]
    private MeshRenderer portfolioSelection;

    /// <summary>
    /// Holds four renderers in this order: number text, name text, symbol image, selection image.
    /// It is null until Initialize runs.
    /// </summary>
    private List<Renderer> _listShapeRenderers;

    public void Initialize()
    {
        InitializeListShapeRenderers();
    }

    private void InitializeListShapeRenderers()
    {
        _listShapeRenderers = new List<Renderer>();
        _listShapeRenderers.Add(numberText.meshRenderer);
        _listShapeRenderers.Add(nameText.meshRenderer);
        _listShapeRenderers.Add(portfolioSymbolImage);
        _listShapeRenderers.Add(portfolioSelection);
    }

    public void EnableAllRenderers(bool p_value)
    {
        foreach (Renderer renderer in _listShapeRenderers)
        {
            renderer.enabled = p_value;
        }
    }

    public void SetAllRenderersAlpha(float p_alpha)
    {
        foreach (Renderer renderer in _listShapeRenderers)
        {
            Color auxColor = renderer.material.color;
            auxColor.a = p_alpha;
            renderer.material.color = auxColor;
            // An alpha above zero enables the renderer and zero or below disables it, so a full
            // fade-out also stops drawing.
            renderer.enabled = p_alpha > 0 ? true : false;
        }
    }

    public void UpdateGraphicsRenderingCardLocalScale(Vector3 p_localScale)
    {
        foreach (Renderer renderer in _listShapeRenderers)
        {
            // The same card scale goes into every listed material, with w fixed at 1.
            renderer.material.SetVector("_CardLocalScale", new Vector4(p_localScale.x, p_localScale.y, p_localScale.z, 1));
        }
    }

    public void UpdateGraphicsRenderingLocalPosition(Vector3 p_localPosition)
    {
        foreach (Renderer renderer in _listShapeRenderers)
        {
            // Every listed material gets the same position, while _TransformLocalScale is taken
            // from each renderer's own local scale.
            renderer.material.SetVector("_TransformLocalPosition", new Vector4(p_localPosition.x, p_localPosition.y, p_localPosition.z, 1));
            renderer.material.SetVector("_TransformLocalScale", new Vector4(renderer.transform.localScale.x, renderer.transform.localScale.y, renderer.transform.localScale.z, 1));
        }
    }

    public void ResetGraphicsRendering()
    {
        foreach (Renderer renderer in _listShapeRenderers)
        {
            // Only _CardLocalScale is replaced; the position and scale vectors keep their last
            // values.
            renderer.material.SetVector("_CardLocalScale", new Vector4(999, 999, 999, 1));
        }
    }

    #region Return Text
    public void EnableReturnTextRenderer(bool p_value)
    {
        returnText.meshRenderer.enabled = p_value;
    }

    public void SetReturnTextActive(bool p_value)
    {
        returnText.gameObject.SetActive(p_value);
    }

    /// <summary>
    /// Keeps the material's current color with the new alpha and writes it to both the TextMesh and
    /// the material; alpha 0 also disables the renderer. The number and name text setters follow
    /// the same pattern.
    /// </summary>
    public void SetReturnTextAlpha(float p_alpha)
    {
        Color auxColor = returnText.meshRenderer.material.color;
        auxColor.a = p_alpha;
        SetReturnTextColor(auxColor);
        EnableReturnTextRenderer(p_alpha > 0 ? true : false);
    }

    public void SetReturnTextColor(Color p_color)
    {
        returnText.meshText.color = p_color;
        returnText.meshRenderer.material.color = p_color;
    }

    public void SetReturnText(string p_text)
    {
        returnText.meshText.text = p_text;
    }

    /// <summary>
    /// Only x and y are replaced; the text keeps its current z.
    /// </summary>
    public void SetReturnLocalPosition(Vector3 p_localPosition)
    {
        Vector3 auxPosition = returnText.meshText.transform.localPosition;
        auxPosition.x = p_localPosition.x;
        auxPosition.y = p_localPosition.y;
        returnText.meshText.transform.localPosition = auxPosition;
    }

    public void UpdateReturnTextGraphicsRenderingCardLocalScale(Vector3 p_localScale)
    {
        returnText.meshRenderer.material.SetVector("_CardLocalScale", new Vector4(p_localScale.x, p_localScale.y, p_localScale.z, 1));
    }

    public void UpdateReturnTextGraphicsRenderingLocalPosition(Vector3 p_localPosition)
    {
        // Adds the return text's own local x and y offset to the given position, while z comes
        // from the argument alone. Example: (1, 2, 0.5) with an offset of (0.3, -0.4) gives (1.3,
        // 1.6, 0.5, 1).
        returnText.meshRenderer.material.SetVector("_TransformLocalPosition", new Vector4(p_localPosition.x + returnText.transform.localPosition.x, p_localPosition.y + returnText.transform.localPosition.y, p_localPosition.z, 1));
        returnText.meshRenderer.material.SetVector("_TransformLocalScale", new Vector4(returnText.transform.localScale.x, returnText.transform.localScale.y, returnText.transform.localScale.z, 1));
    }

    public void ResetReturnTextGraphicsRendering()
    {
        returnText.meshRenderer.material.SetVector("_CardLocalScale", new Vector4(999, 999, 999, 1));
    }
    #endregion

    #region Number Text
    public void EnableNumberTextRenderer(bool p_value)
    {
        numberText.meshRenderer.enabled = p_value;
    }

    public void SetNumberTextActive(bool p_value)
    {
        numberText.gameObject.SetActive(p_value);
    }

    public void SetNumberTextAlpha(float p_alpha)
    {
        Color auxColor = numberText.meshRenderer.material.color;
        auxColor.a = p_alpha;
        SetNumberTextColor(auxColor);
        EnableNumberTextRenderer(p_alpha > 0 ? true : false);
    }

    public void SetNumberTextColor(Color p_color)
    {
        numberText.meshText.color = p_color;
        numberText.meshRenderer.material.color = p_color;
    }

    public void SetNumberText(string p_text)
    {
        numberText.meshText.text = p_text;
    }

    public string GetPortfolioNumberText()
    {
        return numberText.meshText.text;
    }
    #endregion

    #region Name Text
    public void SetPortfolioNameTextActive(bool p_value)
    {
        nameText.gameObject.SetActive(p_value);
    }

    public void EnablePortfolioNameTextRenderer(bool p_value)
    {
        Debug.Log("EnablePortfolioNameTextRenderer: " + p_value);
        nameText.meshRenderer.enabled = p_value;
    }

    public void SetPortfolioNameText(string p_text)
    {
        nameText.meshText.text = p_text;
    }

    public void SetPortfolioNameTextAlpha(float p_alpha)
    {
        Color auxColor = nameText.meshRenderer.material.color;
        auxColor.a = p_alpha;
        SetPortfolioNameTextColor(auxColor);
        EnablePortfolioNameTextRenderer(p_alpha > 0 ? true : false);
    }

    public void SetPortfolioNameTextColor(Color p_color)
    {
        nameText.meshText.color = p_color;
        nameText.meshRenderer.material.color = p_color;
    }
    #endregion

    #region Symbol

    public void SetPortfolioSymbolImageActive(bool p_value)
    {
        portfolioSymbolImage.gameObject.SetActive(p_value);
    }

    public void EnablePortfolioSymbolImageRenderer(bool p_value)
    {
        portfolioSymbolImage.enabled = p_value;
    }

    public void SetPortfolioSymbolImageTexture(Texture p_texture)
    {
        // Replaces only the symbol material's main texture; color and alpha are left as they were.
        portfolioSymbolImage.material.mainTexture = p_texture;
    }

    /// <summary>
    /// The symbol and selection alpha setters change only the material color, because no TextMesh
    /// is involved.
    /// </summary>
    public void SetPortfolioSymbolImageAlpha(float p_alpha)
    {
        Color auxColor = portfolioSymbolImage.material.color;
        auxColor.a = p_alpha;
        SetPortfolioSymbolImageColor(auxColor);
        EnablePortfolioSymbolImageRenderer(p_alpha > 0 ? true : false);
    }

    public void SetPortfolioSymbolImageColor(Color p_color)
    {
        portfolioSymbolImage.material.color = p_color;
    }
    #endregion

    #region Selection Images
    public void SetPortfolioSelectionActive(bool p_value)
    {
        portfolioSelection.gameObject.SetActive(p_value);
    }

    public void EnablePortfolioSelectionRenderer(bool p_value)
    {
        portfolioSelection.enabled = p_value;
    }

    public void SetPortfolioSelectionAlpha(float p_alpha)
    {
        Color auxColor = portfolioSelection.material.color;
        auxColor.a = p_alpha;
        SetPortfolioSelectionColor(auxColor);
        EnablePortfolioSelectionRenderer(p_alpha > 0 ? true : false);
    }

    public void SetPortfolioSelectionColor(Color p_color)
    {
        portfolioSelection.material.color = p_color;
    }
    #endregion
}

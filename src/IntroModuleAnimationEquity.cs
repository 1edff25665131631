/*
 * Colors an equity mesh and its optional symbol from the configured BusinessObjectColor, places
 * the symbol below the mesh, and leaves the object inactive until something activates it.
 */
using Beltato;
using UnityEngine;

public class IntroModuleAnimationEquity : MonoBehaviour
{
    public Renderer equityRenderer;
    public Renderer symbolRenderer;
    public BusinessObjectColor equityColor;

    public void Initialize()
    {
        Color equityRendererColor = EquityColors.ConvertBusinessObjectColorToColor(this.equityColor);

        this.equityRenderer.material.color = equityRendererColor;

        if ( this.symbolRenderer != null )
        {
            this.symbolRenderer.material.color = equityRendererColor;
            // Example: a mesh bounds height of 2 puts the symbol at y = -1 - 0.2645 = -1.2645.
            this.symbolRenderer.transform.localPosition = new Vector3( 0, -this.equityRenderer.bounds.size.y/2f - 0.2645f, 0f );
            this.symbolRenderer.material.renderQueue = 3001;
        }

        this.gameObject.SetActive(false);
    }
}

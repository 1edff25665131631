/*
 * Abstract base for shape components that hold a serialized MeshRenderer. Subclasses must supply
 * the renderer getter and a color setter. Alpha, market and rendering-transform hooks default to
 * doing nothing. GetShapeColor reads the material color.
 */
using UnityEngine;
using Beltato;

public abstract class BaseContainable : MonoBehaviour
{
    [SerializeField]
    protected MeshRenderer _shapeRenderer;

    public virtual void AInitialize(MarketType p_markeType) { }
    public abstract MeshRenderer GetShapeRenderer();
    public virtual void SetAlpha(float p_alpha) { }
    public virtual void SetMarket(MarketType p_marketType) { }
    public abstract void SetColor(Color p_color);
    public virtual void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale) { }
    public virtual void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition) { }

    public virtual Color GetShapeColor()
    {
        return this._shapeRenderer.material.color;
    }
}

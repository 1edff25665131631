/*
 * Fades a renderer's material alpha in or out with a linear tween from a service created on first
 * use. The fade time scales with how far the alpha still has to travel. SetAlpha is the tween's
 * per-step callback: it writes the alpha and turns the GameObject on above zero and off at zero.
 */
using Beltato;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class GroupMarker : MonoBehaviour
{
    [SerializeField] private Quantile _quantile;
    public bool GroupEnabled;
    public Quantile quantile => _quantile;

    /// <summary>
    /// Created lazily by Show or Hide, then reused for all later fades of this marker.
    /// </summary>
    Albeza.TweenService.ITweenService _showHideTweenService;

    public void Show()
    {
        if (_showHideTweenService == null)
        {
            _showHideTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        }

        // A full fade takes 0.35 s, scaled by the remaining distance. Starting from alpha 0.4, the
        // fade-in gets (1 − 0.4) × 0.35 = 0.21 s.
        float duration = (1 - GetComponent<Renderer>().material.color.a) * 0.350f;

        _showHideTweenService.StartNewTween(
            GetComponent<Renderer>().material.color.a,
            1f,
            duration,
            EaseType.LINEAR,
            SetAlpha,
            null,
            Albeza.TweenLoopType.NONE,
            Albeza.UpdateTimeType.UPDATE);
    }
    public void Hide()
    {
        if (_showHideTweenService == null)
        {
            _showHideTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        }

        // The fade-out time is proportional to the current alpha. Alpha 0.4 gives 0.14 s, and
        // alpha 0 gives a zero-length tween.
        float duration = GetComponent<Renderer>().material.color.a * 0.350f;

        _showHideTweenService.StartNewTween(
            GetComponent<Renderer>().material.color.a,
            0f,
            duration,
            EaseType.LINEAR,
            SetAlpha,
            null,
            Albeza.TweenLoopType.NONE,
            Albeza.UpdateTimeType.UPDATE);
    }

    public void SetAlpha(float p_alpha)
    {
        // Only the alpha changes; the material's r, g and b are kept.
        GetComponent<Renderer>().material.color = new Color(GetComponent<Renderer>().material.color.r, GetComponent<Renderer>().material.color.g, GetComponent<Renderer>().material.color.b, p_alpha);
        // When a fade-out reaches exactly 0 the object is deactivated, and any later positive step
        // activates it again.
        if(p_alpha > 0)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}

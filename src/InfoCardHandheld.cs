/*
 * Fades a hand sprite in and out by tweening the _Alpha shader float on its material. The object
 * is activated before fading in and deactivated after fading out. AInitialize must run first,
 * because it creates the tween service and sets the alpha to 0.
 */
using UnityEngine;
using Beltato.Optimization.Render;
using Albeza.TweenService;

public class InfoCardHandheld : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private SpriteRenderer _spriteRenderer;

    private ITweenService _animationTweenService;

    public void AInitialize()
    {
        _animationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

        this._spriteRenderer.material.SetFloat("_Alpha", 0);
    }

    public void PlayHandHeldAnimation(float p_duration)
    {
        // Starts from the current shader alpha, so a partly faded sprite resumes from where it is.
        float initAlpha = this._spriteRenderer.material.GetFloat("_Alpha");
        float maxAlpha = 1;

        this.gameObject.SetActive(true);

        _animationTweenService.StartNewTween(initAlpha, maxAlpha, p_duration, EaseType.CUBIC_OUT, (value) =>
        {
            this._spriteRenderer.material.SetFloat("_Alpha", value);
        });
    }

    public void StopHandHeldAnimation(float p_duration)
    {
        // Stops any running fade so the fade-out starts from the current alpha; a duration of 0
        // hides the sprite at once with no tween.
        this._animationTweenService.CancelTween();

        if ( p_duration == 0 )
        {
            this._spriteRenderer.material.SetFloat("_Alpha", 0);
            this.gameObject.SetActive(false);
            return;
        }

        float initAlpha = this._spriteRenderer.material.GetFloat("_Alpha");
        float maxAlpha = 0;

        _animationTweenService.StartNewTween(initAlpha, maxAlpha, p_duration, EaseType.CUBIC_IN, (value) =>
        {
            this._spriteRenderer.material.SetFloat("_Alpha", value);

        },
        () =>
        {
            this.gameObject.SetActive(false);
        });
    }
}

/*
 * Shows a logo image and two edge images on a Unity canvas, then fades all three out together.
 * Initialize hides everything and creates the tween service, so it must run before
 * FadeOutBeltatoLogo, which uses that service. ShowBeltatoLogo turns the root and the three images
 * on at full opacity. FadeOutBeltatoLogo waits a number of frames, tweens alpha from 1 to 0
 * through SetBeltatoLogoAlpha, then hides everything and runs the optional callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;

public class BeltatoLogoCanvas : MonoBehaviour
{
    [ SerializeField ]  private RawImage    _beltatoLogoImage;
    [ SerializeField ]  private Image       _blackEdgeLeft;
    [ SerializeField ]  private Image       _blackEdgeRight;

    // Members
    private ITweenService   _tweenService;
    
    // Methods
    public void             Initialize()
    {
        Hide();

        // tween service
        _tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
    }

    private void            Hide()
    {
        SetBeltatoLogoAlpha(0f);

        gameObject.SetActive(false);
        _beltatoLogoImage.gameObject.SetActive(false);
        _blackEdgeLeft.gameObject.SetActive(false);
        _blackEdgeRight.gameObject.SetActive(false);
    }

    /// <summary>
    /// The hold is counted in frames, while the fade uses the tween's own duration, so the logo
    /// stays fully opaque for p_holdFramesDuration frames before the alpha starts dropping.
    /// </summary>
    public void             FadeOutBeltatoLogo(int p_holdFramesDuration, float p_fadeOutDuration, Action p_callback = null)
    {
        Timer.WaitFrames(p_holdFramesDuration, delegate()
        {
            _tweenService.StartNewTween(    1, 
                                            0, 
                                            p_fadeOutDuration,
                                            EaseType.LINEAR, 
                                            SetBeltatoLogoAlpha, 
                                            ()=> 
                                            {
                                                // Hide runs before the callback, so the caller finds
                                                // the canvas already inactive with alpha at zero.
                                                Hide();

                                                p_callback?.Invoke();
                                            }, 
                                            TweenLoopType.NONE, 
                                            UpdateTimeType.UPDATE);    
        });
        
    }

    public void             ShowBeltatoLogo()
    {
        gameObject.SetActive(true);
        _beltatoLogoImage.gameObject.SetActive(true);
        _blackEdgeLeft.gameObject.SetActive(true);
        _blackEdgeRight.gameObject.SetActive(true);

        SetBeltatoLogoAlpha(1f);        
    }

    /// <summary>
    /// Each Color is rebuilt with its RGB kept and only alpha replaced, because Color is a struct
    /// and Graphic.color returns a copy whose alpha cannot be set in place; the tween calls this on
    /// every update with values running from 1 down to 0.
    /// </summary>
    public void             SetBeltatoLogoAlpha(float p_alpha)
    {
        _beltatoLogoImage.color   = new Color(_beltatoLogoImage.color.r, _beltatoLogoImage.color.g, _beltatoLogoImage.color.b, p_alpha);
        _blackEdgeLeft.color        = new Color(_blackEdgeLeft.color.r, _blackEdgeLeft.color.g, _blackEdgeLeft.color.b, p_alpha);
        _blackEdgeRight.color       = new Color(_blackEdgeRight.color.r, _blackEdgeRight.color.g, _blackEdgeRight.color.b, p_alpha);
    }
}

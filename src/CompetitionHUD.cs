/*
 * Fades a competition progress panel in and out and fills its bar and texts. Show and Hide both
 * tween one stored alpha value through SetAlpha, which applies it to the five graphics and saves
 * it, so each new tween starts from wherever the last one left off. SetCompetitionBarInformation
 * sets the slider to the elapsed share of the competition and writes the days-left and
 * player-count texts.
 */
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;
using ITweenService = Albeza.TweenService.ITweenService;
using Random = UnityEngine.Random;

public class CompetitionHUD : MonoBehaviour
{
    public Slider competitionBar;
    public Image backgroundImage;
    public Image fillImage;
    public Image iconCompetition;
    
    public Text countOfPlayerText;
    public Text daysLeftText;

    /// <summary>
    /// Last alpha passed to SetAlpha; it is the start value of every tween, so a Hide during a Show
    /// fades from the current alpha rather than jumping.
    /// </summary>
    private float _textureAlpha;
    private ITweenService _alphaTweenService;
    
    public void Show()
    {
        // The tween service is created lazily on the first Show. If Hide is called before any
        // Show, Hide creates it the same way.
        if (_alphaTweenService == null)
        {
            _alphaTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        }
        Debug.Log("Show Competition Bar");
        // Tweens from the current alpha to 1 over 0.2 with linear easing, handing SetAlpha to the
        // service as the callback.
        _alphaTweenService.StartNewTween(_textureAlpha, 1, 0.2f, EaseType.LINEAR, SetAlpha);
    }

    public void Hide()
    {
        if (_alphaTweenService == null)
        {
            _alphaTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        }
        Debug.Log("Hide Competition Bar");
        _alphaTweenService.StartNewTween(_textureAlpha, 0, 0.2f, EaseType.CUBIC_OUT, SetAlpha);
    }
   
    /// <summary>
    /// Keeps each graphic's RGB and replaces only its alpha, then records the value for the next
    /// tween.
    /// </summary>
    public void SetAlpha(float p_alpha)
    {
        backgroundImage.color = new Color(backgroundImage.color.r, backgroundImage.color.g, backgroundImage.color.b , p_alpha);
        fillImage.color = new Color(fillImage.color.r, fillImage.color.g, fillImage.color.b , p_alpha);
        iconCompetition.color = new Color(iconCompetition.color.r, iconCompetition.color.g, iconCompetition.color.b , p_alpha);
        countOfPlayerText.color = new Color(countOfPlayerText.color.r, countOfPlayerText.color.g, countOfPlayerText.color.b , p_alpha);
        daysLeftText.color = new Color(daysLeftText.color.r, daysLeftText.color.g, daysLeftText.color.b , p_alpha);
        _textureAlpha = p_alpha;
    }

    public void SetCompetitionBarInformation(float p_daysRemaining, float p_totalDaysForCompetition, int p_playerCount)
    {
        SetDaysLeftInformation(p_daysRemaining, p_totalDaysForCompetition);
        SetPlayerCount(p_playerCount);
    }

    private void SetDaysLeftInformation(float p_daysRemaining, float p_totalDaysForCompetition)
    {
        // Fill is the elapsed fraction, e.g. 3 of 10 days remaining gives 1 - 0.3 = 0.7.
        competitionBar.value = 1 - (p_daysRemaining / p_totalDaysForCompetition);
        // The cast truncates, so 3.9 remaining shows "3 days left", and values of 1 or less take
        // the singular form.
        if (p_daysRemaining > 1)
        {
            daysLeftText.text = ((int)p_daysRemaining) + " days left";
        }
        else
        {
            daysLeftText.text = ((int)p_daysRemaining) + " day left";
        }
    }

    private void SetPlayerCount(int p_playerCount)
    {
        Debug.Log("p_playerCount: " + p_playerCount);
        // Negative counts match no branch and leave the previous text in place.
        if (p_playerCount > 1)
        {
            countOfPlayerText.text = p_playerCount + " players played this Competition.";
        }
        else if( p_playerCount == 1)
        {
            countOfPlayerText.text = p_playerCount + " other player played this Competition.";
        }
        else if ( p_playerCount == 0)
        {
            countOfPlayerText.text = "You are the first player in this Competition.";
        }
    }
}

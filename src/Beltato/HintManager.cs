/*
 * Shows, positions, animates and removes pooled hint widgets on a dedicated UI canvas, with one
 * lazily created instance reached through the static `instance` property. `Initialize` must run
 * before anything is shown. It builds the colour and font lookup tables and then loads hint text
 * records by id into `_dictHintVO`, which arrive through a callback. Each public Show method
 * follows the same path. It reads the text for the id, calls a private `CreateNew*` builder and
 * places the result against a rect transform, a screen point, a world point or another hint. The
 * builder refuses ids already on screen, takes an instance from `PoolManager` through `CreateHint`
 * and registers it in `_dictHints` and `_listHints`. `StartHintShowAnimation` then fades and
 * scales the hint in after the record's initial delay. Hiding cancels the hint's timer and tweens,
 * fades it out and returns it to the pool it came from, so the dictionary, the list and the pool
 * must stay in step.
 */
using System;
using UnityEngine;

using System.Collections.Generic;
using Beltato;
using Beltato.Models;
using Beltato.Static;
using Albeza;

using Timer = Albeza.Timer;
using Beltato.Optimization.Render;

namespace Beltato
{
/// <summary>
/// Hints are addressed only by string id. `_dictHints` holds what is on screen and blocks a second
/// hint with the same id. `_listHints` also keeps hints that are still fading out after their id
/// was released.
/// </summary>
public class HintManager : MonoBehaviour
{
    #region HintColorsStruct
    
    /// <summary>
    /// Holds the three colours a hint receives in one `SetColor` call. `InitializeDictHintColor`
    /// builds one of these for each `ColorType`.
    /// </summary>
    public struct HintColorsStruct
    {
        public Color colorBackground;
        public Color colorBackgroundBorder;
        public Color colorText;
    }
    
    #endregion
    
    #region HintType

    /// <summary>
    /// Selects the pool in `SpawnHint` and `DespawnHint`, and decides in `StartHintShowAnimation`
    /// whether the hint is treated as text. RECTANGLE_ARROW is served by the vertical-arrow pool.
    /// TUTORIAL, COMPETE and EXPLANATION have no pool case, so `SpawnHint` returns null for them.
    /// </summary>
    public enum HintType
    {
        RECTANGLE,
        RECTANGLE_HORIZONTAL_ARROW,
        RECTANGLE_ROUNDED,
        RECTANGLE_BALLON,
        RECTANGLE_OUTLINE,
        RECTANGLE_ARROW,
        
        CIRCLE_OUTLINE,
        CIRCLE_ARROW,

        INSTRUCTION,
        
        TUTORIAL,
        COMPETE,
        EXPLANATION
    }

    #endregion

    #region PivotType

    /// <summary>
    /// Names the side of the target the hint should appear on. `AdjustPivot` puts the hint's pivot
    /// on the opposite edge, so the body grows away from the target. For example, TOP gives pivot
    /// (0.5, 0), and the hint's bottom edge sits at the offset point and extends upward.
    /// </summary>
    public enum PivotType
    {
        TOP_LEFT,
        TOP,
        TOP_RIGHT,
        LEFT,
        CENTER,
        RIGHT,
        BOTTOM_LEFT,
        BOTTOM,
        BOTTOM_RIGHT
    }
    
    #endregion
    
    #region TextModifiersType

   public  enum TextModifierType
   {
       REGULAR,
       BOLD
   }
   
   #endregion
    
    #region TextSizeType
   
   public  enum TextSizeType
   {
       SMALL,
       REGULAR,
       LARGE,
       VERY_LARGE
   }
   
   #endregion
   
   #region TextAligmentType

    /// <summary>
    /// Translated one-to-one into `UnityEngine.TextAnchor` values by `AdjustTextAlignment`.
    /// </summary>
    public enum TextAlignmentType
    {
        TOP_LEFT,
        TOP,
        TOP_RIGHT,
        LEFT,
        CENTER,
        RIGHT,
        BOTTOM_LEFT,
        BOTTOM,
        BOTTOM_RIGHT
    }

    #endregion
    
    #region AlignmentType

    /// <summary>
    /// Used only by `AdjustHintAllingmentToAnotherHint`. NONE has no case there, so the position is
    /// left unchanged.
    /// </summary>
    public enum AlignmentType
    {
        NONE,
        RIGHT,
        LEFT
    }

    #endregion
    
    #region ColorType

    /// <summary>
    /// Keys of `_dictHintColor`. Every value here has an entry, so looking up any of them in
    /// `CreateHint` succeeds.
    /// </summary>
    public enum ColorType
    {
        YELLOW,
        GREEN,
        BLUE,
        BLACK,
        TRANSPARENT_BLACK
    }

    #endregion

    #region HintCommand
    
    /// <summary>
    /// `CreateHint` sets HIDDEN, and `StartHintShowAnimation` switches to SHOWING before its delay
    /// starts. A second show request during that delay therefore only runs its callback.
    /// `HideTargetHint` destroys a HIDDEN hint straight away without touching tweens.
    /// </summary>
    public enum HintCommandState
    {
        HIDDEN,
        SHOWING
    }
    
    #endregion

    #region HideHint

    /// <summary>
    /// `HideTargetHint` has cases only for NONE and TOP_RIGHT. With any other value it cancels the
    /// hint's timer and tweens and leaves the hint where it is.
    /// </summary>
    public enum HintTransitionType
    {
        NONE,
        TOP,
        TOP_LEFT,
        TOP_RIGHT,
        CENTER,
        CENTER_LEFT,
        CENTER_RIGHT,
        BOTTOM,
        BOTTOM_LEFT,
        BOTTOM_RIGHT
    }

    #endregion

    /// <summary>
    /// Its `worldCamera` is assigned in `Initialize`, and other code reads it through
    /// `GetHintsCanvas`.
    /// </summary>
    [SerializeField]
    private Canvas _canvas;

    [SerializeField] private Font _defaultFont;

    /// <summary>
    /// These eight font fields feed the two lookup tables built in `InitializeFontSizes`, one table
    /// per `TextModifierType`, keyed by `TextSizeType`.
    /// </summary>
    [SerializeField, Header("Regular fonts for hints")]
    private Font _fontSmall;
    [SerializeField] private Font _fontRegular;
    [SerializeField] private Font _fontLarge;
    [SerializeField] private Font _fontVeryLarge;

    [SerializeField, Header("Bold fonts for hints")]
    private Font _fontSmallBold;
    [SerializeField] private Font _fontRegularBold;
    [SerializeField] private Font _fontLargeBold;
    [SerializeField] private Font _fontVeryLargeBold;

    private HintModel _hintModel;
    /// <summary>
    /// Backing field for the lazy `instance` property.
    /// </summary>
    private static HintManager _instance;
    /// <summary>
    /// Holds the hints currently on screen, keyed by id. A hint leaves this dictionary as soon as
    /// its removal begins, so its id can be reused while the old widget is still fading out.
    /// </summary>
    private Dictionary<string, Hint> _dictHints = new Dictionary<string, Hint>();
    /// <summary>
    /// Holds every spawned hint until its fade-out completes. `DestroyHint` only acts on hints in
    /// this list, and `HideAndDestroyAllHints` iterates it instead of the dictionary.
    /// </summary>
    private List<Hint> _listHints = new List<Hint>();
    /// <summary>
    /// The single instruction slot. Its `currentState` stores the id it was shown with, and an
    /// empty state counts as no instruction.
    /// </summary>
    private HintRectangle _instructionHint;
    /// <summary>
    /// The manager's own RectTransform. It is the parent of all hints and the space in which canvas
    /// positions and `GetOldHintScreenPosition` are computed.
    /// </summary>
    private RectTransform _rectTransform;
    /// <summary>
    /// Offset from the anchor point used by the screen and world placements, and by the instruction
    /// hint. `ChangeSpacing` replaces it for later placements only.
    /// </summary>
    private Vector2 _defaultSpacing = new Vector2(50, 50);
    /// <summary>
    /// Hint text records by id. The dictionary is empty until the load callback fires. Show methods
    /// that index it directly throw `KeyNotFoundException` for ids that are not loaded.
    /// </summary>
    private Dictionary<string, HintVO> _dictHintVO;
    private Dictionary<string, HintType> _dictHintType;
    private Dictionary<ColorType, HintColorsStruct> _dictHintColor;
    private Dictionary<TextSizeType, Font> _dictFontSizesRegular;
    private Dictionary<TextSizeType, Font> _dictFontSizesBold;
    /// <summary>
    /// Applied when a hint's show animation starts, not when it is created. `EnableAllHints`
    /// updates it.
    /// </summary>
    private bool _hintsEnabled = true;
    /// <summary>
    /// Seconds used by both the fade/scale-in tween and the fade-out tween.
    /// </summary>
    private float _showHideAnimationDuration = 0.25f;
    
    /// <summary>
    /// Reading this the first time instantiates the `HintManager` prefab from Resources at the
    /// origin with identity rotation. It does not call `Initialize`, so the first caller must do
    /// that before showing hints.
    /// </summary>
    public static HintManager instance
    {
        get
        {   if (_instance == null)
            {
                // The prefab is expected to carry a `HintManager` component on its root. `as
                // GameObject` yields null for any other asset type, and the call then throws.
                _instance = (Instantiate(Resources.Load("HintManager"), Vector3.zero, new Quaternion(0, 0, 0, 1)) as GameObject).GetComponent<HintManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Order matters. The camera and `_rectTransform` must be set, and the colour and font tables
    /// built, before `LoadHints` runs. The finish callback may trigger Show calls, and those need
    /// all of these.
    /// </summary>
    public void Initialize(string p_userRegion = "NA", Action p_callbackFinish = null)
    {
        // Lets the canvas render through the UI overlay camera.
        _canvas.worldCamera = CameraManager.instance.cameraGameUIOverlay;
        _rectTransform = GetComponent<RectTransform>();

        InitializeHintModel();
        InitializeDictHintColor();
        InitializeFontSizes();
        InitializeDictHintType();
        LoadHints(p_userRegion, p_callbackFinish);
    }

    /// <summary>
    /// Creates a fresh model and initializes it on every `Initialize` call.
    /// </summary>
    private void InitializeHintModel()
    {
        _hintModel = new HintModel();
        _hintModel.AInitialize();
    }

    /// <summary>
    /// Both dictionaries are rebuilt on each call, so repeating `Initialize` does not hit
    /// duplicate-key errors from `Add`.
    /// </summary>
    private void InitializeFontSizes()
    {
        _dictFontSizesRegular = new Dictionary<TextSizeType, Font>();
        _dictFontSizesBold = new Dictionary<TextSizeType, Font>();
        
        _dictFontSizesRegular.Add(TextSizeType.SMALL, _fontSmall);
        _dictFontSizesRegular.Add(TextSizeType.REGULAR, _fontRegular);
        _dictFontSizesRegular.Add(TextSizeType.LARGE, _fontLarge);
        _dictFontSizesRegular.Add(TextSizeType.VERY_LARGE, _fontVeryLarge);
        
        _dictFontSizesBold.Add(TextSizeType.SMALL, _fontSmallBold);
        _dictFontSizesBold.Add(TextSizeType.REGULAR, _fontRegularBold);
        _dictFontSizesBold.Add(TextSizeType.LARGE, _fontLargeBold);
        _dictFontSizesBold.Add(TextSizeType.VERY_LARGE, _fontVeryLargeBold);
    }

    /// <summary>
    /// Copies each preset from `HintColors` into a struct and registers one entry per `ColorType`.
    /// The table is rebuilt from scratch on every call.
    /// </summary>
    private void InitializeDictHintColor()
    {
        _dictHintColor = new Dictionary<ColorType, HintColorsStruct>();
        
        var hintYellow = new HintColorsStruct
        {
            colorBackground = HintColors.YellowHint.background,
            colorBackgroundBorder = HintColors.YellowHint.backgroundBorder,
            colorText = HintColors.YellowHint.text
        };
        
        var hintBlue = new HintColorsStruct
        {
            colorBackground = HintColors.BlueHint.background,
            colorBackgroundBorder = HintColors.BlueHint.backgroundBorder,
            colorText = HintColors.BlueHint.text
        };
        
        var hintGreen = new HintColorsStruct
        {
            colorBackground = HintColors.GreenHint.background,
            colorBackgroundBorder = HintColors.GreenHint.backgroundBorder,
            colorText = HintColors.GreenHint.text
        };
        
        var hintBlack = new HintColorsStruct 
        {
            colorBackground = HintColors.BlackHint.background,
            colorBackgroundBorder = HintColors.BlackHint.backgroundBorder,
            colorText = HintColors.BlackHint.text
        };

        var hintTransparentBlack = new HintColorsStruct
        {
            colorBackground = HintColors.TransparentBlackHint.background,
            colorBackgroundBorder = HintColors.TransparentBlackHint.backgroundBorder,
            colorText = HintColors.TransparentBlackHint.text
        };
        _dictHintColor.Add(ColorType.YELLOW, hintYellow);
        _dictHintColor.Add(ColorType.BLUE, hintBlue);
        _dictHintColor.Add(ColorType.GREEN, hintGreen);
        _dictHintColor.Add(ColorType.BLACK, hintBlack);
        _dictHintColor.Add(ColorType.TRANSPARENT_BLACK, hintTransparentBlack);
    }

    /// <summary>
    /// Maps the enum names of six types back to their values. The other six names are absent from
    /// the table.
    /// </summary>
    private void InitializeDictHintType()
    {
        _dictHintType = new Dictionary<string, HintType>();
        _dictHintType.Add(HintType.RECTANGLE.ToString(), HintType.RECTANGLE);
        _dictHintType.Add(HintType.RECTANGLE_ARROW.ToString(), HintType.RECTANGLE_ARROW);
        _dictHintType.Add(HintType.RECTANGLE_ROUNDED.ToString(), HintType.RECTANGLE_ROUNDED);
        _dictHintType.Add(HintType.RECTANGLE_HORIZONTAL_ARROW.ToString(), HintType.RECTANGLE_HORIZONTAL_ARROW);
        _dictHintType.Add(HintType.COMPETE.ToString(), HintType.COMPETE);
        _dictHintType.Add(HintType.INSTRUCTION.ToString(), HintType.INSTRUCTION);
    }

    /// <summary>
    /// Picks the regular or bold table by modifier and indexes it by size. A size missing from the
    /// table throws. Null is returned only for a modifier value outside REGULAR and BOLD.
    /// </summary>
    private Font GetFont(TextSizeType fontSize, TextModifierType fontModifier)
    {
        if (fontModifier == TextModifierType.REGULAR)
        {
            return _dictFontSizesRegular[fontSize];
        }

        if (fontModifier == TextModifierType.BOLD)
        {
            return _dictFontSizesBold[fontSize];
        }
        
        return null;
    }

    #region Canvas

    /// <summary>
    /// Exposes the canvas whose camera `Initialize` configured.
    /// </summary>
    public Canvas GetHintsCanvas()
    {
        return _canvas;
    }

    #endregion
    
    #region Data

    /// <summary>
    /// The dictionary is reset to empty before the asynchronous load. Between this call and the
    /// callback, every id lookup fails or reports the hint as absent.
    /// </summary>
    private void LoadHints(string p_userRegion, Action p_callbackFinish = null)
    {
        _dictHintVO = new Dictionary<string, HintVO>();
        
        ExternalDataManager.instance.LoadAllHints(
            "NA",
            (Dictionary<string, HintVO> p_dictHintVO) =>
            {
                // The loaded map replaces the table wholesale, and then the caller's finish
                // callback runs, if one was given.
                _dictHintVO = p_dictHintVO;
                if (p_callbackFinish != null)
                {
                    p_callbackFinish();
                }
            }
        );
    }

    #endregion
    
    #region Create

    /// <summary>
    /// Every hint type is built through this method. It assigns the id, state, type and colour, and
    /// parents the hint under the manager without moving it in world space (`SetParent` with false
    /// keeps local values). It keeps the hint inactive until its show animation starts and centres
    /// its anchors, so `anchoredPosition` is measured from the canvas centre.
    /// </summary>
    private Hint CreateHint(string p_id, HintType p_hintType, ColorType p_hintColorType)
    {
        AlbezaDebug.Log(DebugTagType.HINT, "Create Hint [" + p_id + " | " + p_hintType + " | " + p_hintColorType + "]");
        Hint newHint = SpawnHint(p_hintType);
        newHint.gameObject.name = "HINT_" + p_id;
        newHint.id = p_id;
        newHint.hintCommandState = HintCommandState.HIDDEN;
        newHint.hintType = p_hintType;
        // The false argument keeps the prefab's local position, rotation and scale, so the hint is
        // laid out in the manager's space.
        newHint.transform.SetParent(_rectTransform, false);
        newHint.gameObject.SetActive(false);
        newHint.dontDestroy = false;
        newHint.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        newHint.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        newHint.SetColor(_dictHintColor[p_hintColorType]);
        // `Dictionary.Add` throws on a duplicate id, which is why every `CreateNew*` builder
        // checks `_dictHints` before calling this.
        _dictHints.Add(p_id, newHint);
        _listHints.Add(newHint);

        return newHint;
    }

    /// <summary>
    /// Builds a text hint. Placeholders "[0]", "[1]" and so on are replaced by the matching
    /// replacer strings. For example, "Collect [0] of [1]" with replacers {"3", "5"} becomes
    /// "Collect 3 of 5". After that, "{nl}" markers become newlines. The method then applies the
    /// font for the style, an optional colour override and the typing settings.
    /// </summary>
    private TextHint CreateTextHint(string p_id, string p_text, HintType p_hintType, HintOptions p_hintOptions)
    {
        var newTextHint = CreateHint(p_id, p_hintType, p_hintOptions.GetColorType()) as TextHint;
        var textReplacers = p_hintOptions.GetTextReplacers();

        if (textReplacers != null)
        {
            for (int i = 0; i < textReplacers.Length; i++)
            {
                // Placeholders are replaced in index order. A replacer that itself contains "[n]"
                // for a later n would be replaced again on a later pass.
                p_text = p_text.Replace(String.Format("[{0}]",i), textReplacers[i]);
            }
        }
        p_text = p_text.Replace("{nl}","\n");
        newTextHint.hintText.text = p_text;
        newTextHint.animateText = p_hintOptions.GetAnimateText();
        newTextHint.animationTextTime = p_hintOptions.GetAnimationTextTime();
        
        Font font = GetFont(p_hintOptions.GetTextStyle()._textSize, p_hintOptions.GetTextStyle()._textModifier);
        newTextHint.hintText.font = font;

        // Nullable colour. The text keeps its prefab colour unless an override is set.
        var textColorOverride = p_hintOptions.GetTextColorOverride();
        if (textColorOverride != null)
        {
            newTextHint.hintText.color = textColorOverride.Value;
        }

        // When typing is enabled, the text object stays hidden here and is switched on by the show
        // animation just before typing begins.
        if (newTextHint.animateText)
        {
            newTextHint.hintText.gameObject.SetActive(false);
        }
        else
        {
            newTextHint.hintText.gameObject.SetActive(true);
        }

        return newTextHint;
    }

    /// <summary>
    /// These wrappers only narrow the result of `CreateTextHint` or `CreateHint`. The `as` cast
    /// yields null if the pooled prefab does not carry that component type.
    /// </summary>
    private HintRectangle CreateRectangleHint(string p_id, string p_text, HintType p_hintType, HintOptions p_hintOptions)
    {
        var newRectangleHint = CreateTextHint(p_id, p_text, p_hintType, p_hintOptions) as HintRectangle;
        return newRectangleHint;
    }

    private HintRectangleRounded CreateRectangleRoundedHint(string p_id, string p_text, HintType p_hintType, HintOptions p_hintOptions)
    {
        var newRectangleRoundedHint = CreateTextHint(p_id, p_text, p_hintType, p_hintOptions) as HintRectangleRounded;
        return newRectangleRoundedHint;
    }

    private HintRectangleHorizontalArrow CreateRectangleHorizontalArrowHint(string p_id, string p_text, HintType p_hintType, HintOptions p_hintOptions)
    {
        var newRectangleArrow = CreateTextHint(p_id, p_text, p_hintType, p_hintOptions) as HintRectangleHorizontalArrow;
        return newRectangleArrow;
    }

    private  HintRectangleVerticalArrow CreateRectangleVerticalArrowHint(string p_id, string p_text, HintType p_hintType, HintOptions p_hintOptions)
    {
        var newRectangleArrow = CreateTextHint(p_id, p_text, p_hintType, p_hintOptions) as HintRectangleVerticalArrow;
        return newRectangleArrow;
    }

    private HintRectangleBalloon CreateRectangleBalloon(string p_id, string p_text, HintType p_hintType, HintOptions p_hintOptions)
    {
        var newRectangleArrowVertical = CreateTextHint(p_id, p_text, p_hintType, p_hintOptions) as HintRectangleBalloon;
        return newRectangleArrowVertical;
    }

    private HintRectangleOutline CreateRectangleOutlineHint(string p_id, HintType p_hintType, HintOptions p_hintOptions)
    {
        var newRectangleOutline = CreateHint(p_id, p_hintType, p_hintOptions.GetColorType()) as HintRectangleOutline;
        return newRectangleOutline;
    }

    private HintCircleOutline CreateCircleOutlineHint(string p_id, HintType p_hintType, HintOptions p_hintOptions)
    {
        var newCircleOutline = CreateHint(p_id, p_hintType, p_hintOptions.GetColorType()) as HintCircleOutline;
        return newCircleOutline;
    }

    private HintCircleArrow CreateCircleArrowHint(string p_id, HintType p_hintType, HintOptions p_hintOptions)
    {
        var newCircleOutline =  CreateHint(p_id, p_hintType, p_hintOptions.GetColorType()) as HintCircleArrow;
        return newCircleOutline;
    }

    /// <summary>
    /// Takes an instance from the pool that matches the type. The mapping must match `DespawnHint`
    /// case for case so the object returns to the pool it came from. Types without a case return
    /// null.
    /// </summary>
    private Hint SpawnHint(HintType p_hintType)
    {
        Hint returnIstance = null;
        switch (p_hintType)
        {
            case HintType.INSTRUCTION:
                returnIstance = PoolManager.Instance.Spawn(PoolManager.PoolType.HINT_INSTRUCTION).GetComponent<Hint>();
                break;

            case HintType.RECTANGLE:
                returnIstance = PoolManager.Instance.Spawn(PoolManager.PoolType.HINT_RECTANGLE).GetComponent<Hint>();
                break;

            case HintType.RECTANGLE_ROUNDED:
                returnIstance = PoolManager.Instance.Spawn(PoolManager.PoolType.HINT_RECTANGLE_ROUNDED).GetComponent<Hint>();
                break;

            case HintType.RECTANGLE_HORIZONTAL_ARROW:
                returnIstance = PoolManager.Instance.Spawn(PoolManager.PoolType.HINT_RECTANGLE_HORIZONTAL_ARROW).GetComponent<Hint>();
                break;

            case HintType.RECTANGLE_ARROW:
                returnIstance = PoolManager.Instance.Spawn(PoolManager.PoolType.HINT_RECTANGLE_VERTICAL_ARROW).GetComponent<Hint>();
                break;

            case HintType.RECTANGLE_BALLON:
                returnIstance = PoolManager.Instance.Spawn(PoolManager.PoolType.HINT_RECTANGLE_BALLOON).GetComponent<Hint>();
                break;

            case HintType.RECTANGLE_OUTLINE:
                returnIstance = PoolManager.Instance.Spawn(PoolManager.PoolType.HINT_RECTANGLE_OUTLINE).GetComponent<Hint>();
                break;

            case HintType.CIRCLE_ARROW:
                returnIstance = PoolManager.Instance.Spawn(PoolManager.PoolType.HINT_CIRCLE_ARROW).GetComponent<Hint>();
                break;

            case HintType.CIRCLE_OUTLINE:
                returnIstance = PoolManager.Instance.Spawn(PoolManager.PoolType.HINT_CIRCLE_OUTLINE).GetComponent<Hint>();
                break;
        }

        return returnIstance;
    }

    /// <summary>
    /// Returns the hint's GameObject to the pool that `SpawnHint` used for the same type. Types
    /// without a case are not handed back to any pool.
    /// </summary>
    private void DespawnHint(HintType p_hintType, Hint p_hint)
    {
        switch (p_hintType)
        {
            case HintType.INSTRUCTION:
                PoolManager.Instance.Despawn(PoolManager.PoolType.HINT_INSTRUCTION, p_hint.gameObject);
                break;
            
            case HintType.RECTANGLE:
                PoolManager.Instance.Despawn(PoolManager.PoolType.HINT_RECTANGLE, p_hint.gameObject);
                break;

            case HintType.RECTANGLE_ROUNDED:
                PoolManager.Instance.Despawn(PoolManager.PoolType.HINT_RECTANGLE_ROUNDED, p_hint.gameObject);
                break;
            
            case HintType.RECTANGLE_HORIZONTAL_ARROW:
                PoolManager.Instance.Despawn(PoolManager.PoolType.HINT_RECTANGLE_HORIZONTAL_ARROW, p_hint.gameObject);
                break;
            
            case HintType.RECTANGLE_ARROW:
                PoolManager.Instance.Despawn(PoolManager.PoolType.HINT_RECTANGLE_VERTICAL_ARROW, p_hint.gameObject);
                break;

            case HintType.RECTANGLE_BALLON:
                PoolManager.Instance.Despawn(PoolManager.PoolType.HINT_RECTANGLE_BALLOON, p_hint.gameObject);
                break;

            case HintType.RECTANGLE_OUTLINE:
                PoolManager.Instance.Despawn(PoolManager.PoolType.HINT_RECTANGLE_OUTLINE, p_hint.gameObject);
                break;

            case HintType.CIRCLE_ARROW:
                PoolManager.Instance.Despawn(PoolManager.PoolType.HINT_CIRCLE_ARROW, p_hint.gameObject);
                break;

            case HintType.CIRCLE_OUTLINE:
                PoolManager.Instance.Despawn(PoolManager.PoolType.HINT_CIRCLE_OUTLINE, p_hint.gameObject);
                break;
        }
    }
    
    #region Specific Creators

    #region Rectangle

    /// <summary>
    /// Returns null when the id is already on screen. Otherwise it builds a plain or rounded
    /// rectangle and sizes it to its text at the given width. It then marks the hint SHOWING and
    /// schedules its animation, then enables it. Callers position the hint afterwards. Their own
    /// later `StartHintShowAnimation` call finds the hint SHOWING and does nothing, because no
    /// callback is passed.
    /// </summary>
    private Hint CreateNewRectangleHint(string p_hintID, string p_text, bool p_isRounded, float p_width, HintOptions p_hintOptions)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            return null;
        }
        
        Hint newRectangleHint;
        if (p_isRounded)
        {
            newRectangleHint = CreateRectangleRoundedHint(p_hintID, p_text, HintType.RECTANGLE_ROUNDED, p_hintOptions);
        }
        else
        {
            newRectangleHint = CreateRectangleHint(p_hintID, p_text, HintType.RECTANGLE, p_hintOptions);
        }
        // Sizing happens before any placement. `AdjustPivot` and the alignment helpers read the
        // final `rect` size.
        ResizeHintByCharacterCount(newRectangleHint, p_width);
        StartHintShowAnimation(newRectangleHint);
        newRectangleHint.Enable();
        return newRectangleHint;
    }

    /// <summary>
    /// Positions the hint beside a UI element. An id missing from the loaded text table throws at
    /// the lookup below, before anything is created.
    /// </summary>
    public void ShowNewRectangleHintAtRectTransform(string p_hintID, bool p_isRounded, float p_width, RectTransform p_targetTransform, HintOptions p_hintOptions)
    {
        var newRectangleHint = 
            CreateNewRectangleHint(
                p_hintID,
                _dictHintVO[p_hintID].hintText,
                p_isRounded,
                p_width,
                p_hintOptions
            );

        if (newRectangleHint == null)
        {
            return;
        }
        
        // The hint is parented to the target temporarily so that `AdjustPivot`'s
        // `anchoredPosition` is measured from the target's own anchor point. Reparenting back with
        // the default `worldPositionStays` keeps the resulting world position.
        newRectangleHint.transform.SetParent(p_targetTransform);
       
        // Half the target's size plus the option's spacing puts the hint outside the target's
        // edge. For example, a 200×100 target with spacing 10 gives (110, 60). With TOP, the
        // hint's bottom edge then sits 60 above the target centre, which is 10 clear of its top
        // edge.
        Vector2 spacing = new Vector2((p_targetTransform.rect.width / 2) + p_hintOptions.GetPivotSpacing(),
            (p_targetTransform.rect.height / 2) + p_hintOptions.GetPivotSpacing());
        
        AdjustPivot(p_hintOptions.GetPivotType(), newRectangleHint.rectTransform, spacing);
        
        newRectangleHint.transform.SetParent(_rectTransform);
        
        AdjustTextAlignment(newRectangleHint as TextHint,p_hintOptions.GetTextAlligmentType());

        StartHintShowAnimation(newRectangleHint);
    }

    public void ShowNewRectangleHintAtScreenPosition(string p_hintID, bool p_isRounded, float p_width, Vector2 p_screenPosition, HintOptions p_hintOptions)
    {
        if (!_dictHintVO.ContainsKey(p_hintID))
        {
            Debug.LogError(String.Format("Hint \"{0}\" was not found", p_hintID));
            return;
        }

        var newRectangleHint = 
            CreateNewRectangleHint(
                p_hintID,
                _dictHintVO[p_hintID].hintText,
                p_isRounded,
                p_width,
                p_hintOptions
            );

        if (newRectangleHint == null)
        {
            return;
        }
        
        // Only the pivot set here matters for this placement. The offset `AdjustPivot` writes is
        // overwritten by the position assigned just after.
        AdjustPivot(p_hintOptions.GetPivotType(), newRectangleHint.rectTransform, _defaultSpacing);
        
        // The legacy path ignores `p_screenPosition` and uses the fixed upper-right spot from
        // `GetOldHintScreenPosition`. That lookup finds the hint because it is already registered.
        if (p_hintOptions.useOldLogicPosition)
        {
            newRectangleHint.rectTransform.anchoredPosition = GetOldHintScreenPosition(p_hintID);
        }
        else
        {
            newRectangleHint.rectTransform.anchoredPosition = ConvertScreenPointToHintCanvasPosition(p_screenPosition);
        }
        
        AdjustTextAlignment(newRectangleHint as TextHint, p_hintOptions.GetTextAlligmentType());

        StartHintShowAnimation(newRectangleHint);
    }

    public void ShowNewRectangleHintAtWorldPosition(string p_hintID, bool p_isRounded, float p_width, Vector3 p_worldPosition, HintOptions p_hintOptions, Camera p_camera = null)
    {
        if (!_dictHintVO.ContainsKey(p_hintID))
        {
            Debug.LogError(String.Format("Hint \"{0}\" was not found", p_hintID));
            return;
        }

        var newRectangleHint = 
            CreateNewRectangleHint(
                p_hintID,
                _dictHintVO[p_hintID].hintText,
                p_isRounded,
                p_width,
                p_hintOptions
            );

        if (newRectangleHint == null)
        {
            return;
        }
        
        // Anchors are set to the world point's fraction of the camera view, so the hint stays on
        // that spot when the canvas resizes. `AdjustPivot` then offsets it from that anchor.
        Vector2 canvasPositionAnchor = WorldToCanvasAnchor(p_worldPosition, p_camera);
        newRectangleHint.rectTransform.anchorMin = canvasPositionAnchor;
        newRectangleHint.rectTransform.anchorMax = canvasPositionAnchor;
        
        AdjustPivot(p_hintOptions.GetPivotType(), newRectangleHint.rectTransform, _defaultSpacing);
        
        AdjustTextAlignment(newRectangleHint as TextHint, p_hintOptions.GetTextAlligmentType());

        StartHintShowAnimation(newRectangleHint);
    }

    public void ShowNewRectangleHintAtHint(string p_hintID, string p_referenceHintID, bool p_isRounded, float p_width, AlignmentType p_alligmentType, HintOptions p_hintOptions)
    {
        // Both the hint text and the on-screen reference hint must exist before anything is created.
        if (!_dictHintVO.ContainsKey(p_hintID))
        {
            Debug.LogError(String.Format("Hint \"{0}\" was not found", p_hintID));
            return;
        }

        if (!_dictHints.ContainsKey(p_referenceHintID))
        {
            Debug.LogError(String.Format("Reference Hint \"{0}\" was not found", p_referenceHintID));
            return;
        }
        
        var newRectangleHint = 
            CreateNewRectangleHint(
            p_hintID,
            _dictHintVO[p_hintID].hintText,
            p_isRounded,
            p_width,
            p_hintOptions
            );
        
        if (newRectangleHint == null)
        {
            return;
        }

        // The reference hint's size, not the new hint's, sets the spacing. The new hint therefore
        // clears the reference's edge by the option's spacing.
        var referenceHint = _dictHints[p_referenceHintID];
        
        newRectangleHint.transform.SetParent(referenceHint.transform);
        
        Vector2 spacing = new Vector2((referenceHint.rectTransform.rect.width / 2) + p_hintOptions.GetPivotSpacing(),
            (referenceHint.rectTransform.rect.height / 2) + p_hintOptions.GetPivotSpacing());
        
        AdjustPivot(p_hintOptions.GetPivotType(), newRectangleHint.rectTransform, spacing);
        
        newRectangleHint.transform.SetParent(_rectTransform);

        // Alignment runs after the reparent, so the horizontal shift is applied in manager space.
        AdjustHintAllingmentToAnotherHint(newRectangleHint, referenceHint, p_alligmentType);
        
        AdjustTextAlignment(newRectangleHint as TextHint, p_hintOptions.GetTextAlligmentType());
        
        StartHintShowAnimation(newRectangleHint);
    }
    
    #endregion

    #region RetangleArrow

    /// <summary>
    /// Builds the horizontal-arrow variant. The body and text take 92.5% of the width, and the
    /// arrow sits at the remaining edge, pivoted so it sticks out past the body. Vector2.left puts
    /// the arrow on the left. Every other direction, including up and down, puts it on the right.
    /// The pulse offset is handed to `Enable` together with the direction.
    /// </summary>
    private Hint CreateNewRectangleHorizontalArrowHint(string p_hintID, string p_text, Vector2 p_direction, float p_width, HintOptions p_hintOptions, float p_offsetPulseAnimation = 0.025f)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            return null;
        }

        if (!_dictHintVO.ContainsKey(p_hintID))
        {
            Debug.LogError(String.Format("Hint \"{0}\" was not found", p_hintID));
            return null;
        }
        
        var newArrowHint = CreateRectangleHorizontalArrowHint(p_hintID, p_text , HintType.RECTANGLE_HORIZONTAL_ARROW, p_hintOptions);

        if (p_direction == Vector2.left)
        {
            // Body spans x 0.075 to 1. The arrow is anchored at x 0.075 with its right-edge pivot,
            // so it extends leftward out of the body.
            newArrowHint.backgroundImage.rectTransform.anchorMin = new Vector2(0.075f, 0);
            newArrowHint.backgroundImage.rectTransform.anchorMax = new Vector2(1f, 1);
            
            newArrowHint.hintText.rectTransform.anchorMin = new Vector2(0.075f, 0);
            newArrowHint.hintText.rectTransform.anchorMax = new Vector2(1f, 1);
            
            newArrowHint.horizontalArrowImage.rectTransform.pivot = new Vector2(1,0.5f);
            newArrowHint.horizontalArrowImage.rectTransform.anchorMin = new Vector2(0.075f, 0);
            newArrowHint.horizontalArrowImage.rectTransform.anchorMax = new Vector2(0.075f, 1);
            
            // Sibling order sets draw order. Moving the arrow first draws it beneath the body.
            newArrowHint.horizontalArrowImage.transform.SetAsFirstSibling();
        }
        else
        {
            // Mirror case: the body ends at x 0.925, and the arrow's left-edge pivot there makes
            // it extend to the right.
            newArrowHint.backgroundImage.rectTransform.anchorMin = new Vector2(0f, 0);
            newArrowHint.backgroundImage.rectTransform.anchorMax = new Vector2(0.925f, 1);
            
            newArrowHint.hintText.rectTransform.anchorMin = new Vector2(0f, 0);
            newArrowHint.hintText.rectTransform.anchorMax = new Vector2(0.925f, 1);
            
            newArrowHint.horizontalArrowImage.rectTransform.pivot = new Vector2(0,0.5f);
            newArrowHint.horizontalArrowImage.rectTransform.anchorMin = new Vector2(0.925f, 0);
            newArrowHint.horizontalArrowImage.rectTransform.anchorMax = new Vector2(0.925f, 1);
            
            // Here the background is moved first, so the arrow is drawn over it.
            newArrowHint.backgroundImage.transform.SetAsFirstSibling();
        }
        
        ResizeHintByCharacterCount(newArrowHint, p_width);
        StartHintShowAnimation(newArrowHint);
        newArrowHint.Enable(p_direction, p_offsetPulseAnimation);

        return newArrowHint;
    }

    /// <summary>
    /// Places an arrow hint by a UI element. `p_targetTransformCanvasCamera` projects the target's
    /// world centre to the screen when its canvas renders through a camera; pass null for an
    /// overlay canvas. Spacing here is only the option's spacing, with no half-size of the target.
    /// </summary>
    public void ShowNewRectangleArrowHintAtRectTransform(string p_hintID, Vector2 p_direction, float p_width, RectTransform p_targetTransform, Camera p_targetTransformCanvasCamera, HintOptions p_hintOptions)
    {
        HintRectangleHorizontalArrow newArrowHint;
        if (p_direction == Vector2.right || p_direction == Vector2.left)
        {
            newArrowHint = CreateNewRectangleHorizontalArrowHint(
                    p_hintID,
                    _dictHintVO[p_hintID].hintText,
                    p_direction,
                    p_width,
                    p_hintOptions
                ) as HintRectangleHorizontalArrow;
        }
        else
        {
            newArrowHint = CreateNewRectangleHorizontalArrowHint(
                    p_hintID,
                    _dictHintVO[p_hintID].hintText,
                    p_direction,
                    p_width,
                    p_hintOptions
                ) as HintRectangleHorizontalArrow;
        }

        if (newArrowHint == null)
        {
            return;
        }
        
        Vector2 spacing = new Vector2(p_hintOptions.GetPivotSpacing(),p_hintOptions.GetPivotSpacing());
        // `AdjustPivot` is used here only for its pivot. Its offset is replaced by the target
        // centre on the next line, and `AdjustSpacing` adds the offset back on top. For example,
        // RIGHT with spacing 15 and a target centre at (100, −40) ends at (115, −40) with pivot
        // (0, 0.5).
        AdjustPivot(p_hintOptions.GetPivotType(), newArrowHint.rectTransform, spacing);
        newArrowHint.rectTransform.anchoredPosition = ConvertRectTransformToHintCanvasPosition(p_targetTransform, p_targetTransformCanvasCamera);
        AdjustSpacing(p_hintOptions.GetPivotType(), newArrowHint.rectTransform, spacing);
        
        AdjustTextAlignment(newArrowHint as TextHint, p_hintOptions.GetTextAlligmentType());
            
        StartHintShowAnimation(newArrowHint);
    }
    
    /// <summary>
    /// Same arrow hint placed at a screen point. The pivot from `AdjustPivot` is kept, but its
    /// offset is overwritten by the converted point.
    /// </summary>
    public void ShowNewRectangleArrowHintAtScreenPosition(string p_hintID, Vector2 p_direction, float p_width, Vector2 p_screenPosition, HintOptions p_hintOptions)
    {
        HintRectangleHorizontalArrow newArrowHint;
        if (p_direction == Vector2.right || p_direction == Vector2.left)
        {
            newArrowHint = CreateNewRectangleHorizontalArrowHint(
                    p_hintID,
                    _dictHintVO[p_hintID].hintText,
                    p_direction,
                    p_width,
                    p_hintOptions
                ) as HintRectangleHorizontalArrow;
        }
        else
        {
            newArrowHint = CreateNewRectangleHorizontalArrowHint(
                    p_hintID,
                    _dictHintVO[p_hintID].hintText,
                    p_direction,
                    p_width,
                    p_hintOptions
                ) as HintRectangleHorizontalArrow;
        }
        
        if (newArrowHint == null)
        {
            return;
        }
        
        AdjustPivot(p_hintOptions.GetPivotType(), newArrowHint.rectTransform, _defaultSpacing);
        
        newArrowHint.rectTransform.anchoredPosition = ConvertScreenPointToHintCanvasPosition(p_screenPosition);

        AdjustTextAlignment(newArrowHint as TextHint, p_hintOptions.GetTextAlligmentType());
        
        StartHintShowAnimation(newArrowHint);
    }

    /// <summary>
    /// Same arrow hint anchored to a world point, so the `AdjustPivot` offset is applied from the
    /// world point's view fraction.
    /// </summary>
    public void ShowNewRectangleArrowHintAtWorldPosition(string p_hintID, Vector2 p_direction, float p_width, Vector3 p_worldPosition, HintOptions p_hintOptions, Camera p_camera = null)
    {
        HintRectangleHorizontalArrow newArrowHint;
        if (p_direction == Vector2.right || p_direction == Vector2.left)
        {
            newArrowHint = CreateNewRectangleHorizontalArrowHint(
                    p_hintID,
                    _dictHintVO[p_hintID].hintText,
                    p_direction,
                    p_width,
                    p_hintOptions
                ) as HintRectangleHorizontalArrow;
        }
        else
        {
            newArrowHint = CreateNewRectangleHorizontalArrowHint(
                    p_hintID,
                    _dictHintVO[p_hintID].hintText,
                    p_direction,
                    p_width,
                    p_hintOptions
                ) as HintRectangleHorizontalArrow;
        }
        
        if (newArrowHint == null)
        {
            return;
        }
        
        Vector2 canvasPositionAnchor = WorldToCanvasAnchor(p_worldPosition, p_camera);
        newArrowHint.rectTransform.anchorMin = canvasPositionAnchor;
        newArrowHint.rectTransform.anchorMax = canvasPositionAnchor;
        
        AdjustPivot(p_hintOptions.GetPivotType(), newArrowHint.rectTransform, _defaultSpacing);
        
        AdjustTextAlignment(newArrowHint as TextHint, p_hintOptions.GetTextAlligmentType());
        
        StartHintShowAnimation(newArrowHint);
    }
    #endregion
    
    #region ReactangleOutline

    /// <summary>
    /// Outline hints have no text record requirement. They are sized from the given dimensions plus
    /// 10 on each axis. For example, 200×80 becomes 210×90, which leaves 5 units of margin per side
    /// when the outline is centred on the target.
    /// </summary>
    private Hint CreateNewRectangleOutlineHint(string p_hintID, Vector2 p_dimensions, HintOptions p_hintOptions)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            Debug.LogError(String.Format("Hint is already on the scene: {0}", p_hintID));
            return null;
        }

        var newArrowHint = CreateRectangleOutlineHint(p_hintID, HintType.RECTANGLE_OUTLINE, p_hintOptions);

        p_dimensions = new Vector2(p_dimensions.x + 10, p_dimensions.y + 10);
        newArrowHint.rectTransform.sizeDelta = p_dimensions;

        StartHintShowAnimation(newArrowHint);
        newArrowHint.Enable();

        return newArrowHint;
    }
    
    /// <summary>
    /// Uses the same temporary-parent technique as the rectangle variant. With a CENTER pivot the
    /// offset is zero and the outline is centred on the target.
    /// </summary>
    public void ShowNewRectangleOutlineHintAtRectTransform(string p_hintID,  Vector2 p_dimensions, RectTransform p_targetTransform, HintOptions p_hintOptions)
    {
        var newArrowHint = CreateNewRectangleOutlineHint(p_hintID, p_dimensions, p_hintOptions);
        
        if (newArrowHint == null)
        {
            return;
        }
        
        newArrowHint.transform.SetParent(p_targetTransform);
        
        Vector2 spacing = new Vector2((p_targetTransform.rect.width / 2) + p_hintOptions.GetPivotSpacing(),
            (p_targetTransform.rect.height / 2) + p_hintOptions.GetPivotSpacing());
        AdjustPivot(p_hintOptions.GetPivotType(), newArrowHint.rectTransform, spacing);

        newArrowHint.transform.SetParent(_rectTransform);
        StartHintShowAnimation(newArrowHint);
    }

    /// <summary>
    /// The pivot from `AdjustPivot` stays. The screen point then sets the pivot's position in the
    /// manager's space.
    /// </summary>
    public void ShowNewRectangleOutlineHintAtScreenPosition(string p_hintID, Vector2 p_dimensions, Vector2 p_screenPosition, HintOptions p_hintOptions)
    {
        var newArrowHint = CreateNewRectangleOutlineHint(p_hintID, p_dimensions, p_hintOptions);
        
        if (newArrowHint == null)
        {
            return;
        }
        
        AdjustPivot(p_hintOptions.GetPivotType(), newArrowHint.rectTransform, _defaultSpacing);
        
        newArrowHint.rectTransform.anchoredPosition = ConvertScreenPointToHintCanvasPosition(p_screenPosition);
        
        StartHintShowAnimation(newArrowHint);
    }

    /// <summary>
    /// Anchored to the world point's view fraction, then offset by `_defaultSpacing` according to
    /// the pivot type.
    /// </summary>
    public void ShowNewRectangleOutlineHintAtWorldPosition(string p_hintID, Vector2 p_dimensions, Vector3 p_worldPosition, HintOptions p_hintOptions, Camera p_camera = null)
    {
        var newArrowHint = CreateNewRectangleOutlineHint(p_hintID, p_dimensions, p_hintOptions);
        
        if (newArrowHint == null)
        {
            return;
        }
        
        Vector2 canvasPositionAnchor = WorldToCanvasAnchor(p_worldPosition, p_camera);
        newArrowHint.rectTransform.anchorMin = canvasPositionAnchor;
        newArrowHint.rectTransform.anchorMax = canvasPositionAnchor;
        
        AdjustPivot(p_hintOptions.GetPivotType(), newArrowHint.rectTransform, _defaultSpacing);

        StartHintShowAnimation(newArrowHint);
    }

    #endregion

    #region RectangleBalloon

    /// <summary>
    /// The balloon's arrow images are shown only for the four side pivots. For corner and centre
    /// pivots the balloon appears without an arrow.
    /// </summary>
    private Hint CreateNewRectangleBalloonHint(string p_hintID, string p_text, float p_width, PivotType p_anchorType, HintOptions p_hintOptions)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            Debug.LogWarning(String.Format("Hint is already on the scene: {0}", p_hintID));
            return null;
        }

        var newBalloonHint = CreateRectangleBalloon(p_hintID, p_text, HintType.RECTANGLE_BALLON, p_hintOptions);

        switch (p_anchorType)
        {
            case PivotType.LEFT:
            case PivotType.RIGHT:
            case PivotType.TOP:
            case PivotType.BOTTOM:
                newBalloonHint.arrowBorderImage.gameObject.SetActive(true);
                newBalloonHint.arrowImage.gameObject.SetActive(true);
                break;
            default:
                newBalloonHint.arrowBorderImage.gameObject.SetActive(false);
                newBalloonHint.arrowImage.gameObject.SetActive(false);
                break;
        }

        ResizeHintByCharacterCount(newBalloonHint, p_width);

        StartHintShowAnimation(newBalloonHint);
        newBalloonHint.Enable();

        return newBalloonHint;
    }

    /// <summary>
    /// Text comes from the loaded record for the id. An unknown id logs a warning and creates
    /// nothing.
    /// </summary>
    public void ShowNewRectangleBalloonHintAtScreenPosition(string p_hintID, float p_width, Vector2 p_screenPosition, float p_offsetPercentage, HintOptions p_hintOptions)
    {
        if (!_dictHintVO.ContainsKey(p_hintID))
        {
            Debug.LogWarning(string.Format("Hint \"{0}\" was not found", p_hintID));
            return;
        }

        var newBalloonHint = 
            CreateNewRectangleBalloonHint(
                p_hintID,
                _dictHintVO[p_hintID].hintText,
                p_width,
                p_hintOptions.GetPivotType(),
                p_hintOptions
                )as HintRectangleBalloon;

        if (newBalloonHint == null)
        {
            return;
        }

        AdjustPivot(p_hintOptions.GetPivotType(), newBalloonHint.rectTransform, _defaultSpacing);
        newBalloonHint.rectTransform.anchoredPosition = ConvertScreenPointToHintCanvasPosition(p_screenPosition);
        // Must run after the position is set, because it shifts `anchoredPosition` further to make
        // room for the arrow.
        AdjustRectangleBalloonArrowAnchorPosition(newBalloonHint as HintRectangleBalloon, p_offsetPercentage, p_hintOptions.GetPivotType());
        AdjustTextAlignment(newBalloonHint as TextHint, p_hintOptions.GetTextAlligmentType());
        StartHintShowAnimation(newBalloonHint);
    }

    /// <summary>
    /// The hint is parented to the target temporarily so the `AdjustPivot` offset is measured from
    /// the target's anchor. It is then returned to the manager with its world position kept.
    /// </summary>
    public void ShowNewRectangleBalloonHintAtRectTransform(string p_hintID, float p_width, RectTransform p_rectTransform, float p_offsetPercentage, HintOptions p_hintOptions)
    {
        if (!_dictHintVO.ContainsKey(p_hintID))
        {
            Debug.LogError(string.Format("Hint \"{0}\" was not found", p_hintID));
            return;
        }

        var newBalloonHint = 
            CreateNewRectangleBalloonHint(
                p_hintID,
                _dictHintVO[p_hintID].hintText,
                p_width,
                p_hintOptions.GetPivotType(),
                p_hintOptions
                )as HintRectangleBalloon;
        
        if (newBalloonHint == null)
        {
            return;
        }
        
        newBalloonHint.transform.SetParent(p_rectTransform);
        
        Vector2 spacing = new Vector2((p_rectTransform.rect.width / 2) + p_hintOptions.GetPivotSpacing(),
            (p_rectTransform.rect.height / 2) + p_hintOptions.GetPivotSpacing());
        AdjustPivot(p_hintOptions.GetPivotType(), newBalloonHint.rectTransform, spacing);
        
        newBalloonHint.transform.SetParent(_rectTransform);
        
        AdjustRectangleBalloonArrowAnchorPosition(newBalloonHint as HintRectangleBalloon, p_offsetPercentage, p_hintOptions.GetPivotType());
        AdjustTextAlignment(newBalloonHint as TextHint, p_hintOptions.GetTextAlligmentType());
        StartHintShowAnimation(newBalloonHint);
    }

    /// <summary>
    /// Takes literal text instead of a record. When no record exists for the id,
    /// `StartHintShowAnimation` animates at once with no initial delay.
    /// </summary>
    public void ShowNewRectangleBalloonHintAtScreenPosition(string p_hintID, string p_text, float p_width, Vector2 p_screenPosition, float p_offsetPercentage, HintOptions p_hintOptions)
    {
        var newBalloonHint = 
            CreateNewRectangleBalloonHint(
                p_hintID,
                p_text,
                p_width,
                p_hintOptions.GetPivotType(),
                p_hintOptions
                )as HintRectangleBalloon;
        
        if (newBalloonHint == null)
        {
            return;
        }
        
        AdjustPivot(p_hintOptions.GetPivotType(), newBalloonHint.rectTransform, _defaultSpacing);
        newBalloonHint.rectTransform.anchoredPosition = ConvertScreenPointToHintCanvasPosition(p_screenPosition);
        AdjustRectangleBalloonArrowAnchorPosition(newBalloonHint as HintRectangleBalloon, p_offsetPercentage, p_hintOptions.GetPivotType());
        AdjustTextAlignment(newBalloonHint as TextHint, p_hintOptions.GetTextAlligmentType());
        StartHintShowAnimation(newBalloonHint);
    }

    /// <summary>
    /// `arrowWidth` is the arrow image's height, since the arrow points along its local y. For side
    /// pivots the arrow is anchored to the edge facing the target and rotated toward it, and the
    /// whole hint is pushed away by that height. The background is then shifted along x to
    /// `resultPosition`, a fraction of the hint's width clamped to its rect. For example, a rect
    /// from −150 to 150 with offset 0.25 gives −75, and offset 1.2 clamps to 150.
    /// </summary>
    private void AdjustRectangleBalloonArrowAnchorPosition(HintRectangleBalloon p_hint, float p_offsetPercentage, PivotType p_anchorPositionType)
    {
        float arrowWidth = p_hint.arrowBorderImage.rectTransform.rect.size.y;
        
        float spacingProportion = 0.5f;
        float spawningPositionX = 0;
        float spawningPositionY = 0;
        float resultPosition = 0;
        
        switch (p_anchorPositionType)
        {
            case PivotType.TOP:
                p_hint.arrowBorderImage.rectTransform.pivot = new Vector2(0.5f, 0f);
                p_hint.arrowBorderImage.rectTransform.anchorMax = new Vector2(0.5f, 0f);
                p_hint.arrowBorderImage.rectTransform.anchorMin = new Vector2(0.5f, 0f);
                // Rotating 180 degrees flips the arrow to point down at the target below the
                // balloon.
                p_hint.arrowBorderImage.rectTransform.eulerAngles = Vector3.forward * 180f;
                spawningPositionX = (p_hint.rectTransform.rect.max.x - p_hint.rectTransform.rect.min.x) * spacingProportion + p_hint.rectTransform.rect.min.x;
                // Lifts the balloon by the arrow's length so the arrow tip, not the body, sits at
                // the placement point.
                p_hint.rectTransform.anchoredPosition += new Vector2(0, arrowWidth);
                
                resultPosition = (p_hint.rectTransform.rect.max.x - p_hint.rectTransform.rect.min.x) * p_offsetPercentage + p_hint.rectTransform.rect.min.x;
                resultPosition = Mathf.Clamp(resultPosition, p_hint.rectTransform.rect.min.x, p_hint.rectTransform.rect.max.x);
                p_hint.backgroundBorderImage.rectTransform.anchoredPosition += new Vector2(resultPosition, 0);
                break;
            case PivotType.BOTTOM:
                p_hint.arrowBorderImage.rectTransform.pivot = new Vector2(0.5f, 0f);
                p_hint.arrowBorderImage.rectTransform.anchorMax = new Vector2(0.5f, 1f);
                p_hint.arrowBorderImage.rectTransform.anchorMin = new Vector2(0.5f, 1f);
                // With the pivot (0.5, 1) set earlier by `AdjustPivot`, the rect midpoint on x is
                // 0. The arrow therefore stays centred on its anchor.
                spawningPositionX = (p_hint.rectTransform.rect.max.x - p_hint.rectTransform.rect.min.x) * spacingProportion + p_hint.rectTransform.rect.min.x;
                p_hint.arrowBorderImage.rectTransform.anchoredPosition += new Vector2(spawningPositionX, 0);
                p_hint.arrowBorderImage.rectTransform.eulerAngles = Vector3.forward;
                p_hint.rectTransform.anchoredPosition += new Vector2(0, -arrowWidth);
                
                resultPosition = (p_hint.rectTransform.rect.max.x - p_hint.rectTransform.rect.min.x) * p_offsetPercentage + p_hint.rectTransform.rect.min.x;
                resultPosition = Mathf.Clamp(resultPosition, p_hint.rectTransform.rect.min.x, p_hint.rectTransform.rect.max.x);
                p_hint.backgroundBorderImage.rectTransform.anchoredPosition += new Vector2(resultPosition, 0);
                break;
            case PivotType.LEFT:
                p_hint.arrowBorderImage.rectTransform.pivot = new Vector2(0.5f, 0f);
                p_hint.arrowBorderImage.rectTransform.anchorMax = new Vector2(1f, 0.5f);
                p_hint.arrowBorderImage.rectTransform.anchorMin = new Vector2(1f, 0.5f);
                // With the pivot (1, 0.5) from `AdjustPivot`, the vertical midpoint is 0, so the
                // arrow stays centred on the right edge.
                spawningPositionY = (p_hint.rectTransform.rect.max.y - p_hint.rectTransform.rect.min.y) * spacingProportion + p_hint.rectTransform.rect.min.y;
                p_hint.arrowBorderImage.rectTransform.anchoredPosition += new Vector2(0, spawningPositionY);
                p_hint.arrowBorderImage.rectTransform.eulerAngles = Vector3.forward * -90f;
                
                p_hint.rectTransform.anchoredPosition += new Vector2(-arrowWidth, 0);
                
               resultPosition = (p_hint.rectTransform.rect.max.x - p_hint.rectTransform.rect.min.x) * p_offsetPercentage + p_hint.rectTransform.rect.min.x;
               resultPosition = Mathf.Clamp(resultPosition, p_hint.rectTransform.rect.min.x, p_hint.rectTransform.rect.max.x);
               p_hint.backgroundBorderImage.rectTransform.anchoredPosition += new Vector2(resultPosition, 0);
               break;
            case PivotType.RIGHT:
                p_hint.arrowBorderImage.rectTransform.pivot = new Vector2(0.5f, 0f);
                p_hint.arrowBorderImage.rectTransform.anchorMax = new Vector2(0, 0.5f);
                p_hint.arrowBorderImage.rectTransform.anchorMin = new Vector2(0, 0.5f);
                spawningPositionY = (p_hint.rectTransform.rect.max.y - p_hint.rectTransform.rect.min.y) * spacingProportion + p_hint.rectTransform.rect.min.y;
                p_hint.arrowBorderImage.rectTransform.anchoredPosition += new Vector2(0, spawningPositionY);
                p_hint.arrowBorderImage.rectTransform.eulerAngles = Vector3.forward * 90f;
                p_hint.rectTransform.anchoredPosition += new Vector2(arrowWidth, 0);
                
                resultPosition = (p_hint.rectTransform.rect.max.x - p_hint.rectTransform.rect.min.x) * p_offsetPercentage + p_hint.rectTransform.rect.min.x;
                resultPosition = Mathf.Clamp(resultPosition, p_hint.rectTransform.rect.min.x, p_hint.rectTransform.rect.max.x);
                p_hint.backgroundBorderImage.rectTransform.anchoredPosition += new Vector2(resultPosition, 0);
                break;
            // Corner and centre pivots leave the arrow and body untouched. TOP_LEFT and
            // BOTTOM_RIGHT have no case and end the same way.
            case PivotType.TOP_RIGHT:
            case PivotType.CENTER:
            case PivotType.BOTTOM_LEFT:
                break;
        }
    }

    #endregion

    #region CircleOutline

    /// <summary>
    /// Circle outlines need no text record. The size is a square of the given diameter, and the
    /// option's loop flag is passed to `Enable`.
    /// </summary>
    private Hint CreateNewCircleOutlineHint(string p_hintID, float p_diameter, HintOptions p_hintOptions)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            Debug.LogWarning(String.Format("Hint is already on the scene: {0}", p_hintID));
            return null;
        }

        var newCircleOutlineHint = CreateCircleOutlineHint(p_hintID, HintType.CIRCLE_OUTLINE, p_hintOptions);
        newCircleOutlineHint.rectTransform.sizeDelta = new Vector2(p_diameter, p_diameter);
        newCircleOutlineHint.Enable(p_hintOptions.loopAnimation);

        return newCircleOutlineHint;
    }

    /// <summary>
    /// Centres the circle on the target's projected centre. `AdjustPivot` is not called, so the
    /// pivot stays as the prefab set it.
    /// </summary>
    public void ShowNewCircleOutlineHintAtRectTransform(string p_hintID, float p_diameter, RectTransform p_targetTransform, HintOptions p_hintOptions)
    {
        var newCircleOutlineHint = CreateNewCircleOutlineHint(p_hintID, p_diameter, p_hintOptions);
        if (newCircleOutlineHint == null)
        {
            return;
        }
        
        newCircleOutlineHint.rectTransform.anchoredPosition = ConvertRectTransformToHintCanvasPosition(p_targetTransform, p_hintOptions.GetCamera());
        newCircleOutlineHint.transform.SetParent(_rectTransform);

        StartHintShowAnimation(newCircleOutlineHint);
    }

    public void ShowNewCircleOutlineHintAtScreenPosition(string p_hintID, float p_diameter, Vector2 p_screenPosition, HintOptions p_hintOptions)
    {
        var newCircleOutlineHint = CreateNewCircleOutlineHint(p_hintID, p_diameter, p_hintOptions);
        if (newCircleOutlineHint == null)
        {
            return;
        }
        
        AdjustPivot(p_hintOptions.GetPivotType(), newCircleOutlineHint.rectTransform, _defaultSpacing);
        
        newCircleOutlineHint.rectTransform.anchoredPosition = ConvertScreenPointToHintCanvasPosition(p_screenPosition);
        
        StartHintShowAnimation(newCircleOutlineHint);
    }
    
    /// <summary>
    /// Anchored to the world point's view fraction. It is then made the first child so later hints
    /// draw over it.
    /// </summary>
    public void ShowNewCircleOutlineHintAtWorldPosition(string p_hintID, float p_diameter, Vector3 p_worldPosition, HintOptions p_hintOptions, Camera p_camera = null)
    {
        var newCircleOutlineHint = CreateNewCircleOutlineHint(p_hintID, p_diameter, p_hintOptions);
        if (newCircleOutlineHint == null)
        {
            return;
        }

        Vector2 canvasPositionAnchor = WorldToCanvasAnchor(p_worldPosition, p_camera);
        newCircleOutlineHint.rectTransform.anchorMin = canvasPositionAnchor;
        newCircleOutlineHint.rectTransform.anchorMax = canvasPositionAnchor;
        
        AdjustPivot(p_hintOptions.GetPivotType(), newCircleOutlineHint.rectTransform, _defaultSpacing);
        
        newCircleOutlineHint.transform.SetAsFirstSibling();
        
        StartHintShowAnimation(newCircleOutlineHint);
    }
    
    #endregion

    #region CircleArrow

    /// <summary>
    /// Circle arrows need no text record. Their size comes straight from the given dimensions, with
    /// no margin added.
    /// </summary>
    private Hint CreateNewCircleArrowHint(string p_hintID, Vector2 p_dimensions, HintOptions p_hintOptions)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            Debug.LogError(String.Format("Hint is already on the scene: {0}", p_hintID));
            return null;
        }

        var newArrowHint = CreateCircleArrowHint(p_hintID, HintType.CIRCLE_ARROW, p_hintOptions);
        newArrowHint.rectTransform.sizeDelta = p_dimensions;
        newArrowHint.Enable();

        return newArrowHint;
    }

    /// <summary>
    /// Position is resolved first, then the rotation is set. Rotating about the pivot does not move
    /// the point `AdjustPivot` placed.
    /// </summary>
    public void ShowNewCircleArrowHintAtRectTransform(string p_hintID, Vector2 p_dimensions, float p_eulerAngles, RectTransform p_targetTransform, HintOptions p_hintOptions)
    {
        var newArrowHint = CreateNewCircleArrowHint(p_hintID, p_dimensions, p_hintOptions);
        if (newArrowHint == null)
        {
            return;
        }

        newArrowHint.transform.SetParent(p_targetTransform);
        Vector2 spacing = new Vector2((p_targetTransform.rect.width / 2) + p_hintOptions.GetPivotSpacing(),
            (p_targetTransform.rect.height / 2) + p_hintOptions.GetPivotSpacing());
        AdjustPivot(p_hintOptions.GetPivotType(), newArrowHint.rectTransform, spacing);
        newArrowHint.transform.SetParent(_rectTransform);

        SetHintRotation(newArrowHint, p_eulerAngles);

        StartHintShowAnimation(newArrowHint);
    }

    public void ShowNewCircleArrowHintAtScreenPosition(string p_hintID, Vector2 p_dimensions, float p_eulerAngles, Vector2 p_screenPosition, HintOptions p_hintOptions)
    {
        var newArrowHint = CreateNewCircleArrowHint(p_hintID, p_dimensions, p_hintOptions);
        if (newArrowHint == null)
        {
            return;
        }
        
        AdjustPivot(p_hintOptions.GetPivotType(), newArrowHint.rectTransform, _defaultSpacing);
        
        newArrowHint.rectTransform.anchoredPosition = ConvertScreenPointToHintCanvasPosition(p_screenPosition);

        SetHintRotation(newArrowHint, p_eulerAngles);

        StartHintShowAnimation(newArrowHint);
    }

    public void ShowNewCircleArrowHintAtWorldPosition(string p_hintID, Vector2 p_dimensions, float p_eulerAngles, Vector3 p_worldPosition, HintOptions p_hintOptions, Camera p_camera = null)
    {
        var newArrowHint = CreateNewCircleArrowHint(p_hintID, p_dimensions, p_hintOptions);
        if (newArrowHint == null)
        {
            return;
        }
        
        Vector2 canvasPositionAnchor = WorldToCanvasAnchor(p_worldPosition, p_camera);
        newArrowHint.rectTransform.anchorMin = canvasPositionAnchor;
        newArrowHint.rectTransform.anchorMax = canvasPositionAnchor;
        
        AdjustPivot(p_hintOptions.GetPivotType(), newArrowHint.rectTransform, _defaultSpacing);
        
        SetHintRotation(newArrowHint, p_eulerAngles);

        StartHintShowAnimation(newArrowHint);
    }

    #endregion
    #endregion
    #endregion

    #region Config
    
    /// <summary>
    /// Checks the loaded text records, not what is on screen. Use `GetHint` for that.
    /// </summary>
    public bool ContainsHint(string p_hintID)
    {
        return _dictHintVO.ContainsKey(p_hintID);
    }
    
    /// <summary>
    /// Writes `p_destroy` into `dontDestroy`. True keeps the hint through `HideAndDestroyAllHints`
    /// unless that call passes `ignoreDontDestroy`.
    /// </summary>
    public void EnableDestroyHint(string p_hintID, bool p_destroy)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            _dictHints[p_hintID].dontDestroy = p_destroy;
        }
    }
    
    /// <summary>
    /// Moves an on-screen hint to a screen point without changing its anchors. Unknown ids are
    /// ignored.
    /// </summary>
    public void SetHintScreenPosition(string p_hintID, Vector2 p_screenPosition)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            _dictHints[p_hintID].rectTransform.anchoredPosition = ConvertScreenPointToHintCanvasPosition(p_screenPosition);
        }
    }

    /// <summary>
    /// Re-anchors an on-screen hint to a world point seen through `Camera.main`. Its existing
    /// `anchoredPosition` offset is kept.
    /// </summary>
    public void SetHintWorldPosition(string p_hintID, Vector3 p_worldPosition)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            Vector2 canvasPositionAnchor = WorldToCanvasAnchor(p_worldPosition, null);
            _dictHints[p_hintID].rectTransform.anchorMin = canvasPositionAnchor;
            _dictHints[p_hintID].rectTransform.anchorMax = canvasPositionAnchor;
        }
    }

    /// <summary>
    /// Scales pixel sizes into manager units by the ratio of canvas size to screen size on each
    /// axis. For example, a canvas 1080 wide on a 2160-pixel screen gives a factor of 0.5, so 200
    /// px becomes 100.
    /// </summary>
    public Vector2 ConvertDimensionToHintCanvasDimensions(Vector2 p_dimensions)
    {
        float unificationOffsetX = _rectTransform.rect.size.x / CameraManager.instance.screenWidth;
        float unificationOffsetY = _rectTransform.rect.size.y / CameraManager.instance.screenHeight;
        return new Vector2(p_dimensions.x * unificationOffsetX, p_dimensions.y * unificationOffsetY);
    }

    #endregion
    
    #region Alling Methods

    /// <summary>
    /// When both hints share a horizontal centre, shifting by half the width difference lines up
    /// one edge. For a 300-wide hint under a 200-wide reference, the difference is 100. LEFT moves
    /// the hint +50 so the left edges match, and RIGHT moves it −50.
    /// </summary>
    private void AdjustHintAllingmentToAnotherHint(Hint p_hint, Hint p_referenceHint, AlignmentType p_alligmentType)
    {
        float hintWidth = p_hint.rectTransform.rect.width;
        float referenceHintWidth = p_referenceHint.rectTransform.rect.width;
        
        float wideDifference = hintWidth - referenceHintWidth;
        
        switch (p_alligmentType)
        {
            case AlignmentType.LEFT:
                p_hint.rectTransform.anchoredPosition = new Vector2(p_hint.rectTransform.anchoredPosition.x + (wideDifference / 2), p_hint.rectTransform.anchoredPosition.y);
                break;
            case AlignmentType.RIGHT:
                p_hint.rectTransform.anchoredPosition = new Vector2(p_hint.rectTransform.anchoredPosition.x - (wideDifference / 2), p_hint.rectTransform.anchoredPosition.y);
                break;
        }
    }
    #endregion

    #region Rotation

    /// <summary>
    /// Only the z angle is replaced. The existing x and y angles are kept so the hint stays flat on
    /// the canvas.
    /// </summary>
    private void SetHintRotation(Hint p_hint, float p_eulerAngles)
    {
        Vector3 newEulerAngles = new Vector3(p_hint.rectTransform.rotation.eulerAngles.x, p_hint.rectTransform.rotation.eulerAngles.y, p_eulerAngles);
        p_hint.transform.eulerAngles = newEulerAngles;
    }

    #endregion
    
    #region Positions

    /// <summary>
    /// Finds the target's centre from its world corners. With a camera, the centre is projected to
    /// screen pixels. Without one, the world x and y are used as screen pixels directly, which
    /// matches an overlay canvas. The screen point is then converted into the manager's local space
    /// through the UI camera.
    /// </summary>
    private Vector2 ConvertRectTransformToHintCanvasPosition(RectTransform p_rectTransform, Camera p_rectTransformCanvasCamera)
    {
        Rect rect = ConvertRectTransformToWorldPointRect(p_rectTransform);
        Vector2 rectTransformCenterPosition = rect.center;

        if (p_rectTransformCanvasCamera != null)
        {
            rectTransformCenterPosition = p_rectTransformCanvasCamera.WorldToScreenPoint(rect.center);
        }

        Vector2 screenPosition = new Vector2(rectTransformCenterPosition.x, rectTransformCenterPosition.y);
        Vector2 hintCanvasPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle((_rectTransform), screenPosition, CameraManager.instance.cameraGameUI, out hintCanvasPosition);

        return hintCanvasPosition;
    }

    /// <summary>
    /// `GetWorldCorners` fills bottom-left, top-left, top-right, bottom-right, so entries 0 and 2
    /// give the rect's minimum and maximum.
    /// </summary>
    private Rect ConvertRectTransformToWorldPointRect(RectTransform p_rectTransform)
    {
        var worldCorners = new Vector3[4];
        p_rectTransform.GetWorldCorners(worldCorners);
        return new Rect(
            worldCorners[0].x,
            worldCorners[0].y,
            worldCorners[2].x - worldCorners[0].x,
            worldCorners[2].y - worldCorners[0].y);
    }

    /// <summary>
    /// Adds the camera manager's x and y offsets to the screen point before converting it into the
    /// manager's local space through the UI camera.
    /// </summary>
    private Vector2 ConvertScreenPointToHintCanvasPosition(Vector2 p_screenPosition)
    {
        Vector2 hintCanvasPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle((_rectTransform), p_screenPosition + new Vector2((float)CameraManager.instance.xOffset, (float)CameraManager.instance.yOffset),
            CameraManager.instance.cameraGameUI, out hintCanvasPosition);

        return hintCanvasPosition;
    }

    /// <summary>
    /// Hides the hint with the given id. An id not on screen logs a warning and does nothing.
    /// </summary>
    public void HideTargetHint(string p_hintID, HintTransitionType p_hintTransitionType = HintTransitionType.NONE)
    {
        AlbezaDebug.Log(DebugTagType.HINT, "Hide Hint [" + p_hintID + " | " + p_hintTransitionType + "]");
        
        if (!_dictHints.ContainsKey(p_hintID))
        {
            Debug.LogWarning(String.Format("Hint {0} is not in the scene", p_hintID));
            return;
        }

        var hint = _dictHints[p_hintID];

        // A hint still waiting out its initial delay is destroyed directly. `DestroyHint` cancels
        // the pending timer, so the show animation never starts.
        if (hint.hintCommandState == HintCommandState.HIDDEN)
        {
            DestroyHint(hint);
            return;
        }
        
        // Pending timers and running tweens are cancelled first. Otherwise a show animation or
        // earlier movement would keep writing to the hint while it leaves.
        if (hint.timerNodule != null)
        {
            hint.timerNodule.Cancel();
        }
        
        if (hint.movementTweenService != null)
        {
            hint.movementTweenService.CancelTween();
        }

        if (hint.showHideTweenService != null)
        {
            hint.showHideTweenService.CancelTween();
        }
        switch (p_hintTransitionType)
        {
            case HintTransitionType.NONE:
                DestroyHint(hint);
                break;
            // Tweens the anchored x from its current value toward the hint's width with quad-out
            // easing, then destroys the hint with its normal fade-out when the tween completes.
            case HintTransitionType.TOP_RIGHT:
                float hintXPosition = hint.rectTransform.anchoredPosition.x;
                float hintWidth = hint.rectTransform.rect.width;
                float finalAnchorPosition = (hintWidth - hintXPosition) / hintWidth * 0.65f;
                hint.movementTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                hint.movementTweenService.StartNewTween(
                    hintXPosition,
                    hintWidth,
                    finalAnchorPosition,
                    EaseType.QUAD_OUT,
                    (float p_value) => {
                        hint.rectTransform.anchoredPosition = new Vector2(p_value, hint.rectTransform.anchoredPosition.y);
                    },
                    () =>
                    {
                        DestroyHint(hint);
                    },
                    TweenLoopType.NONE,
                    UpdateTimeType.UPDATE
                );
                break;
        }
    }

    #endregion

    #region Actions

    /// <summary>
    /// If the hint is HIDDEN, it becomes SHOWING at once. The animation is deferred by the text
    /// record's initial delay, or runs immediately when the id has no record. The animation
    /// activates the object according to `_hintsEnabled`, then tweens the x scale and alpha from 0
    /// to 1. Text hints set to type reveal and type their text afterwards, then call the finish
    /// callback. A hint already SHOWING only gets the callback, run at once.
    /// </summary>
    private void StartHintShowAnimation(Hint p_hint, Action p_callbackFinish = null)
    {
        if (p_hint.hintCommandState == HintCommandState.HIDDEN)
        {
            p_hint.hintCommandState = HintCommandState.SHOWING;
            
            Action __animate = () =>
            {
                // Activation happens here, after the delay. This keeps a delayed hint invisible
                // until it animates and respects an `EnableAllHints(false)` made in the meantime.
                p_hint.gameObject.SetActive(_hintsEnabled);
                p_hint.canvasGroup.alpha = 0;
                Action action;
                // Only these three shape types skip the `TextHint` cast. Every other type reaching
                // this point is treated as a text hint.
                if (p_hint.hintType == HintType.RECTANGLE_OUTLINE || p_hint.hintType == HintType.CIRCLE_OUTLINE || p_hint.hintType == HintType.CIRCLE_ARROW)
                {
                    action = p_callbackFinish;
                }
                else if ((p_hint as TextHint).animateText)
                {
                    // The text object was left hidden in `CreateTextHint`. It is shown here just
                    // before typing starts, and the typing handle is stored so `DestroyHint` can
                    // stop it.
                    action = () =>
                    {
                        (p_hint as TextHint).hintText.gameObject.SetActive(true);
                        (p_hint as TextHint).animationNoduleKey = (p_hint as TextHint).hintText.TypeTextByTotalDuration(0, (p_hint as TextHint).animationTextTime, p_callbackFinish);
                    };
                }
                else
                {
                    action = p_callbackFinish;
                }
                
                // Any earlier show or hide tween is cancelled so two tweens never write scale and
                // alpha at the same time.
                if (p_hint.showHideTweenService != null)
                {
                    p_hint.showHideTweenService.CancelTween();
                }
                
                p_hint.showHideTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                p_hint.showHideTweenService.StartNewTween(
                    0,
                    1,
                    _showHideAnimationDuration,
                    EaseType.LINEAR,
                    (float p_value) =>
                    {
                        // Only the x scale grows, so the hint opens horizontally while it fades
                        // in.
                        p_hint.transform.localScale = new Vector3(p_value, 1, 1);
                        p_hint.SetAlpha(p_value);
                    },
                    action,
                    TweenLoopType.NONE,
                    UpdateTimeType.UPDATE);
            };

            if (_dictHintVO.ContainsKey(p_hint.id))
            {
                // A timer left from an earlier request is cancelled so the animation can only be
                // scheduled once.
                if (p_hint.timerNodule != null)
                {
                    p_hint.timerNodule.Cancel();
                }
                
                p_hint.timerNodule = Timer.WaitSeconds((float)_dictHintVO[p_hint.id].initialDelay, () => { __animate(); });
            }
            else
            {
                __animate();
            }
        }
        else
        {
            if (p_callbackFinish != null)
            {
                p_callbackFinish();
            }
        }
    }

    /// <summary>
    /// Does nothing for hints not in `_listHints`. Otherwise it cancels timers and tweens and
    /// releases the id, unless told not to. The immediate path tears down at once; the other path
    /// fades alpha from 1 to 0 first. Teardown resets anchors to the centre, disables the hint,
    /// drops it from `_listHints` and returns it to its pool. The hint stays in the list until its
    /// fade ends.
    /// </summary>
    private void DestroyHint(Hint p_hint, bool p_immediately = false, bool p_removeFromDictionary = true)
    {
        if (!_listHints.Contains(p_hint))
        {
            return;
        }
        
        if (p_hint.timerNodule != null)
        {
            p_hint.timerNodule.Cancel();
        }
        
        if (p_hint.movementTweenService != null)
        {
            p_hint.movementTweenService.CancelTween();
        }

        if (p_hint.showHideTweenService != null)
        {
            p_hint.showHideTweenService.CancelTween();
        }
        
        // `HideAndDestroyAllHints` passes false because it replaces the whole dictionary itself
        // after its loop.
        if (p_removeFromDictionary)
        {
            _dictHints.Remove(p_hint.id);
        }

        // Only hints with a text record are treated as text hints here, so their typing is stopped
        // before teardown.
        if (_dictHintVO.ContainsKey(p_hint.id))
        {
            (p_hint as TextHint).animationNoduleKey.StopTextTweenNodule();
        }
        
        Action destroyAction = () =>
            {
                // Centred anchors are restored so a pooled instance reused later starts from the
                // same layout `CreateHint` sets.
                p_hint.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                p_hint.rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                p_hint.Disable();
                _listHints.Remove(p_hint);
                DespawnHint(p_hint.hintType, p_hint);
                p_hint = null;
            };

        if (p_immediately)
        {
            destroyAction();
        }
        else
        {
            p_hint.showHideTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            p_hint.showHideTweenService.StartNewTween(
                1,
                0,
                _showHideAnimationDuration,
                EaseType.LINEAR,
                (float p_alpha) =>
                {
                    p_hint.SetAlpha(p_alpha);
                },
                destroyAction,
                TweenLoopType.NONE,
                UpdateTimeType.UPDATE
            );
        }
    }

    /// <summary>
    /// The stored flag affects hints that have not yet started animating. The loop toggles hints
    /// currently in the dictionary. Hints that are only fading out are not touched.
    /// </summary>
    public void EnableAllHints(bool p_value)
    {
        _hintsEnabled = p_value;
        foreach (var hint in _dictHints)
        {
            hint.Value.gameObject.SetActive(p_value);
        }
    }
    
    /// <summary>
    /// Toggles one on-screen hint's GameObject. Unknown ids are ignored.
    /// </summary>
    public void EnableHint(string p_hintID, bool p_value)
    {
       
        if (_dictHints.ContainsKey(p_hintID))
        {
            _dictHints[p_hintID].gameObject.SetActive(p_value);
        }
    }

    /// <summary>
    /// Adds half the hint's size, as a fraction of the canvas, to its anchor fractions. For
    /// example, an anchor x of 0.95 with a 200-wide hint on a 1000-wide canvas adds 0.1, reaching
    /// 1.05, so the result is false. Hints placed by `anchoredPosition` keep centred anchors, so
    /// only their size is tested. Unknown ids return false.
    /// </summary>
    public bool CheckIfHintIsInsideViewport(string p_hintID)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            var hint = _dictHints[p_hintID];
            var hintProportionalWidth = (hint.rectTransform.rect.size.x / 2) / _rectTransform.rect.size.x;
            var hintProportionalHeight = (hint.rectTransform.rect.size.y / 2) / _rectTransform.rect.size.y;
            if (hint.rectTransform.anchorMin.x - hintProportionalWidth < 0 || hint.rectTransform.anchorMax.x + hintProportionalWidth > 1)
            {
               return false;
            }
            
            if (hint.rectTransform.anchorMin.y - hintProportionalHeight < 0 || hint.rectTransform.anchorMax.y + hintProportionalHeight > 1)
            {
                return false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Keeps `dontDestroy` hints, unless `ignoreDontDestroy` is set, and destroys the rest. The
    /// callback runs as soon as the loop ends, so non-immediate fades may still be running when it
    /// fires.
    /// </summary>
    public void HideAndDestroyAllHints(bool p_immediately = false, Action p_callbackFinish = null, bool ignoreDontDestroy = false)
    {
        AlbezaDebug.Log(DebugTagType.HINT, "Destroy all hints -> p_imediatly: " + p_immediately);
        var tempDictionary = new Dictionary<string, Hint>();
        // Iterates a copy because an immediate `DestroyHint` removes entries from `_listHints`
        // during the loop.
        foreach (var hint in _listHints.ToArray())
        {
            if (hint.dontDestroy && !ignoreDontDestroy)
            {
                tempDictionary.Add(hint.id, hint);
            }
            else
            {
                hint.showHideTweenService?.CancelTween();
                DestroyHint(hint, p_immediately, false);
            }
        }

        // The instruction reference is dropped only when it holds a state and is not marked
        // `dontDestroy`. A kept instruction stays in the slot and in the rebuilt dictionary.
        if (_instructionHint != null && _instructionHint.currentState != "" && _instructionHint.dontDestroy == false)
        {
            _instructionHint = null;
        }
        
        // The dictionary is replaced with only the kept hints. This releases every destroyed id
        // even though `DestroyHint` was told not to remove them.
        _dictHints = tempDictionary;

        if (p_callbackFinish != null)
        {
            p_callbackFinish();
        }
    }

    #endregion

    #region Auxiliar

    /// <summary>
    /// Projects the world point to screen pixels, removes the camera manager's offsets and divides
    /// by the camera's pixel size. The result is the view fraction used as an anchor. For example,
    /// (960, 540) on a 1920×1080 view with zero offsets gives (0.5, 0.5). With no camera given,
    /// `Camera.main` is used.
    /// </summary>
    private Vector2 WorldToCanvasAnchor(Vector3 p_worldPosition, Camera p_camera)
    {
        Camera camera = p_camera != null ? p_camera : Camera.main;
        
        Vector2 viewportPosition = camera.WorldToScreenPoint(p_worldPosition) 
                                   - new Vector3(
                                       (float)CameraManager.instance.xOffset, (float)CameraManager.instance.yOffset, 0);
        Vector2 sceneDimensions = camera.pixelRect.size;
        
        return new Vector2(viewportPosition.x / sceneDimensions.x, viewportPosition.y / sceneDimensions.y);
    }

    /// <summary>
    /// Asks Unity's `TextGenerator` for the text's preferred height when wrapped at 95% of the
    /// requested width, then sets the size to that width and the height plus 20. For example, width
    /// 600 wraps at 570, and a measured height of 84 gives 600×104. Non-text hints fail the cast.
    /// </summary>
    private void ResizeHintByCharacterCount(Hint p_hint, float p_width)
    {
        TextHint textHint = (TextHint)p_hint;
        
        TextGenerator textGenerator = new TextGenerator();
        TextGenerationSettings textGeneratorSettings = textHint.hintText.GetGenerationSettings(
            new Vector2((p_width * 0.95f), textHint.rectTransform.rect.height));
        
        float characterCount = textGenerator.GetPreferredHeight(textHint.hintText.text, textGeneratorSettings);
        
        p_hint.rectTransform.sizeDelta = new Vector2(p_width, characterCount + 20);
    }

    /// <summary>
    /// Sets the pivot on the edge opposite the requested side and overwrites `anchoredPosition`
    /// with the offset. For example, TOP_LEFT with spacing (50, 50) gives pivot (1, 0) and position
    /// (−50, 50). The hint's bottom-right corner then sits 50 left of and 50 above the anchor
    /// point. CENTER gives zero offset.
    /// </summary>
    private void AdjustPivot(PivotType p_anchorPositionType, RectTransform p_hintRectTransform, Vector2 p_spacing)
    {
        Vector2 anchoredPosition = Vector2.zero;
        
        switch (p_anchorPositionType)
        {
            case PivotType.TOP_LEFT:
                p_hintRectTransform.pivot = new Vector2(1f, 0f);
                anchoredPosition.x = -p_spacing.x;
                anchoredPosition.y = p_spacing.y;
                break;
            case PivotType.TOP:
                p_hintRectTransform.pivot = new Vector2(0.5f, 0f);
                anchoredPosition.y = p_spacing.y;
                break;
            case PivotType.TOP_RIGHT:
                p_hintRectTransform.pivot = new Vector2(0f, 0f);
                anchoredPosition.x = p_spacing.x;
                anchoredPosition.y = p_spacing.y;
                break;
            case PivotType.LEFT:
                p_hintRectTransform.pivot = new Vector2(1f, 0.5f);
                anchoredPosition.x = -p_spacing.x;
                break;
            case PivotType.CENTER:
                p_hintRectTransform.pivot = new Vector2(0.5f, 0.5f);
                break;
            case PivotType.RIGHT:
                p_hintRectTransform.pivot = new Vector2(0f, 0.5f);
                anchoredPosition.x = p_spacing.x;
                break;
            case PivotType.BOTTOM_LEFT:
                p_hintRectTransform.pivot = new Vector2(1f, 1f);
                anchoredPosition.x = -p_spacing.x;
                anchoredPosition.y = -p_spacing.y;
                break;
            case PivotType.BOTTOM:
                p_hintRectTransform.pivot = new Vector2(0.5f, 1f);
                anchoredPosition.y = -p_spacing.y;
                break;
            case PivotType.BOTTOM_RIGHT:
                p_hintRectTransform.pivot = new Vector2(0f, 1f);
                anchoredPosition.x = p_spacing.x;
                anchoredPosition.y = -p_spacing.y;
                break;
        }

        p_hintRectTransform.anchoredPosition = anchoredPosition;
    }

    /// <summary>
    /// Applies the same offsets as `AdjustPivot` but adds them to the current position and leaves
    /// the pivot alone. CENTER has no case and adds nothing.
    /// </summary>
    private void AdjustSpacing(PivotType p_anchorPositionType, RectTransform p_hintRectTransform, Vector2 p_spacing)
    {
        Vector2 anchoredPosition = Vector2.zero;
        
        switch (p_anchorPositionType)
        {
            case PivotType.TOP_LEFT:
                anchoredPosition.x = -p_spacing.x;
                anchoredPosition.y = p_spacing.y;
                break;
            case PivotType.TOP:
                anchoredPosition.y = p_spacing.y;
                break;
            case PivotType.TOP_RIGHT:
                anchoredPosition.x = p_spacing.x;
                anchoredPosition.y = p_spacing.y;
                break;
            case PivotType.LEFT:
                anchoredPosition.x = -p_spacing.x;
                break;
            case PivotType.RIGHT:
                anchoredPosition.x = p_spacing.x;
                break;
            case PivotType.BOTTOM_LEFT:
                anchoredPosition.x = -p_spacing.x;
                anchoredPosition.y = -p_spacing.y;
                break;
            case PivotType.BOTTOM:
                anchoredPosition.y = -p_spacing.y;
                break;
            case PivotType.BOTTOM_RIGHT:
                anchoredPosition.x = p_spacing.x;
                anchoredPosition.y = -p_spacing.y;
                break;
        }

        p_hintRectTransform.anchoredPosition += anchoredPosition;
    }

    /// <summary>
    /// One case per alignment value, each writing the matching `TextAnchor` to the hint's text.
    /// </summary>
    private void AdjustTextAlignment(TextHint p_hint, TextAlignmentType p_textAlligmentType)
    {
        switch (p_textAlligmentType)
        {
            case TextAlignmentType.TOP_LEFT:
                p_hint.hintText.alignment = TextAnchor.UpperLeft ;
                break;
            
            case TextAlignmentType.TOP_RIGHT:
                p_hint.hintText.alignment = TextAnchor.UpperRight;
                break;
            
            case TextAlignmentType.TOP:
                p_hint.hintText.alignment = TextAnchor.UpperCenter;
                break;
            
            case TextAlignmentType.LEFT:
                p_hint.hintText.alignment = TextAnchor.MiddleLeft;
                break;
            
            case TextAlignmentType.CENTER:
                p_hint.hintText.alignment = TextAnchor.MiddleCenter;
                break;
            
            case TextAlignmentType.RIGHT:
                p_hint.hintText.alignment = TextAnchor.MiddleRight;
                break;
            
            case TextAlignmentType.BOTTOM_LEFT:
                p_hint.hintText.alignment = TextAnchor.LowerLeft;
                break;
            
            case TextAlignmentType.BOTTOM:
                p_hint.hintText.alignment = TextAnchor.LowerCenter;
                break;
            
            case TextAlignmentType.BOTTOM_RIGHT:
                p_hint.hintText.alignment = TextAnchor.LowerRight;
                break;
        }
    }

    /// <summary>
    /// Affects only placements made after this call. Hints already shown keep their positions.
    /// </summary>
    public void ChangeSpacing(Vector2 p_newSpacing)
    {
        _defaultSpacing = p_newSpacing;
    }

    /// <summary>
    /// Width and height of the manager's rect, in canvas units.
    /// </summary>
    public Vector2 GetHintManagerDimensions()
    {
        return new Vector2(_rectTransform.rect.width,  _rectTransform.rect.height);
    }
    
    /// <summary>
    /// Computes a fixed upper-right spot from the canvas centre. x is half the canvas width minus
    /// (half the hint's width + 30). y is half the canvas height minus (half the hint's height +
    /// 10% of the canvas height + 30). For example, a 1080×1920 canvas and a 624×120 hint give
    /// (198, 678). Unknown ids return zero.
    /// </summary>
    public Vector2 GetOldHintScreenPosition(string p_hintID)
    {
        if (!_dictHints.ContainsKey(p_hintID))
        {
            return Vector2.zero;
        }

        var hint = _dictHints[p_hintID];
        return new Vector2(_rectTransform.rect.size.x / 2 - (hint.rectTransform.sizeDelta.x / 2 + 30),
            _rectTransform.rect.size.y / 2 - (hint.rectTransform.rect.height / 2 + _rectTransform.rect.size.y * 0.1f + 30));
    }

    /// <summary>
    /// Only hints currently on screen are found. A hint that is fading out has already left the
    /// dictionary.
    /// </summary>
    public Hint GetHint(string p_hintID)
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            return _dictHints[p_hintID];
        }

        return null;
    }
    
    /// <summary>
    /// Returns null when the id is absent or when the hint is not of type T.
    /// </summary>
    public T GetHint<T>(string p_hintID) where T : Hint
    {
        if (_dictHints.ContainsKey(p_hintID))
        {
            return _dictHints[p_hintID] as T;
        }

        return null;
    }

    #endregion

    #region Instructions
    
    /// <summary>
    /// The id doubles as the instruction state. Asking for the state already shown does nothing. A
    /// different non-empty state removes the current instruction immediately before the new one is
    /// built. The instruction uses a centred pivot and top text alignment, and it is placed with
    /// the same upper-right formula as `GetOldHintScreenPosition`.
    /// </summary>
    public void ShowNewInstructionHint(string p_state, float p_width = 624, ColorType p_colorType = ColorType.YELLOW)
    {
        if (_instructionHint != null)
        {
            if (_instructionHint.currentState == p_state)
            {
                return;
            }
            else if (_instructionHint.currentState != "")
            {
                HideCurrentInstructionHint();
            }
        }

        var hintOptions = new HintOptions(PivotType.CENTER, p_colorType, TextAlignmentType.TOP, true);

        // This one state always uses a width of 670 instead of `p_width`.
        if (p_state == "PAIR_TRANSACTION_TIP")
        {
            _instructionHint = CreateNewRectangleHint(p_state, _dictHintVO[p_state].hintText, false, 670, hintOptions) as HintRectangle;
        }
        else
        {
            _instructionHint = CreateNewRectangleHint(p_state, _dictHintVO[p_state].hintText, false, p_width, hintOptions) as HintRectangle;
        }
        
        // The builder returns null when a hint with this id is already on screen. The slot is then
        // left holding null.
        if (_instructionHint == null)
        {
            return;
        }
        _instructionHint.currentState = p_state;
        
        AdjustPivot(hintOptions.GetPivotType(), _instructionHint.rectTransform, _defaultSpacing);
        
        var instructionPosition = new Vector2(_rectTransform.rect.size.x / 2 - (_instructionHint.rectTransform.sizeDelta.x / 2 + 30),
            _rectTransform.rect.size.y / 2 - (_instructionHint.rectTransform.rect.height / 2 + _rectTransform.rect.size.y * 0.1f + 30));
        _instructionHint.rectTransform.anchoredPosition = instructionPosition;
        
        AdjustTextAlignment(_instructionHint, hintOptions.GetTextAlligmentType());

        StartHintShowAnimation(_instructionHint);
    }
    
    /// <summary>
    /// Removes the instruction without a fade and clears the slot. When there is no instruction, a
    /// warning is logged and nothing changes.
    /// </summary>
    public void HideCurrentInstructionHint()
    {
        if (_instructionHint == null || _instructionHint.currentState == "")
        {
            Debug.LogWarning("Instruction hint from old logic does not exist");
            return;
        }
        
        DestroyHint(_instructionHint, true, true);
        _instructionHint = null;
    }
    
    /// <summary>
    /// Returns an empty string when no instruction is held, matching the empty state the other
    /// instruction methods treat as absent.
    /// </summary>
    public string GetCurrentInstructionHintState()
    {
        if (_instructionHint != null)
        {
            return _instructionHint.currentState;
        }

        return "";
    }
    
    #endregion
}
}

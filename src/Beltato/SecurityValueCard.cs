/*
 * Shows one analysed security's shape on a card and opens up to three levels in which extra shape
 * pieces are instantiated from a prefab, grown along x by tweens, and registered as draggable
 * values. Initialization, or a later SetAnalysedSecurity, registers the first draggable value:
 * MarketCap on an INFO background or Book on a REALM background. Raising LevelOpenAllowed calls
 * AssignLevelObjects, which hooks a tap gesture to OpenLevel_1, 2 or 3. When each level's tween
 * completes, it sets _levelOpenCurrent, raises onLevelOpenned and prepares the next level if the
 * limit allows. The lookups GetDraggable, GetDropLocation, GetValue and GetName read one shared
 * dictionary keyed by ShapeValues and throw for keys not yet registered.
 */
using System.Collections.Generic;
using UnityEngine;
using TweenService = Albeza.TweenService;
using Beltato.Extensions.TextMesh3D;

namespace Beltato
{
  /// <summary>
  /// Levels must open in order 1, 2, 3, because each level reads the objects registered by the one
  /// before it.
  /// </summary>
  public class SecurityValueCard : Card
  {
    /// <summary>
    /// Used for positive values. A value of exactly zero gets NegativeColor everywhere below,
    /// because every check is "&gt; 0f".
    /// </summary>
    public static readonly Color PositiveColor    = GridColors.LongPositionColor;
    public static readonly Color NegativeColor    = GridColors.ShortPositionColor;
    /// <summary>
    /// Duration of each extend tween. Levels 1 and 3 run two of these in sequence (0.6 s in total);
    /// level 2 runs one.
    /// </summary>
    private static readonly float ShapeExtendTimeSeconds = 0.3f;
    /// <summary>
    /// Target x and y scale of the shape on a REALM background. ScaleAnalysedSecurityObject always
    /// forces z to 0.001 when it applies this.
    /// </summary>
    private static readonly Vector2 RealmShapeLocalScale = new Vector2(1f, 1f);
    [SerializeField] private GameObject CoverArtPrefab;
    [SerializeField] private TextMesh symbolText;
    [SerializeField] private TextMesh companyNameText;
    [SerializeField] private GameObject SchemeShapePrefab;
    /// <summary>
    /// Static and not readonly, so a change affects every card. SetCardSize writes it directly as
    /// the background's x and y scale, whatever the card size.
    /// </summary>
    private static Vector2 BackgroundScaleMultipler = new Vector2(1f, 1f);

    /// <summary>
    /// Raised only from the completion callbacks of the level tweens, after _levelOpenCurrent has
    /// been updated.
    /// </summary>
    public System.Action<int> onLevelOpenned;   // int parameter indicates which level has been opened

    private Security _analysedSecurity;
    /// <summary>
    /// Only used to decide whether colors are set. The value calculations below ignore the
    /// dictionary they receive.
    /// </summary>
    private Dictionary<TimePeriodType, TimePeriodVO> _timePeriodsDictionary;
    /// <summary>
    /// Upper limit of levels the user may open; the LevelOpenAllowed setter only lets it grow.
    /// </summary>
    private int _levelOpenAllowed;
    /// <summary>
    /// Highest level whose opening animation has finished; 0 until level 1 completes.
    /// </summary>
    private int _levelOpenCurrent;
    /// <summary>
    /// Created fresh in OpenLevel_1. Levels append in order: indices 0 and 1 come from level 1, 2
    /// and 3 from level 2, and 4 and 5 from level 3. The tween callbacks read pieces by these
    /// indices.
    /// </summary>
    private List<GameObject> _generatedShapes;
    /// <summary>
    /// Four services are kept separately because level opening chains two tweens, and the REALM
    /// scale and color tweens run side by side.
    /// </summary>
    private Albeza.TweenService.ITweenService _openValueTweenService;
    private Albeza.TweenService.ITweenService _openValue2TweenService;
    private Albeza.TweenService.ITweenService _scaleRealmTweenService;
    private Albeza.TweenService.ITweenService _changeColorTweenService;


    /// <summary>
    /// p_dataArgs[0] is either CardSerializedData or the original card size as a Vector2. In the
    /// second case, [1] and [2] are the min and max scaling Vector2s, [3] a TimePeriodVO and [4] a
    /// boxed float step. The unboxing casts throw InvalidCastException for other types, even for a
    /// boxed double or int in [4].
    /// </summary>
    public override void AInitialize(Card.CardBackgroundType p_backgroundType, Card.BusinessObjectTextsShowType p_businessObjectTextsShowType, Card.DateShowType p_dateShowType, Card.DateSizeType p_dateSizeType,
                                    bool p_hideObjectsOutsideCard, bool p_businessObjectCollidersEnabled, bool p_connectorCollidersEnabled, params System.Object[] p_dataArgs)
    {
      // Services

      _openValueTweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _openValue2TweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _scaleRealmTweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
      _changeColorTweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();


      // The base class restores card state from the serialized data. The first SECURITY object
      // found becomes the analysed one; an empty list makes the [0] index throw
      // ArgumentOutOfRangeException.
      if (p_dataArgs[0] is CardSerializedData)    // if serialized data has been passed
      {
        base.AInitialize(p_backgroundType, p_businessObjectTextsShowType, p_dateShowType, p_dateSizeType, p_hideObjectsOutsideCard, p_businessObjectCollidersEnabled, p_connectorCollidersEnabled, p_dataArgs);
        List<Security> securitiesList = GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
        _analysedSecurity = securitiesList[0];
        _analysedSecurity.ResetGraphicsRendering();
        _analysedSecurity.transform.localPosition = new Vector3(0f, 0f, _analysedSecurity.transform.localPosition.z);
        ChangeBackground(p_backgroundType);
      }
      else  // if not
      {
        // The fresh path builds the card state directly instead of calling the base AInitialize.
        SetDateSizeType(p_dateSizeType);
        
        // The form starts as NONE, so ChangeForm below switches it to SPATIAL_TILE.
        _cardData = new CardSerializedData();
        _cardData.currentForm = FormType.NONE;
        _cardData.ResetMinMaxRiskReturn();
        InitializeBackgroundDictionary(p_backgroundType);
        InitializeForms();
        InitializeInputListener();
        
        // Variable assignments
        SetOriginalCardSize((Vector2) p_dataArgs[0]);
        SetDateShowType(p_dateShowType);
        _businessObjectTextsShowType = p_businessObjectTextsShowType;
        _hideObjectsOutOfCard = p_hideObjectsOutsideCard;
        _businessObjectCollidersEnabled = p_businessObjectCollidersEnabled;
        _connectorCollidersEnabled = p_connectorCollidersEnabled;
        ChangeForm(FormType.SPATIAL_TILE, null);
        SetMinMaxScaling((Vector2) p_dataArgs[1], (Vector2) p_dataArgs[2]);
        SetTimePeriod((TimePeriodVO) p_dataArgs[3]);
        SetCardCurrentStepInPeriod((float) p_dataArgs[4]);
      }

      // In the fresh branch nothing assigns _analysedSecurity, so this block runs there only if a
      // security was set before. Otherwise SetAnalysedSecurity performs the same steps later.
      if (_analysedSecurity != null)
      {
        _backgroundType = p_backgroundType;
        // INFO shows the symbol and company name and hides the date. Other backgrounds hide the
        // symbol and keep only the company name.
        if (_backgroundType == CardBackgroundType.INFO)
        {
          UpdateInformationForAnalysedSecurity();
          dateText.gameObject.SetActive(false);
        }
        else
        {
          symbolText.gameObject.SetActive(false);
          UpdateCompanyNameTextForAnalysedSecurity();
        }
        // The security's own root colliders are switched off. Interaction uses the colliders that
        // AssignFirstValues puts on the shape renderer object instead.
        _analysedSecurity.GetComponent<BoxCollider>().enabled = false;
        _analysedSecurity.GetComponent<SphereCollider>().enabled = false;
        AssignFirstValues();

        // This overwrites the security color that the Update*Text methods just gave both labels,
        // keeping each label's current alpha.
        Color baseColor = SecurityInfoCardColors.InfoLabelModeAdjustedColor.ColorByMode();
        symbolText.color = new Color(baseColor.r, baseColor.g, baseColor.b, symbolText.color.a);
        companyNameText.color = new Color(baseColor.r, baseColor.g, baseColor.b, companyNameText.color.a);

        UpdateCardObjectsRepresentation();

        // Placed at the exact origin here, whereas SetAnalysedSecurity uses a z of -0.01.
        _analysedSecurity.transform.localPosition = Vector3.zero;

        // audio
        onLevelOpenned -= PlayAudioOnLevelOpen;
        onLevelOpenned += PlayAudioOnLevelOpen;
        _dictForms[FormType.SPATIAL_TILE].transform.localScale = new Vector3(1.3f, 1.3f, 1f);
      }
    }

    /// <summary>
    /// The collider is sized to the card size times the card's local scale, with z unchanged. For
    /// example, size (4, 3) at scale (0.5, 0.5) gives a collider of (2, 1.5). The cast requires the
    /// first Collider to be a BoxCollider.
    /// </summary>
    public override void SetCardSize(Vector2 p_cardSize)
    {
      _cardData.cardSize = p_cardSize;

      _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale = new Vector3(BackgroundScaleMultipler.x, BackgroundScaleMultipler.y, _dictBackgroundStructs[_backgroundType].backgroundRenderer.transform.localScale.z);
      ((BoxCollider) GetComponent<Collider>()).size = new Vector3(_cardData.cardSize.x * transform.localScale.x, _cardData.cardSize.y * transform.localScale.y, ((BoxCollider) GetComponent<Collider>()).size.z);

      UpdateAllBusinessObjectsRepresentation();
      UpdateConnectorsRepresentation();
    }

    /// <summary>
    /// Removes what AssignFirstValues placed on the shape object, plus the shape's first child. It
    /// needs a non-null _analysedSecurity and a shape with at least one child. Unity destroys these
    /// at the end of the frame. After the dictionary is cleared, every lookup throws until values
    /// are registered again.
    /// </summary>
    public override void Clean()
    {
      GameObject shapeGraphicsGO = _analysedSecurity.shapeRenderer.gameObject;
      Object.Destroy(shapeGraphicsGO.transform.GetChild(0).gameObject);
      Object.Destroy(shapeGraphicsGO.GetComponent<BoxCollider>());
      Object.Destroy(shapeGraphicsGO.GetComponent<SphereCollider>());
      Object.Destroy(shapeGraphicsGO.GetComponent<SandboxValueStrategyDraggableArt>());
      Object.Destroy(shapeGraphicsGO.GetComponent<briraTix.Explore.Controls.DragDrop.Draggable>());
      _dictDraggableDropLocations.Clear();
      
      base.Clean();
    }

    /// <summary>
    /// Ignores which level opened; every level plays the same sound.
    /// </summary>
    private void PlayAudioOnLevelOpen(int p_levelIsIgnored)
    {
      // audio
      AudioManager.instance.PlayLegoAppear();
    }
    
    
    // Security Info Card
    public void SetTimePeriodsDictionary(Dictionary<TimePeriodType, TimePeriodVO> p_timePeriodsDictionary)
    {
      _timePeriodsDictionary = p_timePeriodsDictionary;
    }

    /// <summary>
    /// Places both labels below the shape's lower edge, 0.2 and 0.7 under it. For example, a shape
    /// height of 2 puts the symbol at y -1.2 and the company name at y -1.7.
    /// </summary>
    private void UpdateInformationForAnalysedSecurity()
    {
      UpdateSymbolTextForAnalysedSecurity();
      UpdateCompanyNameTextForAnalysedSecurity();

      symbolText.transform.localPosition = new Vector3(symbolText.transform.localPosition.x, -_analysedSecurity.GetShapeScale().y / 2f - 0.2f, symbolText.transform.localPosition.z);
      companyNameText.transform.localPosition = new Vector3(companyNameText.transform.localPosition.x, -_analysedSecurity.GetShapeScale().y / 2f - 0.7f, companyNameText.transform.localPosition.z);
    }

    /// <summary>
    /// Only EQUITY securities get a symbol. CRYPTOCURRENCY and any other type leave the label
    /// empty.
    /// </summary>
    private void UpdateSymbolTextForAnalysedSecurity()
    {
      string symbol = "";
      Security.SecurityType securityType = _analysedSecurity.GetSecurityType();
      switch (securityType)
      {
        case Security.SecurityType.EQUITY:
          symbol = _analysedSecurity.GetSecurityData().symbol;
          break;
        
        case Security.SecurityType.CRYPTOCURRENCY:
          break;
      }

      // This per-security color is replaced by the mode-adjusted label color when the caller is
      // AInitialize or SetAnalysedSecurity.
      symbolText.color = new Color(_analysedSecurity.GetSecurityColor().r, _analysedSecurity.GetSecurityColor().g, _analysedSecurity.GetSecurityColor().b, symbolText.color.a);
      symbolText.text = symbol;
    }

    private void UpdateCompanyNameTextForAnalysedSecurity()
    {
      string companyName = "";
      Security.SecurityType securityType = _analysedSecurity.GetSecurityType();
      switch (securityType)
      {
        case Security.SecurityType.EQUITY:
          companyName = _analysedSecurity.GetSecurityData().companyName;
          break;
        
        case Security.SecurityType.CRYPTOCURRENCY:
          break;
      }

      companyNameText.color = new Color(_analysedSecurity.GetSecurityColor().r, _analysedSecurity.GetSecurityColor().g, _analysedSecurity.GetSecurityColor().b, companyNameText.color.a);
      // Only equities get a name. The text is passed through the WrapText extension with an
      // argument of 24.
      companyNameText.text = companyName.WrapText(24);
    }

    /// <summary>
    /// The draggable art, box collider, sphere collider and Draggable are reused if already
    /// present, so repeated calls do not stack them. A new DropLocation is added on each call. The
    /// resulting pair is stored under one ShapeValues key that depends on the background.
    /// </summary>
    private void AssignFirstValues()
    {
      // Security object
      SandboxValueStrategyDraggableArt sValueTileDraggable = _analysedSecurity.shapeRenderer.gameObject.GetComponent<SandboxValueStrategyDraggableArt>();
      if (sValueTileDraggable == null)
      {
        sValueTileDraggable = _analysedSecurity.shapeRenderer.gameObject.AddComponent<SandboxValueStrategyDraggableArt>();
      }
      sValueTileDraggable.CoverArtPrefab = CoverArtPrefab;
      
      BoxCollider shapeBoxCollider = _analysedSecurity.shapeRenderer.gameObject.GetComponent<BoxCollider>();
      if (shapeBoxCollider == null)
      {
        shapeBoxCollider = _analysedSecurity.shapeRenderer.gameObject.AddComponent<BoxCollider>();
      }
      // The two colliders are offset along z to 0.2 and 0.7 from the shape's center.
      shapeBoxCollider.center = new Vector3(0f, 0f, 0.2f);

      SphereCollider shapeSphereCollider = _analysedSecurity.shapeRenderer.gameObject.GetComponent<SphereCollider>();
      if (shapeSphereCollider == null)
      {
        shapeSphereCollider = _analysedSecurity.shapeRenderer.gameObject.AddComponent<SphereCollider>();
      }
      shapeSphereCollider.center = new Vector3(0f, 0f, 0.7f);

      briraTix.Explore.Controls.DragDrop.Draggable draggable = _analysedSecurity.shapeRenderer.gameObject.GetComponent<briraTix.Explore.Controls.DragDrop.Draggable>();
      if (draggable == null)
      {
        draggable = _analysedSecurity.shapeRenderer.gameObject.AddComponent<briraTix.Explore.Controls.DragDrop.Draggable>();
      }
      
      briraTix.Explore.Controls.DragDrop.DropLocation dropLocation = _analysedSecurity.shapeRenderer.gameObject.AddComponent<briraTix.Explore.Controls.DragDrop.DropLocation>();
      dropLocation.AttachDroppedInObj = false;

      DraggableAndDropLocation draggableAndDropLocation = new DraggableAndDropLocation();
      draggableAndDropLocation.MyDraggable = draggable;
      draggableAndDropLocation.MyDropLocation = dropLocation;
      // INFO registers MarketCap and REALM registers Book. Other background types register
      // nothing, although the components above are still added. An existing entry under the same
      // key is replaced.
      if (_backgroundType == CardBackgroundType.INFO)
      {
        draggableAndDropLocation.ThisObjectsValueCalculation += CalculateMarketCap;
        draggableAndDropLocation.DragName = "MarketCap";
        if (_dictDraggableDropLocations.ContainsKey(ShapeValues.MarketCap))
        {
          _dictDraggableDropLocations[ShapeValues.MarketCap] = draggableAndDropLocation;
        }
        else
        {
          _dictDraggableDropLocations.Add(ShapeValues.MarketCap, draggableAndDropLocation);
        }
      }
      else if (_backgroundType == CardBackgroundType.REALM)
      {
        draggableAndDropLocation.ThisObjectsValueCalculation += CalculateBook;
        draggableAndDropLocation.DragName = "Book";
        if (_dictDraggableDropLocations.ContainsKey(ShapeValues.Book))
        {
          _dictDraggableDropLocations[ShapeValues.Book] = draggableAndDropLocation;
        }
        else
        {
          _dictDraggableDropLocations.Add(ShapeValues.Book, draggableAndDropLocation);
        }

        // The color is chosen by the sign of book value. For example, a book value of 50 gives
        // PositiveColor, while 0 or -10 gives NegativeColor.
        if (_timePeriodsDictionary != null)
        {
          _analysedSecurity.shapeRenderer.gameObject.GetComponent<MeshRenderer>().material.color = (CalculateBook(_timePeriodsDictionary) > 0f) ? PositiveColor : NegativeColor;
        }
      }
    }

    public int LevelOpenCurrent
    {
      // Reaches 3 at most, because AssignLevelObjects supports levels 1 to 3.
      get { return _levelOpenCurrent; }
    }

    /// <summary>
    /// Example: with allowed 0 and current 0, setting 2 prepares level 1. When level 1 completes,
    /// its callback sees allowed 2 &gt; 1 and prepares level 2. Any value above 3 makes the level-3
    /// callback call AssignLevelObjects(4), which throws.
    /// </summary>
    public int LevelOpenAllowed
    {
      get { return _levelOpenAllowed; }
      set
      {
        // A lower value throws before anything is stored, so the limit never decreases.
        if (value < _levelOpenAllowed)
        {
          throw new System.ArgumentException("Once a LevelOpenAllowed value has been set, it cannot be set to a lower value");
        }
        else if (value > _levelOpenAllowed)
        {
          // A new level is prepared only when no level is pending and the raised limit is above
          // the level already open. Otherwise the completion callback of the currently opening
          // level chains the next one. Setting the same value again changes nothing.
          if (value > _levelOpenCurrent && _levelOpenAllowed <= _levelOpenCurrent)
          {
            AssignLevelObjects(_levelOpenCurrent + 1);
          }
        }

        _levelOpenAllowed = value;
      }
    }

    /// <summary>
    /// Throws ArgumentException until the value has been registered, by AssignFirstValues or by the
    /// level that creates it.
    /// </summary>
    public briraTix.Explore.Controls.DragDrop.Draggable GetDraggable(ShapeValues p_whatValue)
    {
      if (_dictDraggableDropLocations.ContainsKey(p_whatValue))
      {
        return _dictDraggableDropLocations[p_whatValue].MyDraggable;
      }
      else
      {
        throw new System.ArgumentException($"ShapeValue {p_whatValue} has not been created yet");
      }
    }

    public briraTix.Explore.Controls.DragDrop.DropLocation GetDropLocation(ShapeValues p_whatValue)
    {
      if (_dictDraggableDropLocations.ContainsKey(p_whatValue))
      {
        return _dictDraggableDropLocations[p_whatValue].MyDropLocation;
      }
      else
      {
        throw new System.ArgumentException($"ShapeValue {p_whatValue} has not been created yet");
      }
    }

    /// <summary>
    /// Runs the calculation stored with the key. None of the calculations read p_dictTimePeriods,
    /// so null is accepted.
    /// </summary>
    public float GetValue(ShapeValues p_whatValue, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
    {
      if (_dictDraggableDropLocations.ContainsKey(p_whatValue))
      {
        return _dictDraggableDropLocations[p_whatValue].ThisObjectsValueCalculation(p_dictTimePeriods);
      }
      else
      {
        throw new System.ArgumentException($"ShapeValue {p_whatValue} has not been created yet");
      }
    }

    /// <summary>
    /// The returned name is the DragName stored with the entry.
    /// </summary>
    public string GetName(ShapeValues p_whatValue)
    {
      if (_dictDraggableDropLocations.ContainsKey(p_whatValue))
      {
        return _dictDraggableDropLocations[p_whatValue].DragName;
      }
      else
      {
        throw new System.ArgumentException($"ShapeValue {p_whatValue} has not been created yet");
      }
    }

    /// <summary>
    /// Only prepares a level: it enables a tap gesture whose handler plays the opening. Level 2
    /// expects the gesture added at level 1 and level 3 expects the Earnings entry from level 2.
    /// Calling them out of order ends in a null or missing-key exception.
    /// </summary>
    private void AssignLevelObjects(int p_whichLevel)
    {
      switch (p_whichLevel)
      {
        case 1:
          // The gesture is created and initialized only once; later calls reuse it and just
          // subscribe the handler.
          ButtonFingerGesture buttonFingerGesture = _analysedSecurity.shapeRenderer.gameObject.GetComponent<ButtonFingerGesture>();
          if (buttonFingerGesture == null)
          {
            buttonFingerGesture = _analysedSecurity.shapeRenderer.gameObject.AddComponent<ButtonFingerGesture>();
            buttonFingerGesture.AInitialize();
            buttonFingerGesture.AddTransformToReactions(_analysedSecurity.shapeRenderer.transform);
          }
          buttonFingerGesture.onButtonPress += OpenLevel_1;
          buttonFingerGesture.IsEnabled = true;
          break;

        case 2:
          _analysedSecurity.shapeRenderer.gameObject.GetComponent<ButtonFingerGesture>().onButtonPress += OpenLevel_2;
          _analysedSecurity.shapeRenderer.gameObject.GetComponent<ButtonFingerGesture>().IsEnabled = true;
          break;

        case 3:
          // Level 3 is opened by tapping the Earnings piece, so that piece's box collider is
          // enabled and given its own gesture.
          GameObject earningsGameObject = _dictDraggableDropLocations[ShapeValues.Earnings].MyDraggable.gameObject;
          earningsGameObject.GetComponent<BoxCollider>().enabled = true;
          ButtonFingerGesture draggableFingerGesture = earningsGameObject.AddComponent<ButtonFingerGesture>();
          draggableFingerGesture.AInitialize();
          draggableFingerGesture.onButtonPress += OpenLevel_3;
          draggableFingerGesture.AddTransformToReactions(earningsGameObject.transform);
          break;

        default:
          throw new System.ArgumentException($"Attempting to assign to level {p_whichLevel} and that is not supported.");
      }
    }

    /// <summary>
    /// Unsubscribing and disabling the gesture first means a second tap cannot run the level again.
    /// Creates pieces 0 and 1 under the shape renderer and registers piece 1's child as Total
    /// Assets. It then grows piece 0, then piece 1, each from x scale 0 to 1.
    /// </summary>
    private void OpenLevel_1(FingerUpEvent p_fingerUpEvent)
    {
      _analysedSecurity.shapeRenderer.gameObject.GetComponent<ButtonFingerGesture>().onButtonPress -= OpenLevel_1;
      _analysedSecurity.shapeRenderer.gameObject.GetComponent<ButtonFingerGesture>().IsEnabled = false;

      _generatedShapes = new List<GameObject>();
      Transform securityTransform = _analysedSecurity.shapeRenderer.transform;
      // Each level adds two pieces, and the index accesses below depend on that count.
      for (int i = 0; i < 2; i++)
      {
        GameObject newSchemeShape = Object.Instantiate<GameObject>(SchemeShapePrefab);
        _generatedShapes.Add(newSchemeShape);
        newSchemeShape.transform.parent = securityTransform;
        newSchemeShape.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = PositiveColor;
      }
      DraggableAndDropLocation draggableAndDropLocation = new DraggableAndDropLocation();
      draggableAndDropLocation.MyDraggable = _generatedShapes[1].transform.GetChild(0).GetComponent<briraTix.Explore.Controls.DragDrop.Draggable>();
      draggableAndDropLocation.MyDropLocation = _generatedShapes[1].transform.GetChild(0).GetComponent<briraTix.Explore.Controls.DragDrop.DropLocation>();
      draggableAndDropLocation.ThisObjectsValueCalculation += CalculateTotalAssets;
      draggableAndDropLocation.DragName = "Total Assets";
      if (_dictDraggableDropLocations.ContainsKey(ShapeValues.TotalAssets))
      {
        _dictDraggableDropLocations[ShapeValues.TotalAssets] = draggableAndDropLocation;
      }
      else
      {
        _dictDraggableDropLocations.Add(ShapeValues.TotalAssets, draggableAndDropLocation);
      }

      // Piece 0 is rotated so its local up points right, sits 0.53 above center and starts with
      // zero x scale, so it is invisible until the tween grows it.
      _generatedShapes[0].transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.right);
      _generatedShapes[0].transform.localPosition = new Vector3(0, 0.53f);
      _generatedShapes[0].transform.localScale = new Vector3(0, 1f, 1);
      _generatedShapes[0].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = NegativeColor;

      // Piece 1 sits 0.53 to the left with a height of 2.015 and also starts at zero width.
      _generatedShapes[1].transform.localPosition = new Vector3(-0.53f, 0.515f);
      _generatedShapes[1].transform.localScale = new Vector3(0f, 2.015f, 1);

      _openValueTweenService.StartNewTween(0, 1, ShapeExtendTimeSeconds, EaseType.LINEAR, delegate (float p_percentage01)
        {
          Vector3 scalingvalue = _generatedShapes[0].transform.localScale;
          scalingvalue.x = p_percentage01;
          _generatedShapes[0].transform.localScale = scalingvalue;
        }, delegate ()
        {
          // The second tween starts only when the first completes, so the two pieces extend one
          // after the other.
          _openValue2TweenService.StartNewTween(0, 1, ShapeExtendTimeSeconds, EaseType.LINEAR, delegate (float p_percentage01)
            {
              Vector3 scalingvalue = _generatedShapes[1].transform.localScale;
              scalingvalue.x = p_percentage01;
              _generatedShapes[1].transform.localScale = scalingvalue;
            }, delegate ()
            {
              // Each piece's child is moved under the security's parent, so it no longer follows
              // the scaled container it grew in.
              _generatedShapes[0].transform.GetChild(0).parent = _analysedSecurity.transform.parent;
              _generatedShapes[1].transform.GetChild(0).parent = _analysedSecurity.transform.parent;
              _levelOpenCurrent = 1;
              if (onLevelOpenned != null)
              {
                onLevelOpenned(_levelOpenCurrent);
              }
              // Chains the next level when the limit was raised while this one was animating.
              if (_levelOpenAllowed > 1)
              {
                AssignLevelObjects(_levelOpenCurrent + 1);
              }
            }
          );
        }
      );
    }

    /// <summary>
    /// Appends pieces 2 and 3 after level 1's pieces and registers piece 3's child as Earnings.
    /// Both pieces grow together in a single tween.
    /// </summary>
    private void OpenLevel_2(FingerUpEvent p_fingerUpEvent)
    {
      _analysedSecurity.shapeRenderer.gameObject.GetComponent<ButtonFingerGesture>().onButtonPress -= OpenLevel_2;
      _analysedSecurity.shapeRenderer.gameObject.GetComponent<ButtonFingerGesture>().IsEnabled = false;

      Transform securityTransform = _analysedSecurity.shapeRenderer.transform;
      for (int i = 0; i < 2; i++)
      {
        GameObject newSchemeShape = Object.Instantiate<GameObject>(SchemeShapePrefab);
        _generatedShapes.Add(newSchemeShape);
        newSchemeShape.transform.parent = securityTransform;
        newSchemeShape.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = PositiveColor;
      }
      DraggableAndDropLocation draggableAndDropLocation = new DraggableAndDropLocation();
      draggableAndDropLocation.MyDraggable = _generatedShapes[3].transform.GetChild(0).GetComponent<briraTix.Explore.Controls.DragDrop.Draggable>();
      draggableAndDropLocation.MyDropLocation = _generatedShapes[3].transform.GetChild(0).GetComponent<briraTix.Explore.Controls.DragDrop.DropLocation>();
      draggableAndDropLocation.ThisObjectsValueCalculation += CalculateTotalEarnings;
      draggableAndDropLocation.DragName = "Earnings";
      if (_dictDraggableDropLocations.ContainsKey(ShapeValues.Earnings))
      {
        _dictDraggableDropLocations[ShapeValues.Earnings] = draggableAndDropLocation;
      }
      else
      {
        _dictDraggableDropLocations.Add(ShapeValues.Earnings, draggableAndDropLocation);
      }

      _generatedShapes[2].transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.down);
      _generatedShapes[2].transform.localPosition = new Vector3(0.53f, 0.155f);
      _generatedShapes[2].transform.localScale = new Vector3(0f, 0.7f, 1);
      // Colored by the sign of book minus earnings. For example, book 100 and earnings 30 give 70,
      // so PositiveColor. Earnings of -5 would give 105, also PositiveColor.
      _generatedShapes[2].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = (CalculateBook(_timePeriodsDictionary) - CalculateTotalEarnings(_timePeriodsDictionary) > 0f) ? PositiveColor : NegativeColor;

      // Piece 3 sits below piece 2: at y -0.375 with height 0.25, against 0.155 with height 0.7.
      _generatedShapes[3].transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.down);
      _generatedShapes[3].transform.localPosition = new Vector3(0.53f, -0.375f);
      _generatedShapes[3].transform.localScale = new Vector3(0f, 0.25f, 1);
      _generatedShapes[3].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = (CalculateTotalEarnings(_timePeriodsDictionary) > 0f) ? PositiveColor : NegativeColor;

      _openValueTweenService.StartNewTween(0, 1, ShapeExtendTimeSeconds, EaseType.LINEAR, delegate (float p_percentage01)
        {
          Vector3 scalingvalue = _generatedShapes[2].transform.localScale;
          scalingvalue.x = p_percentage01;
          _generatedShapes[2].transform.localScale = scalingvalue;

          scalingvalue = _generatedShapes[3].transform.localScale;
          scalingvalue.x = p_percentage01;
          _generatedShapes[3].transform.localScale = scalingvalue;
        }, delegate ()
        {
          // Only piece 3's child leaves the container, since only piece 3 is a registered
          // draggable.
          _generatedShapes[3].transform.GetChild(0).parent = _analysedSecurity.transform.parent;
          _levelOpenCurrent = 2;
          if (onLevelOpenned != null)
          {
            onLevelOpenned(_levelOpenCurrent);
          }
          if (_levelOpenAllowed > 2)
          {
            AssignLevelObjects(_levelOpenCurrent + 1);
          }
        }
      );
    }

    /// <summary>
    /// Runs on a tap of the Earnings piece. The new pieces are not parented at creation: piece 4
    /// goes under the Earnings draggable and piece 5 under piece 4. Piece 4's child is registered
    /// as Accrual.
    /// </summary>
    private void OpenLevel_3(FingerUpEvent p_fingerUpEvent)
    {
      Transform draggableTransform = _dictDraggableDropLocations[SecurityValueCard.ShapeValues.Earnings].MyDraggable.transform;
      ButtonFingerGesture draggableFingerGesture = draggableTransform.GetComponent<ButtonFingerGesture>();
      draggableFingerGesture.onButtonPress -= OpenLevel_3;
      draggableFingerGesture.IsEnabled = false;

      for (int i = 0; i < 2; i++)
      {
        GameObject newSchemeShape = Object.Instantiate(SchemeShapePrefab);
        _generatedShapes.Add(newSchemeShape);
        newSchemeShape.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = PositiveColor;
      }
      DraggableAndDropLocation draggableAndDropLocation = new DraggableAndDropLocation();
      draggableAndDropLocation.MyDraggable = _generatedShapes[4].transform.GetChild(0).GetComponent<briraTix.Explore.Controls.DragDrop.Draggable>();
      draggableAndDropLocation.MyDropLocation = _generatedShapes[4].transform.GetChild(0).GetComponent<briraTix.Explore.Controls.DragDrop.DropLocation>();
      draggableAndDropLocation.ThisObjectsValueCalculation += CalculateAccrual;
      draggableAndDropLocation.DragName = "Acc";
      if (_dictDraggableDropLocations.ContainsKey(ShapeValues.Accrual))
      {
        _dictDraggableDropLocations[ShapeValues.Accrual] = draggableAndDropLocation;
      }
      else
      {
        _dictDraggableDropLocations.Add(ShapeValues.Accrual, draggableAndDropLocation);
      }

      // The local rotation is identity (up is up), so the -0.53 offset is along the draggable's
      // own x axis.
      _generatedShapes[4].transform.parent = draggableTransform;
      _generatedShapes[4].transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
      _generatedShapes[4].transform.localPosition = new Vector3(-0.53f, 0f);
      _generatedShapes[4].transform.localScale = new Vector3(0f, 1f, 1);
      _generatedShapes[4].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = (CalculateAccrual(_timePeriodsDictionary) > 0f) ? PositiveColor : NegativeColor;

      // Piece 5 is appended after the prefab's own child, so GetChild(0) on piece 4 still returns
      // the prefab child used above.
      _generatedShapes[5].transform.parent = _generatedShapes[4].transform;
      _generatedShapes[5].transform.localRotation = Quaternion.LookRotation(Vector3.forward, Vector3.up);
      // Positioned in piece 4's local space, so it moves with piece 4's x scale. At the final
      // scale of 0.5, it ends 0.53 + 0.5 × 1.06 = 1.06 left of the draggable in the draggable's
      // local space.
      _generatedShapes[5].transform.localPosition = new Vector3(-1.06f, 0f);
      _generatedShapes[5].transform.localScale = new Vector3(0f, 1f, 1);
      // Colored by the sign of earnings minus accrual.
      _generatedShapes[5].transform.GetChild(0).GetComponent<MeshRenderer>().material.color = (CalculateTotalEarnings(_timePeriodsDictionary) - CalculateAccrual(_timePeriodsDictionary) > 0f) ? PositiveColor : NegativeColor;


      // One captured vector is reused. It holds piece 4's scale for the first tween and is
      // reassigned to piece 5's scale before the second.
      Vector3 nonDraggableScalingValue = _generatedShapes[4].transform.localScale;
      // Piece 4 grows only to 0.5 in x, while piece 5 grows to 1.
      _openValueTweenService.StartNewTween(0f, 0.5f, ShapeExtendTimeSeconds, EaseType.LINEAR, delegate (float p_percentage33To100)
        {
          nonDraggableScalingValue.x = p_percentage33To100;
          _generatedShapes[4].transform.localScale = nonDraggableScalingValue;
        }, delegate ()
        {
          nonDraggableScalingValue = _generatedShapes[5].transform.localScale;
          _openValue2TweenService.StartNewTween(0f, 1f, ShapeExtendTimeSeconds, EaseType.LINEAR, delegate (float p_percentage33To100)
            {
              nonDraggableScalingValue.x = p_percentage33To100;
              _generatedShapes[5].transform.localScale = nonDraggableScalingValue;
            }, delegate ()
            {
              _generatedShapes[4].transform.GetChild(0).parent = _analysedSecurity.transform.parent;
              _levelOpenCurrent = 3;
              if (onLevelOpenned != null)
              {
                onLevelOpenned(_levelOpenCurrent);
              }
              if (_levelOpenAllowed > 3)
              {
                AssignLevelObjects(_levelOpenCurrent + 1);
              }
            }
          );
        }
      );
    }

    /// <summary>
    /// INFO only flattens z to 0.001. On REALM with a time of zero or less, the scale and
    /// PositiveColor are applied at once, whatever the book sign. On REALM with a positive time,
    /// the scale and color tweens run side by side. Other backgrounds are left unchanged.
    /// </summary>
    public void ScaleAnalysedSecurityObject(float p_timeToCenteredSeconds = 0)
    {
      if (_backgroundType == CardBackgroundType.INFO)
      {
        _analysedSecurity.shapeRenderer.transform.localScale = new Vector3(_analysedSecurity.shapeRenderer.transform.localScale.x, _analysedSecurity.shapeRenderer.transform.localScale.y, 0.001f);
        return;
      }
      else if (p_timeToCenteredSeconds <= 0)
      {
        if (_backgroundType == CardBackgroundType.REALM)
        {
          _analysedSecurity.shapeRenderer.GetComponent<Renderer>().material.color = PositiveColor;
          _analysedSecurity.shapeRenderer.transform.localScale = new Vector3(RealmShapeLocalScale.x, RealmShapeLocalScale.y, 0.001f);
        }
        return;
      }
      else if (_backgroundType == CardBackgroundType.REALM)
      {
        // The tween keeps the current z; the completion callback then forces z to 0.001.
        _scaleRealmTweenService.StartNewTween(_analysedSecurity.shapeRenderer.transform.localScale, 
                                              new Vector3(RealmShapeLocalScale.x, RealmShapeLocalScale.y, _analysedSecurity.shapeRenderer.transform.localScale.z), 
                                              p_timeToCenteredSeconds, 
                                              EaseType.LINEAR,
                                              delegate (Vector3 p_scale)
                                              {
                                                _analysedSecurity.shapeRenderer.transform.localScale = p_scale;
                                              },
                                              delegate ()
                                              {
                                                _analysedSecurity.shapeRenderer.transform.localScale = new Vector3(RealmShapeLocalScale.x, RealmShapeLocalScale.y, 0.001f);
                                              });

        _changeColorTweenService.StartNewTween(_analysedSecurity.shapeRenderer.GetComponent<Renderer>().material.color,
                                               PositiveColor,
                                               p_timeToCenteredSeconds,
                                               EaseType.LINEAR,
                                               delegate (Color p_newColor)
                                               {
                                                 _analysedSecurity.shapeRenderer.GetComponent<Renderer>().material.color = p_newColor;
                                               },
                                               delegate ()
                                               {
                                                 _analysedSecurity.shapeRenderer.GetComponent<Renderer>().material.color = PositiveColor;
                                               });
      }
    }

    /// <summary>
    /// Repeats the security setup from AInitialize but keeps the current _backgroundType, so call
    /// it after initialization. Each call re-runs AssignFirstValues and adds another DropLocation.
    /// </summary>
    public void SetAnalysedSecurity(Security p_security)
    {
      _analysedSecurity = p_security;
      
      if (_backgroundType == CardBackgroundType.INFO)
      {
        UpdateInformationForAnalysedSecurity();
        dateText.gameObject.SetActive(false);
      }
      else
      {
        symbolText.gameObject.SetActive(false);
        UpdateCompanyNameTextForAnalysedSecurity();
      }
      _analysedSecurity.GetComponent<BoxCollider>().enabled = false;
      _analysedSecurity.GetComponent<SphereCollider>().enabled = false;
      AssignFirstValues();

      Color baseColor = SecurityInfoCardColors.InfoLabelModeAdjustedColor.ColorByMode();
      symbolText.color = new Color(baseColor.r, baseColor.g, baseColor.b, symbolText.color.a);
      companyNameText.color = new Color(baseColor.r, baseColor.g, baseColor.b, companyNameText.color.a);

      UpdateCardObjectsRepresentation();

      _analysedSecurity.transform.localPosition = new Vector3(0f, 0f, -0.01f);

      // audio
      onLevelOpenned -= PlayAudioOnLevelOpen;
      onLevelOpenned += PlayAudioOnLevelOpen;
      _dictForms[FormType.SPATIAL_TILE].transform.localScale = new Vector3(1.3f, 1.3f, 1f);
    }

    public Security GetAnalysedSecurity()
    {
      return _analysedSecurity;
    }

    /// <summary>
    /// The base class handles the card itself; the analysed shape is then updated for the current
    /// background.
    /// </summary>
    public override void SetAlpha(float p_alpha)
    {
      base.SetAlpha(p_alpha);
      SetAnalysedSecurityAlpha(_backgroundType, p_alpha);
    }

    /// <summary>
    /// With no security it does nothing. On REALM, the color comes from the book sign with the
    /// given alpha, but nothing happens when no time-period dictionary is set. Other backgrounds
    /// keep the shape's RGB and replace only its alpha.
    /// </summary>
    public void SetAnalysedSecurityAlpha(CardBackgroundType p_backgroundType, float p_alpha)
    {
      if (_analysedSecurity == null)
      {
        return;
      }

      if (p_backgroundType == CardBackgroundType.REALM)
      {
        if (_timePeriodsDictionary != null)
        {
          Color newColor;
          if (CalculateBook(_timePeriodsDictionary) > 0f)
          {
            newColor = new Color(PositiveColor.r, PositiveColor.g, PositiveColor.b, p_alpha);
          }
          else
          {
            newColor = new Color(NegativeColor.r, NegativeColor.g, NegativeColor.b, p_alpha);
          }

          _analysedSecurity.shapeRenderer.gameObject.GetComponent<MeshRenderer>().material.color = newColor;
          return;
        }
      }
      else
      {
        Color col = _analysedSecurity.shapeRenderer.gameObject.GetComponent<MeshRenderer>().material.color;
        _analysedSecurity.shapeRenderer.gameObject.GetComponent<MeshRenderer>().material.color = new Color(col.r, col.g, col.b, p_alpha);
      }
    }

    public override string ToString()
    {
      return $"SecurityValueCard\nAnalysedSecurity: {_analysedSecurity}";
    }



    /// <summary>
    /// These calculations all ignore the dictionary argument and read one field of the security
    /// data.
    /// </summary>
    private float CalculateTotalAssets(Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
    {
      return _analysedSecurity.GetSecurityData().totalAssets;
    }

    private float CalculateAccrual(Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
    {
      return (float) _analysedSecurity.GetSecurityData().accrual;
    }

    private float CalculateTotalEarnings(Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
    {
      return _analysedSecurity.GetSecurityData().totalEarnings;
    }

    private float CalculateMarketCap(Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
    {
      // Uses the market cap entry at the floor of the current step. For example, a step of 3.7
      // reads index 3; a step outside the list's range throws.
      return _analysedSecurity.GetSecurityData().listMarketCap[Mathf.FloorToInt(_cardData.currentStep)];
    }

    private float CalculateBook(Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
    {
      return _analysedSecurity.GetSecurityData().bookValue;
    }

    /// <summary>
    /// These keys identify the registered values; each key holds at most one entry.
    /// </summary>
    public enum ShapeValues
    {
      TotalAssets = 0,
      Accrual = 1,
      Earnings = 2,
      MarketCap = 3,
      Book = 4
    }

    private delegate float CalculateValue(Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods);
    /// <summary>
    /// Filled by AssignFirstValues and the level openers, cleared by Clean.
    /// </summary>
    private Dictionary<ShapeValues, DraggableAndDropLocation> _dictDraggableDropLocations = new Dictionary<ShapeValues, DraggableAndDropLocation>();

    /// <summary>
    /// Bundles what the public lookups need for one value: its drag objects, how its value is
    /// computed, and its display name.
    /// </summary>
    private class DraggableAndDropLocation
    {
      public briraTix.Explore.Controls.DragDrop.Draggable MyDraggable;
      public briraTix.Explore.Controls.DragDrop.DropLocation MyDropLocation;
      public CalculateValue ThisObjectsValueCalculation;
      public string DragName;

      /// <summary>
      /// Throws NullReferenceException if no calculation was attached.
      /// </summary>
      public float GetValue(Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
      {
        return ThisObjectsValueCalculation(p_dictTimePeriods);
      }
    }
  }
}

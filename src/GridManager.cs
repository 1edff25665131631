/*
 * Runs a 4 by 6 grid of tiles whose visible count is a value the user sets by touching or dragging
 * on a backdrop collider. Initialize stores the count, colour and limits and forwards the
 * collider's finger and drag events; BuildGrid must then run to create the tiles and cursor and
 * lay them out, growing up or down. UserSelection maps touch points into the backdrop's local
 * space, ActivateTiles turns them into an owned count, and EvaluateDeltas overlays coloured
 * partial tiles from DeltaTileValues. Count changes are announced through onTilesChanged and the
 * limit events.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridManager : MonoBehaviour, IGridManagerEvents, IGridManager, IGridManagerElementsAcessor {
    public const int diamondOffset = 1;

    /// <summary>
    /// True between a drag's start and its end, so lifting the finger after a drag does not raise
    /// onTilesMaxed a second time.
    /// </summary>
    protected bool _dragging = false;
    protected List<GameObject> _listTiles;
    [SerializeField] protected ButtonFingerGesture _gridInputTrigger;
    [SerializeField] protected Transform _gridInputTriggerTransform;
    [SerializeField] protected GameObject _gridTilePrefab;
    [SerializeField] protected GameObject _gridCursorPrefab;
    [SerializeField] protected Transform _thisTransform;
    /// <summary>
    /// Tiles with an index below this count are the owned ones.
    /// </summary>
    protected int _tilesOwned = 0;
    /// <summary>
    /// Only ActivateTiles applies these limits; the CurrentOwnedTiles setter ignores them.
    /// </summary>
    protected int _minOwnableTiles = 0;
    protected int _maxOwnableTiles;
    /// <summary>
    /// When true the grid fills upward in local Y from the origin, otherwise downward; the layout
    /// and the hit test both branch on it.
    /// </summary>
    protected bool _displayIncreasedValueAsPosY;
    /// <summary>
    /// Each pair is a colour and a tile amount that may be fractional; positive amounts extend past
    /// the owned count and negative ones eat into it.
    /// </summary>
    protected List<KeyValuePair<Color, float>> _deltaTileValues;

    protected static readonly int _rows = 4;
    protected static readonly int _columns = 6;
    protected static readonly int _totalNumTiles = _rows * _columns;
    /// <summary>
    /// At 0.56 per tile the whole grid spans 3.36 by 2.24 local units.
    /// </summary>
    protected static readonly float _tileSideLength = 0.56f;
    /// <summary>
    /// The backdrop is scaled to the grid size, so a point over the grid has backdrop-local
    /// coordinates between these two bounds.
    /// </summary>
    protected static readonly float BackgroundOverHalf = .5f;
    protected static readonly float BackgroundOverHalfNegative = -.5f;

    /// <summary>
    /// Null until BuildGrid creates it, so SetAlpha, ActivateTiles and the cursor properties need
    /// BuildGrid to have run.
    /// </summary>
    protected Transform _gridCursorTransform = null;

    public event System.Action onGridShown;
    public event System.Action onGridHidden;

    public event System.Action<FingerDownEvent> onFingerDown;
    public event System.Action<FingerUpEvent> onFingerUp;
    public event System.Action<DragGesture> onDrag;

    public event System.Action<int, int> onTilesChanged;
    public event System.Action onTilesMaxed;
    public event System.Action onTilesZeroed;
    public event System.Action onUserMaxTilesReached;
    public event System.Action onUserMinTilesReached;

    /// <summary>
    /// The collider object that receives the grid's input.
    /// </summary>
    public GameObject gridBackdrop {
        get { 
            return _gridInputTriggerTransform.gameObject; 
        }
    }

    /// <summary>
    /// Must run before BuildGrid, which reads the colour, count and direction stored here.
    /// </summary>
    public void Initialize(int p_tilesOwned, Color p_tileColor, bool p_displayIncreasedValueAsPosY = true, int p_minOwnableTiles = 0, int p_maxOwnableTiles = 25) {
        _tilesOwned = p_tilesOwned;
        _tileColor = p_tileColor;
        _displayIncreasedValueAsPosY = p_displayIncreasedValueAsPosY;
        _minOwnableTiles = p_minOwnableTiles;
        _maxOwnableTiles = p_maxOwnableTiles;
        
        _gridInputTrigger.AInitialize();
        // The forwarders are added before the internal handlers, so outside listeners see each
        // finger or drag event before the grid reacts to it.
        _gridInputTrigger.onFingerDown += (FingerDownEvent p_fingerDownEvent) => {
            if (onFingerDown != null) {
                onFingerDown(p_fingerDownEvent);
            }
        };

        _gridInputTrigger.onFingerUp += (FingerUpEvent p_fingerUpEvent) => {
            if (onFingerUp != null) {
                onFingerUp(p_fingerUpEvent);
            }
        };

        _gridInputTrigger.onDrag += (p_dragGesture) => {
            if (onDrag != null) {
                onDrag(p_dragGesture);
            }
        };

        _gridInputTrigger.onDrag += GridManagerDrag;
        _gridInputTrigger.onFingerUp += GridManagerFingerUp;
        _gridInputTrigger.onFingerDown += GridManagerFingerDown;
    }

    public void SetAlpha(float p_alpha) {
        if (p_alpha > 0) {
            base.gameObject.SetActive(true);
            if (_listTiles != null && _listTiles.Count > 0) {
                for (int i = 0; i < _listTiles.Count; i++) {
                    _listTiles[i].GetComponent<GridTileDisplay>().SetAlphaPercentage01(p_alpha);
                }
            }

            var _newColor = new Color(1f, 1f, 1f, p_alpha);
            _gridCursorTransform.GetChild(0).GetComponent<Renderer>().material.color = _newColor;
        }
        else {
            base.gameObject.SetActive(false);
        }
    }

    public void BuildGrid() {
        // Scaling the trigger to the grid size makes its local space run from -0.5 to 0.5 across
        // the grid, which UserSelection relies on.
        _gridInputTriggerTransform.localScale = new Vector3(_tileSideLength * _columns, _tileSideLength * _rows);
        // The centre lies half the grid size from the origin, above or below it by fill direction:
        // (1.68, 1.12) or (1.68, -1.12).
        Vector3 gridInputTriggerCenter = new Vector3(_tileSideLength * _columns / 2f,
            _displayIncreasedValueAsPosY ? _tileSideLength * _rows / 2f : _tileSideLength * _rows / -2f,
            _gridInputTriggerTransform.localPosition.z);
        _gridInputTriggerTransform.localPosition = gridInputTriggerCenter;

        // The cursor and tiles are created on the first call only; later calls just lay them out
        // and recolour them again.
        if (_gridCursorTransform == null) {
            _gridCursorTransform = Instantiate(_gridCursorPrefab).transform;
            _gridCursorTransform.parent = _thisTransform;
            // The cursor is twice a tile's size and starts at half alpha.
            _gridCursorTransform.localScale = new Vector3(_tileSideLength * 2, _tileSideLength * 2, 1);
            _gridCursorTransform.GetChild(0).GetComponent<Renderer>().material.color = new Color(1f, 1f, 1f, .5f);
            _gridInputTrigger.AddTransformToReactions(_gridCursorTransform);
        }

        if (_listTiles == null) {
            _listTiles = new List<GameObject>(_totalNumTiles);

            Vector3 tileScale = new Vector3(_tileSideLength, _tileSideLength);
            for (int i = 0; i < _totalNumTiles; i++) {
                var go = GameObject.Instantiate(_gridTilePrefab);
                go.name += i;
                var transform = go.transform;
                transform.transform.parent = _thisTransform;
                transform.localScale = tileScale;
                _listTiles.Add(go);
            }
        }

        // Tiles are placed row by row from the origin: tile i sits at column i%6, row i/6, offset
        // by half a tile. Example: tile 7 filling upward lands at (0.84, 0.84).
        var yMultiplyer = _displayIncreasedValueAsPosY ? _tileSideLength : _tileSideLength * -1;
        var halfTileLength = _tileSideLength / 2;
        var initialYPos = _displayIncreasedValueAsPosY ? halfTileLength : halfTileLength * -1;
        var colIndex = 0;
        var rowIndex = 0;
        
        for (int i = 0; i < _totalNumTiles; i++) {
            _listTiles[i].GetComponent<GridTileDisplay>().SetTileColor(_tileColor);
            _listTiles[ i ].transform.localPosition = new Vector3(colIndex * _tileSideLength + halfTileLength,
                                                                 rowIndex * yMultiplyer + initialYPos);
            _listTiles[i].SetActive(i < _tilesOwned ? true : false);
            
            // The cursor goes to tile 0 first and then moves to the last owned tile, so with a
            // count within the grid it ends on tile _tilesOwned-1, or on tile 0 when none are
            // owned.
            if (i == 0 || i + 1 == _tilesOwned) {
                _gridCursorTransform.localPosition = _listTiles[i].transform.localPosition;
            }

            colIndex = (colIndex + 1) % _columns;

            if (colIndex == 0) {
                rowIndex++;
            }
        }

        // Redraws the delta overlays against the fresh layout.
        EvaluateDeltas();
    }

    protected void GridManagerFingerDown(FingerDownEvent p_fingerDownEvent) {
        // A finger down selects at once, without the drag flag.
        ScreenRaycastData rayData = p_fingerDownEvent.Raycast;
        UserSelection(rayData.Hit3D.point);
    }

    protected void GridManagerFingerUp(FingerUpEvent p_fingerUpEvent) {
        // A tap that leaves the grid full reports onTilesMaxed; after a drag, the drag's end
        // raises it instead.
        if (!_dragging && (_tilesOwned == _totalNumTiles) && (onTilesMaxed != null)) {
            onTilesMaxed();
        }
    }

    protected void GridManagerDrag(DragGesture p_dragEvent) {
        // The drag is ignored when the trigger locks out other touches and a different button is
        // current.
        if (!_gridInputTrigger.LockOutOtherTouchReacts || ButtonFingerGesture.CurrentButton == _gridInputTrigger) {
            if (p_dragEvent.Phase == ContinuousGesturePhase.Ended) {
                _dragging = false;

                if ((_tilesOwned == _totalNumTiles) && (onTilesMaxed != null)) {
                    onTilesMaxed();
                }
            }
            else if (p_dragEvent.Phase == ContinuousGesturePhase.Updated || p_dragEvent.Phase == ContinuousGesturePhase.Started) {
                _dragging = true;
                ScreenRaycastData rayData = p_dragEvent.Raycast;
                UserSelection(rayData.Hit3D.point, true);
            }
        }
    }

    public void GridManagerTrackpadDrag(DragInfo p_drag) {
        if (p_drag.phase == GesturePhaseType.FINISH) {
            _dragging = false;

            if ((_tilesOwned == _totalNumTiles) && (onTilesMaxed != null)) {
                onTilesMaxed();
            }
        }
        else if (p_drag.phase == GesturePhaseType.UPDATE || p_drag.phase == GesturePhaseType.BEGIN) {
            _dragging = true;
            // The mouse position plus the total trackpad movement gives the screen point, which
            // the main camera converts to world space.
            UserSelection(Camera.main.ScreenToWorldPoint(Input.mousePosition + (Vector3) p_drag.screenTotalMovement),
                true);
        }
    }

    protected void UserSelection(Vector3 _collisionLocation, bool p_dragOverrideZeroTile = false) {
        // A temporary child of the backdrop converts the world point into backdrop-local space:
        // setting parent keeps its world position, so localPosition is the point relative to the
        // grid. It is destroyed once the selection is made.
        Transform locationRelativeToGridTrigger = new GameObject().transform;
        locationRelativeToGridTrigger.position = _collisionLocation;
        locationRelativeToGridTrigger.parent = _gridInputTriggerTransform;
        Vector2 locationInGridObject;
        locationInGridObject = new Vector2();

        // A point beyond the edge in the fill direction selects every tile, and a point beyond the
        // opposite edge selects none.
        if (locationRelativeToGridTrigger.localPosition.y > BackgroundOverHalf && _displayIncreasedValueAsPosY ||
            locationRelativeToGridTrigger.localPosition.y < BackgroundOverHalfNegative &&
            !_displayIncreasedValueAsPosY) {
            ActivateTiles(_totalNumTiles);
        }
        else if (locationRelativeToGridTrigger.localPosition.y < BackgroundOverHalfNegative &&
                 _displayIncreasedValueAsPosY ||
                 locationRelativeToGridTrigger.localPosition.y > BackgroundOverHalf &&
                 !_displayIncreasedValueAsPosY) {
            ActivateTiles(0);
        }
        else {
            //start at zero
            locationInGridObject.x = locationRelativeToGridTrigger.localPosition.x + BackgroundOverHalf;
            locationInGridObject.y = locationRelativeToGridTrigger.localPosition.y + BackgroundOverHalf;

            // Shifting by 0.5 maps the grid to 0..1; when the grid grows downward Y is mirrored,
            // so 0 is still the first row.
            if (!_displayIncreasedValueAsPosY) {
                locationInGridObject.y = locationInGridObject.y * -1 + 1;
            }

            //search for the index value
            int colIndex = -1;
            int rowIndex = -1;

            //search for row index
            float percentPerTile = 1 / (float) _rows;

            for (int i = 0; i < _rows; i++) {
                // Each row covers a quarter of the height, and the first band containing y wins.
                if (i * percentPerTile <= locationInGridObject.y && (i + 1) * percentPerTile > locationInGridObject.y) {
                    rowIndex = i;
                    break;
                }
            }

            //check if on x boundaries, it might not capture these
            if (locationRelativeToGridTrigger.localPosition.x > BackgroundOverHalf) {
                // Points past the side edges are clamped to the last or first column.
                colIndex = _columns - 1;
            }
            else if (locationRelativeToGridTrigger.localPosition.x < BackgroundOverHalfNegative) {
                colIndex = 0;
            }
            else {
                //search for col index
                percentPerTile = 1 / (float) _columns;

                // Each column covers a sixth of the width.
                for (int i = 0; i < _columns; i++) {
                    if (i * percentPerTile <= locationInGridObject.x &&
                        (i + 1) * percentPerTile > locationInGridObject.x) {
                        colIndex = i;
                        break;
                    }
                }
            }

            // Example: local point (0.1, -0.2) with upward fill becomes (0.6, 0.3), row 1 and
            // column 3, so ActivateTiles receives 1*6+3+1 = 10.
            ActivateTiles(rowIndex * _columns + colIndex + 1);
        }

        GameObject.Destroy(locationRelativeToGridTrigger.gameObject);
    }

    public void ActivateTiles(int p_tilesSelected) {
        // The touched tile's index, p_tilesSelected-1, becomes the owned count, so only the tiles
        // before the touched one are owned: 10 gives 9 owned with the cursor on tile 9. The count
        // is then clamped to the min and max limits.
        int testCount = p_tilesSelected > 0 ? p_tilesSelected - 1 : 0;
        
        if (testCount > _maxOwnableTiles) {
            testCount = _maxOwnableTiles;
        }

        if (testCount < _minOwnableTiles) {
            testCount = _minOwnableTiles;
        }

        // An unchanged count does nothing, not even move the cursor, so repeated drag updates over
        // one tile raise no events.
        if (testCount != _tilesOwned) {
            if ((testCount == _maxOwnableTiles) && (onUserMaxTilesReached != null)) {
                onUserMaxTilesReached();
            }

            if ((testCount == _minOwnableTiles) && (onUserMinTilesReached != null)) {
                onUserMinTilesReached();
            }

            for (int i = 0; i < _listTiles.Count; i++) {
                if (i < testCount) {
                    _listTiles[i].SetActive(true);
                }
                else {
                    _listTiles[i].SetActive(false);
                }
            }

            // The cursor follows the unclamped touch index and can sit past the clamped count;
            // p_tilesSelected must not exceed the tile count, or this index runs past the list.
            int finger = p_tilesSelected > 0 ? p_tilesSelected - 1 : 0;
            _gridCursorTransform.localPosition = _listTiles[finger].transform.localPosition;
            int prevTilesOwned = _tilesOwned;
            _tilesOwned = testCount;

            // EvaluateDeltas runs before onTilesChanged, so listeners see the overlays already
            // redrawn.
            EvaluateDeltas();

            if (onTilesChanged != null) {
                onTilesChanged(_tilesOwned, prevTilesOwned);
            }

            if (_tilesOwned == 0 && onTilesZeroed != null) {
                onTilesZeroed();
            }
        }
    }

    public void EvaluateDeltas() {
        // Every tile's overlays are cleared first, so each call redraws from scratch.
        for (int i = 0; i < _listTiles.Count; i++) {
            _listTiles[i].GetComponent<GridTileDisplay>().ResetColors();
        }

        // Overlays are drawn only when deltas exist and display is on; otherwise tiles from the
        // owned count upward are hidden.
        if (_deltaTileValues != null && _deltaTileValues.Count > 0 && _showDeltaTileValues) {
            Color _newColor;
            float _deltaTiles;

            // Two running positions start at the owned count: positive deltas stack forward from
            // nextTilePositionY and negative ones backward from prevTilePositionY, in list order.
            float prevTilePositionY = _tilesOwned;
            float nextTilePositionY = _tilesOwned;
            for (int i = 0; i < _deltaTileValues.Count; i++) {
                _newColor = _deltaTileValues[i].Key;
                _deltaTiles = _deltaTileValues[i].Value;

                // to display partial states of a tile
                if (_deltaTiles > 0) {
                    // Example: with 5 owned, +1.5 gives end 7; tile 5 gets a full 0..1 block and
                    // tile 6 a 0..0.5 block, leaving position 6.5, so a following +0.75 fills tile
                    // 6 from 0.5 to 1 and tile 7 up to 0.25.
                    int endTilePositionY = Mathf.CeilToInt(nextTilePositionY + _deltaTiles);

                    // Amounts past the last tile are dropped.
                    if (endTilePositionY > _totalNumTiles) {
                        endTilePositionY = _totalNumTiles;
                    }

                    float deltaRemaining = _deltaTiles;
                    for (int j = (int) nextTilePositionY; j < endTilePositionY; j++) {
                        // startValue is the part of the current tile already filled by earlier
                        // positive deltas.
                        float startValue = nextTilePositionY - (int) nextTilePositionY;
                        _listTiles[j].SetActive(true);
                        if (1 - startValue < deltaRemaining) {
                            _listTiles[ j ].GetComponent<GridTileDisplay>().SetSubColor(startValue, 1,
                                                                                        _newColor, _displayIncreasedValueAsPosY);
                            deltaRemaining -= 1 - startValue;
                            nextTilePositionY += 1 - startValue;
                        }
                        else {
                            _listTiles[ j ].GetComponent<GridTileDisplay>().SetSubColor(startValue,
                                                                                        startValue + deltaRemaining,
                                                                                        _newColor, _displayIncreasedValueAsPosY);
                            nextTilePositionY += deltaRemaining;
                            deltaRemaining = 0;
                        }
                    }
                }
                //subtract tiles
                else {
                    // Example: with 5 owned, -1.5 gives end 2; tile 4 gets a full block and tile 3
                    // a half block, leaving position 3.5. A zero delta also takes this branch.
                    int endTilePositionY = (int) (prevTilePositionY + _deltaTiles) - 1;
                    // Clamping to -1 lets the loop stop at tile 0.
                    if (endTilePositionY <= -1) {
                        endTilePositionY = -1;
                    }

                    float deltaRemaining = Mathf.Abs(_deltaTiles);
                    for (int j = Mathf.CeilToInt(prevTilePositionY) - 1; j > endTilePositionY; j--) {
                        float startValue = Mathf.CeilToInt(prevTilePositionY) - prevTilePositionY;
                        _listTiles[j].SetActive(true);

                        if (1 - startValue < deltaRemaining) {
                            // Negative overlays pass the opposite direction so they are drawn from
                            // the tile's far end; full blocks hide the base tile and the partial
                            // one shrinks it.
                            _listTiles[ j ].GetComponent<GridTileDisplay>().SetSubColor(startValue, 1, _newColor,
                                                                                        !_displayIncreasedValueAsPosY);
                            deltaRemaining -= 1 - startValue;
                            prevTilePositionY -= 1 - startValue;
                        }
                        else {
                            _listTiles[ j ].GetComponent<GridTileDisplay>().SetSubColor(startValue,
                                                                                        startValue + deltaRemaining,
                                                                                        _newColor, 
                                                                                        !_displayIncreasedValueAsPosY, true);
                            prevTilePositionY -= deltaRemaining;

                            deltaRemaining = 0;
                        }
                    }
                }
            }
        }
        else {
            for (int i = _tilesOwned; i < _listTiles.Count; i++) {
                _listTiles[i].SetActive(false);
            }
        }
    }

    #region Properties

    public int CurrentOwnedTiles {
        get { return _tilesOwned; }
        set {
            // Unlike ActivateTiles, this accepts any value from 0 to 24, ignores the min and max
            // limits, does not move the cursor, and raises only onTilesChanged.
            if (value >= 0 && value <= _totalNumTiles && _tilesOwned != value) {
                int prevTilesOwned = _tilesOwned;
                _tilesOwned = value;
                EvaluateDeltas();

                if (onTilesChanged != null) {
                    onTilesChanged(_tilesOwned, prevTilesOwned);
                }
            }
        }
    }

    protected bool _showDeltaTileValues = true;

    public List<KeyValuePair<Color, float>> DeltaTileValues {
        // The list is kept by reference and assigning it does not redraw; EvaluateDeltas must be
        // called to show a change.
        get { return _deltaTileValues; }
        set { _deltaTileValues = value; }
    }

    protected Color _tileColor = Color.black;

    protected float _worldSideLength = 1f;

    public float WorldSideLength {
        get { return _worldSideLength; }
        // A negative length is stored as its magnitude.
        set { _worldSideLength = Mathf.Abs(value); }
    }

    protected int _selectedIndex = -1;

    protected bool _allowInput = true;

    public bool AllowInput {
        get { return _allowInput; }
        set {
            // Turns the backdrop collider on or off, which starts or stops touch input reaching
            // the grid.
            _allowInput = value;

            if (_allowInput) {
                _gridInputTrigger.EnableInputCollider();
            }
            else {
                _gridInputTrigger.DisableInputCollider();
            }
        }
    }

    public bool LockOutOtherTouchReacts {
        get { return _gridInputTrigger.LockOutOtherTouchReacts; }
        set { _gridInputTrigger.LockOutOtherTouchReacts = value; }
    }

    #endregion

    #region Interface

    public void ClearTileEvents() {
        // Drops every onTilesChanged subscriber, including those added through
        // SubscribeTilesChanged.
        onTilesChanged = null;
    }

    public Transform Cursor {
        get { return _gridCursorTransform; }
    }

    public Vector3 CursorPosition {
        get{ return _gridCursorTransform.position; }
    }

    public void SubscribeTilesChanged( System.Action<int, int> p_action ) {
        // Removing first keeps a delegate subscribed once, however often this is called.
        UnSubscribeTilesChanged( p_action );
        onTilesChanged += p_action;
    }

    public void UnSubscribeTilesChanged( System.Action<int, int> p_action ) {
        onTilesChanged -= p_action;
    }

    #endregion

}

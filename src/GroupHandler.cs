/*
 * Controls a group marker in Unity that remembers a start position, a rectangular range in local
 * space and a fade value. Local position converts to a fraction of that range per axis, and back
 * again along one axis at a time. SetAlpha fades the line, tag and text together, and deactivates
 * the object when the value is zero or below. AInitialize fills _collider from the BoxCollider
 * when it is unset, so it should run before EnableDisableCollider.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class GroupHandler : FingerGestureListener
{
    public Transform lineTransform;
    public Transform groupQuantileTagTransform;
    public TextMesh groupQuantileText;

    /// <summary>
    /// The z part is taken from the current transform when SetStartingPosition runs, so
    /// SendToStartPosition keeps the marker's depth.
    /// </summary>
    private Vector3 _startingPosition;
    private Vector3 _startingLineScale;
    private float _alpha;

    /// <summary>
    /// SetLimitPositions sets this range and does not check that min is below max.
    /// </summary>
    private Vector2 _minPosition;
    private Vector2 _maxPosition;

    public Vector3 startingLineScale {
        get {
            return _startingLineScale;
        }
    }

    public float alpha {
        get {
            return _alpha;
        }
    }

    public Vector2 minPosition {
        get {
            return _minPosition;
        }
    }

    public Vector2 maxPosition {
        get {
            return _maxPosition;
        }
    }

    public override void AInitialize ()
    {
		groupQuantileText.text = "0";
		groupQuantileText.GetComponent<Renderer>().material.color = Color.black;
        if (_collider == null) {
			_collider = GetComponent<BoxCollider>();
		}
		ListenGestureEvents();
    }

    public void SetStartingPosition (Vector2 p_startPos)
    {
        _startingPosition = new Vector3(p_startPos.x, p_startPos.y, transform.localPosition.z);
    }

    public void SetLocalPosition (Vector3 p_localPos)
    {
        transform.localPosition = p_localPos;
    }

    public void SendToStartPosition ()
    {
        transform.localPosition = _startingPosition;
    }

    public void SetLimitPositions (Vector2 p_min, Vector2 p_max)
    {
        _minPosition = p_min;
        _maxPosition = p_max;
    }

    public Vector2 GetPercentagePosition ()
    {
        float percentageX = 0;
        float percentageY = 0;
        // An axis whose range has zero width gives 0 instead of dividing by zero. With min.x 0,
        // max.x 10 and local x 2.5, the result is 0.25. Positions outside the range give values
        // below 0 or above 1.
        if (_maxPosition.x - _minPosition.x != 0) percentageX = (transform.localPosition.x - _minPosition.x) / (_maxPosition.x - _minPosition.x);
        if (_maxPosition.y - _minPosition.y != 0) percentageY = (transform.localPosition.y - _minPosition.y) / (_maxPosition.y - _minPosition.y);
        return new Vector2(percentageX, percentageY);
    }

    public void SetPositionXWithPercentage (float p_percentage)
    {
        Vector3 final = transform.localPosition;
        // This is the inverse of GetPercentagePosition on x. With min 0 and max 10, 0.25 gives x
        // 2.5, while y and z are unchanged. The input is not clamped.
        final.x = p_percentage * (_maxPosition.x - _minPosition.x) + _minPosition.x;
        transform.localPosition = final;
    }

    public void SetPositionYWithPercentage (float p_percentage)
    {
        Vector3 final = transform.localPosition;
        final.y = p_percentage * (_maxPosition.y - _minPosition.y) + _minPosition.y;
        transform.localPosition = final;
    }

    public void SetStartingLineScale (Vector3 p_startScale)
    {
        _startingLineScale = p_startScale;
    }

    private void ListenGestureEvents ()
    {
        
    }

    public void SetAlpha (float p_value)
    {
        _alpha = p_value;
        // Materials change only for a positive alpha. At zero or below they keep their previous
        // alpha while the object is hidden.
        if (_alpha > 0)
        {
            gameObject.SetActive(true);

            Color tempColor = lineTransform.GetComponent<Renderer>().material.color;
            lineTransform.GetComponent<Renderer>().material.color = new Color(tempColor.r, tempColor.g, tempColor.b, _alpha);

            // The tag is faded through a shader float named _Alpha rather than through its colour.
            groupQuantileTagTransform.GetComponent<Renderer>().material.SetFloat("_Alpha", _alpha);

            tempColor = groupQuantileText.GetComponent<Renderer>().material.color;
            groupQuantileText.GetComponent<Renderer>().material.color = new Color(tempColor.r, tempColor.g, tempColor.b, _alpha);
        }
        else {
            gameObject.SetActive(false);
        }
    }

    public void EnableDisableCollider (bool p_enable)
    {
        // This uses the collider found in AInitialize.
        _collider.enabled = p_enable;
    }
}

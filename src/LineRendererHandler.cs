/*
 * Keeps a LineRenderer's vertices in step with three parallel lists: a base position, an offset,
 * and their sum, which is what the renderer draws. AInitialize must run first, since it finds or
 * adds the LineRenderer, creates the lists and starts with two vertices at the origin, white, zero
 * width. SetPosition and SetPositionModifier each change one input and recompute the sum, so base
 * and offset can move independently.
 */
using System.Collections.Generic;
using UnityEngine;

public class LineRendererHandler : MonoBehaviour {
	
	#region MEMBERS

	LineRenderer _lineRenderer;
	List<Vector3> _listPositions;
	List<Vector3> _listPositionsWithoutModifiers;
	List<Vector3> _listPositionModifiers;
	int _vertexCount;
	Color _colorStart;
	Color _colorEnd;
	float _startWidth;
	float _endWidth;

	#endregion

	#region GETTERS

	public List<Vector3> listPositions {
		get{ return _listPositions; }	
	}

	public List<Vector3> listPositionsWithoutModifiers {
		get{ return _listPositionsWithoutModifiers; }	
	}

	public List<Vector3> listPositionModifiers {
		get{ return _listPositionModifiers; }	
	}

	public int vertexCount {
		get{ return _vertexCount; }	
	}

	public Color colorStart {
		get{ return _colorStart; }	
	}

	public Color colorEnd {
		get{ return _colorEnd; }	
	}

	public float startWidth {
		get{ return _startWidth; }	
	}

	public float endWidth {
		get{ return _endWidth; }	
	}

	#endregion

	public void AInitialize() {
		_lineRenderer = GetComponent<LineRenderer>();
		if (_lineRenderer == null) {
			_lineRenderer = gameObject.AddComponent<LineRenderer>();
		}
		_listPositions = new List<Vector3>();
		_listPositionsWithoutModifiers = new List<Vector3>();
		_listPositionModifiers = new List<Vector3>();
		// SetVertexCount needs the lists created above, or it throws on a null list.
		SetVertexCount(2);
		for (int a = 0; a < _vertexCount; a ++) {
			SetPosition(a, new Vector3(0.0f, 0.0f, 0.0f));
		}
		SetColors(Color.white, Color.white);
		SetWidth(0.0f, 0.0f);
    }

	public void SetVertexCount(int p_vertexCount) {
		_vertexCount = p_vertexCount;
		// Shrinking trims all three lists to the new count so they stay the same length.
		if (_listPositions.Count > _vertexCount) {
			Debug.Log("_vertexCount: " + _vertexCount);
			Debug.Log("_listPositions.Count: " + _listPositions.Count);
			_listPositions.RemoveRange(_vertexCount, _listPositions.Count - _vertexCount);
			_listPositionsWithoutModifiers.RemoveRange(_vertexCount, _listPositionsWithoutModifiers.Count - _vertexCount);
			_listPositionModifiers.RemoveRange(_vertexCount, _listPositionModifiers.Count - _vertexCount);
		} else {
			// Growing appends copies of the last entry, e.g. going from 2 to 4 vertices gives
			// entries 2 and 3 the values of entry 1; with empty lists the new entries are zero.
			for(int a = _listPositions.Count; a < _vertexCount; a ++) {
				if (_listPositions.Count > 0) {
					_listPositions.Add(_listPositions[a - 1]);
					_listPositionsWithoutModifiers.Add(_listPositionsWithoutModifiers[a - 1]);
					_listPositionModifiers.Add(_listPositionModifiers[a - 1]);
				} else {
					_listPositions.Add(Vector3.zero);
					_listPositionsWithoutModifiers.Add(Vector3.zero);
					_listPositionModifiers.Add(Vector3.zero);
				}
			}
		}

		_lineRenderer.positionCount = _vertexCount;
	}

	public void SetPosition(int p_index, Vector3 p_position) {
		// The index must be below vertexCount, or the list indexer throws. With base (1,0,0) and
		// offset (0,2,0) the drawn point is (1,2,0).
		_listPositionsWithoutModifiers[p_index] = p_position;
		_listPositions[p_index] = _listPositionsWithoutModifiers[p_index] + _listPositionModifiers[p_index];
		_lineRenderer.SetPosition(p_index, _listPositions[p_index]);
	}

	public Vector3 GetPosition(int p_index) {
		return _listPositions[p_index];
	}

	public LineRenderer GetRenderer() {
		return _lineRenderer;
	}

	public void SetPositionModifier(int p_index, Vector3 p_positionModifier) {
		// The stored base is kept, so the offset can change without losing the position set
		// earlier.
		_listPositionModifiers[p_index] = p_positionModifier;
		_listPositions[p_index] = _listPositionsWithoutModifiers[p_index] + _listPositionModifiers[p_index];
		_lineRenderer.SetPosition(p_index, _listPositions[p_index]);
	}

	public void SetColors(Color p_colorStart, Color p_colorEnd) {
		_colorStart = p_colorStart;
		_colorEnd = p_colorEnd;
		_lineRenderer.startColor = _colorStart;
		_lineRenderer.endColor = _colorEnd;
	}

	public void SetWidth(float p_startWidth, float p_endWidth) {
		_startWidth = p_startWidth;
		_endWidth = p_endWidth;
		_lineRenderer.startWidth = _startWidth;
		_lineRenderer.endWidth = _endWidth;
	}

}

/*
 * Draws one grid tile as a base quad plus coloured blocks stacked inside it, each covering a
 * fraction of the tile's height, so the grid can show partial tiles. SetSubColor adds blocks and
 * either hides the base quad or shortens it to the part left uncovered. ResetColors removes the
 * blocks and restores the base, and must come before a new set of blocks. The stored alphas let
 * SetAlphaPercentage01 fade everything relative to its own colour.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridTileDisplay : MonoBehaviour {
    [SerializeField] protected MeshFilter _meshFilter;
    [SerializeField] protected GameObject _tileObject;
    protected List<GameObject> _colorBlocks = new List<GameObject>();
    /// <summary>
    /// Holds each block's original alpha at the same index as the block.
    /// </summary>
    protected List<float> _colorBlockAlphas = new List<float>();
    protected float _tileColorAlpha;
    [SerializeField] protected GameObject _colorBlockPrefab;
    /// <summary>
    /// Largest end fraction reached by a reducing block since the last reset.
    /// </summary>
    protected float _lowestPercentageOfColoredBlocks;

    public void SetTileColor(Color p_tileColor) {
        _tileObject.GetComponent<Renderer>().material.color = p_tileColor;
        // Kept so that fading scales this original alpha rather than an already faded one.
        _tileColorAlpha = p_tileColor.a;
    }

    public void SetSubColor(float p_startValue, float p_endValue, Color _newColor, bool p_positiveYDisplay, bool p_reduceTile = false) {
        GameObject go = Instantiate(_colorBlockPrefab);
        go.GetComponent<Renderer>().material.color = _newColor;
        go.transform.parent = transform.GetChild(0);
        // Block height is the covered fraction, and the tile's local span is -0.5 to 0.5. Example:
        // a 0.25 to 1 block measured from the bottom centres at 0.375+0.25-0.5 = 0.125.
        go.transform.localScale = new Vector3(1, p_endValue - p_startValue);

        if (p_positiveYDisplay) {
            go.transform.localPosition = new Vector3(0,(p_endValue - p_startValue) / 2 + p_startValue -.5f);
        }
        else {
            // Measured from the top instead, the same block centres at -0.125.
            go.transform.localPosition = new Vector3(0, (p_endValue - p_startValue) / 2 + (1 - p_endValue) -.5f);
        }
        
        _colorBlocks.Add(go);
        _colorBlockAlphas.Add(_newColor.a);

        if (p_reduceTile && p_endValue > _lowestPercentageOfColoredBlocks) {
            _lowestPercentageOfColoredBlocks = p_endValue;
        }

        // A non-reducing block replaces the base quad entirely.
        if (!p_reduceTile) {
            _tileObject.SetActive(false);
            return;
        }

        // Example: a reducing block ending at 0.5 leaves 0.5, so the base is halved and moved onto
        // the uncovered half.
        float lowerAmountToBaseTile = 1f - _lowestPercentageOfColoredBlocks;
        if (lowerAmountToBaseTile > 0) {
            _tileObject.transform.localScale = new Vector3(lowerAmountToBaseTile, 1);
            if (!p_positiveYDisplay) {
                _tileObject.transform.localPosition = new Vector3(0,( lowerAmountToBaseTile ) / 2 - .5f);
            }
            else {
                _tileObject.transform.localPosition = new Vector3(0, 1f - lowerAmountToBaseTile / 2 - .5f);

            }

            //taking mesh data for base tile(_tileObject) and changing it so that we can have side length be shorter without any scaling issues
            Vector2[] uvs = _meshFilter.mesh.uv;
            // MeshFilter.mesh gives this tile its own mesh instance, so the UV edit stays local to
            // it.
            uvs[1].x = lowerAmountToBaseTile;
            uvs[2].x = lowerAmountToBaseTile;
            _meshFilter.mesh.uv = uvs;
        }
        else {
            _tileObject.SetActive(false);
        }
    }

    public void ResetColors() {
        // Removing from the front keeps the block and alpha lists aligned by index.
        while (_colorBlocks.Count > 0) {
            GameObject.Destroy(_colorBlocks[0]);
            _colorBlocks.RemoveAt(0);
            _colorBlockAlphas.RemoveAt(0);
        }

        _tileObject.SetActive(true);    
        _tileObject.transform.localScale = Vector3.one;
        _tileObject.transform.localPosition = Vector3.zero;
        Vector2[] uvs = _meshFilter.mesh.uv;
        uvs[1].x = 1;
        uvs[2].x = 1;
        _meshFilter.mesh.uv = uvs;
        // Resets the tracker so the next reducing block starts from zero.
        _lowestPercentageOfColoredBlocks = 0;
    }

    public void SetAlphaPercentage01(float p_alphaPercentage01) {
        // Each alpha becomes the factor times its stored original: a tile alpha of 0.8 at 0.5
        // gives 0.4, and repeated calls don't compound.
        _tileObject.GetComponent<Renderer>().material.color = new Color(_tileObject.GetComponent<Renderer>().material.color.r, _tileObject.GetComponent<Renderer>().material.color.g, _tileObject.GetComponent<Renderer>().material.color.b, p_alphaPercentage01 * _tileColorAlpha);
        for (int i = 0; i < _colorBlocks.Count; i++) {
            _colorBlocks[i].GetComponent<Renderer>().material.color = new Color(_colorBlocks[i].GetComponent<Renderer>().material.color.r, _colorBlocks[i].GetComponent<Renderer>().material.color.g, _colorBlocks[i].GetComponent<Renderer>().material.color.b, p_alphaPercentage01 * _colorBlockAlphas[i]);
        }
    }
}

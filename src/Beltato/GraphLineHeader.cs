/*
 * Provides a tappable label for a graph line, drawn either as a text symbol (security) or as a
 * shape (portfolio). AInitialize has to run first: it stores the business object and its unique
 * ID, creates a fresh parent-ID list, routes the gesture component's tap to onTapGraphLineHeader,
 * and shows the renderer that matches the type. Setting text resizes the capsule collider to fit
 * the label. The material update methods push position and scale vectors into the shader of
 * whichever renderer the type uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
    public class GraphLineHeader : MonoBehaviour
    {
        public enum LineHeaderType
        {
            SECURITY,
            PORTFOLIO
        }

        /// <summary>
        /// Raised by HandleTap with this header as the argument; nothing happens when there are no
        /// subscribers.
        /// </summary>
        public event Action<GraphLineHeader> onTapGraphLineHeader;
        
        public Line3D    line3D;
        
        /// <summary>
        /// Approximate world width of one TextMesh character, which the text setter uses to size
        /// the collider from the label length.
        /// </summary>
        public const float TEXT_MESH_CHARACTER_WORLD_SIZE = 0.273f;
        [SerializeField] Renderer           _portfolioRenderer;
        [SerializeField] TextMesh           _textMesh;
        [SerializeField] Renderer           _textRenderer;
        [SerializeField] Renderer           _shapeRenderer;

        [SerializeField] CapsuleCollider _collider;

        /// <summary>
        /// Serialized, but AInitialize replaces it with a new empty list, so any entries set
        /// beforehand are dropped.
        /// </summary>
        [SerializeField] List<string> _listParentCusips;

        [SerializeField] ButtonFingerGesture _buttonFingerGestures;

        string                         _cusip;
        LineHeaderType                 _lineHeaderType;
        BusinessObjectSerializedData   _businessObjectSerializedData;


        public string cusip
        {
            get { return _cusip; }
            private set { _cusip = value; }
        }

        public string text
        {
            get { return _textMesh.text; }
            set
            {
                _textMesh.text = value;

                // The center is a struct copy, so it is changed locally and written back at the
                // end.
                var newCenter = _collider.center;

                if (_lineHeaderType == LineHeaderType.SECURITY)
                {
                    // The center moves left by half the text length, plus a fixed 0.75 offset. For
                    // example, 4 characters give a width of 1.092, a center x of -0.546 + 0.75 =
                    // 0.204 and a height of 1.092.
                    newCenter.x = -(_textMesh.text.Length * TEXT_MESH_CHARACTER_WORLD_SIZE / 2f) + 0.75f;
                    _collider.height = _textMesh.text.Length * TEXT_MESH_CHARACTER_WORLD_SIZE;
                }
                else
                {
                    newCenter.x = 0;
                    // Portfolio headers ignore text length, and the collider length follows the
                    // portfolio shape's x scale. For example, a scale of 2 gives a height of 2.5.
                    // The height only updates when text is set again after SetShapeSize.
                    _collider.height = _portfolioRenderer.transform.localScale.x * 1.25f;
                }

                _collider.center = newCenter;
            }
        }
        
        public void AInitialize(BusinessObjectSerializedData p_businessObjectData, LineHeaderType p_lineHeaderType = LineHeaderType.SECURITY)
        {
            _businessObjectSerializedData = p_businessObjectData;
            _cusip = _businessObjectSerializedData.GetUniqueID();
            _lineHeaderType = p_lineHeaderType;

            _buttonFingerGestures.AInitialize();

            _listParentCusips = new List<string>();

            ListenTapEvents();
            UpdateRenderByType();
        }

        public void AddParentCusip(string p_parentCusip)
        {
            _listParentCusips.Add(p_parentCusip);
        }

        public List<string> GetListParentCusips()
        {
            // Returns the live list rather than a copy, so callers that change it change this
            // header's state.
            return _listParentCusips;
        }

        public void ListenTapEvents()
        {
            // Removing before adding keeps exactly one subscription, even when this runs again on
            // re-initialization.
            _buttonFingerGestures.onTap -= HandleTap;
            _buttonFingerGestures.onTap += HandleTap;
        }

        public void HandleTap(TapGesture p_tapEvent)
        {
            onTapGraphLineHeader?.Invoke(this);
        }

        public void SetGameObjectName(string p_name)
        {
            gameObject.name = p_name;
        }

        public void SetActive(bool p_activate = true)
        {
            gameObject.SetActive(p_activate);
        }

        public bool IsActive()
        {
            return gameObject.activeSelf;
        }

        public void SetSymbolColor(Color p_color)
        {
            // Renderer.material gives this renderer its own material instance, so the color change
            // does not affect other headers.
            _textRenderer.material.color = p_color;
        }
        
        public void SetSymbolAlpha(float p_alpha)
        {
            // Reads the current color so that only the alpha channel changes.
            Color newColor = _textRenderer.material.color;
            newColor.a     = p_alpha;
            
            _textRenderer.material.color = newColor;
        }

        public void SetShapeColor(Color p_color)
        {
            _shapeRenderer.material.color = p_color;
        }
        
        public void SetShapeAlpha(float p_alpha)
        {
            Color newColor = _shapeRenderer.material.color;
            newColor.a     = p_alpha;
            
            _shapeRenderer.material.color = newColor;
        }

        public void EnableCollider(bool p_enable)
        {
            _collider.enabled = p_enable;
        }

        public BusinessObjectSerializedData GetBusinessObjectData()
        {
            return _businessObjectSerializedData;
        }

        public void UpdateShapeRendererMaterial(Vector3 p_localPosition, Vector4 p_localScale, Vector4 p_cardLocalScale)
        {
            // Both types set the same three shader vectors, each on the renderer that
            // UpdateRenderByType made visible for that type.
            switch (_lineHeaderType)
            {
                case LineHeaderType.SECURITY:
                {
                    _shapeRenderer.material.SetVector("_TransformLocalPosition", p_localPosition);
                    _shapeRenderer.material.SetVector("_TransformLocalScale", p_localScale);
                    _shapeRenderer.material.SetVector("_CardLocalScale", p_cardLocalScale);
                    break;
                }
                case LineHeaderType.PORTFOLIO:
                {
                    _portfolioRenderer.material.SetVector("_TransformLocalPosition", p_localPosition);
                    _portfolioRenderer.material.SetVector("_TransformLocalScale", p_localScale);
                    _portfolioRenderer.material.SetVector("_CardLocalScale", p_cardLocalScale);
                    break;
                }
            }
        }

        public Vector3 GetShapeRendererScale()
        {
            switch (_lineHeaderType)
            {
                case LineHeaderType.SECURITY:
                {
                    return _shapeRenderer.transform.localScale;
                }
                case LineHeaderType.PORTFOLIO:
                {
                    return _portfolioRenderer.transform.localScale;
                }
            }

            // Reached only for a value outside the two defined types.
            return Vector3.zero;
        }

        public void UpdateSymbolTextMeshRendererMaterial(Vector3 p_localPosition, Vector4 p_cardLocalScale)
        {
            // Unlike the shape update, the scale comes from the text object's own transform, with
            // w fixed at 1.
            var localScale = new Vector4(_textMesh.gameObject.transform.localScale.x, _textMesh.gameObject.transform.localScale.y, _textMesh.gameObject.transform.localScale.z, 1f);
            _textRenderer.material.SetVector("_TransformLocalPosition", p_localPosition);
            _textRenderer.material.SetVector("_TransformLocalScale", localScale);
            _textRenderer.material.SetVector("_CardLocalScale", p_cardLocalScale);
        }

        public void SetShapeSize(Vector3 p_shapeSize)
        {
            // Both shapes get the same scale, so the size stays consistent whichever renderer the
            // type shows.
            _portfolioRenderer.transform.localScale = p_shapeSize;
            _shapeRenderer.transform.localScale = p_shapeSize;
        }

        private void UpdateRenderByType()
        {
            switch (_lineHeaderType)
            {
                case LineHeaderType.SECURITY:
                {
                    // Only the portfolio and text renderers are toggled here; the shape renderer
                    // keeps its current enabled state.
                    _portfolioRenderer.enabled = false;
                    _textRenderer.enabled = true;
                    break;
                }
                case LineHeaderType.PORTFOLIO:
                {
                    _portfolioRenderer.enabled = true;
                    _textRenderer.enabled = false;
                    break;
                }
            }
        }
    }
}

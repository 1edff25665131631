using System;
using Beltato.Backend.VO;
using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// Represents the business object in our Graphics/Card hierarchy.
    /// </summary>
    public class LeaderboardsPageBusinessObject : SimpleBusinessObject
    {
        [Serializable]
        public class LeaderBoardsShapeMaterialStruct
        {
            public Material shapeMaterialOpaque;
            public Material shapeMaterialAlpha;
            public Material shapeMaterialOpaquePlayer;
            public Material shapeMaterialAlphaPlayer;
        }
        
        #region PROPERTIES
        /// <summary>
        /// The email is this entry's unique ID and is compared with the signed-in user to pick
        /// player materials and the front Z offset.
        /// </summary>
        public string UserEmail { get; private set; }
        public string UserName { get; private set; }
        public float UserNameWidth { get; private set; }

        public float shapeRendererLocalScaleSizeX => shapeRenderer.transform.localScale.x;
        public float alphaValue => _alphaValue;
        public float betaValue => _betaValue;
        public float riskValue => _riskValue;
        public float returnValue => _returnValue;
        #endregion
        
        [SerializeField]
        private MeshRenderer _dividerRenderer;
        [SerializeField]
        private MeshRenderer _nameBackground;
        [SerializeField]
        private TextMesh _riskPercentileText;
        [SerializeField]
        private TextMesh _returnPercentileText;
        [SerializeField]
        private TextMesh _userNamePanelText;
        [SerializeField] 
        private LeaderBoardsShapeMaterialStruct _leaderBoardsShapeMaterial;
        [SerializeField] 
        private GameObject _userNamePanel;
        [SerializeField] 
        private GameObject _nameBackgroundAnchor;

        /// <summary>
        /// Shape scale with percentile mode on or off, applied through SetShapeRendererSize.
        /// </summary>
        private const float PERCENTILE_ON_SHAPE_SIZE = 0.8f;
        private const float PERCENTILE_OFF_SHAPE_SIZE = 0.25f;
        
        public bool IsPercentileModeOn;

        private int _xPercentile;
        private int _yPercentile;
        private float _alphaValue;
        private float _betaValue;

        private Renderer _riskPercentileTextRenderer;
        private Renderer _returnPercentileTextRenderer;
        private Renderer _userNameRenderer;
        private Renderer _nameBackgroundAnchorRenderer;
        private Renderer _userNamePanelRenderer;

        /// <summary>
        /// Initializes our business object.
        /// </summary>
        public override void AInitialize(params object[] p_args)
        {
            // Expects email, name, UserPerformanceVO, x percentile and y percentile, in that
            // order.
            if (p_args.Length > 0)
            {
                base.AInitialize(p_args);

                _simpleBusinessObjectType = SimpleBusinessObjectType.LEADERBOARDS;

                UserEmail = (string) p_args[0];
                UserName = (string) p_args[1];
                _userPerformanceVO = (UserPerformanceVO) p_args[2];
                _xPercentile = (int) p_args[3];
                _yPercentile = (int) p_args[4];
                _returnPercentileTextRenderer = _returnPercentileText.GetComponent<Renderer>();
                _riskPercentileTextRenderer = _riskPercentileText.GetComponent<Renderer>();
                _userNameRenderer = _userNamePanelText.GetComponent<Renderer>();

                _returnPercentileText.text = _yPercentile.ToString();
                _riskPercentileText.text = _xPercentile.ToString();
                _userNamePanelText.text = UserName;
                // Measures the rendered name width, so the text has to be set first. The extra 0.2
                // pads the background around the name.
                UserNameWidth = _userNameRenderer.bounds.size.x + 0.2f;
                ResizeNameBackgroundAnchor(UserNameWidth);

                _alphaValue = _userPerformanceVO.alpha;
                _betaValue = _userPerformanceVO.beta;

                _riskValue = _userPerformanceVO.portfolioRisk;
                // The return here is periodic, the same as in RecalculateData, so the plotted
                // return keeps its meaning after a recalculation.
                _returnValue = _userPerformanceVO.portfolioPeriodicReturn;

                ShowInfoText(true);
            }
            else
            {
                throw new ArgumentNullException("Leaderboards Business Object: No arguments recieved in AInitialize");
            }
        }

        /// <summary>
        /// Recalculates our business object.
        /// </summary>
        public override void RecalculateData(object[] p_args)
        {
            // Here the arguments are VO, x percentile and y percentile. Email and name are kept
            // from AInitialize. A null or empty array leaves every value unchanged.
            if (p_args != null && p_args.Length > 0)
            {
                _userPerformanceVO = (UserPerformanceVO) p_args[0];
                _xPercentile = (int) p_args[1];
                _yPercentile = (int) p_args[2];

                _alphaValue = _userPerformanceVO.alpha;
                _betaValue = _userPerformanceVO.beta;
                _riskValue = _userPerformanceVO.portfolioRisk;
                _returnValue = _userPerformanceVO.portfolioPeriodicReturn;
            }
        }

        /// <summary>
        /// Returns the axis value given the enum for axis value.
        /// </summary>
        /// <returns></returns>
        public override float GetAxisValue(Card.AxisValueType p_axisValueType)
        {
            // Values are scaled by 100 for the axis. Unsupported axes log an error and plot at 0.
            switch (p_axisValueType)
            {
                case Card.AxisValueType.ALPHA:
                    return _alphaValue * 100.0f;
                case Card.AxisValueType.BETA:
                    return _betaValue * 100.0f;
                case Card.AxisValueType.RISK:
                    return _riskValue*100.0f;
                case Card.AxisValueType.RETURN:
                    return _returnValue * 100.0f;
                default:
                    Debug.LogError("AxisValueType not implemented in GetAxisValue");
                    return 0;
            }
        }
            
        /// <summary>
        /// Sets the alpha value of our shape renderer.
        /// </summary>
        /// <param name="p_alpha">Alpha</param> value can be from 0 to 1.
        public override void SetShapeRendererAlpha(float p_alpha)
        {
            // Here we are replacing the material that we use on the Shape. In case the alpha is at 1, we set it as an
            // opaque material, which will allow us enable fake 3D. Otherwise, the material is semitransparent.
            if (p_alpha == 1)
            {
                // Here we compare them by shader, because if we create a new instance of the material, the reference of
                // the material will always be different, even if they use the same shader.
                if (shapeRenderer.material.shader.name != _leaderBoardsShapeMaterial.shapeMaterialOpaque.shader.name)
                {
                    InitializeShapeMaterial(true);
                }
            }
            else  if (p_alpha > 0)
            {
                // Here we compare them by shader, because if we create a new instance of the material, the reference of
                // the material will always be different, even if they use the same shader.
                if (shapeRenderer.material.shader.name != _leaderBoardsShapeMaterial.shapeMaterialAlpha.shader.name)
                {
                    InitializeShapeMaterial(false);
                } 
            }
                
            base.SetShapeRendererAlpha(p_alpha);
        }

        /// <summary>
        /// Replaces our current material in this business object instance to Opaque or Alpha.
        /// </summary>
        private void InitializeShapeMaterial(bool p_opaqueMaterial)
        {
            // We save the current material being used (could be OpaqueMaterial or AlphaMaterial).
            Material _currentMaterial = shapeRenderer.GetComponent<Renderer>().material;
                    
            // The signed-in user's own entry gets the player variants of the materials.
            bool _isPlayer = UserEmail == BeltatoBackend.instance.UserManager.User.email;
            
            if (p_opaqueMaterial)
            {
                // The material that this shape is is going to use should be an Opaque Material, unless:
                //  1. The shape is an opaque material, it doesn't need to be replaced.
                if (_currentMaterial.shader.name != _leaderBoardsShapeMaterial.shapeMaterialOpaque.shader.name)
                {
                    shapeRenderer.GetComponent<Renderer>().material = _isPlayer ? _leaderBoardsShapeMaterial.shapeMaterialOpaquePlayer : _leaderBoardsShapeMaterial.shapeMaterialOpaque;
                }
            }
            else
            {
                // The material that this shape is is going to use should be an Alpha Material, unless:
                //  1. If the material is already that material, it doesn't need to be replaced.
                if (_currentMaterial.shader.name != _leaderBoardsShapeMaterial.shapeMaterialAlpha.shader.name)
                {
                    shapeRenderer.GetComponent<Renderer>().material = _isPlayer ? _leaderBoardsShapeMaterial.shapeMaterialAlphaPlayer : _leaderBoardsShapeMaterial.shapeMaterialAlpha;
                }
            }

            // In case a material has been replaced, we need to move some values (that were generated in the frame before).
            // If the same material is being used, these variables are unaffected.
            if (shapeRenderer.material != _currentMaterial)
            {
                // Updating the new material's _CardLocalScale with the value from the previous material.
                shapeRenderer.material.SetVector(
                    "_CardLocalScale",
                    _currentMaterial.GetVector(
                        "_CardLocalScale"
                    )
                );
                // Updating the new material's _TransformLocalPosition with the value from the previous material.
                shapeRenderer.material.SetVector(
                    "_TransformLocalPosition",
                    _currentMaterial.GetVector(
                        "_TransformLocalPosition"
                    )
                );
                // Updating the new material's _TransformLocalScale with the value from the previous material.
                shapeRenderer.material.SetVector(
                    "_TransformLocalScale",
                    _currentMaterial.GetVector(
                        "_TransformLocalScale"
                    )
                );
            }
        }
            
        /// <summary>
        /// Updates the clipping parameters that will be applied for this Shape Business Object given the values from the
        /// card, graphics and parent container.
        /// </summary>
        public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
        {
            base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
            
            // The same card scale is pushed to every sub-renderer so the text, divider and name
            // background clip together with the shape.
            Vector4 _cardLocalScale = new Vector4(
                p_cardLocalScale.x,
                p_cardLocalScale.y,
                p_cardLocalScale.z,
                1
                );

            // Updating the new material with the given local scale of the card.
            _riskPercentileTextRenderer.material.SetVector(
                "_CardLocalScale",
                _cardLocalScale
            );
            _returnPercentileTextRenderer.material.SetVector(
                "_CardLocalScale",
                _cardLocalScale
            );
            _dividerRenderer.material.SetVector(
                "_CardLocalScale",
                _cardLocalScale
            );
            _userNameRenderer.material.SetVector(
                "_CardLocalScale",
                _cardLocalScale
            );
            _nameBackground.material.SetVector( 
                "_CardLocalScale",
                _cardLocalScale
            );
        }

        /// <summary>
        /// Updates the transform position parameters that will be applied for this Shape Business Object given the values
        /// from the container. This is how the shape gets pushed towards the right axis.
        /// </summary>
        public override void UpdateGraphicsRenderingTransformPosition(Vector3 p_position)
        {
            base.UpdateGraphicsRenderingTransformPosition(p_position);
            
            // Updating the new material with the given local position and scale of the transform.
            _riskPercentileTextRenderer.material.SetVector(
                "_TransformLocalPosition",
                new Vector4(
                    p_position.x,
                    p_position.y + _riskPercentileText.transform.localPosition.y,
                    p_position.z,
                    1
                    )
            );
            _riskPercentileTextRenderer.material.SetVector(
                "_TransformLocalScale",
                new Vector4(
                    _riskPercentileTextRenderer.transform.localScale.x,
                    _riskPercentileTextRenderer.transform.localScale.y,
                    _riskPercentileTextRenderer.transform.localScale.z,
                    1
                    )
            );
            _returnPercentileTextRenderer.material.SetVector(
                "_TransformLocalPosition",
                new Vector4(
                    p_position.x, 
                    p_position.y + _returnPercentileText.transform.localPosition.y,
                    p_position.z, 
                    1
                    )
            );
            _returnPercentileTextRenderer.material.SetVector(
                "_TransformLocalScale",
                new Vector4(
                    _returnPercentileTextRenderer.transform.localScale.x,
                    _returnPercentileTextRenderer.transform.localScale.y,
                    _returnPercentileTextRenderer.transform.localScale.z,
                    1
                    )
            );
            _dividerRenderer.material.SetVector(
                "_TransformLocalPosition",
                new Vector4(
                    p_position.x, 
                    p_position.y,
                    p_position.z,
                    1
                    )
            );
            _dividerRenderer.material.SetVector(
                "_TransformLocalScale",
                new Vector4(
                    _dividerRenderer.transform.localScale.x,
                    _dividerRenderer.transform.localScale.y,
                    _dividerRenderer.transform.localScale.z,
                    1
                    )
            );
            _userNameRenderer.material.SetVector(
                "_TransformLocalPosition",
                new Vector4(
                    p_position.x + _userNameRenderer.transform.localPosition.x,
                    p_position.y,
                    p_position.z, 
                    1
                    )
                );
            _userNameRenderer.material.SetVector(
                "_TransformLocalScale",
                new Vector4(
                    _userNameRenderer.transform.localScale.x,
                    _userNameRenderer.transform.localScale.y,
                    _userNameRenderer.transform.localScale.z,
                    1
                    )
                );
            _nameBackground.material.SetVector( 
                "_TransformLocalPosition",
                new Vector4(
                    p_position.x + (_nameBackgroundAnchor.transform.localPosition.x + ((_nameBackgroundAnchor.transform.localScale.x) / 2)),
                    p_position.y,
                    p_position.z, 
                    1
                    ) 
            );
            _nameBackground.material.SetVector(
                "_TransformLocalScale",
                new Vector4(
                    _nameBackgroundAnchor.transform.localScale.x,
                    _nameBackgroundAnchor.transform.localScale.y,
                    _nameBackground.transform.localScale.z,
                    1
                    )
            );
        }

        public int GetPercentileXAxisValue()
        {
            return _xPercentile;
        }

        public int GetPercentileYAxisValue()
        {
            return _yPercentile;
        }

        public void ShowInfoText(bool p_show)
        {
            _riskPercentileText.gameObject.SetActive(p_show);
            _returnPercentileText.gameObject.SetActive(p_show);
        }

        /// <summary>
        /// Percentile mode shows the texts and divider and hides the name panel. The name text and
        /// shape size change only when p_imediatly is set, so otherwise the caller must animate
        /// them.
        /// </summary>
        public void SetPercentileMode(bool p_value, bool p_imediatly = false)
        {
            SetActiveTextAndDivider(p_value);
            SetActiveUserNamePanel(!p_value);

            if (p_imediatly)
            {
                SetActiveUserNamePanelText(!p_value);
                SetShapeRendererSize(p_value ? PERCENTILE_ON_SHAPE_SIZE : PERCENTILE_OFF_SHAPE_SIZE);
            }
        }
        
        public void SetActiveUserNamePanel(bool p_value)
        {
            _userNamePanel.SetActive(p_value);
        }
        
        public void SetShapeRendererSize(float p_size)
        {
            shapeRenderer.transform.localScale = new Vector3(p_size, p_size);
        }

        public void TypeNamePanelTextByProgress(float p_progress)
        {
            // Shows part of the name according to p_progress, which is used to type it in over
            // time.
            _userNamePanelText.text = UserName.GetTypedTextByProgress(p_progress);
        }
        
        public void SetActiveUserNamePanelText(bool p_value)
        {
            _userNamePanelText.gameObject.SetActive(p_value);
        }

        public void SetBackgroundAnchorLocalSizeX(float p_size)
        {
            _nameBackgroundAnchor.transform.localScale = new Vector3(
                p_size,
                _nameBackgroundAnchor.transform.localScale.y
            );
        }
        
        public void SetActiveTextAndDivider(bool p_value)
        {
            _dividerRenderer.gameObject.SetActive(p_value);
            _riskPercentileText.gameObject.SetActive(p_value);
            _returnPercentileText.gameObject.SetActive(p_value);
        }
        
        private void ResizeNameBackgroundAnchor(float p_size)
        {
            _nameBackgroundAnchor.transform.localScale = new Vector3(
                p_size,
                _nameBackgroundAnchor.transform.localScale.y,
                _nameBackgroundAnchor.transform.localScale.z
            );
        }

        public override string GetUniqueID()
        {
            return UserEmail;
        }
        
        /// <summary>
        /// The signed-in user is treated as the 100th percentile, so it gets the most negative Z.
        /// Example: x 50 and y 30 give -0.005 - (1.0 + 0.006) = -1.011. The x percentile weighs 100
        /// times more than y.
        /// </summary>
        public override float GetZOffset()
        {
            var percentile = UserEmail == BeltatoBackend.instance.UserManager.User.email ? new Vector2(100,100) : new Vector2(_xPercentile, _yPercentile);
            var offset = 0.02f * percentile.x + 0.0002f * percentile.y;
            return -0.005f - offset;
        }
    }
}

using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// Represents the business object in our Graphics/Card hierarchy. Abstract super class
    /// </summary>
    public abstract class ASimpleContainerBO : SimplePredefinedSecurity
    {
        [SerializeField]
        protected BaseContainable[] _baseContainables;
        [SerializeField] 
        protected Transform container;
        
        protected BaseContainable _currentContainable;

        // Instantiates the particular container based on their security (ETF, 403b...)
        protected abstract BaseContainable InstantiateContainable();

        // Instantiates the graphics container, sets stuffs 
        protected void InitializeContainable(MarketType p_marketType)
        {
            _marketType = p_marketType;
            _currentContainable = InstantiateContainable();
            
            _currentContainable.AInitialize(_marketType);
            
            shapeRenderer = _currentContainable.GetShapeRenderer();
            SetSymbolTextColor(_currentContainable.GetShapeColor());
        }

        /// <summary>
        /// Initializes our business object with data from the predefined security
        /// This is called the first time that this object is going to be updated on creation
        /// </summary>
        public override void AInitializePredefined(PredefinedSecuritySerializedData p_data, float p_size, bool p_hasGroups, Color p_equityColor)
        {
            InitializeContainable(p_data.marketType);
            
            // Overrides the caller's size, so every container is drawn at 0.25.
            p_size = 0.25f;
            
            SetSymbolTextString(p_data.symbol);
            
            base.AInitializePredefined(p_data, p_size, p_hasGroups, p_equityColor);

            _simpleBusinessObjectType = SimpleBusinessObjectType.ETF;
            // Sets the colour again after base initialization, which may have changed the symbol
            // colour.
            SetSymbolTextColor(_currentContainable.GetShapeColor());
        }

        /// <summary>
        /// Initializes our business object with data from the predefined security
        /// This is called the first time that this object is going to be updated on creation
        /// </summary>
        public override void AInitializePredefined(PredefinedSecurityPaginationObject p_pageData, float p_size, bool p_hasGroups, Color p_equityColor)
        {
            InitializeContainable(p_pageData.marketType);
            
            p_size = 0.25f;
            
            SetSymbolTextString(p_pageData.symbol);
            
            base.AInitializePredefined(p_pageData, p_size, p_hasGroups, p_equityColor);

            _simpleBusinessObjectType = SimpleBusinessObjectType.ETF;
            SetSymbolTextColor(_currentContainable.GetShapeColor());
        }
        
        /// <summary>
        /// Sets the color of the symbol text.
        /// </summary>
        protected override void SetSymbolTextColor(Color p_color)
        {
            base.SetSymbolTextColor(_currentContainable.GetShapeColor());
            symbolText.color = _currentContainable.GetShapeColor();
        }

        /// <summary>
        /// Clears the container
        /// </summary>
        private void ClearContainer()
        {
            Destroy(_currentContainable.gameObject);
        }
        
        /// <summary>
        /// Sets the alpha value of our shape renderer.
        /// </summary>
        /// <param name="p_alpha">Alpha</param> value can be from 0 to 1.
        public override void SetShapeRendererAlpha(float p_alpha)
        {
            base.SetShapeRendererAlpha(p_alpha);
            _currentContainable.SetAlpha(p_alpha);
        }
        
        public override void SetShapeColor(Color32 p_color)
        {
            // Colours only the containable and does not call the base method.
            _currentContainable.SetColor(p_color);
        }

        /// <summary>
        /// Set's the shape of our business object as a point.
        /// </summary>
        protected override void SetShapeAsPoint()
        {
            SetShapeSize(new Vector3(0.25f, 0.25f, 0.005f), false);
        }

        /// <summary>
        /// Destroy graphics.
        /// </summary>
        public override void Despawn()
        {
            // Destroys only the containable's GameObject, not this object.
            ClearContainer();
        }
    }
}

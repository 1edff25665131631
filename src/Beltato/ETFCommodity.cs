/*
 * Colors a commodity ETF's mesh shape and exposes its renderer; magenta is treated as an unset
 * color and replaced by the serialized default.
 */
using UnityEngine;

namespace Beltato
{
	public class ETFCommodity : BaseContainable
	{
		#region Fields

		[SerializeField] 
		private Color _defaultColor = new Color32(109, 181, 201, 255);
		
		private Color _currentShapeColor;
		
		#endregion
		
		#region Public methods
		
		public override MeshRenderer GetShapeRenderer()
		{
			return _shapeRenderer;
		}

		public override void SetColor(Color p_color)
		{
            // Magenta acts as a "no color" marker passed in by callers.
            if (p_color == Color.magenta)
            {
	            p_color = _defaultColor;
            }
			
			_currentShapeColor = p_color;
			
			_shapeRenderer.material.color = p_color;
		}
		
		#endregion
	}
}

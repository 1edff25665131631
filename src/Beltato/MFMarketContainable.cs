/*
 * Chooses the renderer that shows a fund's market. CASH uses the sprite with a white material, and
 * every other market uses the mesh through base initialization. The unused renderer's object is
 * deactivated.
 */
using UnityEngine;

namespace Beltato
{
	public class MFMarketContainable : MarketBasedContainable
	{
		#region Fields

		[SerializeField] 
		private SpriteRenderer _spriteRenderer;
		
		[SerializeField] 
		private MeshRenderer _meshRenderer;
		
		#endregion

		#region Public methods

		public override void AInitialize(MarketType p_marketType)
		{ 
			if (p_marketType != MarketType.CASH)
			{
				_meshRenderer.gameObject.SetActive(true);
				_marketShapeRenderer = _meshRenderer;
				base.AInitialize(p_marketType);
				_spriteRenderer.gameObject.SetActive(false);
			}
			else
			{
				_marketShapeRenderer = _spriteRenderer;
				// The CASH path never calls base initialization.
				_marketShapeRenderer.material.color = Color.white;
				_spriteRenderer.gameObject.SetActive(true);
				_meshRenderer.gameObject.SetActive(false);
			}
		}
		
		#endregion
	}
}

/*
 * Writes a value into the _Radius float of the referenced Image's material.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.Hub
{
    public class BlurRadiusSet : MonoBehaviour, IBlurRadiusSet
    {
        [SerializeField] private Image _image;

        public void SetBlurRadius(float p_value)
		{
            _image.material.SetFloat("_Radius", p_value);
		}
    }
}

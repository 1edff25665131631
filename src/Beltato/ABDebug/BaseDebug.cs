namespace Beltato.ABDebug
{
    using UnityEngine;
    /// <summary>
    /// Base of the IMGUI debug panels: off until Enable, and a helper for a plain colour texture.
    /// </summary>
    public abstract class BaseDebug : IDebug
    {
        public bool IsActive { get; private set; }

        public abstract void Update();

        public void Enable()
        {
            IsActive = true;
        }

        public void Disable()
        {
            IsActive = false;
        }

        /// <summary>
        /// A p_width by p_height texture filled with p_color, for a style's background.
        /// </summary>
        protected Texture2D MakeTex(int p_width, int p_height, Color p_color)
        {
            Color[] l_pixels = new Color[p_width * p_height];
            for (int i = 0; i < l_pixels.Length; i++)
            {
                l_pixels[i] = p_color;
            }

            Texture2D l_texture = new Texture2D(p_width, p_height);
            l_texture.SetPixels(l_pixels);
            l_texture.Apply();
            return l_texture;
        }
    }
}

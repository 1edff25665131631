// Stand-in for the PDF renderer library (Paroxe.PdfRenderer, built on PDFium). Rendering is not
// rebuilt: a page renders to a blank placeholder texture.
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFRenderer
    {
        public Texture2D RenderPageToTexture(PDFPage p_page, int p_width, int p_height)
        {
            return new Texture2D(p_width, p_height);
        }
    }
}

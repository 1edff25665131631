// Stand-in for the PDF renderer library (Paroxe.PdfRenderer, built on PDFium): one page of a document.
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFPage
    {
        private readonly Vector2 _size;

        internal PDFPage(int p_pageIndex, Vector2 p_size)
        {
            PageIndex = p_pageIndex;
            _size = p_size;
        }

        public int PageIndex { get; private set; }

        /// <summary>Width and height in points, from the page's MediaBox.</summary>
        public Vector2 GetPageSize()
        {
            return _size;
        }
    }
}

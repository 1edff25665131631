/*
 * Base for the PDF viewer's states. It supplies empty input and render hooks for subclasses, a
 * page renderer backed by a cache, and the sizing rule that fits a page into the area given by the
 * subclass's render size. Tall and square pages fill the area width. Wide pages are fitted to
 * whichever side of the area limits them.
 */
using System.Collections.Generic;
using UnityEngine;
using Paroxe.PdfRenderer;
using Albeza;

namespace Beltato.PDFContent.View
{
    public abstract class PDFViewBaseState : MonoBehaviourState<PDFViewStateType>
    {
        /// <summary>
        /// Subclasses override this with their area size. Sizing divides by its height.
        /// </summary>
        protected virtual Vector2 _pdfRenderSize => Vector2.zero;

        public virtual void DisableInteractions() { }
        public virtual void EnableInterections() { }
        public virtual void ClearState() { }
        public virtual void HandleRender(PDFPage[] p_pdfPages, int p_currentPage, PDFRenderer p_pdfRenderer) { }
        public virtual Texture2D GeneratePDFTexture(PDFPage p_pdfPage, Vector2 p_pdfImageSize, Dictionary<int, Texture2D> p_dictPageTextureCache, PDFRenderer p_pdfRenderer)
        {
            Texture2D __imageResult = null;
            // Returns the cached texture when the index is present, so each page index is rendered
            // at most once per dictionary. A null page returns null.
            if (p_pdfPage != null && !p_dictPageTextureCache.TryGetValue(p_pdfPage.PageIndex, out __imageResult))
            {
                // Sizes are rounded to whole pixels before rendering.
                __imageResult = p_pdfRenderer.RenderPageToTexture(p_pdfPage, Mathf.RoundToInt(p_pdfImageSize.x), Mathf.RoundToInt(p_pdfImageSize.y));
                p_dictPageTextureCache.Add(p_pdfPage.PageIndex, __imageResult);
            }
            return __imageResult;
        }

        /// <summary>
        /// A square page counts as not wide.
        /// </summary>
        protected bool PDFPageIsWide(PDFPage p_pdfPage) => p_pdfPage.GetPageSize().x > p_pdfPage.GetPageSize().y;

        public Vector2 GetImageSizeForPDFPage(PDFPage p_pdfPage)
        {
            float __scrollAreaAspectRatio = _pdfRenderSize.x / _pdfRenderSize.y;
            float __pdfPageAspectRatio    = p_pdfPage.GetPageSize().x / p_pdfPage.GetPageSize().y;

            if (!PDFPageIsWide(p_pdfPage))
            {
                // A page that is not wide takes the full area width and a height of width divided by
                // the page's aspect ratio, e.g. an 800 wide area and a 0.75 page give 800x1066.67.
                return GetNormalSizePDFPage(1f / __pdfPageAspectRatio, _pdfRenderSize);
            }
            else
            {
                return GetWideSizePDFPage(__scrollAreaAspectRatio, __pdfPageAspectRatio, _pdfRenderSize);
            }
        }

        protected virtual Vector2 GetWideSizePDFPage(float p_scrollAreaAspectRatio, float p_pdfPageAspectRatio, Vector2 p_rect)
        {
            Vector2 __imageSize;
            // A page whose aspect ratio is no larger than the area's is fitted to the height. For
            // example, an 800x600 area (1.33) and a page of 1.2 give 720x600. A page of 1.5 takes
            // the else branch and gives 800x533.33.
            if (p_pdfPageAspectRatio <= p_scrollAreaAspectRatio)
            {
                __imageSize = new Vector2(p_rect.y * p_pdfPageAspectRatio, p_rect.y);
            }
            else
            {
                __imageSize = new Vector2(p_rect.x, p_rect.x / p_pdfPageAspectRatio);
            }
            return __imageSize;
        }

        protected virtual Vector2 GetNormalSizePDFPage(float p_pageHeightToWidthRatio, Vector2 p_size) { return new Vector2(p_size.x, p_size.x * p_pageHeightToWidthRatio); }

        public virtual void HandleClick(Vector2 p_clickPosition, Canvas p_pdfCanvas) { }
        public virtual void HandleDrag(Vector2 p_startingPos, Vector2 p_currentPos, Canvas p_pdfCanvas) { }
        public virtual void HandleStartDrag(Vector2 p_startingPos, Canvas p_pdfCanvas) { }
    }
}

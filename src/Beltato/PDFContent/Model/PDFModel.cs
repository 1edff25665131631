/*
 * Holds a PDF's source address, title, loaded document and current page index, and serves pages by
 * index. Loading fetches the file bytes, then builds the document and reads every page into an
 * array before the callback reports the result. Page lookups use that array once it exists and ask
 * the document directly before then. Out-of-range indices give null from the page getters, while
 * LoadPDFPage reports them by returning false.
 */
using System;

using Paroxe.PdfRenderer;
using Beltato.Backend.Connector;

namespace Beltato.PDFContent.Model
{
	public class PDFModel
	{
        private string _pdfFileURL;

        public PDFDocument pdfDocument { get; private set; }
        public int pdfCurrentPageIndex { get; private set; }
        /// <summary>
        /// Zero when no document is loaded.
        /// </summary>
        public int pdfPageCount => pdfDocument?.GetPageCount() ?? 0;
        /// <summary>
        /// With no document, the count is 0 and index 0 meets 0 &gt;= -1, so this reads true; with
        /// 12 pages it becomes true at index 11.
        /// </summary>
        public bool isPDFLastPage => pdfCurrentPageIndex >= pdfPageCount - 1;
        public string pdfTitle { get; private set; }
        public PDFPage pdfCurrentPage => GetPage(pdfCurrentPageIndex);
        /// <summary>
        /// Null on the last page, because the next index is out of range.
        /// </summary>
        public PDFPage pdfNextPage => GetPage(pdfCurrentPageIndex + 1);
        public PDFPage[] pdfAllPages { get; private set; }

        public PDFModel(string p_pdfTitle, string p_pdfFileURL)
        {
            _pdfFileURL = p_pdfFileURL;
            pdfTitle = p_pdfTitle;
        }

        public void LoadPDFDocument(string p_pdfFileURL, Action<bool> p_callbackFinish)
        {
            _pdfFileURL = p_pdfFileURL;
            LoadPDFDocument(p_callbackFinish);
        }

		/// <summary>
		/// The load runs through a Albeza thread, and the callback fires from its second delegate with
		/// the fetch result even when no document was built.
		/// </summary>
		public void LoadPDFDocument(Action<bool> p_callbackFinish)
		{
            BeltatoBackend.instance.FileStreamManager.GetPDFFileBytes(_pdfFileURL, (p_src, p_eventArgs) =>
            {
                Albeza.Thread.StartThread(() =>
                {
                    if (p_eventArgs.IsSuccess)
                    {
                        pdfDocument = new PDFDocument(p_eventArgs.PDFFileBytes);
                        // A newly built document always starts at the first page.
                        pdfCurrentPageIndex = 0;

                        LoadAllPages();
                    }
                },
                () => 
                {
                    p_callbackFinish?.Invoke(p_eventArgs.IsSuccess);
                });
            });
		}

        private void LoadAllPages()
        {
            if (pdfDocument == null)
                return;

            // Every page is read once up front, so later lookups index this array instead of the
            // document.
            pdfAllPages = new PDFPage[pdfDocument.GetPageCount()];

            for (int i = 0; i < pdfAllPages.Length; i++)
            {
                pdfAllPages[i] = pdfDocument.GetPage(i);
            }
        }

		/// <summary>
		/// Valid indices run from 0 to page count minus 1. Any other index leaves the current page
		/// unchanged and returns false.
		/// </summary>
		public bool LoadPDFPage(int p_pageIndex)
		{
            if (p_pageIndex >= 0 && p_pageIndex < pdfDocument.GetPageCount())
            {
				pdfCurrentPageIndex = p_pageIndex;
				return true;
            }

			return false;
		}

        private PDFPage GetPage(int p_pageIndex)
        {
            if (pdfDocument == null)
                return null;

            if (pdfAllPages == null)
            {
                if (p_pageIndex >= 0 && p_pageIndex < pdfDocument.GetPageCount())
                    return pdfDocument.GetPage(p_pageIndex);

                return null;
            }

            if (p_pageIndex >= 0 && p_pageIndex < pdfAllPages.Length)
                return pdfAllPages[p_pageIndex];

            return null;
        }

        /// <summary>
        /// Returns the previous, current and next pages in that order, with null in any slot whose
        /// index is out of range; for index 0, the first slot is null.
        /// </summary>
        public PDFPage[] GetReadingRange(int p_currentPageIndex)
        {
            return new PDFPage[]
            {
                GetPage(p_currentPageIndex - 1),
                GetPage(p_currentPageIndex),
                GetPage(p_currentPageIndex + 1)
            };
        }
	}
}

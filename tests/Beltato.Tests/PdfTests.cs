using System;
using System.IO;
using Beltato.GameServer;
using Beltato.PDFContent.Model;
using Xunit;

namespace Beltato.Tests
{
    public class PdfTests
    {
        // A lesson PDF that the TOC names by URL: PDFModel fetches it through the backend's FileStreamManager and counts its pages.
        [Fact]
        public void ALessonPdfIsFetchedAndItsPagesCounted()
        {
            TestSupport.FreshEngine();
            int __port = TestSupport.FreePort();
            using var __server = GameServerHost.Start(__port, Path.Combine(AppContext.BaseDirectory, "Data"));
            BeltatoBackend.instance.Initialize();

            var __model = new PDFModel("Lesson", "http://127.0.0.1:" + __port + "/files/lesson.pdf");
            bool? __loaded = null;
            __model.LoadPDFDocument(p_isSuccess => __loaded = p_isSuccess);
            TestSupport.RunUntil(() => __loaded != null);
            Assert.True(__loaded);
            Assert.Equal(2, __model.pdfPageCount);
        }
    }
}

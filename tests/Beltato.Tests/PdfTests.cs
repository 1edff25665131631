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
            string __root = TestSupport.FreshEngine();
            string __serverFolder = Path.Combine(__root, "server");
            Directory.CreateDirectory(Path.Combine(__serverFolder, "files"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "lesson.pdf"), Path.Combine(__serverFolder, "files", "lesson.pdf"));
            int __port = TestSupport.FreePort();
            using var __server = GameServerHost.Start(__port, __serverFolder);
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

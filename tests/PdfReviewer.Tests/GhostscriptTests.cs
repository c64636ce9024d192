using System.IO;
using Xunit;

namespace PdfReviewer.Tests
{
    public class GhostscriptTests
    {
        [Fact]
        public void GhostscriptRendersEveryPageOrTheRangeAsked()
        {
            string pdfPath = TestPdf.Create();
            string all = FileSystemUtility.CreateNewTempDirectory("PdfReviewer-Tests-");
            string range = FileSystemUtility.CreateNewTempDirectory("PdfReviewer-Tests-");

            Ghostscript.ConvertToPng(pdfPath, all, "Page-", null);
            Ghostscript.ConvertToPng(pdfPath, range, "Page-", 72, 2, 1, null);

            Assert.Equal(2, Directory.GetFiles(all, "Page-*.png").Length);
            Assert.Single(Directory.GetFiles(range, "Page-*.png"));
        }
    }
}

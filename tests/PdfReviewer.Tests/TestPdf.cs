using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PdfReviewer.Tests
{
    // A two-page A4 PDF (595 x 842 pt), unique to the run so that no earlier store answers:
    // page 1 "Hello World" at (72, 770) and "Second line" at (72, 750), Helvetica 12; page 2 "Page two" and a unique word.
    static class TestPdf
    {
        public const double Width = 595, Height = 842;

        public static string Create()
        {
            string directory = Path.Combine(Path.GetTempPath(), "PdfReviewer-Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            string header = "%%MediaBox 0 0 595 842\n%%Font F1 Helvetica\n";
            File.WriteAllText(Path.Combine(directory, "1.txt"), header
                + "BT /F1 12 Tf 72 770 Td (Hello World) Tj ET\nBT /F1 12 Tf 72 750 Td (Second line) Tj ET\n");
            File.WriteAllText(Path.Combine(directory, "2.txt"), header
                + "BT /F1 12 Tf 100 500 Td (Page two " + Guid.NewGuid().ToString("N") + ") Tj ET\n");
            string pdfPath = Path.Combine(directory, "Test.pdf");
            var process = Process.Start(new ProcessStartInfo("mutool", "create -o \"" + pdfPath + "\" 1.txt 2.txt")
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
            });
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return pdfPath;
        }

        // Opens the PDF as Window1.LoadPdfDocumentThreadMain does
        public static DocumentContext Load(string pdfPath)
        {
            var editor = new PdfEditor();
            editor.Load(pdfPath);
            string storedPath = StorageManager.StorePdf(pdfPath);
            var document = new Document()
            {
                FilePath = pdfPath,
                StoredPdfPath = storedPath,
                OriginalFileHash = StorageManager.ComputeHash(storedPath),
                PageImagePaths = StorageManager.GetPdfImageFiles(storedPath, null).ToList(),
                OcrDocument = StorageManager.PerformTextExtraction(storedPath, new PdfEditor(storedPath).GetPagesBounds(), null),
            };
            return new DocumentContext() { Document = document, Review = new Review() };
        }

        public static SelectionPoint Point(int page, double xPoints, double yPoints)
        {
            return new SelectionPoint(page, xPoints / Width, (Height - yPoints) / Height);
        }

        // Within 3 pt of a position given in PDF points
        public static void AssertNear(double expectedPoints, double actualFraction, double pageSize)
        {
            Assert.InRange(actualFraction * pageSize, expectedPoints - 3, expectedPoints + 3);
        }
    }
}

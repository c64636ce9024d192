using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PdfReviewer.Tests
{
    public class SaveTests
    {
        const string LongNote = "Alpha bravo charlie delta echo foxtrot golf hotel india juliett kilo lima mike\n\nnovember\nlastword";

        // Saves as Window1.SaveToPdfDocument does
        static string Save(DocumentContext context)
        {
            var info = new PdfEmbeddedInfo();
            info.Version = 1;
            info.Annotated = true;
            info.OriginalFileHash = context.Document.OriginalFileHash;
            info.Review = context.Review;
            info.OriginalFileData = File.ReadAllBytes(context.Document.StoredPdfPath);
            var editor = new PdfEditor(context.Document.StoredPdfPath);
            editor.Annotate(info, context.Document);
            string path = Path.Combine(Path.GetDirectoryName(context.Document.FilePath), "Test-Reviewed.pdf");
            editor.Save(path);
            return path;
        }

        static OcrImage ReadText(string pdfPath, int pageIndex)
        {
            string directory = Path.Combine(Path.GetDirectoryName(pdfPath), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            var page = Ocr.ProcessViaTextExtraction(directory, pdfPath, new PdfEditor(pdfPath).GetPagesBounds(), null).Pages[pageIndex];
            page.Refresh();
            return page;
        }

        static OcrRectangle FindLine(OcrImage page, string word)
        {
            var line = page.Lines.Single(characters => string.Concat(characters.Select(character => character.Text)).Contains(word));
            return Ocr.GetBounds(line);
        }

        [Fact]
        public void ASavedReviewWidensThePagesDrawsTheNotesAndEmbedsTheReview()
        {
            var context = TestPdf.Load(TestPdf.Create());
            context.Review.Notes.Add(new Note()
            {
                Text = LongNote,
                Selection = new TextSelection() { Beginning = TestPdf.Point(0, 104, 775), Ending = TestPdf.Point(0, 140, 775) },
            });
            context.Review.Notes.Add(new Note()
            {
                Text = "zulu",
                Selection = new RectangleSelection() { Page = 0, Left = 0.1, Top = 0.08, Width = 0.05, Height = 0.01 },
            });

            string savedPath = Save(context);

            var editor = new PdfEditor(savedPath);
            Assert.All(editor.GetPagesBounds(), bounds => Assert.Equal(TestPdf.Width + 150, bounds.Width));
            var info = editor.GetEmbeddedInfo();
            Assert.Equal(1, info.Version);
            Assert.True(info.Annotated);
            Assert.Equal(context.Document.OriginalFileHash, info.OriginalFileHash);
            Assert.Equal(File.ReadAllBytes(context.Document.StoredPdfPath), info.OriginalFileData);
            Assert.Equal(new[] { LongNote, "zulu" }, info.Review.Notes.Select(note => note.Text));
            Assert.IsType<TextSelection>(info.Review.Notes[0].Selection);
            Assert.Equal(0.08, Assert.IsType<RectangleSelection>(info.Review.Notes[1].Selection).Top);

            // Both notes are anchored on the first line: the second starts below the last wrapped line of the first
            var page = ReadText(savedPath, 0);
            var first = FindLine(page, "Alpha");
            var last = FindLine(page, "lastword");
            var second = FindLine(page, "zulu");
            Assert.True(last.Top > first.Bottom);
            Assert.True(second.Top > last.Bottom);
        }

        [Fact]
        public void AReviewedPdfReopensFromItsOriginalAndDeannotates()
        {
            var context = TestPdf.Load(TestPdf.Create());
            context.Review.Notes.Add(new Note() { Text = "zulu", Selection = new RectangleSelection() { Page = 1, Width = 0.5, Height = 0.5 } });
            string savedPath = Save(context);
            var info = new PdfEditor(savedPath).GetEmbeddedInfo();

            Assert.Equal(StorageManager.GetStoredPdfWithHash(info.OriginalFileHash), StorageManager.StorePdf(info.OriginalFileData));
            Assert.Throws<Exception>(() => StorageManager.StorePdf(savedPath));

            Directory.Delete(Path.GetDirectoryName(context.Document.StoredPdfPath), true);
            Assert.Null(StorageManager.GetStoredPdfWithHash(info.OriginalFileHash));
            string deannotatedPath = StorageManager.DeannotateAndStorePdf(savedPath);

            Assert.Equal(StorageManager.GetStoredPdfWithHash(info.OriginalFileHash), deannotatedPath);
            var deannotated = new PdfEditor(deannotatedPath);
            Assert.All(deannotated.GetPagesBounds(), bounds => Assert.Equal(TestPdf.Width, bounds.Width));
            Assert.False(deannotated.GetEmbeddedInfo().Annotated);
            Assert.Contains(ReadText(savedPath, 1).Characters, character => character.Text == "z");
            Assert.DoesNotContain(ReadText(deannotatedPath, 1).Characters, character => character.Text == "z");
        }
    }
}

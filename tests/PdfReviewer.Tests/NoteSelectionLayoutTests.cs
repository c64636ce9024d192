using System.Linq;
using System.Windows;
using Xunit;

namespace PdfReviewer.Tests
{
    public class NoteSelectionLayoutTests
    {
        static RectangleSelection Rectangle(int page, double left, double top)
        {
            return new RectangleSelection() { Page = page, Left = left, Top = top, Width = 0.25, Height = 0.125 };
        }

        [Fact]
        public void ANoteOnARectangleCoversItAndIsAnchoredAtItsRightBottom()
        {
            var layout = NoteSelectionLayout.Create(Rectangle(1, 0.5, 0.25), new Document());

            Assert.Equal(1, layout.AnchorPage);
            Assert.Equal(new Point(0.75, 0.375), layout.Anchor);
            Assert.Null(layout.GetPageSelectionLayout(0));
            Assert.Equal(new Rect(0.5, 0.25, 0.25, 0.125), Assert.Single(layout.GetPageSelectionLayout(1).Rectangles));
        }

        [Fact]
        public void ACompositeSelectionKeepsEachPagesRectanglesAndTheLastAnchor()
        {
            var selection = new CompositeSelection();
            selection.Selections.Add(Rectangle(1, 0.125, 0.5));
            selection.Selections.Add(Rectangle(0, 0.5, 0.75));
            selection.Selections.Add(Rectangle(1, 0.5, 0.25));

            var layout = NoteSelectionLayout.Create(selection, new Document());

            Assert.Equal(new[] { 1, 0 }, layout.PageSelections.Select(page => page.Page));
            Assert.Equal(2, layout.GetPageSelectionLayout(1).Rectangles.Count);
            Assert.Equal(new Rect(0.5, 0.75, 0.25, 0.125), Assert.Single(layout.GetPageSelectionLayout(0).Rectangles));
            Assert.Equal(1, layout.AnchorPage);
            Assert.Equal(new Point(0.375, 0.625), layout.Anchor);

            // A text sub-selection that covers no text adds nothing
            var document = new Document() { OcrDocument = new OcrDocument() };
            document.OcrDocument.Pages.Add(new OcrImage());
            selection = new CompositeSelection();
            selection.Selections.Add(Rectangle(0, 0.5, 0.75));
            selection.Selections.Add(new TextSelection() { Beginning = new SelectionPoint(0, 0, 0), Ending = new SelectionPoint(0, 1, 1) });

            layout = NoteSelectionLayout.Create(selection, document);

            Assert.Equal(new Rect(0.5, 0.75, 0.25, 0.125), Assert.Single(Assert.Single(layout.PageSelections).Rectangles));
        }
    }
}

/*
 * Shows one page image with three layers on top: a canvas for the live selection, a side panel of
 * note controls for the notes anchored on this page, and an overlay canvas with red dashed leader
 * lines from each note's anchor to its control, plus that note's highlighted selection. Mouse
 * input on the page becomes page-relative fractional points that go to the assigned SelectionTool,
 * and its SelectionUpdated and CursorUpdated events come back here to redraw the selection and set
 * the cursor. Refresh rebuilds the note controls from DocumentContext and PageIndex, so both must
 * be set before it runs. The overlay is redrawn only after the notes panel reports a
 * rearrangement. Note edits are written back to the Note and mark the review modified, and
 * keyboard focus on a note is mirrored into the parent window's selected note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace PdfReviewer
{
    // Displays a page image and additional content.
    public partial class PageView : UserControl
    {
        public PageView()
        {
            InitializeComponent();
        }

        public Window1 ParentWindow { get; set; }
        public DocumentContext DocumentContext { get; set; }
        public int PageIndex { get; set; }

        internal SelectionTool SelectionTool
        {
            get { return m_selectionTool; }
            set
            {
                // Detaches the handlers from the previous tool so it can no longer redraw this
                // page or change its cursor.
                if (m_selectionTool != null)
                {
                    m_selectionTool.SelectionUpdated -= OnSelectionUpdated;
                    m_selectionTool.CursorUpdated -= OnSelectionCursorUpdate;
                }

                m_selectionTool = value;

                m_selectionTool.SelectionUpdated += OnSelectionUpdated;
                m_selectionTool.CursorUpdated += OnSelectionCursorUpdate;

                // Clears any selection drawn by the previous tool and resets the cursor, because
                // the new tool has not reported a selection yet.
                RedrawSelection(null);
                this.Cursor = Cursors.Arrow;
            }
        }

        private void OnSelectionUpdated(object sender, SelectionEventArgs e)
        {
            RedrawSelection(e.Selection);
        }

        private void OnSelectionCursorUpdate(object sender, CursorEventArgs e)
        {
            this.Cursor = e.Cursor;
        }

        public void Refresh()
        {
            // Only TextChanged is detached here before the controls are removed from the panel.
            foreach (NoteControl noteControl in rightNotesPanel.Children)
            {
                noteControl.TextChanged -= OnNoteControlTextChanged;
            }

            rightNotesPanel.Children.Clear();

            if (DocumentContext == null)
            {
                return;
            }

            pageImage.Source = new BitmapImage(new Uri(DocumentContext.Document.PageImagePaths[PageIndex], UriKind.RelativeOrAbsolute));

            // Sorting by anchor Y adds the note controls to the panel from the top of the page
            // downward.
            List<Note> notes = DocumentContext.Review.Notes.OrderBy(note => NoteSelectionLayout.Create(note.Selection, DocumentContext.Document).Anchor.Y).ToList();

            foreach (Note note in notes)
            {
                NoteSelectionLayout noteSelectionLayout = DocumentContext.NoteSelectionLayouts[note];
                // Only notes whose anchor lies on this page get a control, even if their selection
                // covers other pages as well.
                if (noteSelectionLayout.AnchorPage == PageIndex)
                {
                    NoteControl noteControl = new NoteControl() { Note = note, AnchorPercentTop = noteSelectionLayout.Anchor.Y };
                    noteControl.TextChanged += OnNoteControlTextChanged;
                    noteControl.PreviewGotKeyboardFocus += OnNoteControlPreviewGotKeyboardFocus;
                    noteControl.PreviewLostKeyboardFocus += OnNoteControlPreviewLostKeyboardFocus;
                    rightNotesPanel.Children.Add(noteControl);
                }
            }

            // Asks the panel to measure and arrange again so the new controls are positioned,
            // which in turn fires LayoutUpdated.
            rightNotesPanel.InvalidateMeasure();
            rightNotesPanel.InvalidateArrange();
        }

        private void pageGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OnMouseEvent(sender, e);
        }

        private void pageGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            OnMouseEvent(sender, e);
        }

        private void pageGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            OnMouseEvent(sender, e);
        }

        private void OnMouseEvent(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(pageCanvas);

            // Events outside the canvas bounds are dropped entirely, including button changes, so
            // the tool only receives points inside the page.
            if (point.X < 0.0 || point.Y < 0.0 ||
                point.X >= pageCanvas.ActualWidth || point.Y >= pageCanvas.ActualHeight)
            {
                return;
            }

            // Preview mouse events carry the current button state, so comparing it with the last
            // seen state turns it into exactly one down or one up call per change; moves are
            // forwarded on every event, after any down or up.
            if (e.LeftButton != m_lastLeftMouseButtonState)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    SelectionTool.OnMouseLeftButtonDown(GetSelectionPoint(point));
                }
                else
                {
                    SelectionTool.OnMouseLeftButtonUp(GetSelectionPoint(point));
                }

                m_lastLeftMouseButtonState = e.LeftButton;
            }

            SelectionTool.OnMouseMove(GetSelectionPoint(e.GetPosition(pageCanvas)));
        }

        private SelectionPoint GetSelectionPoint(Point point)
        {
            // Converts pixels into fractions of the canvas size so selections do not depend on
            // zoom; for example, (200, 250) on an 800 by 1000 canvas becomes (0.25, 0.25).
            return new SelectionPoint(PageIndex, point.X / pageCanvas.ActualWidth, point.Y / pageCanvas.ActualHeight);
        }

        private void RedrawSelection(Selection selection)
        {
            // The canvas holds only the live selection, so clearing it also removes the previous
            // drawing when the selection is null.
            pageCanvas.Children.Clear();

            if (selection != null)
            {
                NoteSelectionLayout selectionLayout = NoteSelectionLayout.Create(selection, DocumentContext.Document);

                if (selectionLayout != null)
                {
                    Path path = CreateSelectionPath(selectionLayout);
                    pageCanvas.Children.Add(path);
                }
            }
        }

        private static void SetRectangleCornerPoints(Rectangle rectangle, Point point1, Point point2)
        {
            Canvas.SetLeft(rectangle, Math.Min(point1.X, point2.X));
            Canvas.SetTop(rectangle, Math.Min(point1.Y, point2.Y));
            rectangle.Width = Math.Abs(point1.X - point2.X);
            rectangle.Height = Math.Abs(point1.Y - point2.Y);
        }

        private void rightNotesPanel_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires for many layout passes, so the overlay is rebuilt only when the
            // panel has flagged a rearrangement. The flag is reset first so that later passes skip
            // the redraw.
            if (rightNotesPanel.Rearranged)
            {
                rightNotesPanel.Rearranged = false;
                RedrawOverlayGraphics();

                // Rebuilding the controls loses their focus, so the parent window's selected note
                // is focused again after the rearrangement.
                if (ParentWindow.SelectedNote != null)
                {
                    SetNoteFocus(ParentWindow.SelectedNote);
                }
            }
        }

        private void OnNoteControlTextChanged(object sender, EventArgs e)
        {
            NoteControl noteControl = (NoteControl)sender;
            noteControl.Note.Text = noteControl.Text;
            // Every keystroke that changes the text marks the whole review as modified.
            DocumentContext.Review.OnModified();
        }

        private void SetNoteFocus(Note note)
        {
            foreach (NoteControl noteControl in rightNotesPanel.Children)
            {
                if (noteControl.Note == note)
                {
                    noteControl.FocusMe();
                    break;
                }
            }
        }

        private void OnNoteControlPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            NoteControl noteControl = (NoteControl)sender;
            ParentWindow.SelectedNote = noteControl.Note;
        }

        private void OnNoteControlPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            NoteControl noteControl = (NoteControl)sender;
            // Clears the selection only when it still points to this control's note, so it never
            // undoes a selection that another note already took.
            if (ParentWindow.SelectedNote == noteControl.Note)
            {
                ParentWindow.SelectedNote = null;
            }
        }

        private void RedrawOverlayGraphics()
        {
            pointersCanvas.Children.Clear();

            foreach (NoteControl noteControl in rightNotesPanel.Children)
            {
                OverlayGraphics overlayGraphics = CreateOverlayGraphics(noteControl);
                pointersCanvas.Children.Add(overlayGraphics.LinesPath);
                pointersCanvas.Children.Add(overlayGraphics.SelectionPath);
            }
        }

        private OverlayGraphics CreateOverlayGraphics(NoteControl noteControl)
        {
            OverlayGraphics overlayGraphics = new OverlayGraphics();
            double pageWidth = pageCanvas.ActualWidth;
            double pageHeight = pageCanvas.ActualHeight;
            // Left edge of the notes panel in overlay-canvas coordinates, found from the canvas
            // width minus the panel width and its right margin.
            double rightPanelLeft = pointersCanvas.ActualWidth - rightNotesPanel.ActualWidth - rightNotesPanel.Margin.Right;
            // The leader line runs horizontally to a point 30 pixels left of the panel, then
            // slants to the note control.
            double pointersCanvasRight = rightPanelLeft - 30;

            NoteSelectionLayout selectionLayout = NoteSelectionLayout.Create(noteControl.Note.Selection, DocumentContext.Document);

            if (selectionLayout.AnchorPage == PageIndex)
            {
                // The line ends 18 pixels below the note control's top, level with the start of
                // its content.
                Point noteControlPoint = new Point(rightPanelLeft + noteControl.ActualLeft, noteControl.ActualTop + 18);
                Point selectionTopPoint = new Point(selectionLayout.Anchor.X * pageWidth, selectionLayout.Anchor.Y * pageHeight);

                int lineWidthPixels = 3;
                PathGeometry pathGeometry = new PathGeometry();
                PathFigure pathFigure = new PathFigure();
                // Snaps the start X down to a multiple of 6, twice the dash length, so each line's
                // dash pattern begins in the same phase; for example, X = 100 gives 100 - 4 = 96.
                pathFigure.StartPoint = new Point(selectionTopPoint.X - selectionTopPoint.X % (lineWidthPixels * 2), selectionTopPoint.Y);
                pathFigure.Segments.Add(new LineSegment(new Point(pointersCanvasRight, selectionTopPoint.Y), true));
                pathFigure.Segments.Add(new LineSegment(noteControlPoint, true));
                pathGeometry.Figures.Add(pathFigure);

                overlayGraphics.LinesPath = new Path()
                {
                    Stroke = Brushes.Red,
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection(new double[] { lineWidthPixels, lineWidthPixels }),
                    Data = pathGeometry,
                };
            }

            // The selection highlight is drawn even when the anchor is on another page, so parts
            // of a multi-page selection still show here.
            overlayGraphics.SelectionPath = CreateSelectionPath(selectionLayout);

            return overlayGraphics;
        }

        private Path CreateSelectionPath(NoteSelectionLayout selectionLayout)
        {
            // Returns an empty Path when the selection has no rectangles on this page, which lets
            // callers add it to a canvas without checking.
            NoteSelectionLayoutForPage pageLayout = selectionLayout.GetPageSelectionLayout(PageIndex);
            Path path = new Path();
            if (pageLayout != null)
            {
                GeometryGroup geometryGroup = new GeometryGroup();
                // With the Nonzero rule, overlapping rectangles fill as one union instead of
                // leaving holes where they overlap.
                geometryGroup.FillRule = FillRule.Nonzero;

                foreach (Rect rect in pageLayout.Rectangles)
                {
                    geometryGroup.Children.Add(new RectangleGeometry(new Rect(rect.Left * pageCanvas.ActualWidth,
                                                                              rect.Top * pageCanvas.ActualHeight,
                                                                              rect.Width * pageCanvas.ActualWidth,
                                                                              rect.Height * pageCanvas.ActualHeight)));
                }

                // Alpha 64 gives a light translucent red, so the page text stays readable under
                // the highlight.
                path.Fill = new SolidColorBrush(Color.FromArgb(64, 255, 85, 85));
                path.Data = geometryGroup;
            }
            return path;
        }

        private SelectionTool m_selectionTool;
        /// <summary>
        /// Remembers the left button state from the last mouse event, so OnMouseEvent can tell when
        /// the button was pressed or released.
        /// </summary>
        private MouseButtonState m_lastLeftMouseButtonState;

        /// <summary>
        /// Pairs the leader lines with the selection highlight for one note; LinesPath stays null
        /// when the anchor is not on this page.
        /// </summary>
        private class OverlayGraphics
        {
            public Path LinesPath;
            public Path SelectionPath;
        }
    }
}

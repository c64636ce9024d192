/*
 * Stacks NoteControl children from top to bottom. Each child sits at the top it asks for, unless
 * that would overlap the child above; then it is pushed just below that child with a two-unit gap.
 * Measure and arrange repeat the same stacking walk, and arrange also records each child's final
 * position on the child.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PdfReviewer
{
    /// <summary>
    /// Interaction logic for NotesPanel.xaml
    /// </summary>
    public partial class NotesPanel : Panel
    {
		/// <summary>
		/// Set to true after each arrange pass, once every child's ActualLeft and ActualTop are
		/// current.
		/// </summary>
		public bool Rearranged { set; get; }
        private double m_spacing = 2;

        public NotesPanel()
        {
            InitializeComponent();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double calculatedHeight = 0;

            double desiredTop;
            double arrangedTop;
            // Every child must be a NoteControl; any other element makes this cast throw.
            foreach (NoteControl child in this.Children)
            {
                desiredTop = child.GetDesiredTop(1);
                // For example, a first note wanting top 10 with height 20 moves the running bottom
                // to 32, so a second note wanting top 15 is placed at 32.
                arrangedTop = Math.Max(calculatedHeight, desiredTop);

                child.Measure(new Size(availableSize.Width, availableSize.Height - calculatedHeight));

                calculatedHeight = Math.Min(availableSize.Height, arrangedTop + child.DesiredSize.Height + m_spacing);
            }

            // With unbounded space the panel asks for a width of 100 and the stacked height;
            // otherwise it takes all the space offered.
            var desiredSize = new Size(double.IsPositiveInfinity(availableSize.Width) ? 100 : availableSize.Width, double.IsPositiveInfinity(availableSize.Height) ? calculatedHeight : availableSize.Height);
            return desiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double calculatedHeight = 0;

            double desiredTop;
            double actualTop;
            Size desiredSize;
            Rect arrangeRect;
            foreach (NoteControl child in this.Children)
            {
                desiredTop = child.GetDesiredTop(finalSize.Height);
                actualTop = Math.Max(calculatedHeight, desiredTop);

                // A child's height is clipped to what remains below its top, and the running
                // bottom never passes the panel's height.
                desiredSize = new Size(finalSize.Width, Math.Min(child.DesiredSize.Height, finalSize.Height - actualTop));
                arrangeRect = new Rect(new Point(0, actualTop), desiredSize);
                child.Arrange(arrangeRect);
                child.ActualLeft = arrangeRect.Left;
                child.ActualTop = arrangeRect.Top;

                calculatedHeight = Math.Min(finalSize.Height, arrangeRect.Bottom + m_spacing);
            }

            this.Rearranged = true;
            return finalSize;
        }
    }
}

using System;
using System.Windows.Input;

namespace PdfReviewer
{
    class RectangleSelectionTool : SelectionTool
    {
        private SelectionPoint m_beginning;

        public override void OnMouseLeftButtonDown(SelectionPoint location)
        {
            m_beginning = location;

            EventUtility.RaiseEvent(this, SelectionUpdated, new SelectionEventArgs(CreateSelection(location)));
        }

        public override void OnMouseLeftButtonUp(SelectionPoint location)
        {
            if (m_beginning == null)
                return;

            RectangleSelection selection = CreateSelection(location);

            m_beginning = null;

            if (selection.Width > 0 && selection.Height > 0)
                EventUtility.RaiseEvent(this, SelectionFinished, new SelectionEventArgs(selection));
        }

        public override void OnMouseMove(SelectionPoint location)
        {
            EventUtility.RaiseEvent(this, CursorUpdated, new CursorEventArgs(m_cursor));

            if (m_beginning == null)
                return;

            EventUtility.RaiseEvent(this, SelectionUpdated, new SelectionEventArgs(CreateSelection(location)));
        }

        private RectangleSelection CreateSelection(SelectionPoint ending)
        {
            return new RectangleSelection()
            {
                Page = m_beginning.Page,
                Left = Math.Min(m_beginning.X, ending.X),
                Top = Math.Min(m_beginning.Y, ending.Y),
                Width = Math.Abs(ending.X - m_beginning.X),
                Height = Math.Abs(ending.Y - m_beginning.Y)
            };
        }

        private System.Windows.Input.Cursor m_cursor = Cursors.Cross;

        #region SelectionTool Members

        public override event EventHandler<SelectionEventArgs> SelectionUpdated;

        public override event EventHandler<SelectionEventArgs> SelectionFinished;

        public override event EventHandler<CursorEventArgs> CursorUpdated;

        #endregion
    }
}

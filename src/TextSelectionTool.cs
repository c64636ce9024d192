/*
 * Turns left-button drags into text selections that run from the press point to the current or
 * release point. A press starts a selection and raises SelectionUpdated, and each move during the
 * drag replaces it and raises SelectionUpdated again. A release raises SelectionFinished and
 * clears the drag. Every move also raises CursorUpdated with the I-beam cursor.
 */
using System;
using System.Windows.Input;

namespace PdfReviewer
{
    class TextSelectionTool : SelectionTool
    {
        /// <summary>
        /// Non-null only between a press and the matching release, so it marks a drag in progress.
        /// </summary>
        private TextSelection m_selection;
        
        public override void OnMouseLeftButtonDown(SelectionPoint location)
        {
            m_selection = new TextSelection()
                {
                    Beginning = location,
                    Ending = location
                };

            EventUtility.RaiseEvent(this, SelectionUpdated, new SelectionEventArgs(m_selection));
        }

        public override void OnMouseLeftButtonUp(SelectionPoint location)
        {
            // A release with no press tracked since the last release is ignored.
            if (m_selection == null)
                return;

            TextSelection selection = new TextSelection()
                {
                    Beginning = m_selection.Beginning,
                    Ending = location
                };

            // Cleared before raising, so the tool is idle when handlers run.
            m_selection = null;

            EventUtility.RaiseEvent(this, SelectionFinished, new SelectionEventArgs(selection));
        }

        public override void OnMouseMove(SelectionPoint location)
        {
            // Raised on every move, whether dragging or not, before the drag check.
            EventUtility.RaiseEvent(this, CursorUpdated, new CursorEventArgs(m_cursor));

            if (m_selection == null)
                return;

            // A new object each time, so this tool never changes selections it already passed to
            // handlers.
            m_selection = new TextSelection()
            {
                Beginning = m_selection.Beginning,
                Ending = location
            };

            EventUtility.RaiseEvent(this, SelectionUpdated, new SelectionEventArgs(m_selection));
        }

        private System.Windows.Input.Cursor m_cursor = Cursors.IBeam;

        #region SelectionTool Members

        public override event EventHandler<SelectionEventArgs> SelectionUpdated;

        public override event EventHandler<SelectionEventArgs> SelectionFinished;

        public override event EventHandler<CursorEventArgs> CursorUpdated;

        #endregion
    }
}

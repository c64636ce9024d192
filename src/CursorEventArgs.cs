/*
 * Event data carrying one Cursor, which selection tools send through CursorUpdated.
 */
using System;
using System.Windows.Input;

namespace PdfReviewer
{
    class CursorEventArgs : EventArgs
    {
        public Cursor Cursor { get; private set; }

        public CursorEventArgs(Cursor cursor)
        {
            this.Cursor = cursor;
        }
    }
}

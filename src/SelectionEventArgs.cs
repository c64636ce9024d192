/*
 * Event data carrying one Selection for the SelectionUpdated and SelectionFinished events.
 */
using System;

namespace PdfReviewer
{
    class SelectionEventArgs : EventArgs
    {
        public Selection Selection { get; private set; }

        public SelectionEventArgs(Selection selection)
        {
            this.Selection = selection;
        }
    }
}

/*
 * Holds a loaded document, its review, a review-dirty flag and per-note selection layouts; the
 * constructor starts the layout map empty, not null.
 */
using System.Collections.Generic;

namespace PdfReviewer
{
    public class DocumentContext
    {
        public DocumentContext()
        {
            NoteSelectionLayouts = new Dictionary<Note, NoteSelectionLayout>();
        }

        public Document Document { get; set; }
        public Review Review { get; set; }
        public bool IsReviewDirty { get; set; }
        public Dictionary<Note, NoteSelectionLayout> NoteSelectionLayouts { get; set; }
    }
}

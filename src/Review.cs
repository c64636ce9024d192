using System;
using System.Collections.Generic;

namespace PdfReviewer
{
    public class Review
    {
        public List<Note> Notes { get; set; }

        public event EventHandler Modified;

        public Review()
        {
            this.Notes = new List<Note>();
        }

        public void OnModified()
        {
            this.Modified?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Note
    {
        public string Text { get; set; }
        public Selection Selection { get; set; }
    }
}

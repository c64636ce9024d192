/*
 * Holds one reviewed PDF's state (source path, stored copy, hash, per-page image paths, annotation
 * flag) plus OCR results whose pages refresh together.
 */
using System.Collections.Generic;
using System.Windows;

namespace PdfReviewer
{
    public class Document
    {
        public string FilePath { get; set; }
        public string StoredPdfPath { get; set; }
        public byte[] OriginalFileHash { get; set; }
        public List<string> PageImagePaths { get; set; }
        public bool IsAnnotated { get; set; }
        public OcrDocument OcrDocument { get; set; }

        /// <summary>
        /// Starts with an empty list so page image paths can be added without a null check.
        /// </summary>
        public Document()
        {
            this.PageImagePaths = new List<string>();
        }
    }

    public class OcrDocument
    {
        public List<OcrImage> Pages { get; set; }

        public OcrDocument()
        {
            Pages = new List<OcrImage>();
        }

        /// <summary>
        /// Refreshes each page in list order; an empty list does nothing.
        /// </summary>
        public void Refresh()
        {
            foreach (var page in this.Pages)
            {
                page.Refresh();
            }
        }
    }
}

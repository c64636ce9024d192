/*
 * Callback type that reports how many pages have been converted so far.
 */
namespace PdfReviewer
{
    public delegate void GhostscriptProgressDelegate(int pagesConvertedCount);
}

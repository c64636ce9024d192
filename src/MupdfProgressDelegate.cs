/*
 * Callback that receives the count of pages converted so far.
 */
namespace PdfReviewer
{
    public delegate void MupdfProgressDelegate(int pagesConvertedCount);
}

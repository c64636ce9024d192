using System.Runtime.ConstrainedExecution;

namespace PdfReviewer
{
    public delegate void MupdfProgressDelegate(int pagesConvertedCount);
}

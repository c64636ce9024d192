using System.Runtime.ConstrainedExecution;

namespace PdfReviewer
{
    public delegate void GhostscriptProgressDelegate(int pagesConvertedCount);
}

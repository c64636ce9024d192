/*
 * Progress is reported as a completed portion; tasks take an argument plus that callback.
 */
namespace PdfReviewer
{
    public delegate void ProgressDelegate(double portionCompleted);
    public delegate void ProgressNotifyingTask(object argument, ProgressDelegate progressDelegate);
}

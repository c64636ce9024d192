/*
 * Renders PDF pages to numbered PNG files by running the Ghostscript console executable through
 * Shell.Execute, and can report progress while it runs. ConvertToPng builds the command line. When
 * a progress delegate is given, it starts a GhostscriptProgressMonitorer before the process and
 * stops it in a finally block, so the polling thread is joined even if execution throws. The
 * monitor counts matching PNG files in the destination directory every 250 ms. It calls the
 * delegate whenever that count grows, on its own thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;

namespace PdfReviewer
{
    public static class Ghostscript
    {
        static string s_ghostScriptPath = @"Libraries\Ghostscript\gswin32c.exe";

        public static void ConvertToPng(
            string pdfPath,
            string destinationPath,
            string fileNamePrefix,
            GhostscriptProgressDelegate progressDelegate)
        {
            // Defaults are 144 dpi and -1 for first page and page count, which leaves out the
            // -dFirstPage and -dLastPage flags so the whole document is rendered.
            ConvertToPng(pdfPath, destinationPath, fileNamePrefix, 144, -1, -1, progressDelegate);
        }

        public static void ConvertToPng(
            string pdfPath,
            string destinationPath,
            string fileNamePrefix,
            int resolution,
            int firstPage,
            int pageCount,
            GhostscriptProgressDelegate statusDelegate)
        {
            // A negative page count means "to the end". For example, firstPage 3 and pageCount 4
            // give lastPage 6, and pageCount -1 gives -1, which drops the -dLastPage flag below.
            var lastPage = pageCount < 0 ? -1 : firstPage + pageCount - 1;

            // Trailing separators are stripped so that appending a backslash below never produces
            // a doubled separator.
            var trimmedDestinationPath = destinationPath.TrimEnd('\\', '/');

            // %05d makes Ghostscript number each output file with a five-digit zero-padded
            // counter, so prefix "p" yields p00001.png, p00002.png and so on. Both paths are
            // quoted so spaces survive, and -dBATCH -dNOPAUSE make the process exit without
            // waiting for input.
            var args = @"-sDEVICE=pngalpha -sOutputFile="""
                + trimmedDestinationPath + @"\" + fileNamePrefix +
                @"%05d.png"" -r" + resolution
                + (firstPage < 0 ? "" : " -dFirstPage=" + firstPage)
                + (lastPage < 0 ? "" : " -dLastPage=" + lastPage)
                + @" -dBATCH -dNOPAUSE -dPrinted=false """ + pdfPath + @"""";

            GhostscriptProgressMonitorer gsProgressMonitorer = null;
            if (statusDelegate != null)
            {
                gsProgressMonitorer = new GhostscriptProgressMonitorer();
                // The pattern prefix*.png matches exactly the names produced by the %05d template
                // above.
                gsProgressMonitorer.Start(destinationPath, fileNamePrefix + "*.png", statusDelegate);
            }
            try
            {
                Shell.Execute(s_ghostScriptPath, args);
            }
            finally
            {
                // The monitorer exists only when a delegate was supplied, so the same null test
                // guards the Stop call.
                if (statusDelegate != null)
                {
                    gsProgressMonitorer.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Polls a directory on a background thread and reports how many files match a pattern. Start
    /// must come before Stop, and Stop blocks until the thread ends.
    /// </summary>
    class GhostscriptProgressMonitorer
    {
        Thread m_thread;
        string m_directory;
        string m_fileNamePattern;
        GhostscriptProgressDelegate m_statusDelegate;
        /// <summary>
        /// Set by Start and cleared by Stop; the worker loop checks it once per iteration.
        /// </summary>
        bool m_keepRunning;

        public void Start(string directory, string fileNamePattern, GhostscriptProgressDelegate progressDelegate)
        {
            m_directory = directory;
            m_fileNamePattern = fileNamePattern;
            m_statusDelegate = progressDelegate;
            m_keepRunning = true;
            m_thread = new Thread(this.ThreadMain);
            m_thread.Start();
        }
        public void Stop()
        {
            m_keepRunning = false;
            // Join can wait up to one 250 ms sleep plus a directory scan before the loop sees the
            // cleared flag. The fields are cleared only afterwards, so the thread never reads them
            // as null.
            m_thread.Join();
            m_thread = null;
            m_directory = null;
            m_fileNamePattern = null;
            m_statusDelegate = null;
        }

        private void ThreadMain()
        {
            int pageCount = 0;
            while (m_keepRunning)
            {
                var files = Directory.GetFiles(m_directory, m_fileNamePattern);
                int newPageCount = files.Length;
                // Only increases are reported, so the delegate sees a rising count and is not
                // called while the count stays the same.
                if (newPageCount > pageCount)
                {
                    pageCount = newPageCount;
                    m_statusDelegate(pageCount);
                }
                Thread.Sleep(250);
            }
        }
    }
}

/*
 * Runs the pdfdraw executable under Libraries\Mupdf to render a PDF into numbered PNG pages and
 * capture its text output. ConvertToPng builds the command line and, when given a callback, starts
 * a MupdfProgressMonitorer that polls the destination directory and reports the growing page
 * count. It then runs the tool through Shell.Execute, writes the standard output to
 * ExtractedText.txt and stops the monitor in a finally block. GetTextXml reads that
 * ExtractedText.txt when it exists in the given directory and runs the tool again only when it
 * does not.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;

namespace PdfReviewer
{
    public static class Mupdf
    {
        private static string s_path = @"Libraries\Mupdf\pdfdraw.exe";

        public static void ConvertToPng(string pdfPath, string destinationPath, string fileNamePrefix, MupdfProgressDelegate progressDelegate)
        {
            // Uses a resolution of 144 when the caller gives none.
            ConvertToPng(pdfPath, destinationPath, fileNamePrefix, 144, progressDelegate);
        }

        public static void ConvertToPng(string pdfPath, string destinationPath, string fileNamePrefix, int resolution, MupdfProgressDelegate statusDelegate)
        {
            // Trailing slashes are stripped so the separator added below is not doubled; for
            // example, C:\out\ with prefix page gives C:\out\page%05d.png.
            string dir = destinationPath.TrimEnd(new char[] { '\\', '/' });

            // Each output name carries a %05d page number after the prefix, so every page matches
            // the prefix*.png pattern the monitor counts.
            string arguments = " -r " + resolution + " -tt -o\"" + dir + "\\" + fileNamePrefix + "%05d.png\" -r" + resolution + " \"" + pdfPath + "\"";

            MupdfProgressMonitorer monitorer = null;
            // The monitor starts only when a callback is given, and it watches destinationPath as
            // passed, not the trimmed dir.
            if (statusDelegate != null)
            {
                monitorer = new MupdfProgressMonitorer();
                monitorer.Start(destinationPath, fileNamePrefix + "*.png", statusDelegate);
            }

            try
            {
                var result = Shell.Execute(s_path, arguments);

                // Save extracted text
                File.WriteAllText(Path.Combine(destinationPath, "ExtractedText.txt"), result.StandardOutput);
            }
            finally
            {
                // Stop runs even if the tool or the file write throws, so the polling thread is
                // joined; the same null check guards the null monitor.
                if (statusDelegate != null)
                {
                    monitorer.Stop();
                }
            }
        }

        /// <summary>
        /// Returns the extracted text from a PDF file in XML format.
        /// </summary>
        public static string GetTextXml(string tempDirectory, string pdfPath)
        {
            string textPath = Path.Combine(tempDirectory, "ExtractedText.txt");

            // Returns the text cached by ConvertToPng for this directory, and pdfPath is not
            // consulted in that case.
            if (File.Exists(textPath))
            {
                return File.ReadAllText(textPath);
            }
            else
            {
                string arguments = " -tt \"" + pdfPath + "\"";
                var result = Shell.Execute(s_path, arguments);

                return result.StandardOutput;
            }
        }
    }

    class MupdfProgressMonitorer
    {
        private Thread m_thread;
        private string m_directory;
        private string m_fileNamePattern;
        private MupdfProgressDelegate m_statusDelegate;
        /// <summary>
        /// Cleared by Stop so the polling loop ends after its current pass.
        /// </summary>
        private bool m_keepRunning;

        public void Start(string directory, string fileNamePattern, MupdfProgressDelegate progressDelegate)
        {
            m_directory = directory;
            m_fileNamePattern = fileNamePattern;
            m_statusDelegate = progressDelegate;
            m_keepRunning = true;
            m_thread = new Thread(ThreadMain);
            m_thread.Start();
        }

        public void Stop()
        {
            m_keepRunning = false;
            // Blocks until the loop sees the cleared flag, which can take up to one 250 ms sleep
            // plus a directory scan.
            m_thread.Join();
            m_thread = null;
            m_directory = null;
            m_fileNamePattern = null;
            m_statusDelegate = null;
        }

        /// <summary>
        /// Runs on its own thread, so the progress delegate is invoked there rather than on the
        /// caller's thread.
        /// </summary>
        private void ThreadMain()
        {
            int pagesComplete = 0;

            while (m_keepRunning)
            {
                Thread.Sleep(250);

                var files = Directory.GetFiles(m_directory, m_fileNamePattern);
                int count = files.Length;

                // Reports only increases: with 3 pages reported, a scan finding 3 again stays
                // silent, and one finding 5 reports 5, skipping 4.
                if (count > pagesComplete)
                {
                    pagesComplete = count;
                    m_statusDelegate(pagesComplete);
                }
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;


namespace PdfReviewer
{
    internal delegate void OcrProgressDelegate(double portionCompleted);

    /// <summary>
    /// Manages various data that needs to be stored in temporary directories.
    /// Each PDF file is uniquely identified by a hash.
    /// </summary>
    internal static class StorageManager
    {
        const string s_pageImageFileNamePrefix = "Page-";

        const string s_pdfStoreStatusFileName = "PdfStoring.status";

        const string s_imageConversionStatusFileName = "ImageConversion.status";

        const string s_ocrStatusFileName = "Ocr.status";

        const string s_storedTempPrefix = "PdfReviewer-Stored-";

        const string s_extractedTempPrefix = "PdfReviewer-Extracted-";

        const string s_deannotatedTempPrefix = "PdfReviewer-Deannotated-";

        public static string StorePdf(byte[] pdfData)
        {
            string directory = FileSystemUtility.CreateNewTempDirectory(s_extractedTempPrefix);
            string pdfPath = Path.Combine(directory, "Document.pdf");

            File.WriteAllBytes(pdfPath, pdfData);

            return StorePdf(pdfPath);
        }

        public static string StorePdf(string pdfPath)
        {
            // Check whether it is an annotated PDF
            PdfEditor pdfEditor = new PdfEditor(pdfPath);
            PdfEmbeddedInfo embeddedInfo = pdfEditor.GetEmbeddedInfo();
            if ((embeddedInfo?.Annotated == true))
            {
                throw new Exception("Cannot store an annotated PDF File");
            }

            // If embedded info exists, it means we're copying an already stored PDF and can get
            // the hash from the embedded info within the PDF
            // If embedded info does not exist, we're copying a raw pdf, compute its hash
            byte[] pdfHash;
            if (embeddedInfo == null)
            {
                pdfHash = ComputeHash(pdfPath);
            }
            else
            {
                pdfHash = embeddedInfo.OriginalFileHash;
            }

            string storedTempDirectory = GetTempDirectoryForHash(pdfHash);
            string storeStatusFile = Path.Combine(storedTempDirectory, s_pdfStoreStatusFileName);
            string storedPath = Path.Combine(storedTempDirectory, "Document.pdf");

            bool freshStore;

            if (Directory.Exists(storedTempDirectory))
            {
                if (File.Exists(storeStatusFile))
                {
                    freshStore = false;
                }
                else
                {
                    if (File.Exists(storedPath))
                    {
                        File.Delete(storedPath);
                    }
                    freshStore = true;
                }
            }
            else
            {
                Directory.CreateDirectory(storedTempDirectory);
                freshStore = true;
            }

            if (freshStore)
            {
                File.Copy(pdfPath, storedPath, false);
                File.WriteAllText(storeStatusFile, "");
            }

            return storedPath;
        }

        static bool IsAStoredPdf(string pdfPath)
        {
            string directory = Path.GetDirectoryName(pdfPath);
            if ((directory.StartsWith(Path.GetTempPath(), StringComparison.InvariantCultureIgnoreCase))
                    && Path.GetFileName(directory).StartsWith(s_storedTempPrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                string storeStatusFile = Path.Combine(directory, s_pdfStoreStatusFileName);
                if (File.Exists(storeStatusFile))
                {
                    return true;
                }
            }

            return false;
        }

        public static string GetStoredPdfWithHash(byte[] hash)
        {
            // Exit if no PDF with hash
            string existingStoredTempDirectory = GetTempDirectoryForHash(hash);
            string existingStoreStatusFile = Path.Combine(existingStoredTempDirectory, s_pdfStoreStatusFileName);
            if (File.Exists(existingStoreStatusFile))
            {
                string existingStoredPath = Path.Combine(existingStoredTempDirectory, "Document.pdf");
                return existingStoredPath;
            }

            return null;
        }

        public static string DeannotateAndStorePdf(string pdfPath)
        {
            // Deannotate the file first
            string deannotateFolder = FileSystemUtility.CreateNewTempDirectory(s_deannotatedTempPrefix);
            string deannotatedPath = Path.Combine(deannotateFolder, "Deannotated.pdf");

            {
                PdfEditor editor = new PdfEditor(pdfPath);
                editor.Deannotate();
                editor.Save(deannotatedPath);
            }

            return StorePdf(deannotatedPath);
        }

        /// <summary>
        /// Call only when display image needs to be updated. Res is more expensive, so not 
        /// resizing the display image.
        /// </summary>
        public static string[] GetPdfImageFiles(string pdfPath, GhostscriptProgressDelegate progressDelegate)
        {
            // Ensure copied to stored area
            string pdfStoredPath = (IsAStoredPdf(pdfPath) == true) ? pdfPath : StorePdf(pdfPath);
            string directory = Path.GetDirectoryName(pdfStoredPath);

            string imageConversionStatusPath = Path.Combine(directory, s_imageConversionStatusFileName);

            // If needed, create/recreate all image files. Delete existing status files so that they restart clean
            bool freshCreate;
            if (File.Exists(imageConversionStatusPath))
            {
                freshCreate = false;
            }
            else
            {
                DeletePageImages(directory);
                freshCreate = true;
            }

            string[] imageFiles;
            if (freshCreate)
            {
                Mupdf.ConvertToPng(pdfStoredPath, directory, s_pageImageFileNamePrefix, progressDelegate != null ? (MupdfProgressDelegate)progressDelegate.Invoke : null);
                imageFiles = Directory.GetFiles(directory, s_pageImageFileNamePrefix + "*.png");
                Array.Sort(imageFiles);

                File.WriteAllText(imageConversionStatusPath, "");

                return imageFiles;
            }
            else
            {
                imageFiles = Directory.GetFiles(directory, s_pageImageFileNamePrefix + "*.png");
                Array.Sort(imageFiles);
                return imageFiles;
            }
        }
        
        /// <summary>
        /// Perform text extraction. This both extracts the existing text (that needs no confirmation) and provides
        /// entries for which confirmation is needed: text which was not extracted directly but inferred from the shapes/placement.
        /// This data is not yet good for AddOrUpdateTextRegion() - that still makes no sense with multiple pages
        /// </summary>
        public static OcrDocument PerformTextExtraction(string storedPdfPath, Rect[] pagesBounds, OcrProgressDelegate progressDelegate)
        {
            // OCR can only be performed on a stored PDF
            if (IsAStoredPdf(storedPdfPath) == false)
            {
                throw new NotSupportedException("Internal Program Error: Performing OCR on non-stored pdf's is not allowed.");
            }

            // Note that as this is computing the text extraction (vs Ocr), it does not contain any confirmation
            // infomration. However, the checks we inserted in GetFilledIn... are valid in just the same way (whether
            // there are 'false' confirmations - that may have been from faint lines which doesn't confuse things.
            // Similarly, a fully covered entry can't be made unconfirmed during Ocr, so not an issue here.
            string storedDirectory = Path.GetDirectoryName(storedPdfPath);
            string ocrStatusPath = Path.Combine(storedDirectory, s_ocrStatusFileName);
            string ocrResultPath = Path.Combine(storedDirectory, "Ocr.xml");
            // If status file exists, use results
            if (File.Exists(ocrStatusPath))
            {
                OcrDocument ocrDocument = SerializationHelper.DeserializeFromFile<OcrDocument>(ocrResultPath);
                ocrDocument.Refresh();
                return ocrDocument;
            }
            else
            {
                if (File.Exists(ocrResultPath))
                {
                    File.Delete(ocrResultPath);
                }
            }

            // If needed, create/recreate all image files. Delete existing status files so that they restart clean
            GetPdfImageFiles(storedPdfPath, null);

            // Perform OCR
            OcrDocument ocrDocumentProcessed = Ocr.ProcessViaTextExtraction(storedDirectory, storedPdfPath, pagesBounds, progressDelegate);

            // Special case report: never below 1
            if (progressDelegate != null)
            {
                progressDelegate(1);
            }

            // Refresh in-memory fields
            ocrDocumentProcessed.Refresh();
            // Save results
            SerializationHelper.SerializeToFile(ocrDocumentProcessed, ocrResultPath);

            // Write status file: indicate that aggregating / finding boxes does not need to happen again.
            File.WriteAllText(ocrStatusPath, "");

            return ocrDocumentProcessed;
        }

        private static void DeletePageImages(string directory)
        {
            // Delete status file - indicate that creation will need to happen again.
            string conversionStatusPath = Path.Combine(directory, s_imageConversionStatusFileName);
            if (File.Exists(conversionStatusPath))
            {
                File.Delete(conversionStatusPath);
            }

            // Delete page images
            string[] previousFiles = Directory.GetFiles(directory, s_pageImageFileNamePrefix + "*.png");
            foreach (string pngFile in previousFiles)
            {
                if (Path.GetFileName(pngFile).StartsWith(s_pageImageFileNamePrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    File.Delete(pngFile);
                }
            }
        }

        static string GetTempDirectoryForHash(byte[] hash)
        {
            string directory = Path.Combine(Path.GetTempPath(), s_storedTempPrefix + Base32Encoding.Encode(hash));
            return directory;
        }

        static SHA1 s_hasher = SHA1.Create();
        public static byte[] ComputeHash(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return s_hasher.ComputeHash(stream);
            }
        }
    }
}

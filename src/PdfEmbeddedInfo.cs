/*
 * Groups a format version, the original file bytes and hash, an annotated flag and a Review into
 * one object with settable properties; VersionException carries no extra data.
 */
using System;
using System.Security.Cryptography;

namespace PdfReviewer
{
    public class PdfEmbeddedInfo
    {
        public const int CurrentVersion = 1;

        public int Version { get; set; }
        public byte[] OriginalFileHash { get; set; }
        public byte[] OriginalFileData { get; set; }
        public bool Annotated { get; set; }
        public Review Review { get; set; }

        public PdfEmbeddedInfo()
        {
        }
    }

    public class VersionException : Exception
    {
    }
}

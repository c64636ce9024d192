/*
 * Converts objects to and from XML with XmlSerializer, using strings, streams or files. Each
 * overload that lacks a serializer builds one through CreateSerializer and calls the overload that
 * takes one. The string and file variants open a stream and pass it to the stream methods, and
 * strings are treated as UTF-8.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PdfReviewer
{
    public class SerializationHelper
    {
        public static T DeserializeFromString<T>(string xml)
        {
            // A new serializer is built on every call; callers that deserialize repeatedly can
            // create one with CreateSerializer and use the next overload.
            XmlSerializer serializer = CreateSerializer(typeof(T));
            return DeserializeFromString<T>(xml, serializer);
        }

        public static T DeserializeFromString<T>(string xml, XmlSerializer serializer)
        {
            // The string is encoded as UTF-8 bytes, and the stream is disposed once the result is
            // returned.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                return DeserializeFromStream<T>(stream, serializer);
            }
        }

        public static T DeserializeFromStream<T>(Stream stream)
        {
            XmlSerializer serializer = CreateSerializer(typeof(T));
            return DeserializeFromStream<T>(stream, serializer);
        }

        public static T DeserializeFromStream<T>(Stream stream, XmlSerializer serializer)
        {
            // Setting XmlResolver to null stops the reader from fetching external DTDs or entities
            // named in the document. The stream stays open for the caller to dispose.
            XmlReader reader = new XmlTextReader(stream) { XmlResolver = null };
            // The cast throws if the serializer was built for a type other than T.
            return (T)serializer.Deserialize(reader);
        }

        public static T DeserializeFromFile<T>(string filePath)
        {
            XmlSerializer serializer = CreateSerializer(typeof(T));
            return DeserializeFromFile<T>(filePath, serializer);
        }

        public static T DeserializeFromFile<T>(string filePath, XmlSerializer serializer)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                return DeserializeFromStream<T>(stream, serializer);
            }
        }

        public static string SerializeToString<T>(T data)
        {
            XmlSerializer serializer = CreateSerializer(typeof(T));
            return SerializeToString<T>(data, serializer);
        }

        public static string SerializeToString<T>(T data, XmlSerializer serializer)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                SerializeToStream<T>(data, stream, serializer);
                byte[] bytes = stream.ToArray();
                return System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
        }

        static void SerializeToStream<T>(T data, Stream stream)
        {
            XmlSerializer serializer = CreateSerializer(typeof(T));
            SerializeToStream<T>(data, stream, serializer);
        }

        static void SerializeToStream<T>(T data, Stream stream, XmlSerializer serializer)
        {
            serializer.Serialize(stream, data);
        }

        public static void SerializeToFile<T>(T data, string filePath)
        {
            XmlSerializer serializer = CreateSerializer(typeof(T));
            SerializeToFile<T>(data, filePath, serializer);
        }

        public static void SerializeToFile<T>(T data, string filePath, XmlSerializer serializer)
        {
            // File.Create truncates any existing file at this path before writing.
            using (FileStream stream = File.Create(filePath))
            {
                SerializeToStream<T>(data, stream, serializer);
            }
        }

        public static XmlSerializer CreateSerializer(Type type)
        {
            // FromTypes returns one serializer per type in the array, so the single result is at
            // index zero.
            XmlSerializer serializer = XmlSerializer.FromTypes(new[] { type })[0];
            return serializer;
        }
    }
}

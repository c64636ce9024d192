/*
 * Small shared helpers: a Base32 codec that uses A–Z then 0–5 and takes the least significant bits
 * first, gzip compression for byte arrays, and a null-checked event raise.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace PdfReviewer
{
	internal static class Base32Encoding
	{
		public static string Encode(byte[] data)
		{
			var builder = new System.Text.StringBuilder();
			int dataIndex = 0, bitOffset = 0;
			// Each symbol takes the next 5 bits from bitOffset, and reading two bytes lets a group
			// cross a byte boundary. Example: the single byte 0xFF gives 31 then 7, which encode
			// as "5H".
			while (dataIndex < data.Length)
			{
				// combine two bytes to avoid unnecessary checks in the inner loop
				uint dataPoint;
				if (dataIndex + 1 < data.Length)
					dataPoint = (uint)data[dataIndex] | ((uint)data[dataIndex + 1] << 8);
				else // last iteration
					dataPoint = data[dataIndex];

				// take 5 bits as a base32 value
				int base32Value = (int)UIntSubstring(dataPoint, bitOffset, 5);

				builder.Append(IntToBase32Symbol(base32Value));

				bitOffset += 5;

				if (bitOffset >= 8)
				{
					dataIndex += 1;
					bitOffset -= 8;
				}
			}

			return builder.ToString();
		}

		public static byte[] Decode(string s)
		{
			int i = 0;
			uint bits = 0;
			int offset = 0;
			// The output holds the whole bytes in 5 bits per symbol; leftover bits are dropped,
			// and any symbol outside A–Z is read as a digit.
			byte[] result = new byte[(s.Length * 5) / 8];

			foreach (char c in s)
			{
				uint b = (uint)Base32SymbolToInt(c);
				bits |= (b << offset);
				offset += 5;

				if (offset >= 8)
				{
					result[i] = (byte)(bits & 255);
					bits >>= 8;
					offset -= 8;
					i++;
				}
			}

			return result;
		}

		private static uint UIntSubstring(uint b, int offset, int length)
		{
			if (length == 0 || offset >= 32)
				return 0;

			uint rightAligned = b >> offset;
			// For length 5 the mask is 0x1F, which keeps the low five bits after the shift.
			uint mask = ~(UInt32.MaxValue << length);
			return rightAligned & mask;
		}

		private static char IntToBase32Symbol(int value)
		{
			if (value < 26)
				// A-Z
				return (char)('A' + value);
			else
				// 0-5
				return (char)('0' + (value - 26));
		}

		private static int Base32SymbolToInt(char symbol)
		{
			if (symbol >= 'A' && symbol <= 'Z')
				return symbol - 'A';
			else
				return symbol - '0' + 26;
		}
	}

	internal static class EventUtility
	{
		public static void RaiseEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs
		{
			// The handler arrives as a parameter, so the null check and the call see the same
			// delegate even if the event is unsubscribed in between.
			if (handler != null)
				handler(sender, args);
		}
	}

	internal static class CompressionUtility
	{
		public static byte[] Compress(byte[] data)
		{
			using (var compressed = new MemoryStream())
			{
				// The gzip stream is disposed before ToArray, so its final block and trailer are
				// written to the buffer.
				using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
					gzip.Write(data, 0, data.Length);
				return compressed.ToArray();
			}
		}

		public static byte[] Decompress(byte[] gzipData)
		{
			using (var gzip = new GZipStream(new MemoryStream(gzipData), CompressionMode.Decompress))
			using (var decompressed = new MemoryStream())
			{
				gzip.CopyTo(decompressed);
				return decompressed.ToArray();
			}
		}
	}
}

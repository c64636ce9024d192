using System;
using System.IO;

namespace PdfReviewer
{
	internal static class FileSystemUtility
	{
		/// <summary>
		/// Only an IOException from CreateDirectory counts as a try, so with a limit of 10 the
		/// eleventh failure is rethrown. A file or directory already at the candidate path just
		/// draws a new name.
		/// </summary>
		public static string CreateNewTempDirectory(string fileNamePrefix)
		{
			int tries = 0;

			string directoryPath = null;
			while (true)
			{
				string fileName = fileNamePrefix + GetRandomPathName(10);
				directoryPath = Path.Combine(Path.GetTempPath(), fileName);
				if (File.Exists(directoryPath) == false && Directory.Exists(directoryPath) == false)
				{
					try
					{
						Directory.CreateDirectory(directoryPath);
					}
					catch (IOException)
					{
						if (tries >= s_maxTempDirectoryCreationTries)
							throw;
						
						tries++;
						continue; // get new path to directory and try again
					}
					break; // success
				}
			}

			return directoryPath;
		}

		private static Random t_random;
		private static int s_maxTempDirectoryCreationTries = 10;

		private static void EnsureThreadStaticMembersAreInitialized()
		{
			if (t_random == null)
				t_random = new Random();
		}

		/// <summary>
		/// Gets a random value that can be used as the provided file name.
		/// </summary>
		/// <returns></returns>
		private static string GetRandomPathName(int length)
		{
			EnsureThreadStaticMembersAreInitialized();

			// NOTE: each output character takes 5 bits; length random bytes yield more than length characters
			byte[] random = new byte[length];
			t_random.NextBytes(random);

			string encoded = Base32Encoding.Encode(random);
			encoded = encoded.ToLowerInvariant(); // to be consistent with windows file names, which are case insensitive
			encoded = encoded.Replace("/", "$");
			// Substring throws if encoded is shorter than length; at 5 bits per character, length
			// bytes give more characters than that.
			encoded = encoded.Substring(0, length); // truncate to needed length

			return encoded;
		}
	}
}

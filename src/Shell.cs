/*
 * Runs external programs without a shell. It either waits for them, returning their captured
 * output and exit code, or starts them and returns at once. The shorter overloads fill in a null
 * working directory, no extra path entries and, for Execute, no input before calling the full
 * version. CreateEmail hands a mailto link to Process.Start.
 */
using System;
using System.Diagnostics;

namespace PdfReviewer
{
	internal class ExecuteResult
	{
		public string StandardOutput { get; set; }
		public string StandardError { get; set; }
		public int ExitCode { get; set; }
	}

	internal static class Shell
	{
		// No directory, no additional environment paths
		public static ExecuteResult Execute(string fileName, string arguments)
		{
			return Execute(fileName, arguments, null);
		}

		// With a directory, no additional environment paths
		public static ExecuteResult Execute(string fileName, string arguments, string workingDirectory)
		{
			return Execute(fileName, arguments, workingDirectory, new string[] { });
		}

		// With paths
		public static ExecuteResult Execute(string fileName, string arguments, string workingDirectory, string[] environmentPaths)
		{
			return Execute(fileName, arguments, workingDirectory, environmentPaths, null);
		}

		public static ExecuteResult Execute(string fileName, string arguments, string workingDirectory, string[] environmentPaths, string input)
		{
			var process = new Process();

			process.StartInfo.FileName = fileName;
			process.StartInfo.Arguments = arguments;
			if (workingDirectory != null)
				process.StartInfo.WorkingDirectory = workingDirectory;
			process.StartInfo.UseShellExecute = false;
			if (input != null)
				process.StartInfo.RedirectStandardInput = true; // important: the input must be only redirected if we want to give input to the process; otherwise it gets an exception
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.RedirectStandardError = true;
			process.StartInfo.CreateNoWindow = true;
			// Extra directories are appended to the inherited path; for example, paths x and y
			// give Path + ";x;y", and an empty array adds only a trailing semicolon.
			process.StartInfo.EnvironmentVariables["path"] = process.StartInfo.EnvironmentVariables["Path"] + ";" + string.Join(";", environmentPaths);

			process.Start();

			if (input != null)
			{
				// The input is written, flushed and the stream closed, so the child reads end of
				// input instead of waiting for more.
				process.StandardInput.Write(input);
				process.StandardInput.Flush();
				process.StandardInput.Close();
			}

			var standardError = process.StandardError.ReadToEndAsync(); // read alongside the output, so that neither pipe fills and blocks the process
			var result = new ExecuteResult() { StandardOutput = process.StandardOutput.ReadToEnd(), StandardError = standardError.Result };
			// The wait happens only after both pipes are read to the end, and ExitCode is read
			// only once the process has exited.
			process.WaitForExit();
			result.ExitCode = process.ExitCode;
			return result;
		}

		public static void ExecuteAsync(string fileName, string arguments)
		{
			ExecuteAsync(fileName, arguments, null, new string[] { });
		}

		public static void ExecuteAsync(string fileName, string arguments, string workingDirectory)
		{
			ExecuteAsync(fileName, arguments, workingDirectory, new string[] { });
		}

		/// <summary>
		/// Nothing is redirected and no handle is kept, so the caller gets no output, exit code or
		/// wait, and the program's window may show.
		/// </summary>
		public static void ExecuteAsync(string fileName, string arguments, string workingDirectory, string[] environmentPaths)
		{
			Process process = new Process();

			process.StartInfo.FileName = fileName;
			process.StartInfo.Arguments = arguments;
			if (workingDirectory != null)
				process.StartInfo.WorkingDirectory = workingDirectory;
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.CreateNoWindow = false;
			process.StartInfo.EnvironmentVariables["path"] = process.StartInfo.EnvironmentVariables["Path"] + ";" + string.Join(";", environmentPaths);

			process.Start();
		}

		public static void CreateEmail(string to, string subject, string body)
		{
			// Each part is escaped with Uri.EscapeDataString, so spaces, ampersands and question
			// marks in the subject or body do not break the link.
			Process.Start("mailto:" + Uri.EscapeDataString(to) + "?Subject=" + Uri.EscapeDataString(subject) + "&Body=" + Uri.EscapeDataString(body)); // simply launch the associated program
		}
	}
}

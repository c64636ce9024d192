using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace PdfReviewer
{
	/// <summary>
	/// Provides helper functions to read version information about the installed MS Office.
	/// </summary>
	public static class OfficeVersion
	{
		/// <summary>
		/// Gets the version of the installed MS Word.
		/// </summary>
		/// <value>The word.</value>
		public static Version Word
		{
			get
			{
				// If Word is not found, the path is empty, GetMajorVersion returns 0 and the
				// result is 0.0. A file version of 16.0.x gives 16.0, because the minor part is
				// always 0.
				return new Version(GetComponentPath(OfficeComponent.Word).GetMajorVersion(), 0);
			}
		}
		
		/// <summary>
		/// Gets the version of the installed MS Excel.
		/// </summary>
		/// <value>The excel.</value>
		public static Version Excel
		{
			get
			{
				return new Version(GetComponentPath(OfficeComponent.Excel).GetMajorVersion(), 0);
			}
		}
				
		/// <summary>
		/// Gets the version of the installed MS PowerPoint.
		/// </summary>
		/// <value>The power point.</value>
		public static Version PowerPoint
		{
			get
			{
				return new Version(GetComponentPath(OfficeComponent.PowerPoint).GetMajorVersion(), 0);
			}
		}
				
		/// <summary>
		/// Gets the version of the installed MS Outlook.
		/// </summary>
		/// <value>The outlook.</value>
		public static Version Outlook
		{
			get
			{
				return new Version(GetComponentPath(OfficeComponent.Outlook).GetMajorVersion(), 0);
			}
		}
		
		/// <summary>
		/// The registry key where the path of the Office App Executable is defined.
		/// </summary>
		private const string s_registryKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths";
		
		/// <summary>
		/// Returns the path of the Office App Executable for a certain Office component
		/// </summary>
		/// <param name="_component">The Office component for which to get the path of the
		/// Office App Executable</param>
		/// <returns>The full path of the Office App Executable, or <see cref="String.Empty"/>
		/// if not found (i.e. not installed) in the system.</returns>
		private static string GetComponentPath(OfficeComponent _component)
		{
			// This stays empty unless a key with a default value is found, and callers treat empty
			// as not installed.
			string _path = string.Empty;
			string _executable = string.Empty;

			// the registry key that we are looking for is the name of the executable file for this Office component,
			// so make sure that we set the _executable variable correctly for the given input
			// _component argument
			switch (_component)
			{
				case OfficeComponent.Word:
					_executable = "winword.exe";
					break;
				case OfficeComponent.Excel:
					_executable = "excel.exe";
					break;
				case OfficeComponent.PowerPoint:
					_executable = "powerpnt.exe";
					break;
				case OfficeComponent.Outlook:
					_executable = "outlook.exe";
					break;
			}

			RegistryKey _regkey = Registry.CurrentUser;

			try
			{
				// first, look under HKEY_CURRENT_USER
				// "Software\Microsoft\Windows\CurrentVersion\App Paths\winword.exe", for example
				if ((_regkey = _regkey.OpenSubKey(s_registryKey + @"\" + _executable, false)) != null)
				{
					// GetValue(string.Empty) reads the key's unnamed default value. If that value
					// is missing, the null makes ToString throw, and the catch leaves _path empty.
					_path = _regkey.GetValue(string.Empty).ToString();
				}
			}
			catch
			{
				// HACK: the test if (_regkey != null) alone is not good enough
			}

			// set the _regkey to HKEY_LOCAL_MACHINE
			_regkey = Registry.LocalMachine;

			// The machine-wide entry is read only when the per-user one gave nothing, so a
			// per-user entry takes precedence.
			if (string.IsNullOrEmpty(_path))
			{
				try
				{
					// no value found under HKEY_CURRENT_USER, look under HKEY_LOCAL_MACHINE:
					// "Software\Microsoft\Windows\CurrentVersion\App Paths\winword.exe", for example
					if ((_regkey = _regkey.OpenSubKey(s_registryKey + @"\" + _executable, false)) != null)
					{
						_path = _regkey.GetValue(string.Empty).ToString();
					}
				}
				catch
				{
					// HACK: the test if (_regkey != null) alone is not good enough
				}
			}

			// must not forget to dispose of the registry key
			if (_regkey != null)
			{
				_regkey.Close();
			}

			return _path;
		}
				
		/// <summary>
		/// Takes an application's path as an argument, and returns the major version of the
		/// application (e.g. 11 for 11.0.5702.0).
		/// </summary>
		/// <param name="_path">The path of the application to find the version of.</param>
		/// <returns>The major version (e.g. 11, in the case of 11.0.5702.0) if the application
		/// was found; otherwise, returns 0.</returns>
		private static int GetMajorVersion(this string _path)
		{
			// this method takes the path of an Office application as an argument, and returns the
			// major version of that Office application (for example, '11' for MS Word 11.0.5702.0)

			int _version = 0;

			// first check to see whether the file really does exist
			if (File.Exists(_path))
			{
				// A file that exists but has unreadable version data yields 0, the same as a
				// missing file.
				try
				{
					// then get its version
					FileVersionInfo _info = FileVersionInfo.GetVersionInfo(_path);
					_version = _info.FileMajorPart;
				}
				catch
				{
					//some error occurred
					//this function will return 0
				}
			}

			return _version;
		}

		#region Supporting enumerations

		/// <summary>
		/// Each member needs a case in the switch of GetComponentPath; otherwise the executable
		/// name used for the registry lookup stays empty.
		/// </summary>
		private enum OfficeComponent
		{
			Word,
			Excel,
			PowerPoint,
			Outlook
		}

		#endregion
	}
}

using System.Diagnostics;

namespace IXVIRO.Helper
{
	/// <summary>Describes a file for the FileManager to run.</summary>
	public class FileStartInfo
	{
		/// <summary>Describes the file to run.</summary>
		/// <param name="a_FileName">A path on the file system, or a URL.</param>
		public FileStartInfo(string a_FileName)
		{
			// FileName is fixed here; the other properties are set afterwards, and Process is
			// filled in only by FileManager.Run.
			FileName = a_FileName;
		}

		/// <summary>The path or URL to run.</summary>
		public string FileName { get; }

		/// <summary>The arguments to pass to the file.</summary>
		public string Arguments { get; set; }

		/// <summary>Whether to run a copy of the file from the temporary folder; false runs it in place.</summary>
		public bool CopyToTemp { get; set; }

		/// <summary>Whether to run the file as another user; false runs it as the current user.</summary>
		public bool Impersonate { get; set; }

		/// <summary>The process started by FileManager.Run.</summary>
		public Process Process { get; set; }
	}
}

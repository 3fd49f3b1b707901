using System.Diagnostics;

namespace IXVIRO.Helper
{
	/// <summary>Runs files: programs, documents or URLs.</summary>
	public class FileManager
	{
		/// <summary>Whether files are run under the manager's security settings.</summary>
		private bool m_blUseSecurity;

		/// <summary>Sets whether files are run under the manager's security settings.</summary>
		/// <param name="a_UseSecurity">True to use them.</param>
		public void SetUseSecurity(bool a_UseSecurity)
		{
			m_blUseSecurity = a_UseSecurity;
		}

		/// <summary>Runs a file in place as the current user, and stores the started process in the info.</summary>
		/// <param name="a_StartInfo">The file to run and its arguments.</param>
		public void Run(FileStartInfo a_StartInfo)
		{
			//Shell execute stays on: the name may be a path or a URL.
			ProcessStartInfo l_Info = new ProcessStartInfo(a_StartInfo.FileName, a_StartInfo.Arguments);
			l_Info.UseShellExecute = true;
			// With shell execute, Process.Start can return null when the file is handed to a
			// program already running, so Process may stay null.
			a_StartInfo.Process = Process.Start(l_Info);
		}
	}
}

using System.Diagnostics;

namespace IXVIRO.Helper
{
	/// <summary>Handles a Watcher's process events.</summary>
	/// <param name="a_Args">The process the event is about.</param>
	public delegate void ProcessEventHandler(ProcessEventArgs a_Args);

	/// <summary>The process a Watcher's event is about.</summary>
	public class ProcessEventArgs
	{
		/// <summary>Describes an event about a process.</summary>
		/// <param name="a_Process">The process.</param>
		public ProcessEventArgs(Process a_Process)
		{
			// OldProcess and Restarted keep null and false unless the Watcher sets them for a
			// restart.
			Process = a_Process;
		}

		/// <summary>The process; for a restart, the new one.</summary>
		public Process Process { get; }

		/// <summary>For a restart, the process that exited.</summary>
		public Process OldProcess { get; set; }

		/// <summary>Whether the exited process was started again.</summary>
		public bool Restarted { get; set; }
	}
}

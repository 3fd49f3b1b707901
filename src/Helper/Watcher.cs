using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace IXVIRO.Helper
{
	/// <summary>Watches processes: restarts those added when they exit, and reports the processes that start.</summary>
	public class Watcher
	{
		/// <summary>A process added to the watcher.</summary>
		private class WatchedProcess
		{
			public Process m_Process;
			public bool m_blRestart;
			/// <summary>
			/// Restarts use this, and Remove matches on its FileName.
			/// </summary>
			public ProcessStartInfo m_StartInfo;
		}

		/// <summary>Raised once for each process seen running while WatchAll is on.</summary>
		public event ProcessEventHandler eventProcessStarted;

		/// <summary>Raised when an added process exits, after it was restarted if it is to be.</summary>
		public event ProcessEventHandler eventProcessExited;

		/// <summary>The added processes.</summary>
		private ArrayList m_Watched = new ArrayList();

		/// <summary>The ids of the processes running at the last look, while WatchAll is on.</summary>
		private Hashtable m_Seen = new Hashtable();

		private bool m_blWatchAll;

		/// <summary>Looks at the processes about twice a second; null once closed.</summary>
		private Timer m_Timer;

		/// <summary>Creates a watcher, which starts looking at once.</summary>
		public Watcher()
		{
			// The first look runs at once, then one every 500 ms on thread-pool threads; looks can
			// overlap, which the lock in Check serialises.
			m_Timer = new Timer(Check, null, 0, 500);
		}

		/// <summary>Whether every process that starts is reported through eventProcessStarted.</summary>
		/// <remarks>Setting it reports the processes already running once more.</remarks>
		public bool WatchAll
		{
			get { return m_blWatchAll; }
			set
			{
				lock (this)
				{
					m_blWatchAll = value;
					// Changed under the same lock as Check, so a look never pairs the new mode
					// with the old set.
					m_Seen = new Hashtable();
				}
			}
		}

		/// <summary>Watches a process.</summary>
		/// <param name="a_Process">The process to watch.</param>
		/// <param name="a_Restart">Whether to start it again when it exits.</param>
		/// <param name="a_StartInfo">How to start it again; null starts it as it was started.</param>
		public void Add(Process a_Process, bool a_Restart, ProcessStartInfo a_StartInfo)
		{
			WatchedProcess l_Watched = new WatchedProcess();
			l_Watched.m_Process = a_Process;
			l_Watched.m_blRestart = a_Restart;
			// The FileName held here decides which name later passed to Remove stops the
			// restarting.
			l_Watched.m_StartInfo = a_StartInfo ?? a_Process.StartInfo;
			lock (this)
			{
				m_Watched.Add(l_Watched);
			}
		}

		/// <summary>Stops watching, and so restarting, the processes started from a file.</summary>
		/// <param name="a_Name">The file name the processes were started from.</param>
		public void Remove(string a_Name)
		{
			lock (this)
			{
				// Backwards, so RemoveAt never shifts an entry still to be looked at; every entry
				// of the name goes, not only the first.
				for (int i = m_Watched.Count - 1; i >= 0; --i)
				{
					if (((WatchedProcess)m_Watched[i]).m_StartInfo.FileName == a_Name)
					{
						m_Watched.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>Stops all the watcher does.</summary>
		public void Close()
		{
			lock (this)
			{
				// Timer.Dispose does not stop a callback already fired; clearing m_Timer under the
				// lock makes such a callback return at once.
				m_Timer?.Dispose();
				m_Timer = null;
			}
		}

		private void Check(object a_State)
		{
			lock (this)
			{
				if (m_Timer == null)
				{
					return;
				}
				// Backwards because the entry may be removed below.
				for (int i = m_Watched.Count - 1; i >= 0; --i)
				{
					WatchedProcess l_Watched = (WatchedProcess)m_Watched[i];
					if (l_Watched.m_Process.HasExited)
					{
						ProcessEventArgs l_Args;
						if (l_Watched.m_blRestart)
						{
							l_Args = new ProcessEventArgs(Process.Start(l_Watched.m_StartInfo));
							l_Args.OldProcess = l_Watched.m_Process;
							l_Args.Restarted = true;
							// The entry stays and tracks the new process, so it is restarted each
							// time it exits.
							l_Watched.m_Process = l_Args.Process;
						}
						else
						{
							l_Args = new ProcessEventArgs(l_Watched.m_Process);
							m_Watched.RemoveAt(i);
						}
						// Handlers run with the lock held, so a slow handler delays the next look.
						eventProcessExited?.Invoke(l_Args);
					}
				}
				if (m_blWatchAll)
				{
					// Built afresh each look, so an id that vanishes and is later reused is
					// reported again.
					Hashtable l_Seen = new Hashtable();
					foreach (Process l_Process in Process.GetProcesses())
					{
						// Only the keys matter.
						l_Seen[l_Process.Id] = null;
						if (!m_Seen.ContainsKey(l_Process.Id))
						{
							eventProcessStarted?.Invoke(new ProcessEventArgs(l_Process));
						}
					}
					m_Seen = l_Seen;
				}
			}
		}
	}
}

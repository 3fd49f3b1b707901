using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace WorkstationUtil.Tests
{
	/// <summary>An owner that records what it is told and hands over a GUI control.</summary>
	public class TestOwner : IWorkstationUtilOwner
	{
		public List<bool> m_IEBlockChanges = new List<bool>();
		public object m_GuiControl;

		public void OnLockWindowCreating(ref object a_GuiThread)
		{
			// Null unless the test sets a control.
			a_GuiThread = m_GuiControl;
		}

		public void OnIEBlockingModeChanged(bool a_Block)
		{
			// Locked in case calls arrive on several threads; List<T> does not guard itself.
			lock (m_IEBlockChanges)
			{
				m_IEBlockChanges.Add(a_Block);
			}
		}
	}

	/// <summary>Copies of the sleep program under names unique to a test, so a test kills only its own processes.</summary>
	public static class SleepCopy
	{
		/// <summary>Copies sleep to a lowercase path; the name is at most 15 characters, as Linux keeps of a process name.</summary>
		public static string Make(string a_Name)
		{
			// No extension: the process name is the file name, which GetProcessesByName matches.
			string l_Path = Path.Combine(Path.GetTempPath(), a_Name);
			// Overwriting lets a rerun reuse the path.
			File.Copy("/bin/sleep", l_Path, true);
			return l_Path;
		}

		/// <summary>Waits up to five seconds for a process of the name other than a_NotId, and returns it.</summary>
		public static Process WaitFor(string a_Name, int a_NotId = -1)
		{
			// 50 tries 100 ms apart give five seconds.
			for (int i = 0; i < 50; ++i)
			{
				foreach (Process l_Process in Process.GetProcessesByName(a_Name))
				{
					if (l_Process.Id != a_NotId)
					{
						return l_Process;
					}
				}
				Thread.Sleep(100);
			}
			// Assert.Fail throws; the return only satisfies the compiler.
			Assert.Fail("No process " + a_Name + " runs.");
			return null;
		}

		/// <summary>Asserts that no process of the name runs two seconds on, four looks of a watcher.</summary>
		public static void AssertNoneStarts(string a_Name)
		{
			Thread.Sleep(2000);
			Assert.Empty(Process.GetProcessesByName(a_Name));
		}
	}
}

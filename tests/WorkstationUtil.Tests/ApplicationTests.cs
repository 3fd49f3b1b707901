/*
 * Each test copies sleep under its own name and starts it through a CWorkstationUtil with restart
 * on. It then ends the restarting in one of three ways: stopping, removing only, or disposing.
 * SleepCopy then checks that no copy comes back within two seconds.
 */
using System.Diagnostics;
using Xunit;

namespace WorkstationUtil.Tests
{
	/// <summary>Starting, restarting and stopping applications.</summary>
	public class ApplicationTests
	{
		[Fact]
		public void KilledApplicationIsRestartedUntilStopped()
		{
			string l_Path = SleepCopy.Make("wsu-restart");
			CWorkstationUtil l_Util = new CWorkstationUtil(new TestOwner());
			l_Util.StartApplication(l_Path, "30", true);
			Process l_First = SleepCopy.WaitFor("wsu-restart");
			l_First.Kill();
			// Passing the killed process's id makes WaitFor skip it, so this returns only a
			// process started in its place.
			Process l_Second = SleepCopy.WaitFor("wsu-restart", l_First.Id);
			l_Util.StopApplication(l_Path, false);
			Assert.True(l_Second.WaitForExit(5000));
			SleepCopy.AssertNoneStarts("wsu-restart");
			l_Util.Dispose();
		}

		[Fact]
		public void RemoveOnlyLeavesApplicationRunningUnwatched()
		{
			string l_Path = SleepCopy.Make("wsu-removeonly");
			CWorkstationUtil l_Util = new CWorkstationUtil(new TestOwner());
			l_Util.StartApplication(l_Path, "30", true);
			// True here asks to stop watching only, so the process must keep running for the
			// second checked below.
			l_Util.StopApplication(l_Path, true);
			Process l_Process = SleepCopy.WaitFor("wsu-removeonly");
			Assert.False(l_Process.WaitForExit(1000));
			l_Process.Kill();
			SleepCopy.AssertNoneStarts("wsu-removeonly");
			l_Util.Dispose();
		}

		[Fact]
		public void DisposeStopsRestarting()
		{
			string l_Path = SleepCopy.Make("wsu-dispose");
			CWorkstationUtil l_Util = new CWorkstationUtil(new TestOwner());
			l_Util.StartApplication(l_Path, "30", true);
			l_Util.Dispose();
			SleepCopy.WaitFor("wsu-dispose").Kill();
			SleepCopy.AssertNoneStarts("wsu-dispose");
		}
	}
}

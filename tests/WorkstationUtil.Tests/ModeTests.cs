/*
 * Each test fills the utility's public deny or allow list, switches TCMSetApplicationManagingMode,
 * and checks which processes survive and what blocking the TestOwner recorded.
 */
using System.Collections;
using System.Diagnostics;
using Xunit;

namespace WorkstationUtil.Tests
{
	/// <summary>The application managing modes and the Internet Explorer blocking they tell the owner of.</summary>
	public class ModeTests
	{
		[Fact]
		public void WatchModeKillsDeniedProcessesButNotStartedApplications()
		{
			string l_Path = SleepCopy.Make("wsu-deny");
			TestOwner l_Owner = new TestOwner();
			CWorkstationUtil l_Util = new CWorkstationUtil(l_Owner);
			l_Util.StartApplication(l_Path, "30", false);
			Process l_Started = SleepCopy.WaitFor("wsu-deny");
			l_Util.m_strDenyApps = new ArrayList { "wsu-deny.exe", "iexplore.exe" };
			l_Util.TCMSetApplicationManagingMode(2);
			// Started directly rather than through the utility, so mode 2 with wsu-deny.exe denied
			// must end it within five seconds, while l_Started keeps running.
			Process l_Own = Process.Start(l_Path, "30");
			Assert.True(l_Own.WaitForExit(5000));
			Assert.False(l_Started.HasExited);
			Assert.Equal(new[] { true }, l_Owner.m_IEBlockChanges);
			l_Util.Dispose();
			l_Started.Kill();
		}

		[Fact]
		public void KioskModeBlocksIEUnlessAllowedAndOffUnblocks()
		{
			TestOwner l_Owner = new TestOwner();
			CWorkstationUtil l_Util = new CWorkstationUtil(l_Owner);
			l_Util.m_strAllowedApps = new ArrayList { "wsu-none.exe" };
			l_Util.TCMSetApplicationManagingMode(1);
			l_Util.TCMSetApplicationManagingMode(0);
			// Mode 1 with iexplore.exe not allowed is expected to report true, then mode 0 false.
			Assert.Equal(new[] { true, false }, l_Owner.m_IEBlockChanges);
			l_Util.Dispose();
		}
	}
}

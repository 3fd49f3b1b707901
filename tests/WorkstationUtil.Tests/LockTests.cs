using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace WorkstationUtil.Tests
{
	/// <summary>The lock-up dialog, shown on the owner's GUI thread.</summary>
	public class LockTests
	{
		[Fact]
		public void LockShowsCoveringDialogOnOwnersThreadAndUnlockClosesIt()
		{
			Form l_Main = new Form();
			ManualResetEvent l_Shown = new ManualResetEvent(false);
			l_Main.Shown += delegate { l_Shown.Set(); };
			// The form runs its own message loop on l_Gui, the thread the owner hands over for the
			// dialog.
			Thread l_Gui = new Thread(() => Application.Run(l_Main));
			l_Gui.Start();
			// Invoke needs the form's handle, which exists once it is shown.
			Assert.True(l_Shown.WaitOne(5000));
			TestOwner l_Owner = new TestOwner();
			l_Owner.m_GuiControl = l_Main;
			CWorkstationUtil l_Util = new CWorkstationUtil(l_Owner);

			l_Util.LockWorkstation();
			Assert.True(WaitForLockUpDialog(l_Main, true));
			l_Util.UnlockWorkstation();
			Assert.True(WaitForLockUpDialog(l_Main, false));

			// The form belongs to l_Gui, so it is closed there; closing it ends Application.Run
			// and lets Join return.
			l_Main.Invoke((Action)l_Main.Close);
			l_Gui.Join();
		}

		/// <summary>Waits up to five seconds for the lock-up dialog to be open, on the GUI thread of a_Main, or to be gone.</summary>
		private static bool WaitForLockUpDialog(Form a_Main, bool a_Open)
		{
			// 50 tries 100 ms apart give five seconds.
			for (int i = 0; i < 50; ++i)
			{
				bool l_Open = (bool)a_Main.Invoke((Func<bool>)delegate
				{
					foreach (Form l_Form in Application.OpenForms)
					{
						// The dialog is known as a visible, borderless, topmost form other than
						// a_Main covering the primary screen.
						if (l_Form != a_Main && l_Form.Visible && l_Form.TopMost && l_Form.FormBorderStyle == FormBorderStyle.None && l_Form.Bounds == Screen.PrimaryScreen.Bounds)
						{
							return true;
						}
					}
					return false;
				});
				if (l_Open == a_Open)
				{
					return true;
				}
				Thread.Sleep(100);
			}
			return false;
		}
	}
}

#region

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CMCCommon;
using IXVIRO.Helper;
using System.Collections;

#endregion

namespace WorkstationUtil
{
	/// <summary>Delegate to handle the addition of taskbar items.</summary>
	/// <param name="hwnd">The window handle of the application being added.</param>
	public delegate short AddTaskbarItem(IntPtr hwnd);

	/// <summary>Delegate to handle the removal of taskbar items.</summary>
	/// <param name="hwnd">The window handle of the taskbar item to remove.</param>
	public delegate short RemoveTaskbarItem(IntPtr hwnd);

	/// <summary>Delegate to handle the update of taskbar items.</summary>
	/// <param name="hwnd">The window handle of the taskbar item to update.</param>
	public delegate short UpdateTaskbarItem(IntPtr hwnd);

	/// <summary>Delegate to handle the clearing of all items from the taskbar.</summary>
	public delegate short ClearTaskbar();

	/// <summary>Provides the capability to show a message dialog to the user.</summary>
	public delegate void ShowDialogDelegate();
	/// <summary>
	/// This is the signature used to marshal CloseLockUpDialog to the GUI thread.
	/// </summary>
	public delegate void CloseDialogDelegate();

	///<summary>Provides the capability to interact with the workstation to support application execution.</summary>
	///<remarks>This module contains the functionality to start applications, force them into a kiosk mode, lock applications and control the application
	///taskbar.  Although this module is most frequently used in the Workstation it was seperated to simplify possible future use considerations.</remarks>
	public partial class CWorkstationUtil : IDisposable
	{
		#region public variables

		/// <summary>Indicates whether the list of locked applications needs to be updated.</summary>
		/// <summary>This public attribute is used to update the list of locked applications.</summary>
		/// <value>A boolean value either 1 for yes and true, or 0 false for no.</value>
		public int m_blUpdateAppList;

		#endregion

		#region attributes

		/// <summary>This private attribute provides access to the workstation utility object's ID.</summary>
		/// <value>A long integer.</value>
		private int m_lObjectId;

		/// <summary>This private attribute provides access to the workstation utility properties</summary>
		/// <value>A reference to a property bag object.</value>
		private CMCPropertyBag m_rcProperties;

		/// <summary>This private attribute is used to store the expected message key.</summary>
		/// <remarks>This private attribute is used to track the expected TCM Message Key.  This attribute is used to control the validation of the TCM Message
		/// Handler procedure.  The key is used to ensure that only valid configuration messages are being processed for this object's configuration structure.
		/// If the expected key and the key returned by the message and therefore it is not a known message, the message is discarded.</remarks>
		/// <value>A long integer that is private to this object.</value>
		private int m_lExpectKey;

		/// <summary>System is running NT-type OS?</summary>
		/// <value>0: false(not NT-type OS), non-zero: true(Yes, it is NT-type OS)
		private int m_blSystemNT;

		/// <summary>Intercept Windows key?</summary>
		/// <value>0: false(No), non-zero: true(Yes)
		private int m_blBlockWinKey;

		/// <summary>Pointer to the lpHelperToolConfigurationStructure</summary>
		/// <remarks>This attribute is used to retain the Helper Tool's H/W Configuration Settings.</remarks>
		/// <value>The pointer to the H/W configuration structure.</value>
		private unsafe HCKeyboardMouseControlAPI2* m_lphcKeyboardMouseCtrlAPI;

		/// <summary>A pointer to the RROC-Lockup Utility Object</summary>
		/// <value>A pointer to the RROC-Lockup Utility Object.</value>
		private unsafe RROCLockupOwner* m_lockUp;

		/// <summary>A pointer to the TOC Multi Language Interface Object</summary>
		/// <value>A pointer to the TOC Multi Language Interface Object.</value>
		private unsafe TOCMultiLanguageInterface* m_tocMultiLangInterface;

		private unsafe WorkstationObjectConfiguration* m_cSettings;

		private unsafe CRProgramControl* m_prccProgramControl;

		/// <summary>
		/// This must not be null when locking. A failed IE notification in CheckIEBlock is
		/// swallowed.
		/// </summary>
		private IWorkstationUtilOwner m_Owner;

		/// <summary>This private attribute is reference to the helper class for messaging.</summary>
		/// <value>an object of Messages structure.</value>
		private unsafe WorkstationMessages* m_Messages;

		/// <summary>This private attribute is reference to the mode for managing applications.</summary>
		/// <value>an integer which indicate protection mode.</value>
		private int m_lAppManagingMode;

		/// <summary>This private attribute is reference to the startup state.</summary>
		/// <value>an integer which indicate startup state.</value>
		private int m_lAppState;

		/// <summary>This private attribute is reference to the handle to the startup process.</summary>
		/// <value>a void pointer to the startup process.</value>
		private unsafe void* m_hProcess;

		/// <summary>This private attribute is reference to the process id of the startup process.</summary>
		/// <value>a integer containg the process id of the startup process.</value>
		private int m_hProcessID;

		private FileManager m_FileLauncher;

		private Watcher m_Watcher;

		private Thread m_KillerThread;

		private ArrayList m_AllowedApps;

		/// <summary>
		/// Entries are lower-case process names ending in ".exe". Mode 1 and CheckIEBlock read this
		/// list.
		/// </summary>
		public ArrayList m_strAllowedApps;

		/// <summary>
		/// Entries are lower-case process names ending in ".exe". Mode 2 and CheckIEBlock read this
		/// list.
		/// </summary>
		public ArrayList m_strDenyApps;

		/// <summary>
		/// The killer thread reads this flag outside the lock as its loop condition.
		/// </summary>
		private bool m_MonitorWindows;

		private bool m_bIEBlock;

		private Mutex m_LockMutex;

		private Thread m_MainControlEventThread;

		private Control m_MainControl;

		/// <summary>This private attribute is reference to the lock-up dialog while it is shown.</summary>
		/// <value>A borderless topmost form covering the primary screen, or null.</value>
		private Form m_LockUpDialog;

		#endregion

		#region functions

		/// <summary>Creates the utility for its owner.</summary>
		/// <param name="a_Owner">The owner, told of Internet Explorer blocking changes and asked for the lock-up dialog's GUI thread.</param>
		public CWorkstationUtil(IWorkstationUtilOwner a_Owner)
		{
			m_Owner = a_Owner;
		}

		/// <summary>Starts an application.</summary>
		/// <param name="a_Name">The name of the application to start.  This must be a valid path on the file system, or a URL.</param>
		/// <param name="a_Args">The arguments to pass to the application.</param>
		/// <param name="a_RestartOnExit">Whether or not to restart the application if it exits.</param>
		public void StartApplication(string a_Name, string a_Args, bool a_RestartOnExit)
		{
			a_Name = a_Name.ToLowerInvariant();

			FileStartInfo l_StartInfo = new FileStartInfo(a_Name);
			l_StartInfo.Arguments = a_Args;
			//Sometimes you need to start the process as a different user to get it to work properly.
			//for example if someone created a cd at work with bad permissions they do not want us
			//to start it using IXVIRO.Manager as the manager is limited.
			if (m_FileLauncher == null)
			{
				m_FileLauncher = new FileManager();
				m_FileLauncher.SetUseSecurity(false);
			}
			l_StartInfo.CopyToTemp = false;
			l_StartInfo.Impersonate = false;

			m_FileLauncher.Run(l_StartInfo);

			if (m_AllowedApps == null)
			{
				m_AllowedApps = new ArrayList();
			}
			// Recording the process here lets mode 2 tell it apart from deny-listed processes.
			m_AllowedApps.Add(l_StartInfo.Process);

			if (a_RestartOnExit)
			{
				//Make sure the watcher is on.
				WatchProcesses(true);
				m_Watcher.Add(l_StartInfo.Process, a_RestartOnExit, null);
			}
		}

		/// <summary>Stops an application.</summary>
		/// <param name="a_Name">The name of the application to kill.</param>
		/// <param name="a_RemoveOnly">Whether or not to stop the application from being monitored or to actually stop it.</param>
		public void StopApplication(string a_Name, bool a_RemoveOnly)
		{
			a_Name = a_Name.ToLowerInvariant();
			if (m_Watcher != null)
			{
				m_Watcher.Remove(a_Name);
			}
			if (a_RemoveOnly == false)
			{
				if (m_AllowedApps != null)
				{
					// The loop walks backwards so that RemoveAt does not shift entries that are
					// still to be visited.
					for (int i = m_AllowedApps.Count - 1; i >= 0; --i)
					{
						try
						{
							Process l_Proc = m_AllowedApps[i] as Process;
							string TargetName = System.IO.Path.GetFileName(a_Name).ToLowerInvariant();
							string ProcessName = l_Proc.ProcessName.ToLowerInvariant();
							// A process matches when either lower-cased name contains the other,
							// so a target of "c:\apps\notepad.exe" gives "notepad.exe" and matches
							// process name "notepad". Every matching entry is killed, not just the
							// first.
							if ((TargetName.IndexOf(ProcessName) != -1) || ProcessName.IndexOf(TargetName) != -1)
							{
								l_Proc.Kill();
								m_AllowedApps.RemoveAt(i);
							}
						}
						catch (Exception)
						{
							//It is safe to remove any apps which the OS thinks are not going, since
							//we are assuming this is being called when it was already running which means
							//it was added to our list.  It also means we already updated our list using
							//the callbacks.
							m_AllowedApps.RemoveAt(i);
						}
					}
				}
			}
		}

		protected static unsafe uint TCMLockUpWorkerThread(void* a_lpvParam)
		{
			return (0);
		}

		private short TCMMouseMoveEvent()
		{
			//This Emulates a true mouse movement to ensure the mouse icon leaves the hour glass style cursor
			//in lock mode.
			const uint MOUSEEVENTF_MOVE = (0x0001); /* mouse move */
			Module1.mouse_event(MOUSEEVENTF_MOVE, 40, 40, 0, 0);
			// The uint cast of -40 is read back as a signed relative move, so each pair of calls
			// returns the cursor to where it started.
			Module1.mouse_event(MOUSEEVENTF_MOVE, unchecked((uint)(-40)), unchecked((uint)(-40)), 0, 0);
			Module1.mouse_event(MOUSEEVENTF_MOVE, 40, 40, 0, 0);
			Module1.mouse_event(MOUSEEVENTF_MOVE, unchecked((uint)(-40)), unchecked((uint)(-40)), 0, 0);
			return (0);
		}

		private void MainControlEventThreadProc()
		{
			object guiThread = null;
			if (m_MainControl == null)
			{
				// The owner is asked for the GUI control only once, and the result is cached. If
				// it returns null, locking does nothing and so does unlocking. A non-Control value
				// throws on this worker thread.
				m_Owner.OnLockWindowCreating(ref guiThread);
				if (guiThread != null)
				{
					m_MainControl = (Control)guiThread;
				}
			}
			if (m_MainControl != null)
			{
				// Forms must be created on the thread that owns the control, so creation is
				// marshalled there rather than done on this worker thread.
				m_MainControl.BeginInvoke((Action)CreateLockUpDialog);
			}
		}

		/// <summary>Locks the workstation: shows the lock-up dialog on the owner's GUI thread.</summary>
		public void LockWorkstation()
		{
			m_MainControlEventThread = new Thread(MainControlEventThreadProc);
			m_MainControlEventThread.Start();
		}

		/// <summary>Unlocks the workstation: closes the lock-up dialog on the owner's GUI thread.</summary>
		public void UnlockWorkstation()
		{
			if (m_MainControl != null)
			{
				// The dialog is closed on the same GUI thread that created it, so m_LockUpDialog
				// is only touched from that thread.
				m_MainControl.BeginInvoke((CloseDialogDelegate)CloseLockUpDialog);
			}
		}

		/// <summary>Closes the lock-up dialog, if it is shown.</summary>
		private void CloseLockUpDialog()
		{
			if (m_LockUpDialog != null)
			{
				m_LockUpDialog.Close();
				m_LockUpDialog = null;
			}
		}

		/// <summary>Creates and shows the lock-up dialog, covering the whole primary screen.</summary>
		private void CreateLockUpDialog()
		{
			m_LockUpDialog = new Form();
			m_LockUpDialog.FormBorderStyle = FormBorderStyle.None;
			m_LockUpDialog.TopMost = true;
			//A maximized window needs a window manager, which a locked screen can't count on.
			m_LockUpDialog.StartPosition = FormStartPosition.Manual;
			// Only the primary screen is covered. Other monitors stay visible.
			m_LockUpDialog.Bounds = Screen.PrimaryScreen.Bounds;
			m_LockUpDialog.Show();
		}

		private unsafe short TCMRemoveApplicationHook()
		{
			return Module1.RemoveApplicationHook(m_lockUp);
		}

		/// <summary>Close a application opened in the workstation and known only by its window handle.</summary>
		private unsafe short TCMCloseApplication(WindowHandle* a_hwndAppHandle)
		{
			Module1.CloseWindow(a_hwndAppHandle);
			Module1.ShowWindow(a_hwndAppHandle, 0);
			Module1.ShowWindow(a_hwndAppHandle, 0);
			return (0);
		}

		///<summary>Configures the application management mode of the utility.</summary>
		///<param name="a_lMode">Application managing mode to be set.</param>

		public short TCMSetApplicationManagingMode(int a_lMode)
		{
			m_lAppManagingMode = a_lMode;
			// Mode 0 stops both mechanisms, mode 1 kills windowed processes that are not allowed,
			// and mode 2 kills deny-listed processes as they start. Any other value is stored but
			// leaves the watcher and the killer thread as they were.
			switch (a_lMode)
			{
			case 0:
				m_blUpdateAppList = 0;
				WatchProcesses(false);
				m_MonitorWindows = false;
				break;
			case 1:
				m_blUpdateAppList = 1;
				WatchProcesses(false);
				m_MonitorWindows = true;
				if (m_KillerThread == null)
				{
					m_KillerThread = new Thread(WindowedAppKiller);
					m_KillerThread.Start();
				}
				break;
			case 2:
				m_MonitorWindows = false;
				m_blUpdateAppList = 1;
				WatchProcesses(true);
				break;
			}
			//See if the application is allowed to manage IE
			CheckIEBlock();

			return (0);
		}

		///<summary>Configures the application management state of the utility.</summary>
		///<param name="a_lState">Application managing state to be set.</param>

		private short TCMSetApplicationState(int a_lState)
		{
			m_lAppState = a_lState;
			return (0);
		}

		private void WatchProcesses(bool a_Enable)
		{
			if (a_Enable)
			{
				if (m_Watcher != null)
				{
					//The state hasn't changed, but if this is called again we need a people check.
					if (!m_Watcher.WatchAll)
					{
						m_Watcher.WatchAll = true;
					}
					else
					{
						CheckAllProcesses();
					}
				}
				else
				{
					m_Watcher = new Watcher();
					m_Watcher.eventProcessStarted += ProcessStarted;
					m_Watcher.eventProcessExited += ProcessExited;
					m_Watcher.WatchAll = true;
				}
			}
			else
			{
				if (m_Watcher != null)
				{
					m_Watcher.WatchAll = false;
					//we need to make sure the close is called now.
					m_Watcher.Close();
					m_Watcher = null;
				}
			}
		}

		private void ProcessExited(ProcessEventArgs a_Args)
		{
			// The same lock guards ProcessStarted and the killer thread, so m_AllowedApps is never
			// changed while another of them walks it.
			lock (this)
			{
				//Re-add the process so we know it is ok.
				if (m_AllowedApps != null)
				{
					// On a restart the new process is appended first, and the loop then removes
					// only the entry whose Id matches the old process. The break limits the
					// removal to one entry.
					if (a_Args.Restarted)
					{
						m_AllowedApps.Add(a_Args.Process);
					}
					//if it was an allowed app we need to remove it from the list.
					for (int i = m_AllowedApps.Count - 1; i >= 0; --i)
					{
						Process proc = m_AllowedApps[i] as Process;
						try
						{
							//If the process is restarted we must remove it's OLD process
							//from the list.
							if (a_Args.Restarted)
							{
								if (proc.Id == a_Args.OldProcess.Id)
								{
									m_AllowedApps.RemoveAt(i);
									break;
								}
							}
							else
							{
								if (proc.Id == a_Args.Process.Id)
								{
									m_AllowedApps.RemoveAt(i);
									break;
								}
							}
						}
						catch (Exception)
						{
							Trace.WriteLine("Process not available, removing from list.");
							//It is safe to remove any apps which the OS thinks are not going, since
							//we are assuming this is being called when it was already running which means
							//it was added to our list.  It also means we already updated our list using
							//the callbacks.
							m_AllowedApps.RemoveAt(i);
						}
					}
				}
			}
		}

		/// <summary>In managing mode 2, kills a process on the deny list unless it is one of the started applications.</summary>
		/// <param name="a_Args">The process that started.</param>
		private void ProcessStarted(ProcessEventArgs a_Args)
		{
			lock (this)
			{
				if (m_lAppManagingMode != 2 || m_strDenyApps == null)
				{
					return;
				}
				try
				{
					string Name = a_Args.Process.ProcessName.ToLowerInvariant();
					// ProcessName carries no extension, so ".exe" is appended before the lookup:
					// "iexplore" becomes "iexplore.exe". Deny list entries must therefore be
					// lower-case names ending in ".exe", because ArrayList.Contains compares whole
					// strings and is case-sensitive.
					if (Name.IndexOf(".exe") == -1)
					{
						Name = Name + ".exe";
					}
					if (m_strDenyApps.Contains(Name))
					{
						if (m_AllowedApps != null)
						{
							// Processes started through StartApplication are spared even when
							// their name is on the deny list.
							foreach (Process l_Proc in m_AllowedApps)
							{
								if (l_Proc.Id == a_Args.Process.Id)
								{
									return;
								}
							}
						}
						a_Args.Process.Kill();
					}
				}
				catch (Exception)
				{
					//The process is already gone.
				}
			}
		}

		private void CheckAllProcesses()
		{
			Process[] ArrayOfCurrentlyRunningProcesses = Process.GetProcesses();
			for (int i = 0; i < ArrayOfCurrentlyRunningProcesses.Length; i++)
			{
				// This runs every running process through the deny check, so the deny list also
				// applies to processes that started before watching began.
				ProcessStarted(new ProcessEventArgs(ArrayOfCurrentlyRunningProcesses[i]));
			}
		}

		private void WindowedAppKiller()
		{
			try
			{
				while (m_MonitorWindows)
				{
					lock (this)
					{
						string Name;
						Process[] apps = null;
						try
						{
							apps = Process.GetProcesses();
							for (int i = 0; i < apps.Length; ++i)
							{
								try
								{
									//don't block application with no windows.
									if (apps[i].MainWindowHandle != IntPtr.Zero)
									{
										Name = apps[i].ProcessName.ToLowerInvariant();
										if (Name.IndexOf(".exe") == -1)
										{
											Name = Name + ".exe";
										}
										//don't kill, ourselves, the explorer shell, IE or the student application.
										if ((apps[i].Id != Process.GetCurrentProcess().Id)
												&& (Name.IndexOf("explorer") == -1)
												&& (Name.IndexOf("iexplore") == -1)
												&& (Name.IndexOf("student") == -1)
											)
										{
											// A null allowed list means every windowed process
											// outside the exclusions is killed.
											if (m_strAllowedApps == null || !m_strAllowedApps.Contains(Name))
											{
												apps[i].Kill();
											}
										}
									}
								}
								catch (Exception)
								{
								}
							}
						}
						catch (Exception) { }
						finally
						{
							apps = null;
						}
					}
					//It is possible to have fail processes we will sleep and call again
					//to ensure the processes are dead early on.
					for (int i = 0; (i < 1000) && m_MonitorWindows; i += 50)
					{
						Thread.Sleep(50);
					}
				}
			}
			finally
			{
				// Clearing the field lets a later switch to mode 1 start a new thread. If mode 1
				// is set again before this thread exits, the flag is true again and this same
				// thread keeps running.
				m_KillerThread = null;
			}
		}

		private void CheckIEBlock()
		{
			bool l_blBlock = false;
			try
			{
				switch (m_lAppManagingMode)
				{
				case 2:
					// In mode 2 IE is blocked only when it is denied, in mode 1 it is blocked
					// unless it is allowed, and in any other mode it is never blocked.
					if (m_strDenyApps != null && m_strDenyApps.Contains("iexplore.exe")) l_blBlock = true;
					break;
				case 1:
					if (m_strAllowedApps == null) l_blBlock = true;
					else
						if (!m_strAllowedApps.Contains("iexplore.exe")) l_blBlock = true;
					break;
				}
				// The owner hears only of changes. Blocking starts as false, so a first call that
				// keeps IE unblocked sends no notification.
				if (l_blBlock != m_bIEBlock)
				{
					m_bIEBlock = l_blBlock;
					m_Owner.OnIEBlockingModeChanged(l_blBlock);
				}

			}
			catch (Exception)
			{

			}
		}

		/// <summary>Stops the windowed application killer and the process watcher.</summary>
		private void StopApplicationManaging()
		{
			m_MonitorWindows = false;
			WatchProcesses(false);
		}

		#region IDisposable Implementation

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// This sets the flag that ends the killer thread and closes the process watcher.
				StopApplicationManaging();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#endregion
	}
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct NativeBuffer
{

	[SpecialName]
	public static unsafe void Assign(NativeBuffer* target, NativeBuffer* source)
	{
		Module1.CopyBuffer(target, source);
	}

	[SpecialName]
	public static unsafe void Release(NativeBuffer* buffer)
	{
		Module1.ClearBuffer(buffer);
	}
}

/// <summary>Interface to be used by timer owners with (un)signed integer based timer ids.</summary>
internal interface TOCTimerOwnerEx
{
	unsafe short TCMOnTimerEvent(TOCTimer* a_lptoctmrNotifier);
}

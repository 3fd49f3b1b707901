using System;
using WorkstationUtil;

namespace Example
{
	/// <summary>Runs a program, restarted whenever it exits, until Enter is pressed.</summary>
	public class Program : IWorkstationUtilOwner
	{
		public void OnLockWindowCreating(ref object a_GuiThread)
		{
			//This example hands over no GUI thread.
		}

		public void OnIEBlockingModeChanged(bool a_Block)
		{
			Console.WriteLine("Internet Explorer blocked: " + a_Block);
		}

		public static void Main(string[] a_Args)
		{
			CWorkstationUtil l_Util = new CWorkstationUtil(new Program());
			// a_Args[0] is the program; the rest are joined by spaces as its arguments, so
			// {"sleep", "30"} gives "30" and a lone program gives "".
			string l_Arguments = string.Join(" ", a_Args, 1, a_Args.Length - 1);
			l_Util.StartApplication(a_Args[0], l_Arguments, true);
			Console.WriteLine("Started " + a_Args[0] + " " + l_Arguments + "; it comes back whenever it exits. Press Enter to stop it.");
			Console.ReadLine();
			// false also ends the program; true would only stop the restarting and leave it
			// running.
			l_Util.StopApplication(a_Args[0], false);
			l_Util.Dispose();
		}
	}
}

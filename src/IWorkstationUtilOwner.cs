namespace WorkstationUtil
{
	/// <summary>Implemented by the program that owns a CWorkstationUtil, to be told of its changes.</summary>
	public interface IWorkstationUtilOwner
	{
		/// <summary>Called before the lock-up dialog is created.</summary>
		/// <param name="a_GuiThread">Set by the owner to a Control whose GUI thread shows the lock-up dialog.</param>
		void OnLockWindowCreating(ref object a_GuiThread);

		/// <summary>Called when the blocking of Internet Explorer changes.</summary>
		/// <param name="a_Block">Whether Internet Explorer is now blocked.</param>
		void OnIEBlockingModeChanged(bool a_Block);
	}
}

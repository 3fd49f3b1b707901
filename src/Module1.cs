// The native side of the workstation: opaque native types, the Windows functions the utility calls, and the module's own helpers.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Each opaque type has no fields and a fixed size of 4 bytes; the code here handles them only
/// through pointers, so that size is all managed code knows of them.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct WindowHandle { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HCKeyboardMouseControlAPI2 { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct RROCLockupOwner { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct TOCMultiLanguageInterface { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct WorkstationObjectConfiguration { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct CRProgramControl { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct WorkstationMessages { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct TOCTimer { }

/// <summary>The native module's functions.</summary>
internal static class Module1
{
	/// <summary>Synthesizes mouse motion and button clicks (user32.dll).</summary>
	[DllImport("user32.dll")]
	internal static extern void mouse_event(uint a_dwFlags, uint a_dx, uint a_dy, uint a_dwData, uint a_dwExtraInfo);

	/// <summary>Minimizes a window (user32.dll).</summary>
	[DllImport("user32.dll")]
	internal static extern unsafe bool CloseWindow(WindowHandle* a_hWnd);

	/// <summary>Sets a window's show state (user32.dll).</summary>
	[DllImport("user32.dll")]
	internal static extern unsafe bool ShowWindow(WindowHandle* a_hWnd, int a_nCmdShow);

	/// <summary>Copies a native buffer into another.</summary>
	/// <param name="a_Target">The buffer to copy into.</param>
	/// <param name="a_Source">The buffer to copy.</param>
	internal static unsafe void CopyBuffer(NativeBuffer* a_Target, NativeBuffer* a_Source)
	{
		*a_Target = *a_Source;
	}

	/// <summary>Clears a native buffer.</summary>
	/// <param name="a_Buffer">The buffer to clear.</param>
	internal static unsafe void ClearBuffer(NativeBuffer* a_Buffer)
	{
		*a_Buffer = default(NativeBuffer);
	}

	/// <summary>Removes the lock-up owner's application hook.</summary>
	/// <remarks>No file installs a hook, so there is none to remove.</remarks>
	/// <param name="a_lockUp">The lock-up owner.</param>
	internal static unsafe short RemoveApplicationHook(RROCLockupOwner* a_lockUp)
	{
		// a_lockUp is never read, so any pointer, null included, gives 0.
		return (0);
	}
}

/*
 * Declares the COM message-filter interface that Installer2005 implements and registers through
 * CoRegisterMessageFilter.
 */
using System;
using System.Runtime.InteropServices;

namespace ValreZo.WinForms.Installer
{
	[ComImport(), Guid("00000016-0000-0000-C000-000000000046"),
 InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IOleMessageFilter
	{
		/// <summary>
		/// PreserveSig hands each int result back to COM as is, with no HRESULT-to-exception
		/// translation.
		/// </summary>
		[PreserveSig]
		int HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo);
		[PreserveSig]
		int RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType);
		[PreserveSig]
		int MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType);
	}
}

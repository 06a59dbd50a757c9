/*
 * Mirrors a native device record, since EnumerateDevices reads each entry from unmanaged memory at
 * steps of this struct's marshalled size, so field order and widths must match.
 */
using System.Runtime.InteropServices;

namespace Talnezo.Xeneth
{
	/// <summary>
	///   Definition of a device and its connected device information.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct XDeviceInformation
	{
		public int size;
		/// <summary>
		/// Fixed-length inline strings, so changing a SizeConst shifts every later field.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string name;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string transport;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string url;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string address;
		public uint serial;
		public uint pid;
		public XDeviceState state;
	}
}

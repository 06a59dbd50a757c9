using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Talnezo.Xeneth
{
	/// <summary>
	///    Methods to enumerate or query the availability of network devices.
	///    Neither the enumeration or query functions use any filters, which
	///    means that all Xeneth plugins are queried for device availability.
	/// </summary>
	public class XCameraDiscovery
	{
		#region Helper methods
		/// <summary>
		///   Helper function to visualise return codes.
		/// </summary>
		private static void HandleErrorValue(XErrorCodes errorCode)
		{
			String err;
			switch (errorCode)
			{
				case XErrorCodes.Ok:
					err = "Success";
					break;
				case XErrorCodes.Dirty:
					err = "Internal";
					break;
				case XErrorCodes.Bug:
					err = "Generic";
					break;
				case XErrorCodes.NoInit:
					err = "Camera was not successfully initialized";
					break;
				case XErrorCodes.LogicLoadFailed:
					err = "Invalid logic file";
					break;
				case XErrorCodes.InterfacError:
					err = "Interface error";
					break;
				case XErrorCodes.OutOfRange:
					err = "Provided value is incapable of being produced by the hardware";
					break;
				case XErrorCodes.NotSupported:
					err = "Functionality not supported by this camera";
					break;
				case XErrorCodes.NotFound:
					err = "File or data not found.";
					break;
				case XErrorCodes.FilterDone:
					err = "Filter has finished processing, and will be removed";
					break;
				case XErrorCodes.NoFrame:
					err = "A frame was requested by calling GetFrame, but none was available";
					break;
				case XErrorCodes.SaveError:
					err = "Couldn't save to file";
					break;
				case XErrorCodes.Mismatched:
					err = "Buffer size mismatch";
					break;
				case XErrorCodes.Busy:
					err = "The API can not read a temperature because the camera is busy";
					break;
				case XErrorCodes.InvalidHandle:
					err = "An unknown handle was passed to the C API";
					break;
				case XErrorCodes.Timeout:
					err = "Operation timed out";
					break;
				case XErrorCodes.Framegrabber:
					err = "Frame grabber error";
					break;
				case XErrorCodes.NoConversion:
					err = "GetFrame could not convert the image data to the requested format";
					break;
				case XErrorCodes.FilterSkipFrame:
					err = "Filter indicates the frame should be skipped.";
					break;
				case XErrorCodes.WrongVersion:
					err = "Version mismatch";
					break;
				case XErrorCodes.PacketError:
					err = "The requested frame cannot be provided because at leat one packet has been lost";
					break;
				case XErrorCodes.WrongFormat:
					err = "The emissivity map you tried to set should be a 16 bit grayscale png";
					break;
				case XErrorCodes.WrongSize:
					err = "The emissivity map you tried to set has the wrong dimensions (w,h)";
					break;
				case XErrorCodes.Capstop:
					err = "Internal";
					break;
				default:
					err = "";
					break;
			}
			// Only Ok and Dirty return normally. Every other code throws, including unlisted
			// codes, which carry an empty message.
			if (errorCode != XErrorCodes.Ok && errorCode != XErrorCodes.Dirty)
				throw new XenethException(err, errorCode);
		}
		#endregion

		#region Public methods
		/// <summary>
		///   Enumerate available devices from all available physical transports.
		/// </summary>
		/// <param name="deviceInformation">Reference to an existing enumerator list.</param>
		public static void EnumerateDevices(System.Collections.Generic.List<XDeviceInformation> deviceInformation, XEnumerationFlag flags)
		{
			// The first pass sends no buffer, so it only reports how many devices the given flags
			// find.
			uint deviceCount = 0;
			int size = Marshal.SizeOf(typeof(XDeviceInformation));
			HandleErrorValue(DllImports.XCD_EnumerateDevices(
				IntPtr.Zero,
				ref deviceCount,
				flags));
			// The buffer holds deviceCount structs laid out back to back. A count of zero
			// allocates zero bytes and the loop below never runs.
			IntPtr devices = Marshal.AllocHGlobal((int)deviceCount * size);
			// The second pass asks for the cached result of the first rather than a fresh
			// enumeration, so it fills the buffer sized from that count.
			HandleErrorValue(DllImports.XCD_EnumerateDevices(
				devices,
				ref deviceCount,
				XEnumerationFlag.UseCached));
			// deviceCount is passed by ref, so the loop uses the count the second pass wrote back.
			for (int i = 0; i < deviceCount; i++)
			{
				// The pointer is widened to Int64 before adding the offset, so the address stays
				// whole on 64-bit processes. Element 2 starts at 2 * size bytes.
				XDeviceInformation xdi = (XDeviceInformation)Marshal.PtrToStructure(
					new IntPtr((Int64)devices + i * size),
					typeof(XDeviceInformation));
				// Results are appended, so whatever the caller's list already held stays in front.
				deviceInformation.Add(xdi);
			}
			Marshal.FreeHGlobal(devices);
		}

		/// <summary>
		///   Returns the count of the number of properties exposed.
		/// </summary>
		public static uint GetPropertyCount()
		{
			return DllImports.XCD_GetPropertyCount();
		}

		/// <summary>
		///   Gets the name of the property at a given index
		/// </summary>
		public static void GetPropertyName(uint idx, ref string propertyName)
		{
			// The length passed to the native call must match the builder's capacity.
			StringBuilder sb = new StringBuilder(1024);
			HandleErrorValue(DllImports.XCD_GetPropertyName(idx, sb, 1024));
			propertyName = sb.ToString();
		}

		/// <summary>
		///   Gets the category of a given property
		/// </summary>
		public static void GetPropertyCategory(string propertyName, ref string propertyCategory)
		{
			StringBuilder sb = new StringBuilder(1024);
			HandleErrorValue(DllImports.XCD_GetPropertyCategory(propertyName, sb, 1024));
			propertyCategory = sb.ToString();
		}

		/// <summary>
		///   Gets the type of a given property
		/// </summary>
		public static void GetPropertyType(string propertyName, ref XPropType propertyType)
		{
			HandleErrorValue(DllImports.XCD_GetPropertyType(propertyName, ref propertyType));
		}

		/// <summary>
		///   Gets the value of a given property
		/// </summary>
		public static void GetPropertyValue(string propertyName, ref string propertyValue)
		{
			StringBuilder sb = new StringBuilder(1024);
			HandleErrorValue(DllImports.XCD_GetPropertyValue(propertyName, sb, 1024));
			propertyValue = sb.ToString();
		}

		/// <summary>
		///   Gets the int value of a given property
		/// </summary>
		public static void GetPropertyValueL(string propertyName, ref int propertyValue)
		{
			HandleErrorValue(DllImports.XCD_GetPropertyValueL(propertyName, ref propertyValue));
		}

		/// <summary>
		///   Sets the value of a given property
		/// </summary>
		public static void SetPropertyValue(string propertyName, string propertyValue)
		{
			// The length sent is the character count of the string. A null value throws
			// NullReferenceException before the native call.
			HandleErrorValue(DllImports.XCD_SetPropertyValue(propertyName, propertyValue, (uint)propertyValue.Length));
		}

		/// <summary>
		///   Sets the int value of a given property
		/// </summary>
		public static void SetPropertyValueL(string propertyName, int propertyValue)
		{
			HandleErrorValue(DllImports.XCD_SetPropertyValueL(propertyName, propertyValue));
		}

		/// <summary>
		///   Gets the range of a given property
		/// </summary>
		public static void GetPropertyRange(string propertyName, ref string propertyRange)
		{
			StringBuilder sb = new StringBuilder(1024);
			HandleErrorValue(DllImports.XCD_GetPropertyRange(propertyName, sb, 1024));
			propertyRange = sb.ToString();
		}
		#endregion
	}
}

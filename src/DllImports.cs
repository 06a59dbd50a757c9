/*
 * Declares static P/Invoke bindings to a native camera library, so managed code can open a camera,
 * capture and read frames, query and set properties, run image filters, and save or load data and
 * settings. Most calls take a UInt32 camera handle of the kind XC_OpenCamera returns and
 * XC_CloseCamera takes, so a caller opens first, makes its calls, then closes; the XCD_ group
 * takes no handle. Text comes back through caller-sized StringBuilder buffers whose limit is
 * passed beside them, and scalar results come back through ref parameters. Status comes back as an
 * XErrorCodes value, a raw number, or not at all.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Talnezo.Xeneth
{
	/// <summary>
	/// Holds only extern declarations and no state, so each call goes straight to the native
	/// library and any handle or buffer bookkeeping is left to the caller.
	/// </summary>
	public class DllImports
	{
		/// <summary>
		/// Every DllImport below names this one library file, so all of them resolve from the same
		/// native module at first call.
		/// </summary>
		private const string DLLNAME = "Xeneth64.dll";
		/// <summary>
		/// cameraName is marshalled with the default ANSI character set. The marshaller does not
		/// keep the callback delegate alive, so the caller must hold a reference to it for as long
		/// as native code may call it. user is passed through as a raw pointer with no conversion.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_OpenCamera" )  ]
		public static extern UInt32 XC_OpenCamera( string cameraName, XStatusCallback callback, IntPtr user);
		/// <summary>
		/// Takes the handle from XC_OpenCamera, and its UInt32 result is returned without being
		/// mapped to XErrorCodes.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_CloseCamera" )  ]
		public static extern UInt32 XC_CloseCamera( UInt32 cameraHandle );
		
		/// <summary>
		/// The StringBuilder is passed as a native buffer sized from its Capacity, so maximumLength
		/// must not exceed that capacity. The call returns void, so it reports no status.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetDeviceList" )  ]
		public static extern void XC_GetDeviceList( StringBuilder list, Int32 maximumLength );
		
		/// <summary>
		/// Maps between the numeric handle and a native pointer; the pointer is opaque here and is
		/// only passed back through XC_CameraToHandle.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "XC_HandleToCamera")]
		public static extern IntPtr XC_HandleToCamera(UInt32 cameraHandle);
		
		[DllImport(DLLNAME, EntryPoint = "XC_CameraToHandle")]
		public static extern UInt32 XC_CameraToHandle(IntPtr cameraPtr);
		
		/// <summary>
		/// Fills destination up to maximumLength characters, so the StringBuilder needs at least
		/// that Capacity, the same rule as the other text-returning calls.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "XC_ErrorToString")]
		public static extern Int32 XC_ErrorToString(UInt32 errorCode, StringBuilder destination, Int32 maximumLength);
		
		/// <summary>
		/// MarshalAs I1 reads the result as a single byte rather than the four-byte Win32 BOOL the
		/// marshaller assumes by default; other bool returns here do the same.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_IsInitialised" )  ][return: MarshalAs(UnmanagedType.I1)]
		public static extern bool XC_IsInitialised(UInt32 cameraHandle);
		
		/// <summary>
		/// The current size is read separately from the maximum below, so the two can differ.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetWidth" )  ]
		public static extern UInt32 XC_GetWidth(UInt32 cameraHandle);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetHeight" )  ]
		public static extern UInt32 XC_GetHeight(UInt32 cameraHandle);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetMaxWidth" )  ]
		public static extern UInt32 XC_GetMaxWidth(UInt32 cameraHandle);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetMaxHeight" )  ]
		public static extern UInt32 XC_GetMaxHeight(UInt32 cameraHandle);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_IsCapturing" )  ][return: MarshalAs(UnmanagedType.I1)]
		public static extern bool XC_IsCapturing(UInt32 cameraHandle);
		
		/// <summary>
		/// Returns the status directly as XErrorCodes, while XC_OpenCamera and XC_CloseCamera
		/// return a plain UInt32.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_StartCapture" )  ]
		public static extern XErrorCodes XC_StartCapture(UInt32 cameraHandle);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_StopCapture" )  ]
		public static extern XErrorCodes XC_StopCapture(UInt32 cameraHandle);
		
		
		/*
			Image Filter
		*/
		
		[ DllImport( DLLNAME, EntryPoint = "XC_AddImageFilter" )  ]
		public static extern UInt32 XC_AddImageFilter(UInt32 cameraHandle, XImageFilter filterCallback, IntPtr parameter);
		
		/// <summary>
		/// filterId is the value XC_AddImageFilter returns. messageParameter is a raw pointer whose
		/// layout depends on msg and is not marshalled.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_MsgImageFilter" )  ]
		public static extern XErrorCodes XC_MsgImageFilter(UInt32 cameraHandle, UInt32 filterId, XFilterMessage msg, IntPtr messageParameter);
		
		/// <summary>
		/// Returns void, so removal gives no status; XC_IsFilterRunning can be used to check a
		/// filter afterwards.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_RemImageFilter" )  ]
		public static extern void XC_RemImageFilter(UInt32 cameraHandle, UInt32 filterId);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_PriImageFilter" )  ]
		public static extern void XC_PriImageFilter(UInt32 cameraHandle, UInt32 filterId, Int32 priority);
		
		/// <summary>
		/// Uses the same one-byte bool marshalling as XC_IsInitialised.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_IsFilterRunning" )  ][return: MarshalAs(UnmanagedType.I1)]
		public static extern bool XC_IsFilterRunning(UInt32 cameraHandle, UInt32 filterId);
		
		/*
		Rendering frames
		*/
		
		[ DllImport( DLLNAME, EntryPoint = "XC_Blit" )  ]
		public static extern void XC_Blit(UInt32 cameraHandle, IntPtr deviceContext, Int32 x, Int32 y, Int32 width, Int32 height, BlitType type);
		
		/// <summary>
		/// Returns void, so a caller can only confirm the mode through XC_GetColourMode.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_SetColourMode" )  ]
		public static extern void XC_SetColourMode(UInt32 cameraHandle, ColourMode mode);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetColourMode" )  ]
		public static extern ColourMode XC_GetColourMode(UInt32 cameraHandle);
		
		
		/// <summary>
		/// filename is passed as an ANSI string; the outcome is reported only through the returned
		/// XErrorCodes.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_LoadColourProfile" )  ]
		public static extern XErrorCodes XC_LoadColourProfile(UInt32 cameraHandle, string filename);
		
		/// <summary>
		/// Returns a bare native pointer that the marshaller does not copy or wrap, so reading
		/// through it needs Marshal calls or unsafe code.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetFilterFrame" )  ]
		public static extern IntPtr XC_GetFilterFrame(UInt32 cameraHandle);
		
		
		/*
		Frame grabber
		*/
		[ DllImport( DLLNAME, EntryPoint = "XC_GetFrameType" )  ]
		public static extern FrameType XC_GetFrameType(UInt32 cameraHandle);
		
		/// <summary>
		/// Together with XC_GetBitSize and XC_GetFrameType, this describes the layout a caller
		/// needs to size a buffer for XC_GetFrame.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetFrameSize" )  ]
		public static extern UInt32 XC_GetFrameSize(UInt32 cameraHandle);
		
		/// <summary>
		/// The single-byte return type matches a native result that fits in eight bits.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetBitSize" )  ]
		public static extern byte XC_GetBitSize(UInt32 cameraHandle);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetMaxValue" )  ]
		public static extern UInt32 XC_GetMaxValue(UInt32 cameraHandle);
		
		
		/*
			Using marshalling provided by PInvoke
		*/
		[ DllImport( DLLNAME, EntryPoint = "XC_GetFrame" )  ]
		public static extern XErrorCodes XC_GetFrame( UInt32 cameraHandle, FrameType type, XGetFrameFlags flags, IntPtr buffer, UInt32 size);
		/// <summary>
		/// All four overloads bind the same XC_GetFrame entry point and differ only in the managed
		/// buffer type. An array of UInt16, UInt32 or Int32 is blittable, so it is pinned and
		/// passed as a pointer, and the native side writes straight into the caller's array.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetFrame" )  ]
		public static extern XErrorCodes XC_GetFrame(UInt32 cameraHandle, FrameType type, XGetFrameFlags flags, UInt16[] buffer, UInt32 size);
		[ DllImport( DLLNAME, EntryPoint = "XC_GetFrame" )  ]
		public static extern XErrorCodes XC_GetFrame(UInt32 cameraHandle, FrameType type, XGetFrameFlags flags, UInt32[] buffer, UInt32 size);
		[ DllImport( DLLNAME, EntryPoint = "XC_GetFrame" )  ]
		public static extern XErrorCodes XC_GetFrame(UInt32 cameraHandle, FrameType type, XGetFrameFlags flags, Int32[] buffer, UInt32 size);

		/// <summary>
		/// The count and rate are read on demand, one native call each.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetFrameCount" )  ]
		public static extern UInt32 XC_GetFrameCount(UInt32 cameraHandle);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetFrameRate" )  ]
		public static extern double XC_GetFrameRate(UInt32 cameraHandle);
	
		/*
			Save and load
		*/
		[ DllImport( DLLNAME, EntryPoint = "XC_SaveData" )  ]
		public static extern XErrorCodes XC_SaveData(UInt32 cameraHandle, string filename, XSaveDataFlags flags);
		
		
		/// <summary>
		/// Loading and saving settings use the same ANSI filename marshalling and both return
		/// XErrorCodes.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_LoadSettings" )  ]
		public static extern XErrorCodes XC_LoadSettings(UInt32 cameraHandle, string filename);

		/// <summary>
		/// flags is passed as its enum value and changes how the calibration file is applied.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_LoadCalibration" )  ]
		public static extern XErrorCodes XC_LoadCalibration(UInt32 cameraHandle, string filename, XLoadCalibrationFlags flags);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_SaveSettings" )  ]
		public static extern XErrorCodes XC_SaveSettings(UInt32 cameraHandle, string filename);
		
		/// <summary>
		/// Writes the directory for directoryCode into path, limited to maximumLength characters.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPath" )  ]
		public static extern XErrorCodes XC_GetPath(UInt32 cameraHandle, XDirectories directoryCode, StringBuilder path, Int32 maximumLength);
		
		/*
			Properties groups
		*/
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyCount" )  ]
		public static extern int XC_GetPropertyCount(UInt32 cameraHandle);
		
		/// <summary>
		/// index is the position in the property list, so it can run from 0 up to one less than
		/// XC_GetPropertyCount; the name is then used as the key for the calls below.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyName" )  ]
		public static extern XErrorCodes XC_GetPropertyName(UInt32 cameraHandle, Int32 index, StringBuilder propertyName, Int32 maximumLength);
		
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyRange" )  ]
		public static extern XErrorCodes XC_GetPropertyRange(UInt32 cameraHandle, string propertyName, StringBuilder propertyRange, Int32 maximumLength);
		
		/// <summary>
		/// low and high are passed by reference, so both must be initialised before the call and
		/// hold the native results afterwards.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyRangeL" )  ]
		public static extern XErrorCodes XC_GetPropertyRangeL(UInt32 cameraHandle, string propertyName, ref Int64 low, ref Int64 high);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyRangeF" )  ]
		public static extern XErrorCodes XC_GetPropertyRangeF(UInt32 cameraHandle, string propertyName, ref double low, ref double high);
		
		
		/// <summary>
		/// propertyType is passed by reference, so it is written in place rather than returned.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyType" )  ]
		public static extern XErrorCodes XC_GetPropertyType(UInt32 cameraHandle, string propertyName, ref XPropType propertyType);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyCategory" )  ]
		public static extern XErrorCodes XC_GetPropertyCategory(UInt32 cameraHandle, string propertyName, StringBuilder category, Int32 maximumLength);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyUnit" )  ]
		public static extern XErrorCodes XC_GetPropertyUnit(UInt32 cameraHandle, string propertyName, StringBuilder propertyUnit, Int32 maximumLength);
		
		/// <summary>
		/// Each of the three strings, the unit included, is marshalled as ANSI.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_SetPropertyValue" )  ]
		public static extern XErrorCodes XC_SetPropertyValue(UInt32 cameraHandle, string propertyName, string propertyValue, string propertyUnit);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_SetPropertyValueL" )  ]
		public static extern XErrorCodes XC_SetPropertyValueL(UInt32 cameraHandle, string propertyName, Int64 propertyValue, string propertyUnit);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_SetPropertyValueF" )  ]
		public static extern XErrorCodes XC_SetPropertyValueF(UInt32 cameraHandle, string propertyName, double propertyValue, string propertyUnit);
		
		/// <summary>
		/// propertyValue is copied to the native side as an ANSI string, so native changes to it
		/// are not visible back in managed code.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_SetPropertyBlob" )  ]
		public static extern XErrorCodes XC_SetPropertyBlob(UInt32 cameraHandle, string propertyName, string propertyValue, UInt32 maximumLength);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyValue" )  ]
		public static extern XErrorCodes XC_GetPropertyValue(UInt32 cameraHandle, string propertyName, StringBuilder propertyValue, Int32 maximumLength);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyValueL" )  ]
		public static extern XErrorCodes XC_GetPropertyValueL(UInt32 cameraHandle, string propertyName, ref Int64 propertyValue);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyValueF" )  ]
		public static extern XErrorCodes XC_GetPropertyValueF(UInt32 cameraHandle, string propertyName, ref double propertyValue);
		
		/// <summary>
		/// Here the limit is a UInt32, while XC_GetPropertyValue takes an Int32.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_GetPropertyBlob" )  ]
		public static extern XErrorCodes XC_GetPropertyBlob(UInt32 cameraHandle, string propertyName, StringBuilder propertyValue, UInt32 maximumLength);
		
		/// <summary>
		/// MarshalAs U1 passes the flag as one byte, matching the one-byte bool returns above.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_QueueProperties" )  ]
		public static extern XErrorCodes XC_QueueProperties(UInt32 cameraHandle, [MarshalAs(UnmanagedType.U1)] bool queue);
		
		/*
			Frame footer
		*/
		[ DllImport( DLLNAME, EntryPoint = "XC_GetFrameFooterLength" )  ]
		public static extern UInt32 XC_GetFrameFooterLength(UInt32 cameraHandle);
		
		/*
			Filter maintenance:
		*/

		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_GetFilterList" )  ]
		public static extern XErrorCodes XC_FLT_GetFilterList(UInt32 cameraHandle, StringBuilder filterList, UInt32 filterListMax);
		
		/// <summary>
		/// Returns a UInt32 that is the same type as the filterId the XC_FLT_ calls take.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_Queue" )  ]
		public static extern UInt32 XC_FLT_Queue(UInt32 cameraHandle, string filterName, string filterParameters);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_GetTValue" )  ]
		public static extern double XC_FLT_GetTValue(UInt32 cameraHandle, UInt32 filterId, double e, UInt32 x, UInt32 y);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_GetValue" )  ]
		public static extern double XC_FLT_GetValue(UInt32 cameraHandle, UInt32 filterId, UInt32 x, UInt32 y);
		
		/// <summary>
		/// Converts in one direction and writes the result into temp by reference; the Lin variants
		/// share this signature.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_ADUToTemperature" )  ]
		public static extern XErrorCodes XC_FLT_ADUToTemperature(UInt32 cameraHandle, UInt32 filterId, UInt32 adu, ref double temp);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_TemperatureToADU" )  ]
		public static extern XErrorCodes XC_FLT_TemperatureToADU(UInt32 cameraHandle, UInt32 filterId, double temp, ref UInt32 adu);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_ADUToTemperatureLin" )  ]
		public static extern XErrorCodes XC_FLT_ADUToTemperatureLin(UInt32 cameraHandle, UInt32 filterId, UInt32 adu, ref double temp);
		
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_TemperatureToADULin" )  ]
		public static extern XErrorCodes XC_FLT_TemperatureToADULin(UInt32 cameraHandle, UInt32 filterId, double temp, ref UInt32 adu);

		/// <summary>
		/// length is passed by value beside a string that is copied as ANSI.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_SendStream" )]
		public static extern XErrorCodes XC_FLT_SendStream(UInt32 cameraHandle, UInt32 filterId, XFilterMessage msg, string value, int length);
		/// <summary>
		/// length is passed by reference, so the caller sets it and the native side may change it;
		/// value needs a Capacity of at least that length.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_RecvStream" )]
		public static extern XErrorCodes XC_FLT_RecvStream(UInt32 cameraHandle, UInt32 filterId, XFilterMessage msg, StringBuilder value, ref int length);
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_SetParameter" )]
		public static extern XErrorCodes XC_FLT_SetParameter(UInt32 cameraHandle, UInt32 filterId, string parm, string value);
		/// <summary>
		/// length is a ref UInt32 here, while XC_FLT_RecvStream uses a ref int.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XC_FLT_GetParameter" )]
		public static extern XErrorCodes XC_FLT_GetParameter(UInt32 cameraHandle, UInt32 filterId, string parm, StringBuilder value, ref UInt32 length);

		/// <summary>
		/// deviceInformation is a raw pointer with no marshalling, so the caller allocates, reads
		/// and frees that memory itself. deviceCount is passed by reference.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "XCD_EnumerateDevices")]
		public static extern XErrorCodes XCD_EnumerateDevices(IntPtr deviceInformation, ref UInt32 deviceCount, XEnumerationFlag flags);

		/// <summary>
		/// The XCD_ calls take no camera handle and address properties by name alone.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "XCD_GetPropertyCount")]
		public static extern UInt32 XCD_GetPropertyCount();

		[ DllImport( DLLNAME, EntryPoint = "XCD_GetPropertyName" )  ]
		public static extern XErrorCodes XCD_GetPropertyName(UInt32 idx, StringBuilder propertyName, UInt32 maxLength);

		[ DllImport( DLLNAME, EntryPoint = "XCD_GetPropertyCategory" )  ]
		public static extern XErrorCodes XCD_GetPropertyCategory(string propertyName, StringBuilder propertyCategory, UInt32 maxLength);
		
		[ DllImport( DLLNAME, EntryPoint = "XCD_GetPropertyType" )  ]
		public static extern XErrorCodes XCD_GetPropertyType(string propertyName, ref XPropType propertyType);

		[ DllImport( DLLNAME, EntryPoint = "XCD_GetPropertyValue" )  ]
		public static extern XErrorCodes XCD_GetPropertyValue(string propertyName, StringBuilder value, UInt32 maxLength);

		/// <summary>
		/// Reads the value as an Int32 by reference, while XC_GetPropertyValueL uses Int64.
		/// </summary>
		[ DllImport( DLLNAME, EntryPoint = "XCD_GetPropertyValueL" )  ]
		public static extern XErrorCodes XCD_GetPropertyValueL(string propertyName, ref Int32 value);

		[ DllImport( DLLNAME, EntryPoint = "XCD_SetPropertyValue" )  ]
		public static extern XErrorCodes XCD_SetPropertyValue(string propertyName, string value, UInt32 length);

		[ DllImport( DLLNAME, EntryPoint = "XCD_SetPropertyValueL" )  ]
		public static extern XErrorCodes XCD_SetPropertyValueL(string propertyName, Int32 value);

		/// <summary>
		/// maxLength is an Int32 here, while the other XCD_ text calls take a UInt32.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "XCD_GetPropertyRange")]
		public static extern XErrorCodes XCD_GetPropertyRange(string propertyName, StringBuilder range, Int32 maxLength);
	}
}

using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Talnezo.Xeneth
{
	/// <summary>
	///    Class wrapping a Xeneth camera connection.
	/// </summary>
	public class XCamera
	{
		#region Public properties
		/// <summary>
		///    Xeneth camera handle of this instance.
		/// </summary>
		public uint XCHANDLE { get; private set; }
		/// <summary>
		///    Name of the device in Xeneth pvd URL format.
		/// </summary>
		public string CameraName { get; private set; }
		/// <summary>
		///    Status callback passed during initialisation.
		/// </summary>
		public XStatusCallback StatusCallback { get; private set; }
		/// <summary>
		///    Pointer to user data.
		/// </summary>
		public IntPtr UserData { get; private set;}
		/// <summary>
		///    Current sensor (or ROI) width
		/// </summary>
		public uint Width { get { return GetWidth(); } }
		/// <summary>
		///    Current sensor (or ROI) height
		/// </summary>
		public uint Height { get { return GetHeight(); } }
		/// <summary>
		///    Maximum supported sensor width
		/// </summary>
		public uint MaxWidth { get { return GetMaxWidth(); } }
		/// <summary>
		///    Maximum supported sensor height
		/// </summary>
		public uint MaxHeight { get { return GetMaxHeight(); } }
		/// <summary>
		///    Acquisition state (capturing?)
		/// </summary>
		public bool Capturing { get { return IsCapturing(); } }
		/// <summary>
		///    Camera Instance initialised?
		/// </summary>
		public bool Initialised { get { return IsInitialised(); } }
		/// <summary>
		///    Frame type currently being captured
		/// </summary>
		public FrameType FrameType { get { return GetFrameType(); } }
		/// <summary>
		///    Size of a frame
		/// </summary>
		public uint FrameSize { get { return GetFrameSize(); } }
		/// <summary>
		///    Number of frames in the buffer between the write and read (user) positions.
		/// </summary>
		public uint FrameCount { get { return GetFrameCount(); } }
		/// <summary>
		///    Current frame rate for the device.
		/// </summary>
		public double FrameRate { get { return GetFrameRate(); } }
		/// <summary>
		///    The colourmap currently being used.
		/// </summary>
		public ColourMode ColourMode { get { return GetColourMode(); } set { SetColourMode(value); } }
		/// <summary>
		///    Current pixel size in bits.
		/// </summary>
		public byte BitSize { get { return GetBitSize(); } }
		/// <summary>
		///    Maximum raw value any pixel can have.
		/// </summary>
		public uint MaxValue { get { return GetMaxValue(); } }
		/// <summary>
		///    Number of Xeneth properties supported by this camera instance.
		/// </summary>
		public int PropertyCount { get { return GetPropertyCount(); } }
		/// <summary>
		///    Number of bytes in the Xeneth frame footer.
		/// </summary>
		public uint FrameFooterLength { get { return GetFrameFooterLength(); } }
		#endregion

		#region Private helper methods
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
				// Codes not listed above still throw, with an empty message; the code itself is
				// kept on the exception.
				default:
					err = "";
					break;
			}
			// Only Ok and Dirty return quietly. Every other code throws, including NoFrame,
			// FilterDone and FilterSkipFrame, so callers that poll GetFrame must catch
			// XenethException.
			if (errorCode != XErrorCodes.Ok && errorCode != XErrorCodes.Dirty)
				throw new XenethException(err, errorCode);
		}

		/// <summary>
		///    Return a CSV-style list of device names of all currently attached devices.
		/// </summary>
		public static void GetDeviceList(StringBuilder list)
		{
			// The builder's capacity is the length limit, so it must be sized before this call. A
			// builder made with the default constructor allows only 16 characters.
			DllImports.XC_GetDeviceList(list, list.Capacity);
		}
		#endregion

		#region Public API functions
		/// <summary>
		///    Construct a new object for a camera that has already been initialised by the caller. 
		///    Ownership of the pointer is relinquished from the calling app, and is managed
		///    (and eventually destroyed) by the wrapper instance.
		/// </summary>
		/// <param name="cameraPtr">Existing XC_Camera* pointer</param>
		public XCamera(IntPtr cameraPtr)
		{
			// Only the handle is set here; CameraName, StatusCallback and UserData keep their
			// defaults of null, null and IntPtr.Zero.
			XCHANDLE = DllImports.XC_CameraToHandle(cameraPtr);
		}

		/// <summary>
		///   Construct a new camera interface with the given string name.
		/// </summary>
		/// <param name="cameraName">Accepts Xeneth PVD URL's</param>
		public XCamera(string cameraName)
		{
			// An empty name is rejected too, with the same ArgumentNullException as for null.
			if (String.IsNullOrEmpty(cameraName))
				throw new ArgumentNullException("cameraName");
			// The handle must be 0 before Open, which refuses to run over a nonzero handle.
			XCHANDLE = 0;
			CameraName = cameraName;
			StatusCallback = null;
			Open ();
		}

		/// <summary>
		///    Construct a new camera interface using the name given and a callback method
		///    to be passed during initialisation.
		/// </summary>
		public XCamera(string cameraName, XStatusCallback callback)
		{
			if (String.IsNullOrEmpty(cameraName))
				throw new ArgumentNullException("cameraName");
			XCHANDLE = 0;
			CameraName = cameraName;
			StatusCallback = callback;
			Open ();
		}

		/// <summary>
		///    Construct a new camera interface using the name given and a callback method
		///    to be passed during initialisation and a pointer to a block of user data to be
		///    passed to the callback.
		/// </summary>
		public XCamera(string cameraName, XStatusCallback callback, IntPtr user)
		{
			if (String.IsNullOrEmpty(cameraName))
				throw new ArgumentNullException("cameraName");
			XCHANDLE = 0;
			CameraName = cameraName;
			StatusCallback = callback;
			UserData = user;
			Open ();
		}

		/// <summary>
		///    Initialise a connection to a camera.
		/// </summary>
		public void Open()
		{
			// Refusing to reopen keeps an open handle from being overwritten and lost without a
			// matching XC_CloseCamera.
			if (XCHANDLE > 0)
				throw new XenethException("Handle to camera still open, close the connection first.", XErrorCodes.InvalidHandle);
			// StatusCallback is held by this instance, which keeps the delegate reachable as long
			// as the instance is. The marshaller alone does not keep it alive once the call
			// returns.
			XCHANDLE = DllImports.XC_OpenCamera(
				CameraName, StatusCallback, UserData);
			// The handle is unsigned, so this test is only true for 0, the failure value. XCHANDLE
			// stays 0 after the throw, so Open can be called again.
			if (XCHANDLE <= 0)
				throw new XenethException(String.Format("Could not open connection to '{0}'", CameraName), XErrorCodes.NoInit);
		}

		/// <summary>
		///    Close the connection to a camera
		/// </summary>
		public void Close()
		{
			// The native return code is ignored and the handle is cleared regardless, so calling
			// Close twice is harmless.
			if (XCHANDLE != 0)
				DllImports.XC_CloseCamera(XCHANDLE);
			XCHANDLE = 0;
		}

		/// <summary>
		///    Checks if the device has been fully initialised.
		/// </summary>
		public Boolean IsInitialised()
		{
			// Every API method below starts with this check, so a closed or never-opened camera
			// throws InvalidHandleXenethException before any native call. The public properties go
			// through these methods, so reading Width and the like on a closed camera throws too.
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_IsInitialised(XCHANDLE);
		}

		/// <summary>
		///    Returns the width of the current ROI.
		/// </summary>
		public UInt32 GetWidth()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetWidth(XCHANDLE);
		}

		/// <summary>
		///    Returns the height of the current ROI.
		/// </summary>
		public UInt32 GetHeight()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetHeight(XCHANDLE);
		}

		/// <summary>
		///    Returns the unbinned and uncropped sensor width.
		/// </summary>
		public UInt32 GetMaxWidth()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetMaxWidth(XCHANDLE);
		}

		/// <summary>
		///    Returns the unbinned and uncropped sensor height.
		/// </summary>
		public UInt32 GetMaxHeight()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetMaxHeight(XCHANDLE);
		}

		/// <summary>
		///    Returns the current capture state.
		/// </summary>
		public Boolean IsCapturing()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_IsCapturing(XCHANDLE);
		}

		/// <summary>
		///    Start a capture session.
		/// </summary>
		public void StartCapture()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// A Dirty result from the native call counts as success here, the same as Ok.
			HandleErrorValue(DllImports.XC_StartCapture(XCHANDLE));
		}

		/// <summary>
		///    Stop a capture session.
		/// </summary>
		public void StopCapture()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_StopCapture(XCHANDLE));
		}

		/// <summary>
		///    Add an image filter.
		/// </summary>
		/// <param name="flt">The callback associated with the filter.</param>
		/// <param name="parameter">A parameter passed to both the filter and driver during initialisation.</param>
		/// <returns>Returns a unique id for this filter.</returns>
		public UInt32 AddImageFilter(XImageFilter flt, IntPtr parameter)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// Native code keeps calling flt after this returns, but this class stores no reference
			// to it. The caller must keep the delegate alive until the filter is removed.
			return DllImports.XC_AddImageFilter(XCHANDLE, flt, parameter);
		}

		/// <summary>
		///    Send a filter message.
		/// </summary>
		public void MsgImageFilter(uint filterId, XFilterMessage msg, IntPtr messageParameter)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_MsgImageFilter(XCHANDLE, filterId, msg, messageParameter));
		}

		/// <summary>
		///    Remove a filter.
		/// </summary>
		/// <param name="filterId">The id of the filter to remove.</param>
		public void RemImageFilter(uint filterId)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// XC_RemImageFilter returns no status, so nothing is passed to HandleErrorValue.
			DllImports.XC_RemImageFilter(XCHANDLE, filterId);
		}

		/// <summary>
		///    Set the processing priority of a filter.
		/// </summary>
		/// <param name="filterId">The filter's id.</param>
		/// <param name="priority">The priority used for executing the filter.</param>
		public void PriImageFilter(uint filterId, int priority)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			DllImports.XC_PriImageFilter(XCHANDLE, filterId, priority);
		}


		/// <summary>
		///    Check whether a filter is still active.
		/// </summary>
		/// <param name="filterId">The filter's id.</param>
		/// <returns>True if running, False if done</returns>
		public Boolean IsFilterRunning(uint filterId)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_IsFilterRunning(XCHANDLE, filterId);
		}

		/// <summary>
		///    Blit the current frame to the specified windows device context or window handle
		///    cast to a void*.
		/// </summary>
		public void Blit(IntPtr deviceContext, int x, int y, int width, int height, BlitType type)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			DllImports.XC_Blit(XCHANDLE, deviceContext, x, y, width, height, type);
		}

		/// <summary>
		///    Modify the current frame color mode.
		/// </summary>
		public void SetColourMode(ColourMode mode)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			DllImports.XC_SetColourMode(XCHANDLE, mode);
		}

		/// <summary>
		///    Return the current color mode.
		/// </summary>
		public ColourMode GetColourMode()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetColourMode(XCHANDLE);
		}

		/// <summary>
		///    Load a 16-Bit LUT palette from a PNG image stored at the path specified.
		/// </summary>
		public void LoadColourProfile(string filename)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_LoadColourProfile(XCHANDLE, filename));
		}

		/// <summary>
		///    Returns the currently set frame type.
		/// </summary>
		public FrameType GetFrameType()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetFrameType (XCHANDLE);
		}

		/// <summary>
		///    Return the current frame size.
		/// </summary>
		public UInt32 GetFrameSize()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetFrameSize (XCHANDLE);
		}

		/// <summary>
		///    Returns the current pixel bit size
		/// </summary>
		public byte GetBitSize()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetBitSize (XCHANDLE);
		}

		/// <summary> 
		///    Returns the maximum pixel value (should be: 2^n -1 with n being the bit depth).
		/// </summary>
		public UInt32 GetMaxValue()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetMaxValue (XCHANDLE);
		}

		/// <summary>
		///    Get a pointer to a frame which has been passed through a filter.
		/// </summary>
		/// <returns>Unmanaged pointer.</returns>
		public IntPtr GetFilterFrame()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetFilterFrame(XCHANDLE);
		}

		/// <summary>
		///    Copy the frame at the current cursor position to a user supplied buffer.
		/// </summary>
		/// <param name="type">Indication of the actual frame type supplied to the user</param>
		/// <param name="flags">Configure the behaviour of the getframe operation.</param>
		/// <param name="buffer">Destination buffer.</param>
		/// <param name="size">Should be enough to hold <b>XC_GetFrameSize</b> bytes.</param>
		public void GetFrame(FrameType type, XGetFrameFlags flags, IntPtr buffer, UInt32 size)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// The memory behind buffer must stay valid, and at least size bytes long, for the
			// duration of the call.
			HandleErrorValue(DllImports.XC_GetFrame(XCHANDLE, type, flags, buffer, size));
		}

		/// <summary>
		///    Copy the frame at the current cursor position to a user supplied buffer.
		/// </summary>
		/// <param name="type">Indication of the actual frame type supplied to the user</param>
		/// <param name="flags">Configure the behaviour of the getframe operation.</param>
		/// <param name="buffer">Destination buffer.</param>
		/// <param name="size">Should be enough to hold <b>XC_GetFrameSize</b> bytes.</param>
		public void GetFrame(FrameType type, XGetFrameFlags flags, UInt16[] buffer, UInt32 size)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// size counts bytes, not array elements. A frame of 640 x 512 16-bit pixels needs a
			// UInt16[327680] and a size of 655,360. The array is pinned only for the duration of
			// the call.
			HandleErrorValue(DllImports.XC_GetFrame(XCHANDLE, type, flags, buffer, size));
		}

		/// <summary>
		///    Copy the frame at the current cursor position to a user supplied buffer.
		/// </summary>
		/// <param name="type">Indication of the actual frame type supplied to the user</param>
		/// <param name="flags">Configure the behaviour of the getframe operation.</param>
		/// <param name="buffer">Destination buffer.</param>
		/// <param name="size">Should be enough to hold <b>XC_GetFrameSize</b> bytes.</param>
		public void GetFrame(FrameType type, XGetFrameFlags flags, UInt32[] buffer, UInt32 size)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// Each element here is four bytes, so 327,680 pixels fill a UInt32[327680] with a size
			// of 1,310,720.
			HandleErrorValue(DllImports.XC_GetFrame(XCHANDLE, type, flags, buffer, size));
		}

		/// <summary>
		///    Copy the frame at the current cursor position to a user supplied buffer.
		/// </summary>
		/// <param name="type">Indication of the actual frame type supplied to the user</param>
		/// <param name="flags">Configure the behaviour of the getframe operation.</param>
		/// <param name="buffer">Destination buffer.</param>
		/// <param name="size">Should be enough to hold <b>XC_GetFrameSize</b> bytes.</param>
		public void GetFrame(FrameType type, XGetFrameFlags flags, Int32[] buffer, UInt32 size)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// The byte count is the same as for the UInt32 overload: four bytes per Int32 element.
			HandleErrorValue(DllImports.XC_GetFrame(XCHANDLE, type, flags, buffer, size));
		}

		/// <summary>
		///    Return the number of frames in the buffer between the write
		///    and read (user) positions.
		/// </summary>
		public UInt32 GetFrameCount()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetFrameCount(XCHANDLE);
		}

		/// <summary>
		///    Return the current frame rate.
		/// </summary>
		public Double GetFrameRate()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetFrameRate (XCHANDLE);
		}

		/// <summary>
		///    Save a captured data to file in various formats.
		/// </summary>
		/// <param name="filename">Optional filename.</param>
		/// <param name="flags">Save/Write flags.</param>
		public void SaveData(String filename, XSaveDataFlags flags)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// A null filename is marshalled as a null pointer.
			HandleErrorValue(DllImports.XC_SaveData(XCHANDLE, filename, flags));
		}

		/// <summary>
		///    Loads a local configuration file.
		/// </summary>
		public void LoadSettings(String filename)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_LoadSettings(XCHANDLE, filename));
		}

		/// <summary>
		///    Loads a calibration for subsequent captures.
		/// </summary>
		public void LoadCalibration(String filename, XLoadCalibrationFlags flags)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_LoadCalibration(XCHANDLE, filename, flags));
		}

		/// <summary>
		///    Stores a local configuration file.
		/// </summary>
		public void SaveSettings(String filename)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_SaveSettings(XCHANDLE, filename));
		}

		public void GetPath(XDirectories directoryCode, StringBuilder path, int maximumLength)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// maximumLength is passed separately from path.Capacity. The caller must keep it no
			// larger than the capacity, because native code writes into that buffer directly.
			HandleErrorValue(DllImports.XC_GetPath(XCHANDLE, directoryCode, path, maximumLength));
		}

		/// <summary>
		///    Return an estimate amount of properties available for this device.
		/// </summary>
		public Int32 GetPropertyCount()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetPropertyCount(XCHANDLE);
		}

		/// <summary>
		///    Return the name of a property by index.
		/// </summary>
		public void GetPropertyName(Int32 index, ref String propertyName, Int32 maximumLength)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// The buffer holds maximumLength characters, the same figure passed to native code, so
			// the two always agree. HandleErrorValue throws before the assignment below, so
			// propertyName keeps its old value on failure.
			StringBuilder sb = new StringBuilder(maximumLength);
			HandleErrorValue(DllImports.XC_GetPropertyName(XCHANDLE, index, sb, maximumLength));
			propertyName = sb.ToString();
		}

		/// <summary>
		///    Return the numeric range for a given property.
		/// </summary>
		/// <param name="propertyName">Xeneth property</param>
		public void GetPropertyRange(String propertyName, ref String propertyRange, Int32 maximumLength)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// Same buffer pattern as GetPropertyName: the ref string is only replaced when the
			// call succeeds.
			StringBuilder sb = new StringBuilder(maximumLength);
			HandleErrorValue(DllImports.XC_GetPropertyRange(XCHANDLE, propertyName, sb, maximumLength));
			propertyRange = sb.ToString();
		}

		public void GetPropertyRangeL(String propertyName, ref long low, ref long high)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_GetPropertyRangeL(XCHANDLE, propertyName, ref low, ref high));
		}

		public void GetPropertyRangeF(String propertyName, ref double low, ref double high)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_GetPropertyRangeF(XCHANDLE, propertyName, ref low, ref high));
		}

		public void GetPropertyType(String propertyName, ref XPropType propertyType)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_GetPropertyType(XCHANDLE, propertyName, ref propertyType));
		}

		public void GetPropertyCategory(String propertyName, ref String category, int maximumLength)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			StringBuilder sb = new StringBuilder(maximumLength);
			HandleErrorValue(DllImports.XC_GetPropertyCategory(XCHANDLE, propertyName, sb, maximumLength));
			category = sb.ToString();
		}

		public void GetPropertyUnit(String propertyName, ref String propertyUnit, Int32 maximumLength)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			StringBuilder sb = new StringBuilder(maximumLength);
			HandleErrorValue(DllImports.XC_GetPropertyUnit(XCHANDLE, propertyName, sb, maximumLength));
			propertyUnit = sb.ToString();
		}
		public void SetPropertyValue(String propertyName, String propertyValue, String propertyUnit)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_SetPropertyValue(XCHANDLE, propertyName, propertyValue, propertyUnit));
		}

		public void SetPropertyValueL(String propertyName, long propertyValue, String propertyUnit)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_SetPropertyValueL(XCHANDLE, propertyName, propertyValue, propertyUnit));
		}

		public void SetPropertyValueF(String propertyName, double propertyValue, String propertyUnit)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_SetPropertyValueF(XCHANDLE, propertyName, propertyValue, propertyUnit));
		}

		/// <summary>
		/// maximumLength goes through unchanged; it is not taken from propertyValue.Length.
		/// </summary>
		public void SetPropertyBlob(String propertyName, String propertyValue, UInt32 maximumLength)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_SetPropertyBlob(XCHANDLE, propertyName, propertyValue, maximumLength));
		}

		public void GetPropertyValue(String propertyName, ref String propertyValue, Int32 maximumLength)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			StringBuilder sb = new StringBuilder(maximumLength);
			HandleErrorValue(DllImports.XC_GetPropertyValue(XCHANDLE, propertyName, sb, maximumLength));
			propertyValue = sb.ToString();
		}

		public void GetPropertyValueL(String propertyName, ref long propertyValue)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_GetPropertyValueL(XCHANDLE, propertyName, ref propertyValue));
		}

		public void GetPropertyValueF(String propertyName, ref double propertyValue)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_GetPropertyValueF(XCHANDLE, propertyName, ref propertyValue));
		}

		public void GetPropertyBlob(String propertyName, ref String propertyValue, UInt32 maximumLength)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// In an unchecked context a length above 2,147,483,647 wraps negative in this cast,
			// and the StringBuilder constructor throws ArgumentOutOfRangeException.
			StringBuilder sb = new StringBuilder((Int32)maximumLength);
			HandleErrorValue(DllImports.XC_GetPropertyBlob(XCHANDLE, propertyName, sb, maximumLength));
			propertyValue = sb.ToString();
		}

		public void QueueProperties(Boolean queue)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// The flag reaches native code as a single byte, as declared on the import.
			HandleErrorValue(DllImports.XC_QueueProperties(XCHANDLE, queue));
		}

		public UInt32 GetFrameFooterLength()
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_GetFrameFooterLength(XCHANDLE);
		}

		/// <summary>
		///    Return a list of available filters.
		/// </summary>
		/// <param name="filterList">Contains calibration filter name ids.</param>
		public void GetFilterList(StringBuilder filterList)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// The builder's capacity is passed as the limit, so the caller sizes the buffer
			// beforehand.
			HandleErrorValue(DllImports.XC_FLT_GetFilterList(XCHANDLE, filterList, (uint)filterList.Capacity));
		}

		/// <summary>
		///    Queues the requested filter for all subsequent frames.
		/// </summary>
		/// <param name="filterName">Name of filter, return value passed to XC_GetFilterList().</param>
		/// <param name="filterParameters">Optional filter parameters</param>
		public uint QueueFilter(string filterName, string filterParameters)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// The returned id is what the FLT_* methods below take as filterId.
			return DllImports.XC_FLT_Queue(XCHANDLE, filterName, filterParameters);
		}

		/// <summary>
		///    Obtain a temperature value for a given pixel location.
		/// </summary>
		/// <param name="filterId">Filter ID number.</param>
		/// <param name="e">Emissivity to use for calculation.</param>
		/// <param name="x">X coordinate of the ADU frame.</param>
		/// <param name="y">Y coordinate of the ADU frame.</param>
		/// <returns>Temperature value.</returns>
		public double FLT_GetTValue(uint filterId, double e, uint x, uint y)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_FLT_GetTValue(XCHANDLE, filterId, e, x, y);
		}

		/// <summary>
		///    Get the an ADU value.
		/// </summary>
		/// <param name="filterId">Filter ID number.</param>
		/// <param name="x">X position</param>
		/// <param name="y">Y position</param>
		/// <returns>Value at the specified location</returns>
		public double FLT_GetValue(uint filterId, uint x, uint y)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			return DllImports.XC_FLT_GetValue(XCHANDLE, filterId, x, y);
		}

		/// <summary>
		///    Convert an ADU unit to a temperature value.
		/// </summary>
		/// <param name="filterId">Filter ID number.</param>
		/// <param name="adu">ADU value</param>
		public void FLT_ADUToTemperature(uint filterId, uint adu, ref double temp)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_FLT_ADUToTemperature(XCHANDLE, filterId, adu, ref temp));
		}

		/// <summary>
		///    Convert a temperature to an ADU value based on current calibration.
		/// </summary>
		/// <param name="filterId">Filter ID number.</param>
		/// <param name="temp">Temperature value</param>
		/// <param name="adu">ADU value</param>
		public void FLT_TemperatureToADU(uint filterId, double temp, ref uint adu)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_FLT_TemperatureToADU(XCHANDLE, filterId, temp, ref adu));
		}

		/// <summary>
		///    Convert an ADU value to a temperature based on linear variables. 
		/// </summary>
		/// <param name="filterId">Filter ID number.</param>
		/// <param name="adu">ADU value</param>
		/// <param name="temp">Temperature value</param>
		public void FLT_ADUToTemperatureLin(uint filterId, uint adu, ref double temp)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_FLT_ADUToTemperatureLin(XCHANDLE, filterId, adu, ref temp));
		}

		/// <summary>
		///    Convert a temperature to an ADU value based on linear variables. 
		/// </summary>
		/// <param name="filterId">Filter ID number.</param>
		/// <param name="temp">Temperature value</param>
		/// <param name="adu">ADU value</param>
		public void FLT_TemperatureToADULin(uint filterId, double temp, ref uint adu)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_FLT_TemperatureToADULin(XCHANDLE, filterId, temp, ref adu));
		}

		/// <summary>
		///    Send a filter message with an associated data package.
		/// </summary>
		/// <param name="filterId">Filter ID number.</param>
		public void FLT_SendStream(uint filterId, XFilterMessage msg, string value)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// The length passed is value.Length, a count of UTF-16 characters. A null value throws
			// NullReferenceException before the native call.
			HandleErrorValue(DllImports.XC_FLT_SendStream(XCHANDLE, filterId, msg, value, value.Length));
		}

		/// <summary>
		///    Receive a filter message with an associated data package.
		/// </summary>
		/// <param name="filterId">Filter ID number.</param>
		public void FLT_RecvStream(uint filterId, XFilterMessage msg, StringBuilder value)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// This is a two-pass read. The first call is offered the current capacity and writes
			// back the length it needs. If that is larger, the buffer is grown and the call is
			// repeated with the reported length. For example, capacity 16 and a reported 40 give a
			// second call with capacity 40.
			int cap = value.Capacity;
			int length = cap;
			// The retry below is only reached when this first call returns Ok or Dirty; any other
			// code throws here.
			HandleErrorValue(DllImports.XC_FLT_RecvStream(XCHANDLE, filterId, msg, value, ref length));
			if (length > cap)
			{
				// length is greater than cap here, so the new Capacity can never fall below the
				// current Length.
				value.Capacity = length;
				HandleErrorValue(DllImports.XC_FLT_RecvStream(XCHANDLE, filterId, msg, value, ref length));
			}
		}

		/// <summary>
		///    Set a tunable filter parameter.
		/// </summary>
		/// <param name="filterId">Filter ID number.</param>
		public void FLT_SetParameter(uint filterId, string parm, string value)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			HandleErrorValue(DllImports.XC_FLT_SetParameter(XCHANDLE, filterId, parm, value));
		}

		/// <summary>
		///    Get a tunable filter parameter.
		/// </summary>
		/// <param name="filterId">Filter ID number.</param>
		public void FLT_GetParameter(uint filterId, string parm, StringBuilder value)
		{
			if (XCHANDLE == 0)
				throw new InvalidHandleXenethException();
			// length goes in as the buffer capacity and comes back as the count the native side
			// reports.
			UInt32 length = (uint)value.Capacity;
			HandleErrorValue(DllImports.XC_FLT_GetParameter(XCHANDLE, filterId, parm, value, ref length));
			// This sets the text to exactly the reported count, and a count beyond the current
			// content pads with '\0'. In an unchecked context a count above 2,147,483,647 turns
			// negative in the cast, and this setter throws.
			value.Length = (int)length;
		}
		#endregion
	}
}

using System;

namespace Talnezo.Xeneth
{
	/// <summary>
	///    Xeneth error codes.
	/// </summary>
	public enum XErrorCodes : int
	{
		/// <summary>
		/// Ok and Dirty sit below the 10000 range where the error codes start.
		/// </summary>
		Ok = 0,
		Dirty = 1,
		Bug = 10000,
		/// <summary> Camera was not successfully initialized. </summary>
		NoInit = 10001,
		/// <summary> Invalid logic file. </summary>
		LogicLoadFailed,
		/// <summary> Interface error. </summary>
		InterfacError,
		/// <summary> Provided value is incapable of being produced by the hardware. </summary>
		OutOfRange,
		/// <summary> Functionality not supported by this camera. </summary>
		NotSupported,
		/// <summary> File or data not found. </summary>
		NotFound,
		/// <summary> Filter has finished processing, and will be removed. </summary>
		FilterDone,
        /// <summary> A frame was requested by calling GetFrame, but none was available. </summary>
		NoFrame,
		/// <summary> Couldn't save to file. </summary>
		SaveError,
		/// <summary> Buffer size mismatch. </summary>
		Mismatched,
		/// <summary> The API can not read a temperature because the camera is busy. </summary>
		Busy,
		/// <summary> An unknown handle was passed to the C API. </summary>
		InvalidHandle,
		/// <summary> Operation timed out. </summary>
		Timeout,
		/// <summary> Frame grabber error. </summary>
		Framegrabber,
		/// <summary> GetFrame could not convert the image data to the requested format. </summary>
		NoConversion,
		/// <summary> Filter indicates the frame should be skipped. </summary>
		FilterSkipFrame,
		/// <summary> Version mismatch. </summary>
		WrongVersion,
		/// <summary> The requested frame cannot be provided because at leat one packet has been lost. </summary>
		PacketError,
		/// <summary> The emissivity map you tried to set should be a 16 bit grayscale png. </summary>
		WrongFormat,
		/// <summary> The emissivity map you tried to set has the wrong dimensions (w,h). </summary>
		WrongSize,
		/// <summary>
		/// 10021 equals the implicit value after WrongSize; a member added before it would share
		/// this value.
		/// </summary>
		Capstop = 10021
	}
}

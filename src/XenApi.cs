namespace Talnezo.Xeneth
{
	using System;
	using System.Runtime.InteropServices;

	public enum XFilterMessage
	{
		Init,
		Close,
		Frame,
		GetName,
		GetValue,
		Save,
		GetStatus,
		UpdateViewPort,
		CanProceed,
		GetInfo,
		Select,
		ProcessedFrame,
		/// <summary>
		/// Values are passed to native code, so each number is fixed. A member without an
		/// initializer takes the previous value plus one, so inserting or reordering lines
		/// renumbers everything after it.
		/// </summary>
		Timeout = 13,
		GetEN,
		SetEN,
		IsBusy,
		SetTROI,
		Load,
		Unload,
		TempToADU,
		GetTValue,
		/// <summary>
		/// This must stay explicitly 12. It fills the gap left when Timeout jumped to 13; without
		/// the assignment it would follow GetTValue as 22.
		/// </summary>
		ADUToTemp = 12,
		Serialise = 100,
		Deserialise,
		GetPriority,
		// no message 103
		SetFilterState = 104,
		IsSerialiseDirty,
		StoreHandle,
		UpdateTint,
		UpdateSpan = 111,
		UpdatePalette = 112,
		// no message 108
		LinADUToTemp = 109,
		LinTempToADU,
		// user messages
		User = 24200,
		// additions
		DrawOverlay = 200,
		LineariseOutput,
		SetEmiMap,
		SetEmiMapUser,
		GetEmiMap,
		ClrEmiMap,
		ClrEmiMapUser,
		PushRange,
		ThmFilterState,
		ThmAdjustSet,
		ThmAdjustGet,
		Log,
		GetDeltaT,
		GetTintRange,
	}

	[Flags]
	public enum XGetFrameFlags : uint
	{
		Blocking		= 1,				// Wait until a frame is complete or available
		NoConversion	= 2,				// Internal use only. Do not convert data to human readable format. Only for internal use
		FetchPFF		= 4,				// Also provide PFF data
	}

	/// <summary>
	/// Native code keeps only a function pointer. The delegate instance must stay referenced while
	/// the filter is registered, or the garbage collector can free it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate XErrorCodes XImageFilter(
		IntPtr/*XCameraHandle*/ cameraPtr,						// <Current Camera Handle
		IntPtr/*void**/ userParameter,							// <User-defined parameter of CAM_FilterRegister of the calling application [in void**]
		XFilterMessage fltMessage,								// <Filter Message
		IntPtr/*void**/ fltMessageParam);

	[Flags]
	public enum XLoadCalibrationFlags
	{
		StartSoftwareCorrection	= 1,						// Start software correction after loading
	}

	/// <summary>
	/// With no StructLayout attribute these structs use sequential layout, so field order is their
	/// native memory layout.
	/// </summary>
	public struct XMsgADUToTempData
	{
		uint adu;
		double temp;
	}

	public struct XMsgFltSaveData											// XMsgFltSaveData
	{
		int size;															// <Size of this structure
		/// <summary>
		/// This marshals as an inline 512-character buffer that includes the terminator; longer
		/// paths are truncated.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]				// this is +-equivalent
		/* char* */string path;												// <NULL terminated Path to where the data must be saved
		uint flags;
	}

	/**
	*	This structure is used to pass the lo/hi switch points as received
	*	from the analysis filter. 
	*
	*	@see CAM_FilterMessage
	*	@ingroup ADVF
	*	@typedef XMsgGetRange
	*/
	public struct XMsgGetRange 
	{ 
		int size;													//Size of this structure. 
		double lo;													//The lo switch point 
		double hi; 													//The hi switch point 
	}; 

	public struct XMsgGetTempData
	{
		uint x;
		uint y;
		double e;
		double value;
	}

	/**
	 *  This structure is used to signal tint/range changes to Xeneth.
	 *
	 *	@ingroup ADVF
	 *	@typedef XMsgRangeUpdate
	 */
	public struct XMsgRangeUpdate
	{ 
		int size; 
		double tmin; 
		double tmax; 
		int reference; 
		/// <summary>
		/// By default a bool marshals as a 4-byte BOOL, not a single byte.
		/// </summary>
		bool add;
	};

	public struct XMsgSetTROIParms
	{
		double pctlo;
		double pcthi;
	}

	public struct XMsgTempAdjustmentParms
	{
		int size;
		double offset;
		double gain;
	}

	public struct XMsgTempParms
	{
		int size;
		double e; 
		double n; 
		double ambient; 
		double atmost;
		double atmostrans;
		TempConvT unit;
	}

	[Flags]
	public enum XPropType : uint
	{
		None				= 0x00000000,

		/// <summary>
		/// For example, RWNumber is 0x301; masking it with BaseMask gives 0x01 and with AttrMask
		/// gives 0x300.
		/// </summary>
		BaseMask			= 0x000000FF,
		AttrMask			= 0xFFFFFF00,

		BaseNumber			= 0x00000001,
		BaseEnum			= 0x00000002,
		BaseBool			= 0x00000004,
		BaseBlob			= 0x00000008,
		BaseString			= 0x00000010,
		BaseAction			= 0x00000020,
		BaseRfu1			= 0x00000040,
		BaseRfu2			= 0x00000080,

		BaseMinMax			= 0x00002000, /* for ranges */
		BaseReadOnce		= 0x00001000, /* values that will only be queried once for the lifetime of the process */
		BaseNoPersist		= 0x00000800, /* Do no persist this property */
		BaseNAI				= 0x00000400, /* 'not-active' instead of read-only */
		BaseRW				= 0x00000300, /* readable-writeable */
		BaseWriteable		= 0x00000200, /* writeable */
		BaseReadable		= 0x00000100, /* readable */

		//
		// Values
		//
		Number				= XPropType.BaseNumber|XPropType.BaseWriteable,
		Enum				= XPropType.BaseEnum|XPropType.BaseWriteable,
		Bool				= XPropType.BaseBool|XPropType.BaseWriteable,
		Blob				= XPropType.BaseBlob|XPropType.BaseWriteable,
		String				= XPropType.BaseString|XPropType.BaseWriteable,
		Action				= XPropType.BaseAction|XPropType.BaseWriteable,

		RONumber			= XPropType.BaseNumber|XPropType.BaseReadable,
		ROEnum				= XPropType.BaseEnum|XPropType.BaseReadable,
		ROBool				= XPropType.BaseBool|XPropType.BaseReadable,
		ROBlob				= XPropType.BaseBlob|XPropType.BaseReadable,
		ROString			= XPropType.BaseString|XPropType.BaseReadable,

		RWNumber			= XPropType.BaseNumber|XPropType.BaseRW,
		RWEnum				= XPropType.BaseEnum|XPropType.BaseRW,
		RWBool				= XPropType.BaseBool|XPropType.BaseRW,
		RWBlob				= XPropType.BaseBlob|XPropType.BaseRW,
		RWString			= XPropType.BaseString|XPropType.BaseRW,
	}

	[Flags]
	public enum XSaveDataFlags
	{
		Force16			= 1,		// Forces producing 16-bit output
		Force8			= 2,		// Forces producing 8-bit output
		AlignLeft		= 4,		// Instead of normal padding of 12-bit to 16-bit, alignment is done left, instead of the default right
		SaveThermalInfo	= 8,
	}

	/// <summary>
	/// The delegate must stay referenced while native code can still call it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate XErrorCodes XStatusCallback(
		IntPtr userParameter,									// User parameter (in void**)
		XStatusMessage message,
		uint progress,
		uint total);

	public enum XStatusMessage
	{
		LoadLogic		= 1,
		LoadVideoLogic	= 2,
		DataStorage		= 3,
		Correction		= 4,
		SelfStart		= 5,
		Message			= 6,		// message contains text
		LoadGrabber		= 7,
	}
}

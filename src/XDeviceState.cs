namespace Talnezo.Xeneth
{
	/// <summary>
	///   Current state of a device.
	/// </summary>
	public enum XDeviceState
	{
		/// <summary> The device is currently available. </summary>
		Available = 0,
		/// <summary> The device may be attached, but it is not available for use. </summary>
		Busy = 1,
		/// <summary> The device is not attached or no longer reachable </summary>
		Unreachable = 2
	}
}

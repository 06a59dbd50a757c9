using System;

namespace Talnezo.Xeneth
{
	/// <summary>
	///   Enumeration flags to control enumeration operations.
	/// </summary>
	[Flags]
	public enum XEnumerationFlag
	{
		/// <summary> Enumerate available network interfaces and find Talnezo.Xeneth attached cameras on the networks. </summary>
		Network = 0x1,
		/// <summary> Enumerate available Serial interfaces and find Talnezo.Xeneth attached cameras. </summary>
		Serial = 0x2,
		/// <summary> Enumerate available CameraLink interfaces and find Talnezo.Xeneth attached cameras. </summary>
		CameraLink = 0x4,
		/// <summary> Enumerate available GigEVision interfaces and find Talnezo.Xeneth attached cameras. </summary>
		GigEVision = 0x8,
		/// <summary> Enumerate available CoaXPress interfaces and find Talnezo.Xeneth attached cameras. </summary>
		CoaXPress = 0x10,
		/// <summary> Enumerate available USB interfaces and find Talnezo.Xeneth attached cameras. </summary>
		USB = 0x20,
		/// <summary> Enable the enumeration of all devices. This includes Network, Serial, CameraLink, GigEVision, CoaXPress and USB devices. </summary>
		EnableAll = 0xFFFF,
		/// <summary> If a cached device consists of a Xeneth PVD URI, then the device will be included in the enumeration list as a device that is available on the network. </summary>
		UseCached = 0x1000000,
		/// <summary> Empties the cache on every device manager enumerate call. If this flag is not specified, then devices will not be removed  from the cache, this can re-add devices that have been disconnected. This feature exists primarily for USB devices, as these are flagged as unreachable when the scan is executed but its cable is removed. Releasing the cache in this case prevents the cached device info from being shown after a device is unplugged. </summary>
		ReleaseCache = 0x2000000
	}
}

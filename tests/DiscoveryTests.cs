/*
 * Checks camera discovery: enumerating by transport with and without the device cache, and the
 * discovery-wide settings that are read and written by name. Enumerate fills a fresh list for one
 * set of flags, so each call holds only the result of that scan or of the cache.
 */
using System.Collections.Generic;
using System.Linq;
using Talnezo.Xeneth;
using Xunit;

namespace Talnezo.Xeneth.Tests
{
	public class DiscoveryTests
	{
		static List<XDeviceInformation> Enumerate(XEnumerationFlag flags)
		{
			var devices = new List<XDeviceInformation>();
			XCameraDiscovery.EnumerateDevices(devices, flags);
			return devices;
		}

		[Fact]
		public void EnumerateFindsCamerasByTransportAndCachesThem()
		{
			XCamera open = new XCamera("cam://1");
			// ReleaseCache forces a new scan instead of reusing an earlier result.
			List<XDeviceInformation> all = Enumerate(XEnumerationFlag.EnableAll | XEnumerationFlag.ReleaseCache);
			Assert.Equal(new[] { "cam://0", "cam://1" }, all.Select(d => d.url));
			Assert.Equal(XDeviceState.Busy, all[1].state);
			Assert.Equal(("USB", 1001u, 464), (all[0].transport, all[0].serial, all[0].size));
			open.Close();
			Assert.Equal(XDeviceState.Available, Enumerate(XEnumerationFlag.UseCached)[1].state);

			List<XDeviceInformation> usb = Enumerate(XEnumerationFlag.USB | XEnumerationFlag.ReleaseCache);
			Assert.Equal("Simulated camera 0", usb.Single().name);
			// Without ReleaseCache the GigEVision flag still returns two devices, while the same
			// flag with ReleaseCache returns only the single GigEVision camera.
			Assert.Equal(2, Enumerate(XEnumerationFlag.GigEVision).Count);
			Assert.Equal("GigEVision", Enumerate(XEnumerationFlag.GigEVision | XEnumerationFlag.ReleaseCache).Single().transport);
			Assert.Empty(Enumerate(XEnumerationFlag.Serial | XEnumerationFlag.ReleaseCache));
		}

		[Fact]
		public void SettingsAreReadAndWritten()
		{
			var names = new List<string>();
			for (uint i = 0; i < XCameraDiscovery.GetPropertyCount(); i++)
			{
				string name = "";
				XCameraDiscovery.GetPropertyName(i, ref name);
				names.Add(name);
			}
			Assert.Equal(new[] { "EnumerationTimeout", "CachedDevices" }, names);
			string category = null, range = null, value = null;
			XPropType type = XPropType.None;
			XCameraDiscovery.GetPropertyCategory("EnumerationTimeout", ref category);
			XCameraDiscovery.GetPropertyRange("EnumerationTimeout", ref range);
			XCameraDiscovery.GetPropertyType("CachedDevices", ref type);
			// Ranges come as low>high text, here 100 to 60000, and CachedDevices is a read-only
			// number.
			Assert.Equal(("Enumeration", "100>60000", XPropType.RONumber), (category, range, type));

			// A value written as text reads back as a number, and a value written as a number
			// reads back as text.
			XCameraDiscovery.SetPropertyValue("EnumerationTimeout", "2500");
			int timeout = 0, cached = 0;
			XCameraDiscovery.GetPropertyValueL("EnumerationTimeout", ref timeout);
			Assert.Equal(2500, timeout);
			XCameraDiscovery.SetPropertyValueL("EnumerationTimeout", 700);
			XCameraDiscovery.GetPropertyValue("EnumerationTimeout", ref value);
			Assert.Equal("700", value);
			Enumerate(XEnumerationFlag.EnableAll | XEnumerationFlag.ReleaseCache);
			XCameraDiscovery.GetPropertyValueL("CachedDevices", ref cached);
			// After a full scan, CachedDevices counts the two cameras found.
			Assert.Equal(2, cached);
		}

		[Fact]
		public void SettingsRejectUnknownNamesRangesAndReadOnly()
		{
			string name = "";
			// Index 9 is past the two settings. Unknown names give NotFound, values below 100 give
			// OutOfRange, and writes to a read-only setting give NotSupported.
			Assert.Equal(XErrorCodes.NotFound, Assert.Throws<XenethException>(() => XCameraDiscovery.GetPropertyName(9, ref name)).ErrorCode);
			Assert.Equal(XErrorCodes.NotFound, Assert.Throws<XenethException>(() => XCameraDiscovery.SetPropertyValueL("Speed", 1)).ErrorCode);
			Assert.Equal(XErrorCodes.OutOfRange, Assert.Throws<XenethException>(() => XCameraDiscovery.SetPropertyValue("EnumerationTimeout", "5")).ErrorCode);
			Assert.Equal(XErrorCodes.NotSupported, Assert.Throws<XenethException>(() => XCameraDiscovery.SetPropertyValueL("CachedDevices", 1)).ErrorCode);
		}
	}
}

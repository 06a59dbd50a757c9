/*
 * Checks camera properties on the two simulated cameras: their descriptions, values read and
 * written as text, integers, floats and blobs, validation, queued writes, settings files, paths,
 * and saving a frame as PGM. Writes are checked against the sensor, so offset plus size must fit
 * within it. Property values also change the frames captured afterwards, which the tests verify
 * through the pixel model used in CameraTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Talnezo.Xeneth;
using Xunit;

namespace Talnezo.Xeneth.Tests
{
	public class PropertyTests
	{
		static XenethException Fails(Action call) => Assert.Throws<XenethException>(call);

		[Fact]
		public void PropertiesDescribeThemselves()
		{
			XCamera camera = new XCamera("cam://0");
			var names = new List<string>();
			for (int i = 0; i < camera.PropertyCount; i++)
			{
				string name = null;
				camera.GetPropertyName(i, ref name, 64);
				names.Add(name);
			}
			Assert.Equal(new[] { "Width", "Height", "OffsetX", "OffsetY", "FrameRate", "IntegrationTime", "SerialNumber", "UserData" }, names);
			string category = null, unit = null, range = null;
			XPropType type = XPropType.None;
			camera.GetPropertyCategory("FrameRate", ref category, 64);
			camera.GetPropertyUnit("FrameRate", ref unit, 64);
			camera.GetPropertyType("FrameRate", ref type);
			camera.GetPropertyRange("OffsetX", ref range, 64);
			// Ranges come as low>high text, so OffsetX on the 640-wide sensor runs from 0 to 639.
			Assert.Equal(new[] { "Acquisition", "Hz", "0>639" }, new[] { category, unit, range });
			Assert.Equal(XPropType.RWNumber, type);
			camera.GetPropertyType("SerialNumber", ref type);
			Assert.Equal(XPropType.ROString, type);
			long low = 0, high = 0;
			double lowF = 0, highF = 0;
			camera.GetPropertyRangeL("Height", ref low, ref high);
			camera.GetPropertyRangeF("IntegrationTime", ref lowF, ref highF);
			// The 1.0 makes this a double array, so the long bounds of Height compare as 1 and
			// 512.
			Assert.Equal(new[] { 1.0, 512, 1, 10000 }, new[] { low, high, lowF, highF });
			Assert.Equal(XErrorCodes.NotFound, Fails(() => camera.GetPropertyType("Gain", ref type)).ErrorCode);
			// UserData has no numeric range, so GetPropertyRangeL reports NotSupported.
			Assert.Equal(XErrorCodes.NotSupported, Fails(() => camera.GetPropertyRangeL("UserData", ref low, ref high)).ErrorCode);
			camera.Close();
		}

		[Fact]
		public void ValuesSetAreReadBackInEveryFormAndDriveTheFrames()
		{
			XCamera camera = new XCamera("cam://0");
			// Width 100 at OffsetX 540 ends at column 639, the last column of the sensor.
			camera.SetPropertyValue("Width", "100", "");
			camera.SetPropertyValueL("OffsetX", 540, "");
			camera.SetPropertyValueF("FrameRate", 120.5, "Hz");
			camera.SetPropertyValueF("IntegrationTime", 2000, "us");
			string text = null;
			long whole = 0;
			double real = 0;
			camera.GetPropertyValue("FrameRate", ref text, 32);
			camera.GetPropertyValueL("Width", ref whole);
			camera.GetPropertyValueF("OffsetX", ref real);
			Assert.Equal(("120.5", 100L, 540.0), (text, whole, real));
			camera.GetPropertyValueL("SerialNumber", ref whole);
			Assert.Equal(1001, whole);
			// FrameSize follows the new width: 100 * 512 * 2 = 102400 bytes.
			Assert.Equal((100u, 120.5, 100u * 512 * 2), (camera.Width, camera.FrameRate, camera.FrameSize));

			camera.StartCapture();
			ushort[] frame = CameraTests.Grab(camera);
			// With these settings each native pixel is expected to be twice the model value 8x +
			// 4y + n, with x counted from the sensor edge. Pixel 0 at column 540 therefore gives
			// back n.
			int n = frame[0] / 2 - 540 * 8;
			Assert.True(n >= 1);
			// Index 199 is column 99 of row 1, which is sensor column 639: (5112 + 4 + n) * 2.
			Assert.Equal((639 * 8 + 4 + n) * 2, frame[100 + 99]);
			camera.Close();
		}

		[Fact]
		public void WritesAreCheckedAgainstNamesRangesAndTheSensor()
		{
			XCamera camera = new XCamera("cam://1");
			Assert.Equal(XErrorCodes.NotFound, Fails(() => camera.SetPropertyValueL("Gain", 1, "")).ErrorCode);
			// 500 lies above the FrameRate range; text that is not a number also gives OutOfRange.
			Assert.Equal(XErrorCodes.OutOfRange, Fails(() => camera.SetPropertyValueF("FrameRate", 500, "")).ErrorCode);
			Assert.Equal(XErrorCodes.OutOfRange, Fails(() => camera.SetPropertyValue("Width", "wide", "")).ErrorCode);
			// Height already covers all 256 rows, so any OffsetY above 0 would run past the
			// sensor.
			Assert.Equal(XErrorCodes.OutOfRange, Fails(() => camera.SetPropertyValueL("OffsetY", 10, "")).ErrorCode);
			Assert.Equal(XErrorCodes.NotSupported, Fails(() => camera.SetPropertyValue("SerialNumber", "7", "")).ErrorCode);
			// Failed writes leave the earlier values in place.
			Assert.Equal(256u, camera.Height);
			camera.Close();
		}

		[Fact]
		public void QueuedValuesTakeEffectTogether()
		{
			XCamera camera = new XCamera("cam://1");
			// While queueing is on, writes are held and applied together when it ends. OffsetY 56
			// would not fit next to Height 256 on its own, but 56 + 200 = 256 does.
			camera.QueueProperties(true);
			camera.SetPropertyValueL("OffsetY", 56, "");
			camera.SetPropertyValueL("Height", 200, "");
			Assert.Equal(256u, camera.Height);
			camera.QueueProperties(false);
			Assert.Equal(200u, camera.Height);
			camera.QueueProperties(true);
			camera.SetPropertyValueL("Height", 256, "");
			// Height 256 with OffsetY 56 needs 312 rows, so the flush fails with OutOfRange and
			// Height stays at 200.
			Assert.Equal(XErrorCodes.OutOfRange, Fails(() => camera.QueueProperties(false)).ErrorCode);
			Assert.Equal(200u, camera.Height);
			camera.Close();
		}

		[Fact]
		public void BlobIsKeptUpToItsLength()
		{
			XCamera camera = new XCamera("cam://1");
			// Only the first 10 characters are stored.
			camera.SetPropertyBlob("UserData", "calibrated by bench 4", 10);
			string blob = null;
			camera.GetPropertyBlob("UserData", ref blob, 64);
			Assert.Equal("calibrated", blob);
			// Width holds no blob, so reading one gives NotSupported.
			Assert.Equal(XErrorCodes.NotSupported, Fails(() => camera.GetPropertyBlob("Width", ref blob, 64)).ErrorCode);
			camera.Close();
		}

		[Fact]
		public void SettingsFilesCarryTheWritableValues()
		{
			string file = Path.GetTempFileName();
			XCamera camera = new XCamera("cam://0");
			camera.SetPropertyValueL("Width", 64, "");
			camera.SetPropertyValueL("OffsetX", 500, "");
			camera.SetPropertyValue("UserData", "bench", "");
			camera.SaveSettings(file);
			// The saved file holds the writable values but not the read-only SerialNumber.
			Assert.DoesNotContain("SerialNumber", File.ReadAllText(file));
			camera.Close();

			XCamera other = new XCamera("cam://0");
			other.LoadSettings(file);
			string user = null;
			long offset = 0;
			other.GetPropertyValue("UserData", ref user, 32);
			other.GetPropertyValueL("OffsetX", ref offset);
			Assert.Equal((64u, 500L, "bench"), (other.Width, offset, user));
			// A file with an out-of-range value is rejected, and Width keeps 64.
			File.WriteAllText(file, "Width=9999\n");
			Assert.Equal(XErrorCodes.OutOfRange, Fails(() => other.LoadSettings(file)).ErrorCode);
			Assert.Equal(64u, other.Width);
			File.Delete(file);
			Assert.Equal(XErrorCodes.NotFound, Fails(() => other.LoadSettings(file)).ErrorCode);

			// The builder is reused, and the second call replaces its text. Calibrations and
			// Plugins are different folders that share one parent.
			StringBuilder path = new StringBuilder(256);
			other.GetPath(XDirectories.Calibrations, path, path.Capacity);
			string calibrations = path.ToString();
			other.GetPath(XDirectories.Plugins, path, path.Capacity);
			Assert.Equal(Path.GetDirectoryName(calibrations), Path.GetDirectoryName(path.ToString()));
			Assert.NotEqual(calibrations, path.ToString());
			other.Close();
		}

		[Fact]
		public void SaveDataWritesTheNewestFrameAsPgm()
		{
			string file = Path.GetTempFileName();
			XCamera camera = new XCamera("cam://1");
			// Nothing has been captured yet, so there is no frame to save.
			Assert.Equal(XErrorCodes.NoFrame, Fails(() => camera.SaveData(file, 0)).ErrorCode);
			camera.SetPropertyValueL("Width", 4, "");
			camera.SetPropertyValueL("Height", 2, "");
			camera.StartCapture();
			ushort[] frame = CameraTests.Grab(camera);

			camera.SaveData(file, 0);
			byte[] pgm = File.ReadAllBytes(file);
			// P5 is binary PGM. The 12-byte header gives width 4, height 2 and a maximum of 4095
			// for 12 bits, followed by two bytes per pixel with the high byte first.
			Assert.Equal("P5\n4 2\n4095\n", Encoding.ASCII.GetString(pgm, 0, 12));
			Assert.Equal(frame, Enumerable.Range(0, 8).Select(i => (ushort)(pgm[12 + 2 * i] << 8 | pgm[13 + 2 * i])));
			// AlignLeft shifts values from 12 bits to 16 (v << 4) and writes 65535 as the maximum.
			// The header grows to 13 bytes, which puts the last pixel at bytes 27 and 28.
			camera.SaveData(file, XSaveDataFlags.AlignLeft);
			pgm = File.ReadAllBytes(file);
			Assert.Equal("65535\n", Encoding.ASCII.GetString(pgm, 7, 6));
			Assert.Equal(frame[7] << 4, pgm[27] << 8 | pgm[28]);
			// Force8 writes one byte per pixel, scaled as v * 255 / 4095, after an 11-byte header
			// ending in 255.
			camera.SaveData(file, XSaveDataFlags.Force8);
			pgm = File.ReadAllBytes(file);
			Assert.Equal("255\n", Encoding.ASCII.GetString(pgm, 7, 4));
			Assert.Equal(frame.Select(v => (byte)(v * 255 / 4095)), pgm.Skip(11));

			// A path that cannot be written fails with SaveError.
			Assert.Equal(XErrorCodes.SaveError, Fails(() => camera.SaveData("/nonexistent/frame.pgm", 0)).ErrorCode);
			File.Delete(file);
			camera.Close();
		}
	}
}

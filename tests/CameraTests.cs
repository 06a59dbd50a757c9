using System;
using System.Text;
using Talnezo.Xeneth;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talnezo.Xeneth.Tests
{
	public class CameraTests
	{
		/// <summary>
		///    Takes the next frame of a capturing camera as native 16-bit pixels.
		/// </summary>
		internal static ushort[] Grab(XCamera camera)
		{
			ushort[] frame = new ushort[camera.FrameSize / 2];
			camera.GetFrame(FrameType.Native, XGetFrameFlags.Blocking, frame, camera.FrameSize);
			return frame;
		}

		[Fact]
		public void GetDeviceListNamesBothCameras()
		{
			StringBuilder list = new StringBuilder(64);
			XCamera.GetDeviceList(list);
			Assert.Equal("cam://0,cam://1", list.ToString());
		}

		[Fact]
		public void OpenReportsProgressAndCloseEndsTheHandle()
		{
			var reports = new System.Collections.Generic.List<string>();
			// The callback gets a message, a progress step and a total for each report, and
			// returning Ok lets the open go on.
			XCamera camera = new XCamera("cam://1", (user, message, progress, total) =>
			{
				reports.Add(message + " " + progress + "/" + total);
				return XErrorCodes.Ok;
			});
			Assert.True(camera.Initialised);
			Assert.Equal(new[] { "LoadLogic 0/4", "LoadLogic 1/4", "LoadLogic 2/4", "LoadLogic 3/4", "LoadLogic 4/4" }, reports);
			Assert.False(DllImports.XC_IsInitialised(camera.XCHANDLE + 1000));
			uint handle = camera.XCHANDLE;
			// Close ends the handle itself: raw calls on the old number fail with InvalidHandle,
			// and wrapper properties throw InvalidHandleXenethException.
			camera.Close();
			Assert.False(DllImports.XC_IsInitialised(handle));
			Assert.Equal(XErrorCodes.InvalidHandle, DllImports.XC_StartCapture(handle));
			Assert.Throws<InvalidHandleXenethException>(() => camera.Width);
			// Open reuses the name given to the constructor and issues a fresh handle number
			// rather than reviving the closed one.
			camera.Open();
			Assert.NotEqual(handle, camera.XCHANDLE);
			camera.Close();
		}

		[Fact]
		public void OpenFailsForEmptyUnknownOrCancelledCameras()
		{
			Assert.Throws<ArgumentNullException>(() => new XCamera(""));
			Assert.Equal(XErrorCodes.NoInit, Assert.Throws<XenethException>(() => new XCamera("cam://9")).ErrorCode);
			// Any answer other than Ok from the progress callback, here at step 2, aborts the open
			// with NoInit, the same code an unknown camera gives.
			XenethException cancelled = Assert.Throws<XenethException>(() =>
				new XCamera("cam://0", (user, message, progress, all) => progress == 2 ? XErrorCodes.Bug : XErrorCodes.Ok));
			Assert.Equal(XErrorCodes.NoInit, cancelled.ErrorCode);
		}

		[Fact]
		public void PointerConstructorWrapsACameraOpenedElsewhere()
		{
			// The camera is opened through the raw API with no callback and its pointer is
			// wrapped; the wrapper must map that pointer back to the same handle.
			uint handle = DllImports.XC_OpenCamera("cam://1", null, IntPtr.Zero);
			XCamera camera = new XCamera(DllImports.XC_HandleToCamera(handle));
			Assert.Equal(handle, camera.XCHANDLE);
			Assert.Equal(320u, camera.Width);
			camera.Close();
			// Closing through the wrapper also releases the raw handle, so the lookup gives
			// IntPtr.Zero, and a zero pointer maps to handle 0.
			Assert.Equal(IntPtr.Zero, DllImports.XC_HandleToCamera(handle));
			Assert.Equal(0u, DllImports.XC_CameraToHandle(IntPtr.Zero));
		}

		[Theory]
		[InlineData("cam://0", 640u, 512u, 14)]
		[InlineData("cam://1", 320u, 256u, 12)]
		public void GeometryFollowsTheSensor(string name, uint width, uint height, byte bits)
		{
			XCamera camera = new XCamera(name);
			Assert.Equal(new[] { width, height, width, height }, new[] { camera.Width, camera.Height, camera.MaxWidth, camera.MaxHeight });
			Assert.Equal(bits, camera.BitSize);
			// MaxValue is full scale for the bit depth: 12 bits give (1 << 12) - 1 = 4095, and 14
			// bits give 16383.
			Assert.Equal((1u << bits) - 1, camera.MaxValue);
			Assert.Equal(FrameType.Native, camera.FrameType);
			Assert.Equal(width * height * 2, camera.FrameSize);
			Assert.Equal(50.0, camera.FrameRate);
			Assert.Equal(0u, camera.FrameFooterLength);
			camera.Close();
		}

		[Fact]
		public void CapturedFramesFollowTheSensorModelInEveryType()
		{
			XCamera camera = new XCamera("cam://1");
			Assert.False(camera.Capturing);
			camera.StartCapture();
			Assert.True(camera.Capturing);
			ushort[] native = Grab(camera);
			uint n = native[0], max = camera.MaxValue, w = camera.Width;
			Assert.True(n > 0);
			// The native pixel at column x, row y is expected to be 8x + 4y + n, where n is pixel
			// (0, 0). Column 5 of row 3 gives 40 + 12 + n.
			Assert.Equal(8 * 5 + 4 * 3 + n, native[3 * w + 5]);
			// The last pixel is column 319 of row 255: 2552 + 1020 + n = 3572 + n.
			Assert.Equal(8 * 319 + 4 * 255 + n, native[native.Length - 1]);
			// A blocking grab leaves FrameCount at zero. While nothing is read the count grows at
			// 50 Hz, so 100 ms should give about five, checked against the measured time plus a
			// margin of two.
			Assert.Equal(0u, camera.FrameCount);
			var watch = System.Diagnostics.Stopwatch.StartNew();
			System.Threading.Thread.Sleep(100);
			Assert.InRange(camera.FrameCount, 4u, (uint)(watch.Elapsed.TotalSeconds * 50) + 2);

			uint pixels = camera.Width * camera.Height, x = 3 * w + 5;
			ushort[] gray16 = new ushort[pixels];
			camera.GetFrame(FrameType.Gray16Bpp, XGetFrameFlags.Blocking, gray16, pixels * 2);
			uint m = gray16[0];
			// This frame comes after the native one and its base value is expected to be larger;
			// the same offset of 52 for column 5, row 3 holds in 16-bit gray.
			Assert.True(m > n);
			Assert.Equal(52 + m, gray16[x]);
			Assert.Equal(0u, camera.FrameCount);

			byte[] gray8 = new byte[pixels];
			// The array stays pinned while native code writes to its address and is freed only
			// after the call returns.
			var pinned = System.Runtime.InteropServices.GCHandle.Alloc(gray8, System.Runtime.InteropServices.GCHandleType.Pinned);
			camera.GetFrame(FrameType.Gray8Bpp, XGetFrameFlags.Blocking, pinned.AddrOfPinnedObject(), pixels);
			pinned.Free();
			// With max = 4095, the last pixel (3572 + n) scales to 8 bits between 3572 * 255 /
			// 4095 = 222 and 3600 * 255 / 4095 = 224.
			uint low = 3572 * 255 / max, high = 3600 * 255 / max;
			Assert.InRange(gray8[pixels - 1], low, high);

			uint[] gray32 = new uint[pixels];
			camera.GetFrame(FrameType.Gray32Bpp, XGetFrameFlags.Blocking, gray32, pixels * 4);
			Assert.Equal(52 + gray32[0], gray32[x]);
			foreach (FrameType colour in new[] { FrameType.Rgba32Bpp, FrameType.Rgb32Bpp, FrameType.Bgra32Bpp, FrameType.Bgr32Bpp })
			{
				int[] rgb = new int[pixels];
				camera.GetFrame(colour, XGetFrameFlags.Blocking, rgb, pixels * 4);
				uint g = (uint)rgb[x] & 0xFF;
				// Each colour format must hold an opaque gray: alpha 0xFF and the same byte g in
				// all three colour channels, so the value equals 0xFF000000 | g * 0x010101.
				Assert.Equal(0xFF000000u | g * 0x010101u, (uint)rgb[x]);
				Assert.InRange((uint)rgb[pixels - 1] & 0xFF, low, high);
			}
			camera.StopCapture();
			camera.Close();
		}

		[Fact]
		public void GetFrameChecksSizeAndAvailability()
		{
			XCamera camera = new XCamera("cam://0");
			// At 5 Hz the next frame is 200 ms away, so the non-blocking read below finds nothing
			// right after Grab.
			camera.SetPropertyValueL("FrameRate", 5, "");
			ushort[] frame = new ushort[camera.FrameSize / 2];
			// Before StartCapture, a blocking read fails with NoFrame instead of waiting.
			XenethException noFrame = Assert.Throws<XenethException>(() =>
				camera.GetFrame(FrameType.Native, XGetFrameFlags.Blocking, frame, camera.FrameSize));
			Assert.Equal(XErrorCodes.NoFrame, noFrame.ErrorCode);
			camera.StartCapture();
			// Gray32Bpp needs four bytes per pixel, so a buffer sized for two-byte native pixels
			// is rejected as Mismatched.
			XenethException mismatched = Assert.Throws<XenethException>(() =>
				camera.GetFrame(FrameType.Gray32Bpp, XGetFrameFlags.Blocking, frame, camera.FrameSize));
			Assert.Equal(XErrorCodes.Mismatched, mismatched.ErrorCode);
			Grab(camera);
			// Flags 0 makes the read non-blocking, and Grab has just taken the newest frame, so no
			// frame is waiting.
			Assert.Equal(XErrorCodes.NoFrame, DllImports.XC_GetFrame(camera.XCHANDLE, FrameType.Native, 0, frame, camera.FrameSize));
			camera.Close();
		}

		[Fact]
		public void ErrorToStringWritesTheCodesText()
		{
			StringBuilder text = new StringBuilder(64);
			// The return value is the length of the text: "Buffer size mismatch" has 20
			// characters.
			Assert.Equal(20, DllImports.XC_ErrorToString((uint)XErrorCodes.Mismatched, text, text.Capacity));
			Assert.Equal("Buffer size mismatch", text.ToString());
		}
	}
}

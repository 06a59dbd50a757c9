/*
 * Checks image filters: caller callbacks placed in a camera's frame path, and the named
 * Thermography filter queued by name with its calibration, conversions and parameters. PixelFilter
 * writes a fixed value into pixel 0 of each frame, so the value left in a grabbed frame shows
 * which filter ran last. The callbacks record their messages, which lets the tests check the
 * sequence of Init, Frame, User and Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Talnezo.Xeneth;
using Xunit;

namespace Talnezo.Xeneth.Tests
{
	public class FilterTests
	{
		static XenethException Fails(Action call) => Assert.Throws<XenethException>(call);

		/// <summary>
		///    A filter that writes its value into the first pixel of each frame and records its messages.
		/// </summary>
		class PixelFilter
		{
			/// <summary>
			/// Every message the camera sends, in the order received.
			/// </summary>
			public readonly List<XFilterMessage> Messages = new List<XFilterMessage>();
			/// <summary>
			/// The delegate is kept in a field so it stays reachable while native code holds it;
			/// the test also calls GC.KeepAlive on both filters after Close.
			/// </summary>
			public readonly XImageFilter Callback;
			/// <summary>
			/// This is returned for every message except User, so a test can make the filter skip a
			/// frame or finish.
			/// </summary>
			public XErrorCodes Answer = XErrorCodes.Ok;
			public IntPtr Camera;

			public PixelFilter(short value)
			{
				Callback = (camera, parameter, message, messageParameter) =>
				{
					Messages.Add(message);
					Camera = camera;
					// For Frame, the message parameter points at the frame's pixels, and a 16-bit
					// write there replaces pixel 0.
					if (message == XFilterMessage.Frame)
						Marshal.WriteInt16(messageParameter, value);
					// For User, the parameter is turned back into an error code, which lets the
					// sender choose what MsgImageFilter reports.
					return message == XFilterMessage.User ? (XErrorCodes)messageParameter.ToInt32() : Answer;
				};
			}
		}

		[Fact]
		public void FiltersChangeFramesInPriorityOrder()
		{
			XCamera camera = new XCamera("cam://1");
			PixelFilter first = new PixelFilter(1111), second = new PixelFilter(2222);
			uint firstId = camera.AddImageFilter(first.Callback, IntPtr.Zero);
			uint secondId = camera.AddImageFilter(second.Callback, IntPtr.Zero);
			// Adding a filter sends only Init; no frame passes through before capture starts.
			Assert.Equal(new[] { XFilterMessage.Init }, first.Messages);
			camera.StartCapture();
			// At equal priority, the filter added later runs after the first, so its 2222 is the
			// value that survives.
			Assert.Equal(2222, CameraTests.Grab(camera)[0]);
			Assert.Equal(2222, Marshal.ReadInt16(camera.GetFilterFrame()));
			Assert.Equal(DllImports.XC_HandleToCamera(camera.XCHANDLE), second.Camera);
			camera.PriImageFilter(secondId, 5);
			// Giving the second filter priority 5 moves it ahead of the first, so 1111 from the
			// first filter is what remains.
			Assert.Equal(1111, CameraTests.Grab(camera)[0]);

			camera.MsgImageFilter(firstId, XFilterMessage.User, IntPtr.Zero);
			Assert.Equal(XFilterMessage.User, first.Messages[^1]);
			// MsgImageFilter throws the code that the filter returns for the message.
			Assert.Equal(XErrorCodes.NotSupported, Fails(() => camera.MsgImageFilter(firstId, XFilterMessage.User, (IntPtr)XErrorCodes.NotSupported)).ErrorCode);
			camera.RemImageFilter(firstId);
			Assert.Equal(XFilterMessage.Close, first.Messages[^1]);
			Assert.False(camera.IsFilterRunning(firstId));
			Assert.Equal(XErrorCodes.NotFound, Fails(() => camera.MsgImageFilter(firstId, XFilterMessage.User, IntPtr.Zero)).ErrorCode);

			second.Answer = XErrorCodes.FilterSkipFrame;
			// FilterSkipFrame drops the frame, so the blocking grab fails with NoFrame.
			Assert.Equal(XErrorCodes.NoFrame, Fails(() => CameraTests.Grab(camera)).ErrorCode);
			// FilterDone passes this frame and then stops the filter, so later frames keep their
			// own value in pixel 0.
			second.Answer = XErrorCodes.FilterDone;
			CameraTests.Grab(camera);
			Assert.False(camera.IsFilterRunning(secondId));
			Assert.NotEqual(2222, CameraTests.Grab(camera)[0]);
			camera.Close();
			GC.KeepAlive(first);
			GC.KeepAlive(second);
		}

		[Fact]
		public void ThermographyConvertsThroughTheCalibration()
		{
			string file = Path.GetTempFileName();
			// Each line pairs an ADU value with a temperature in kelvin: 0 with 250, 1000 with
			// 300, and 5000 with 400.
			File.WriteAllText(file, "0 250\n1000 300\n5000 400\n");
			XCamera camera = new XCamera("cam://1");
			StringBuilder list = new StringBuilder(64);
			camera.GetFilterList(list);
			Assert.Equal("Thermography", list.ToString());
			// An unknown filter name returns id 0 rather than throwing.
			Assert.Equal(0u, camera.QueueFilter("Sharpen", ""));
			uint id = camera.QueueFilter("Thermography", "");
			double kelvin = 0;
			uint adu = 0;
			// Conversions fail with NotFound until a calibration is loaded.
			Assert.Equal(XErrorCodes.NotFound, Fails(() => camera.FLT_ADUToTemperature(id, 500, ref kelvin)).ErrorCode);
			Assert.Equal(XErrorCodes.NotFound, Fails(() => camera.LoadCalibration(file + ".missing", 0)).ErrorCode);
			camera.LoadCalibration(file, 0);

			// The plain conversions interpolate between neighbouring points. 3000 lies halfway
			// from 1000 to 5000, giving 350 K, and 275 K lies halfway from 250 to 300, giving 500.
			camera.FLT_ADUToTemperature(id, 3000, ref kelvin);
			Assert.Equal(350, kelvin, 9);
			camera.FLT_TemperatureToADU(id, 275, ref adu);
			Assert.Equal(500u, adu);
			// The Lin forms use a single line through the first and last points. 2500 gives 250 +
			// 150 * 2500 / 5000 = 325 K, and 300 K gives 5000 * 50 / 150 = 1666.7, which rounds to
			// 1667.
			camera.FLT_ADUToTemperatureLin(id, 2500, ref kelvin);
			Assert.Equal(325, kelvin, 9);
			camera.FLT_TemperatureToADULin(id, 300, ref adu);
			Assert.Equal(1667u, adu);
			Assert.Equal(XErrorCodes.NotFound, Fails(() => camera.FLT_ADUToTemperature(id + 1, 500, ref kelvin)).ErrorCode);

			camera.StartCapture();
			ushort[] frame = CameraTests.Grab(camera);
			ushort pixel = frame[100 * 320 + 50];
			// FLT_GetValue takes the column first and then the row, and returns the raw pixel; a
			// column past the 320-wide frame gives -1.
			Assert.Equal(pixel, camera.FLT_GetValue(id, 50, 100));
			camera.FLT_ADUToTemperature(id, pixel, ref kelvin);
			Assert.Equal(kelvin, camera.FLT_GetTValue(id, 1.0, 50, 100), 9);
			// An emissivity of 1.0 leaves the temperature unchanged, while 0.5 divides it by
			// 0.5^0.25.
			Assert.Equal(kelvin / Math.Pow(0.5, 0.25), camera.FLT_GetTValue(id, 0.5, 50, 100), 9);
			Assert.Equal(-1, camera.FLT_GetValue(id, 320, 0));
			camera.Close();
			File.Delete(file);
		}

		[Fact]
		public void ParametersAndStreamsReachTheCallersBuffer()
		{
			XCamera camera = new XCamera("cam://0");
			// Parameters are given as name=value pairs separated by semicolons.
			uint id = camera.QueueFilter("Thermography", "emissivity=0.95;ambient=293.15");
			StringBuilder value = new StringBuilder(32);
			camera.FLT_GetParameter(id, "ambient", value);
			Assert.Equal("293.15", value.ToString());
			camera.FLT_SetParameter(id, "label", "the north-facing wall of the hall");
			StringBuilder shortValue = new StringBuilder(8);
			// Values are cut to fit the builder and keep room for a terminator, so capacity 8
			// yields the first 7 characters.
			camera.FLT_GetParameter(id, "label", shortValue);
			Assert.Equal("the nor", shortValue.ToString());
			Assert.Equal(XErrorCodes.NotFound, Fails(() => camera.FLT_GetParameter(id, "gain", value)).ErrorCode);

			camera.FLT_SendStream(id, XFilterMessage.Deserialise, "ambient=300;emissivity=0.5");
			StringBuilder stream = new StringBuilder(16);
			// The serialised stream arrives whole even though the builder starts with 16
			// characters, and it lists the keys in the order they were first set.
			camera.FLT_RecvStream(id, XFilterMessage.Serialise, stream);
			Assert.Equal("emissivity=0.5;ambient=300;label=the north-facing wall of the hall", stream.ToString());
			// Save is not a stream this filter returns.
			Assert.Equal(XErrorCodes.NotSupported, Fails(() => camera.FLT_RecvStream(id, XFilterMessage.Save, stream)).ErrorCode);
			Assert.Equal(XErrorCodes.NotFound, Fails(() => camera.FLT_SetParameter(id + 7, "gain", "1")).ErrorCode);
			camera.Close();
		}
	}
}

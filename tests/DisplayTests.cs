/*
 * Checks Blit, which draws a captured frame into caller memory, and checks that colour profiles
 * are loaded from a file that must exist.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Talnezo.Xeneth;
using Xunit;

namespace Talnezo.Xeneth.Tests
{
	public class DisplayTests
	{
		[Fact]
		public void BlitPaintsTheFramesGrayLevels()
		{
			XCamera camera = new XCamera("cam://1");
			// A 4 x 2 region at OffsetX 300 of the 320-wide sensor keeps the frame small, and it
			// is drawn into an 8 x 4 buffer, twice its size.
			camera.SetPropertyValueL("Width", 4, "");
			camera.SetPropertyValueL("Height", 2, "");
			camera.SetPropertyValueL("OffsetX", 300, "");
			camera.StartCapture();
			ushort[] frame = CameraTests.Grab(camera);
			uint[] pixels = new uint[8 * 4];
			GCHandle pinned = GCHandle.Alloc(pixels, GCHandleType.Pinned);
			camera.Blit(pinned.AddrOfPinnedObject(), 0, 0, 8, 4, BlitType.Window);
			// A Window blit leaves the memory untouched; only DeviceContext writes pixels into it.
			Assert.All(pixels, p => Assert.Equal(0u, p));

			camera.Blit(pinned.AddrOfPinnedObject(), 0, 0, 8, 4, BlitType.DeviceContext);
			// frame[7] is the last source pixel, scaled from 12 bits to 8 as v * 255 / 4095 and
			// drawn as opaque gray at the last target pixel. Pixels 0 and 9 both come from source
			// pixel 0.
			uint gray = (uint)(frame[4 + 3] * 255 / 4095);
			Assert.Equal(0xFF000000u | gray * 0x010101u, pixels[3 * 8 + 7]);
			Assert.Equal(pixels[0], pixels[8 + 1]);
			camera.ColourMode = ColourMode.Mode8 | ColourMode.Invert;
			// Only Invert is kept of the two mode bits set.
			Assert.Equal(ColourMode.Invert, camera.ColourMode);
			camera.Blit(pinned.AddrOfPinnedObject(), 0, 0, 8, 4, BlitType.DeviceContext);
			Assert.Equal(0xFF000000u | (255 - gray) * 0x010101u, pixels[3 * 8 + 7]);
			pinned.Free();
			camera.Close();
		}

		[Fact]
		public void ColourProfileMustExist()
		{
			XCamera camera = new XCamera("cam://0");
			string file = Path.GetTempFileName();
			// An existing file is accepted even when empty; once the file is deleted, the same
			// path fails with NotFound.
			camera.LoadColourProfile(file);
			File.Delete(file);
			Assert.Equal(XErrorCodes.NotFound, Assert.Throws<XenethException>(() => camera.LoadColourProfile(file)).ErrorCode);
			camera.Close();
		}
	}
}

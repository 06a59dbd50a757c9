/*
 * Frame pixel formats passed to GetFrame and returned by GetFrameType.
 */
namespace Talnezo.Xeneth
{
	public enum FrameType : uint
	{
		Native = 0,
		Gray8Bpp,
		Gray16Bpp,
		Gray32Bpp,
		Rgba32Bpp,
		Rgb32Bpp,
		Bgra32Bpp,
		Bgr32Bpp
	}
}

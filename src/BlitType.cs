/*
 * Tells Blit whether its target pointer is a window handle or a device context.
 */
namespace Talnezo.Xeneth
{
	public enum BlitType : int
	{
		Window = 0,
		DeviceContext = 1
	}
}

/*
 * Thrown by XCamera calls made while the camera handle is zero.
 */
namespace Talnezo.Xeneth
{
	public class InvalidHandleXenethException : XenethException
	{
		public InvalidHandleXenethException() : base("Invalid camera handle.", XErrorCodes.InvalidHandle)
		{
		}
	}
}

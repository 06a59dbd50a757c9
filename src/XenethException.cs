/*
 * Pairs a message with the native error code behind it, which HandleErrorValue throws for any code
 * except Ok and Dirty.
 */
using System;

namespace Talnezo.Xeneth
{
	public class XenethException : Exception
	{
		public XenethException(string message, XErrorCodes errorCode) : base(message)
		{
			ErrorCode = errorCode;
		}
		public XErrorCodes ErrorCode { get; set; }
	}
}

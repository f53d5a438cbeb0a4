/*
 * Exception for invalid bitmaps, optionally carrying a message.
 */
using System;
namespace Infrastructure.Devices.Printer.Base.Utils
{
	public sealed class BitmapInvalidException:Exception
	{
		public BitmapInvalidException () {}
		public BitmapInvalidException (string message) : base (message) { }
	}
}

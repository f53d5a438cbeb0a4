/*
 * Exception for Bluetooth failures, carrying a message.
 */
using System;
namespace Infrastructure.Devices.Printer.Base.Utils
{
    public sealed class BluetoothException : Exception
    {
        public BluetoothException(string message) : base(message) { }
    }
}

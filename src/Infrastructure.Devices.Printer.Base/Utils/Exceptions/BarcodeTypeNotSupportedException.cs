/*
 * Exceptions for barcode problems. BarcodeInvalidException is thrown by
 * PrinterBase.ValidateReceipt with the line's text as its message, so that message can be null or
 * empty.
 */
using System;

namespace Infrastructure.Devices.Printer.Base.Utils
{
	public sealed class BarcodeTypeNotSupportedException:Exception
	{
		public BarcodeTypeNotSupportedException () {}
		public BarcodeTypeNotSupportedException (string barcodeType) : base (barcodeType) { }
	}

    public sealed class BarcodeInvalidException : Exception
    {
        public BarcodeInvalidException(string insertedBarcode) : base(insertedBarcode) { }
    }
}

/*
 * Drives a Bluetooth receipt printer through the ZQ110 library object and turns its message-based
 * replies into Task<bool> results. Most operations replace the shared tcs field with a new
 * TaskCompletionSource, issue a library call, and return that task. HandleMessage, which receives
 * the library's messages through an Android Handler, completes whichever tcs is current. Because
 * there is only one tcs, callers should await each operation before starting the next; otherwise
 * the earlier task is left pending.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.OS;
using System;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Devices.Printer.Base;
using Com.Zebra.Zq110;
using Android;
using Infrastructure.Devices.Printer.Base.Utils;
using LSRetail.Omni.Domain.DataModel.Base;
using LSRetail.Omni.Domain.DataModel.Base.Printer;
using Environment = System.Environment;

namespace Infrastructure.Devices.Printer.ZQ110
{
	public class Printer : PrinterBase, Handler.ICallback
	{
		private Com.Zebra.Zq110.ZQ110 bixolonPrinter;
		private TaskCompletionSource<bool> tcs;

		private static string LINE_FEED = "\n";

		public override PrinterConnectionTypes ConnectionType
		{
			get { return PrinterConnectionTypes.Bluetooth; }
		}

		public Printer() : base()
		{
			// Handler(this) binds to the constructing thread's Looper, so the printer must be
			// created on a thread that has one, and HandleMessage runs there.
			bixolonPrinter = new Com.Zebra.Zq110.ZQ110(Android.App.Application.Context, new Handler(this), null);
		}

		public override async Task<bool> IsConnected()
		{
			// The task is created before the status request so that the reply completes this
			// call's task and not an older one.
			this.tcs = new TaskCompletionSource<bool>();

			bixolonPrinter.GetStatus();

			try
			{
				return await this.tcs.Task.TimeoutAfter(3000);
			}
			catch(Exception e)
			{
				e.Message.ToString();
				return false;
			}
		}

		public override Task<bool> Connect(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				BluetoothAdapter defaultAdapter = BluetoothAdapter.DefaultAdapter;
				if (defaultAdapter == null)
				{
					throw new BluetoothException("No Bluetooth adapter found.");
				}
				if (!defaultAdapter.IsEnabled)
				{
					throw new BluetoothException("Bluetooth adapter is not enabled.");
				}
				// Without an address, the first bonded device whose name contains either substring
				// is chosen, and its Bluetooth address becomes the connection string.
				BluetoothDevice device = defaultAdapter.BondedDevices.FirstOrDefault(x => x.Name != null && (x.Name.Contains("XXZN15") || x.Name.Contains("ZQ110")));
				if (device == null)
				{
					throw new BluetoothException("Named device not found.");
				}
				connectionString = device.Address;
			}

			this.tcs = new TaskCompletionSource<bool>();

			bixolonPrinter.Connect(connectionString);

			// There is no timeout here, so the task stays pending until HandleMessage receives a
			// matching message.
			return this.tcs.Task;
		}

		public override Task<bool> Disconnect()
		{
			this.tcs = new TaskCompletionSource<bool>();

			bixolonPrinter.Disconnect();

			return this.tcs.Task;
		}

		public override Task<bool> Print(PrinterConfig printerConfig, string text, FontType fontType, FontSize fontSize)
		{
			this.tcs = new TaskCompletionSource<bool>();

			// Both values are bit flags OR'd together and passed unchanged to PrintText.
			int attribute = 0;
			int size = 0;

			// force fonts even if printer doesn't have it
			switch (fontType)
			{
				case FontType.FontA:
					attribute |= 1;
					break;
				case FontType.FontB:
					attribute |= 1;
					attribute |= 16;
					break;
				case FontType.OCRFont:
					attribute |= 0;
					break;
				default:
					attribute |= 1;
					break;
			}

			// Only Small changes the size flags; every other size leaves them at 0.
			if (fontSize == FontSize.Small)
			{
				size |= 17;
			}

			bixolonPrinter.PrintText(text + Environment.NewLine, 0, attribute, size, true);

			//HACK because we cannot catch the MESSAGE_WRITE_COMPLETED using an interface for SendMessage. we know it's completed when message is forwarded on to View
			return this.tcs.Task.TimeoutWithSuccessAfter(500);
		}

		public override Task<bool> Print(string text)
		{
			this.tcs = new TaskCompletionSource<bool>();

			bixolonPrinter.PrintText(text + LINE_FEED, 0, 1, 0, true);

			return this.tcs.Task;
		}

		public override Task<bool> PrintBitmap(Bitmap bitmap)
		{
			this.tcs = new TaskCompletionSource<bool>();

			// This task has no timeout and completes only through HandleMessage.
			bixolonPrinter.PrintBitmap(bitmap, 1, -1, 80, true);

			return this.tcs.Task;
		}

		public override Task<bool> LoadImageToPrinter(Bitmap bitmap, int width, int level, int keyCode)
		{
			try
			{
				// Any library failure is rethrown as BitmapInvalidException, and success is
				// reported at once without waiting for a printer reply.
				bixolonPrinter.DefineNvImage(bitmap, -1, level, keyCode);
			}
			catch
			{
				throw new BitmapInvalidException("Could not Load Image.");
			}

			return Task.FromResult(true);
		}

		public override Task<bool> PrintBarCode(string data, BarcodeSystem barcodeSystem, int width, int height, int characterPosition)
		{
			this.tcs = new TaskCompletionSource<bool>();

			int type = 0;
			string secondData = "";

			// PDF417 uses its own library call and returns before the 1D type mapping, with no
			// timeout on its task.
			if (barcodeSystem == BarcodeSystem.PDF417)
			{
				bixolonPrinter.PrintPdf417(data, 1, width, height, true);
				bixolonPrinter.LineFeed(2, false);

				return this.tcs.Task;
			}

			switch (barcodeSystem)
			{
				case BarcodeSystem.EAN13:
					type = 67;
					break;

				case BarcodeSystem.EAN8:
					type = 68;
					break;

				case BarcodeSystem.CODE39:
					type = 65;
					break;

				case BarcodeSystem.CODE128:
					type = 66;
					break;

				case BarcodeSystem.Codabar:
					type = 69;
					// This overrides the caller's width.
					width = 1; //this one is a bit smaller
					break;

				case BarcodeSystem.QR:
					type = 73; //here the type itself does the trick
					break;

				default:
					throw new BarcodeTypeNotSupportedException();
			}

			bixolonPrinter.Print1dBarcode(secondData + data, type, 1, width, height, characterPosition, true);
			bixolonPrinter.LineFeed(2, false); //to provide some space after the barcode
			
			// printer does not always send an OK response
			return this.tcs.Task.TimeoutAfter(5000);
		}

		/// <summary>
		/// Adds four barcode systems to those the base class accepts, matching the cases handled in
		/// PrintBarCode.
		/// </summary>
		protected override bool ValidateBarcodeType(BarcodeSystem bcType)
		{
			return base.ValidateBarcodeType(bcType) || bcType == BarcodeSystem.EAN8 || bcType == BarcodeSystem.Codabar || bcType == BarcodeSystem.PDF417 || bcType == BarcodeSystem.QR;
		}

		public override Task<bool> PrintLineFeed()
		{
			// Feeds four lines and reports success without waiting for a reply.
			bixolonPrinter.LineFeed(4, false);

			return Task.FromResult(true);
		}

		/// <summary>
		/// Always returns true, so every message counts as handled. TrySetResult ignores messages
		/// that arrive after the task is already complete. Messages with other What or Arg1 values
		/// leave the task pending.
		/// </summary>
		public bool HandleMessage(Message message)
		{
			switch (message.What)
			{
				case 1:
					// Arg1 2 completes with true and 0 with false; any other Arg1 changes nothing.
					switch (message.Arg1)
					{
						case 2:
							tcs.TrySetResult(true);
							break;
						case 0:
							tcs.TrySetResult(false);
							break;
					}
					break;
				case 2:
					// Successfully connected to the device.
					switch (message.Arg1)
					{
						case 2:
							tcs.TrySetResult(true);
							break;
					}
					break;
				case 8:
					// Completes with true whatever the message arguments are.
					tcs.TrySetResult(true);
					break;
				case 13:
					// Unable to communicate with the printer.
					tcs.TrySetResult(false);
					break;
			}

			return true;
		}
	}
}

// Stand-in for Epson's ePOS2 SDK (Com.Epson.Epos2) and the TM printer behind it: commands gather in a buffer,
// SendData prints it to the paper of the printer connected as "BT:<address>" (paired) or "TCP:<address>" (on the
// network), and the printer answers OnPtrReceive later, from its own thread. A transaction reserves the printer until
// it is ended; a printer that is not ready to print reports itself offline.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using AndroidHost;

namespace Com.Epson.Epos2
{
    public class Epos2Exception : Exception
    {
        public Epos2Exception(string message) : base(message)
        {
        }
    }
}

namespace Com.Epson.Epos2.Printer
{
    public interface IReceiveListener
    {
        void OnPtrReceive(Printer printer, int code, PrinterStatusInfo status, string printJobId);
    }

    public interface IPrinterSettingListener
    {
        void OnGetPrinterSetting(int code, int type, int value);
        void OnSetPrinterSetting(int code);
    }

    public class PrinterStatusInfo
    {
        public int Connection { get; internal set; }
        public int Online { get; internal set; }
    }

    public class Printer
    {
        private readonly List<string> commands = new List<string>();
        private IReceiveListener receiveListener;
        private Device device;
        private bool inTransaction;

        public Printer(int series, int lang, Context context)
        {
        }

        public PrinterStatusInfo Status
        {
            get
            {
                int connected = device == null ? 0 : 1;
                return new PrinterStatusInfo { Connection = connected, Online = device != null && device.ReadyToPrint ? 1 : 0 };
            }
        }

        public void SetReceiveEventListener(IReceiveListener listener) => receiveListener = listener;

        // Asks the connected printer for its paper width (type 0); a printer that is not connected can't be asked.
        public void GetPrinterSetting(int timeout, int type, IPrinterSettingListener listener)
        {
            if (device == null)
            {
                throw new Epos2Exception("ERR_CONNECT");
            }
            listener.OnGetPrinterSetting(0, type, device.PaperWidthMm == 58 ? 2 : device.PaperWidthMm == 60 ? 3 : 6);
        }

        public void Connect(string target, int timeout)
        {
            var address = target.Substring(target.IndexOf(':') + 1);
            device = target.StartsWith("BT:") ? Devices.Bluetooth(address) : target.StartsWith("TCP:") ? Devices.Network(address) : null;
            if (device == null)
            {
                throw new Epos2Exception("ERR_CONNECT " + target);
            }
        }

        public void Disconnect() => device = null;

        public void BeginTransaction()
        {
            if (inTransaction)
            {
                throw new Epos2Exception("ERR_ILLEGAL");
            }
            inTransaction = true;
        }

        public void EndTransaction() => inTransaction = false;

        public void ClearCommandBuffer() => commands.Clear();

        /// <summary>
        /// The body is empty here, so alignment never reaches the buffer; in Epson's SDK it aligns
        /// the text added after it.
        /// </summary>
        public void AddTextAlign(int align)
        {
        }

        public void AddText(string data) => commands.Add("TEXT " + data.TrimEnd('\n'));

        /// <summary>
        /// Only the size is recorded and the bitmap is ignored, unlike Epson's SDK, which prints
        /// the image.
        /// </summary>
        public void AddImage(Bitmap data, int x, int y, int width, int height, int color, int mode, int halftone, double brightness, int compress) =>
            commands.Add("IMAGE " + width + "x" + height);

        public void AddFeedLine(int line) => commands.Add("FEED " + line);

        public void AddCut(int type) => commands.Add("CUT");

        public void SendData(int timeout)
        {
            commands.ForEach(device.Print);
            Task.Delay(100).ContinueWith(_ => receiveListener.OnPtrReceive(this, 0, Status, null));
        }
    }
}

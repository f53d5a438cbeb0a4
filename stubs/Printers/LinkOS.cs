// Stand-in for Zebra's Link-OS SDK (Zebra.Sdk) and the ZPL printer behind it, reached over a Bluetooth connection
// to a paired device: ~HI answers model, firmware and dots per mm; "! U1" getvar/setvar read and set the device's
// variables (device.languages is line_print until set); each ^XA..^XZ label prints its fields to the paper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics;
using AndroidHost;
using Zebra.Sdk.Graphics;

namespace Zebra.Sdk.Comm
{
    public abstract class Connection
    {
        private static readonly Dictionary<string, string> symbologies = new Dictionary<string, string> { { "BC", "CODE128" }, { "B3", "CODE39" }, { "BQ", "QR" } };
        private readonly Func<Device> find;
        private Device device;

        protected Connection(Func<Device> find)
        {
            this.find = find;
        }

        public bool Connected => device != null;
        internal Device Device => device ?? throw new IOException("The connection is not open.");

        /// <summary>
        /// An unreachable printer throws IOException here, unlike Link-OS, whose Open throws its
        /// own ConnectionException.
        /// </summary>
        public void Open() => device = find() ?? throw new IOException("The printer does not answer.");

        public void Close() => device = null;

        public void Write(byte[] data) => Send(Encoding.UTF8.GetString(data));

        /// <summary>
        /// The timeouts and terminator are ignored in this stub, unlike Link-OS, which uses them to
        /// wait for the printer's reply.
        /// </summary>
        public byte[] SendAndWaitForResponse(byte[] data, int initialResponseTimeout, int responseCompletionTimeout, string terminator) =>
            Encoding.UTF8.GetBytes(Send(Encoding.UTF8.GetString(data)));

        private string Send(string data)
        {
            if (data.StartsWith("~HI"))
            {
                return Device.Name + ",V1.0," + Device.DotsPerMm + ",8192KB";
            }
            var variable = Regex.Match(data, "^! U1 (getvar|setvar) \"(.+?)\"(?: \"(.*?)\")?");
            if (variable.Success && variable.Groups[1].Value == "setvar")
            {
                Device.Variables[variable.Groups[2].Value] = variable.Groups[3].Value;
            }
            else if (variable.Success)
            {
                return "\"" + (Device.Variables.TryGetValue(variable.Groups[2].Value, out var value) ? value : "line_print") + "\"";
            }
            foreach (Match label in Regex.Matches(data, @"\^XA(.*?)\^XZ", RegexOptions.Singleline))
            {
                PrintLabel(label.Groups[1].Value);
            }
            return "";
        }

        // Text fields print once (bold prints the same field twice, shifted); a blank field feeds a line.
        private void PrintLabel(string label)
        {
            string symbology = null;
            string lastText = null;
            int module = 2;
            foreach (var command in label.Split('^', StringSplitOptions.RemoveEmptyEntries))
            {
                var data = command.Substring(2);
                if (command.StartsWith("BY"))
                {
                    module = int.Parse(data.Split(',')[0]);
                }
                else if (symbologies.TryGetValue(command.Substring(0, 2), out var found))
                {
                    symbology = found;
                }
                else if (command.StartsWith("FD") && symbology != null)
                {
                    // A QR field starts with its error correction and input mode ("QA,").
                    Device.Print("BARCODE " + symbology + " " + (symbology == "QR" ? data.Substring(data.IndexOf(',') + 1) : data) + " module=" + module);
                }
                else if (command.StartsWith("FD") && data.Trim().Length == 0)
                {
                    Device.Print("FEED 1");
                }
                else if (command.StartsWith("FD") && data != lastText)
                {
                    Device.Print("TEXT " + data);
                    lastText = data;
                }
            }
        }
    }

    public class BluetoothConnection : Connection
    {
        public BluetoothConnection(string address) : base(() => Devices.Bluetooth(address))
        {
        }
    }
}

namespace Zebra.Sdk.Printer
{
    using Zebra.Sdk.Comm;

    public static class ZebraPrinterFactory
    {
        /// <summary>
        /// The printer's control language is not queried here, unlike Link-OS, which asks the open
        /// connection for it before returning a printer.
        /// </summary>
        public static ZebraPrinter GetInstance(Connection connection) => new ZebraPrinter(connection);
    }

    public interface GraphicsUtil
    {
        void PrintImage(ZebraImageI image, int x, int y, int width, int height, bool insideFormat);
    }

    public class ZebraPrinter : GraphicsUtil
    {
        private readonly Connection connection;

        internal ZebraPrinter(Connection connection)
        {
            this.connection = connection;
        }

        // Labels print as they arrive, so none wait in the buffer.
        public PrinterStatus GetCurrentStatus() => new PrinterStatus { isReadyToPrint = connection.Device.ReadyToPrint };

        public void PrintImage(ZebraImageI image, int x, int y, int width, int height, bool insideFormat) =>
            connection.Device.Print("IMAGE " + width + "x" + height);
    }

    public class PrinterStatus
    {
        public bool isReadyToPrint;
        public int numberOfFormatsInReceiveBuffer;

        public override string ToString() => isReadyToPrint ? "ready" : "not ready";
    }
}

namespace Zebra.Sdk.Graphics
{
    public class ZebraImageI
    {
    }

    public static class ZebraImageFactory
    {
        /// <summary>
        /// The bitmap is dropped in this stub, unlike Link-OS, which turns it into an image the
        /// printer can print.
        /// </summary>
        public static ZebraImageI GetImage(Bitmap bitmap) => new ZebraImageI();
    }
}

/*
 * Turns receipt data into printed output on whichever printer the app's preferences select. The
 * string overload deserializes a JSON print buffer and an optional printer config, converts them
 * to per-receipt line lists and hands off to the list overload. That overload sets up the shared
 * AppData.Printer through PrintUtils and shows the text in a dialog for the screen option.
 * Otherwise it connects if needed and prints each receipt in turn. A static semaphore lets only
 * one print loop run at a time across all instances, and outcomes come back as a PrintResult.
 */
using Android.Content;
using Infrastructure.Devices.Printer.Base;
using Newtonsoft.Json;
using SytaNia.Utils;
using Infrastructure.Devices.Printer.Base.Utils;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Domain.DataModel.Base.Printer;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SytaNia.Services
{
    public class PrinterService
    {
        /// <summary>
        /// One slot, so concurrent Print calls queue at the print loop and their receipts are never
        /// sent to the device interleaved.
        /// </summary>
        private static readonly SemaphoreSlim printSemaphoreSlim = new SemaphoreSlim(1, 1);

        public async Task<PrintResult> Print(Context context, string printBufferJson, string printerConfig = "")
        {
            // This runs outside the try in the other overload, so malformed JSON here throws to
            // the caller instead of returning a failed PrintResult.
            var navPrintBuffer = JsonConvert.DeserializeObject<List<NavPrintBuffer>>(printBufferJson);
            var receipts = PrintLine.ConvertNavToBaseReceipt(navPrintBuffer, "");

            PrinterConfig config = null;
            if (!string.IsNullOrEmpty(printerConfig))
            {
                // JSON members with no matching PrinterConfig property are skipped instead of
                // raising an error; an empty or null config string leaves config null.
                var jsonSettings = new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore };
                config = JsonConvert.DeserializeObject<PrinterConfig>(printerConfig, jsonSettings);
            }

            return await Print(context, receipts, config);
        }

        public async Task<PrintResult> Print(Context context, List<List<PrintLine>> receipts, PrinterConfig printerConfig = null)
        {
            try
            {
                // Falls back to the on-screen printer when no choice has been saved.
                PrinterTypes selectedPrinter = (PrinterTypes)PreferenceUtils.GetInt(context, "SelectedPrinter", (int)PrinterTypes.Screen);
                bool printerConnected = true;
                // An empty receipt list starts as failure, so a physical printer given nothing to
                // print reports PrintSuccess false.
                bool printSuccess = receipts.Count > 0;
                string printMessage = "";

                if (!PrintUtils.InitPrinter(context, selectedPrinter))
                {
                    return new PrintResult() { PrintSuccess = false, Message = "Could not initialize printer" };
                }

                if (selectedPrinter == PrinterTypes.Screen)
                {
                    PrintOnScreen(context, receipts);
                    return new PrintResult() { PrintSuccess = true };
                }

                // The connection target depends on the printer's connection type. None passes an
                // empty string, Bluetooth and Internet pass the saved address, and Altapay passes
                // a font path. Any other type leaves printerConnected true, and printing proceeds.
                if (!await AppData.Printer.IsConnected())
                {
                    if (AppData.Printer.ConnectionType == PrinterConnectionTypes.None)
                    {
                        printerConnected = await AppData.Printer.Connect("");
                    }
                    else if (AppData.Printer.ConnectionType == PrinterConnectionTypes.Bluetooth)
                    {
                        string address = PreferenceUtils.GetString(context, "PrinterBluetoothAddress", "");
                        printerConnected = await AppData.Printer.Connect(address);
                    }
                    else if (AppData.Printer.ConnectionType == PrinterConnectionTypes.Internet)
                    {
                        string ipAddress = PreferenceUtils.GetString(context, "PrinterIpAddress", "");
                        printerConnected = await AppData.Printer.Connect(ipAddress);
                    }
                    else if (AppData.Printer.ConnectionType == PrinterConnectionTypes.Altapay)
                    {
                        string fontPath = PreferenceUtils.GetString(context, "AltaPayFontPath", "");
                        printerConnected = await AppData.Printer.Connect(fontPath);
                    }
                }

                if (printerConnected)
                {
                    await printSemaphoreSlim.WaitAsync();
                    foreach (List<PrintLine> receipt in receipts)
                    {
                        try
                        {
                            // The print call is evaluated before the &&, so every receipt is still
                            // sent after a failure while one false keeps the overall result false.
                            // For example, three receipts returning true, false, true give false.
                            // The second argument is true when IndexOf places this receipt at the
                            // last position.
                            printSuccess = await AppData.Printer.PrintReceipt(receipt, receipts.IndexOf(receipt) == receipts.Count - 1, printerConfig) && printSuccess;
                        }
                        catch (BarcodeInvalidException)
                        {
                            // Each failure is logged and printing moves on to the next receipt;
                            // printMessage keeps only the latest failure's text.
                            printSuccess = false;
                            printMessage = "Invalid barcode";
                            LogService.Log(LogLevel.Error, $"Could not print: {printMessage}");
                        }
                        catch (BitmapInvalidException)
                        {
                            printSuccess = false;
                            printMessage = "Invalid bitmap";
                            LogService.Log(LogLevel.Error, $"Could not print: {printMessage}");
                        }
                        catch (BluetoothException e)
                        {
                            printSuccess = false;
                            printMessage = e.Message;
                            LogService.Log(LogLevel.Error, $"Could not print: {printMessage}");
                        }
                        catch (Exception e)
                        {
                            printSuccess = false;
                            printMessage = e.Message;
                            LogService.Log(LogLevel.Error, $"Could not print: {printMessage}");
                        }
                    }
                    printSemaphoreSlim.Release();
                }
                else
                {
                    LogService.Log(LogLevel.Error, "Could not connect to printer");
                    return new PrintResult() { PrintSuccess = false, Message = "Could not connect to printer." };
                }
                return new PrintResult() { PrintSuccess = printSuccess, Message = printMessage };
            }
            catch (Exception e)
            {
                // This outer handler covers errors from initialization, connection and the screen
                // display, so the caller gets a result carrying the exception message or a
                // fallback text.
                LogService.Log(LogLevel.Error, "Could not  print: " + (e?.ToString() != null ? e.Message : ""));
                return new PrintResult() { PrintSuccess = false, Message = "Print error: " + (e?.Message ?? "Unspecified print error") };
            }
        }

        /// <summary>
        /// Shows only Text and EmptyLine lines; barcodes, bitmaps and other line types are left out
        /// of the preview.
        /// </summary>
        private void PrintOnScreen(Context context, List<List<PrintLine>> receipts)
        {
            string content = "";

            foreach (var receipt in receipts)
            {
                foreach (var line in receipt)
                {
                    switch(line.LineType)
                    {
                        case PrintLineType.Text:
                            content += line.Text + "\n";
                            break;
                        case PrintLineType.EmptyLine:
                            content += "\n";
                            break;
                    }
                }
                // Two blank lines separate receipts, so a receipt of Text "A" followed by an empty
                // line yields "A\n\n\n\n".
                content += "\n\n";
            }

            var builder = new Android.App.AlertDialog.Builder(context);
            var dialog = builder.Create();
            dialog.SetTitle("Printing demo");
            dialog.SetMessage(content);
            // The handler is empty; pressing the button only dismisses the dialog.
            dialog.SetButton("Ok", (sender, e) =>
            {
            });
            dialog.Show();
        }
    }
}

/*
 * Creates, queries and discards the app-wide printer object held in AppData.Printer. InitPrinter
 * builds the device class for a printer type only when no printer exists yet, reading extra
 * settings such as print width, model and language from preferences. Each query helper calls
 * InitPrinter and reads one capability from the resulting instance. It then calls ClearPrinter,
 * which disconnects the printer and sets the field back to null, so the next Print call builds a
 * fresh one.
 */
using Android.Content;
using Infrastructure.Devices.Printer.Base;
using SytaNia.Services;
using LSRetail.Omni.Domain.DataModel.Base.Log;
using LSRetail.Omni.Domain.DataModel.Base.Printer;
using System.Collections.Generic;

namespace SytaNia.Utils
{
    public class PrintUtils
    {
        /// <summary>
        /// Returns false only when a constructor throws a BluetoothException; other exceptions
        /// propagate. An existing printer is kept as is whatever type is passed. Types with no
        /// branch here, such as Screen, leave AppData.Printer null yet still return true.
        /// </summary>
        public static bool InitPrinter(Context context, PrinterTypes selectedPrinter)
        {
            if (AppData.Printer == null)
            {
                if (selectedPrinter == PrinterTypes.BixAndroid2035Bt)
                {
                    try
                    {
                        AppData.Printer = new Infrastructure.Devices.Printer.Bixolon.Printer();
                    }
                    catch (Infrastructure.Devices.Printer.Base.Utils.BluetoothException e)
                    {
                        LogService.Log(LogLevel.Error, $"InitPrinter() Bluetooth exception: {e.Message}");
                        return false;
                    }
                }
                else if (selectedPrinter == PrinterTypes.ZQ110)
                {
                    try
                    {
                        AppData.Printer = new Infrastructure.Devices.Printer.ZQ110.Printer();
                    }
                    catch (Infrastructure.Devices.Printer.Base.Utils.BluetoothException e)
                    {
                        LogService.Log(LogLevel.Error, $"InitPrinter() Bluetooth exception: {e.Message}");
                        return false;
                    }

                }
                else if (selectedPrinter == PrinterTypes.LinkOS)
                {
                    try
                    {
                        // The print width preference defaults to 48 when unset.
                        AppData.Printer = new Infrastructure.Devices.Printer.LinkOS.Printer(PreferenceUtils.GetInt(context, "PrinterPrintWidth", 48));
                    }
                    catch (Infrastructure.Devices.Printer.Base.Utils.BluetoothException e)
                    {
                        LogService.Log(LogLevel.Error, $"InitPrinter() Bluetooth exception: {e.Message}");
                        return false;
                    }
                }
                else if (selectedPrinter == PrinterTypes.PEDPrinter)
                {
                    try
                    {
                        // The PED printer is built on the management object obtained from the
                        // payment service for this context.
                        AppData.Printer = new Infrastructure.Devices.Printer.PedPrinter.Printer(PaymentService.GetPaymentService(context).GetEaManagement());
                    }
                    catch (Infrastructure.Devices.Printer.Base.Utils.BluetoothException e)
                    {
                        LogService.Log(LogLevel.Error, $"InitPrinter() Bluetooth exception: {e.Message}");
                        return false;
                    }
                }
                else if (selectedPrinter == PrinterTypes.EpsonEposBluetooth)
                {
                    try
                    {
                        // Model and language are stored as enum integers and default to 0 when
                        // absent.
                        PrinterModels printerModel = (PrinterModels)PreferenceUtils.GetInt(context, "PrinterModel", 0);
                        PrinterLanguages printerLanguage = (PrinterLanguages)PreferenceUtils.GetInt(context, "PrinterLanguage", 0);
                        // Receives the application context, which lives as long as the app, rather
                        // than the caller's context.
                        AppData.Printer = new Infrastructure.Devices.Printer.EpsonEpos.Bluetooth.Printer(context.ApplicationContext, printerModel, printerLanguage);
                    }
                    catch (Infrastructure.Devices.Printer.Base.Utils.BluetoothException e)
                    {
                        LogService.Log(LogLevel.Error, $"InitPrinter() Bluetooth exception: {e.Message}");
                        return false;
                    }
                }
                else if (selectedPrinter == PrinterTypes.EpsonEposInternet)
                {
                    try
                    {
                        PrinterModels printerModel = (PrinterModels)PreferenceUtils.GetInt(context, "PrinterModel", 0);
                        PrinterLanguages printerLanguage = (PrinterLanguages)PreferenceUtils.GetInt(context, "PrinterLanguage", 0);
                        AppData.Printer = new Infrastructure.Devices.Printer.EpsonEpos.Internet.Printer(context.ApplicationContext, printerModel, printerLanguage);
                    }
                    catch (Infrastructure.Devices.Printer.Base.Utils.BluetoothException e)
                    {
                        LogService.Log(LogLevel.Error, $"InitPrinter() Bluetooth exception: {e.Message}");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Disconnect runs before the field is cleared, so the next InitPrinter starts from a new
        /// instance.
        /// </summary>
        public static void ClearPrinter()
        {
            if (AppData.Printer != null)
            {
                AppData.Printer.Disconnect();
                AppData.Printer = null;
            }
        }

        /// <summary>
        /// Because InitPrinter keeps an existing printer, this reads the width flag from the active
        /// printer when one exists, then disconnects and clears it anyway. Returns false when no
        /// printer was created, as for Screen or a failed constructor.
        /// </summary>
        public static bool PrinterUsesPrintWidth(PrinterTypes type, Context context)
        {
            InitPrinter(context, type);

            if (AppData.Printer == null)
            {
                return false;
            }
            else
            {
                bool usesWidth = AppData.Printer.UsesPrinterWidth;
                ClearPrinter();

                return usesWidth;
            }
        }

        /// <summary>
        /// Follows the same create, read, clear pattern as PrinterUsesPrintWidth; None doubles as
        /// the answer for types that produce no printer object.
        /// </summary>
        public static PrinterConnectionTypes PrinterConnectionType(PrinterTypes type, Context context)
        {
            InitPrinter(context, type);

            if (AppData.Printer == null)
            {
                return PrinterConnectionTypes.None;
            }
            else
            {
                var connectionType = AppData.Printer.ConnectionType;

                ClearPrinter(); 

                return connectionType;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when no printer could be created, so callers must
        /// check for null.
        /// </summary>
        public static List<PrinterModels> PrinterModels(PrinterTypes type, Context context)
        {
            InitPrinter(context, type);

            if (AppData.Printer == null)
            {
                return null;
            }
            else
            {
                var models = AppData.Printer.PrinterModels;
                ClearPrinter();

                return models;
            }
        }

        /// <summary>
        /// Mirrors PrinterModels for the supported language list, with the same null result when no
        /// printer exists.
        /// </summary>
        public static List<PrinterLanguages> PrinterLanguages(PrinterTypes type, Context context)
        {
            InitPrinter(context, type);

            if (AppData.Printer == null)
            {
                return null;
            }
            else
            {
                var languages = AppData.Printer.PrinterLanguages;
                ClearPrinter();

                return languages;
            }
        }
    }
}

/*
 * Holds the outcome of a print attempt: a success flag plus a free-text message.
 */
namespace Infrastructure.Devices.Printer.Base
{
    public class PrintResult
    {
        public bool PrintSuccess { get; set; }
        public string Message { get; set; }
    }
}

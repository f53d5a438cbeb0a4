/*
 * Holds a printer call's outcome, serialized by Newtonsoft.Json under the short names success and
 * res instead of the property names.
 */
using Newtonsoft.Json;

namespace Domain.DataModel.AppShell
{
    public class PrinterResponse
    {
        [JsonProperty("success")]
        public bool Success { set; get; }
        [JsonProperty("res")]
        public string Result { set; get; }
        public PrinterResponse() { }
        public PrinterResponse(bool success, string result)
        {
            Success = success;
            Result = result;
        }
    }
}

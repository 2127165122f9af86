/*
 * Calls the native driver once for resizable BAR status and unpacks the result into out values.
 * Callers read isSupported and isEnabled when it returns true, and errorCode otherwise.
 */
namespace DSAArcDetect64.Models
{
    public class IntelGraphicsDriver
    {
        protected DSACoreInterop.IntelGraphicsDriver GraphicsDriverNative { get; set; }

        public IntelGraphicsDriver()
        {
            GraphicsDriverNative = new DSACoreInterop.IntelGraphicsDriver();
        }

        public bool CheckResizableBarStatus(out bool isSupported, out bool isEnabled, out int errorCode)
        {
            var bar = GraphicsDriverNative.CheckResizableBarStatus();

            isSupported = bar.IsResizableBarSupported;
            isEnabled = bar.IsResizableBarEnabled;
            errorCode = bar.ErrorCode;

            return bar.Success;
        }
    }
}

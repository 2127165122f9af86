/*
 * Turns the outcome of the folder dialog into a small JSON object and pushes it to every connected
 * WebSocket client through the listener held in DsaApp. A failure carries the error code's enum
 * name and a message, and a success carries the chosen folder.
 */
namespace DSACommunicationService.Controllers
{
    using System.Text.Json;
    using System.Threading.Tasks;
    using DSAServiceCore;
    using DSAServiceCore.Models;

    /// <summary>
    /// Tells the web UI, over the WebSocket, how the folder dialog ended.
    /// </summary>
    public class WebSocketController
    {
        public Task SendOpenDialogFolderResult(WebSocketErrorCode errorCode, string message)
        {
            return Send(new { OpenDialogFolderResult = new { Success = false, ErrorCode = errorCode.ToString(), Message = message } });
        }

        public Task SendOpenDialogFolderResult(string folder)
        {
            return Send(new { OpenDialogFolderResult = new { Success = true, Folder = folder } });
        }

        private static Task Send(object message)
        {
            return DsaApp.WebSocketHttpListener.SendTextAsync(JsonSerializer.Serialize(message));
        }
    }
}

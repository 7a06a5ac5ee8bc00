/*
 * Serialises result objects to JSON and broadcasts them to every page on the websocket server that
 * DsaApp started. Both overloads send anonymous objects, so a page tells a result from an error by
 * which properties are present.
 */
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Global;
using Newtonsoft.Json;

namespace DSAClientCore.Controllers.DsaWebClient
{
    /// <summary>
    /// Sends results to the pages connected to the service's websocket
    /// </summary>
    public class WebSocketController
    {
        public Task SendIcipDialogResult(string icipOptIn)
        {
            return Send(new { IcipOptIn = icipOptIn });
        }

        public Task SendIcipDialogResult(WebSocketErrorCode errorCode, string errorMessage)
        {
            return Send(new { ErrorCode = errorCode, ErrorMessage = errorMessage });
        }

        private Task Send(object message)
        {
            var json = JsonConvert.SerializeObject(message);
            Logging.TraceInformation("Sending " + json, GetType());
            // Runs on the thread pool and needs DsaApp.Start to have set WebSocketHttpListener.
            return Task.Run(() => DSARestService.DsaApp.WebSocketHttpListener.Broadcast(json));
        }
    }
}

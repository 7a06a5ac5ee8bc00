using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Intel.DSA.CommonCore.Global;

namespace DSAClientCore.Controllers.DsaWebClient
{
    /// <summary>
    /// What the listeners on 127.0.0.1 share: the port, request ids, the origin check and the responses
    /// </summary>
    public abstract class BaseHttpListener
    {
        private const string ALLOWED_ORIGIN = "https://www.intel.com";
        private static int _lastRequestId;

        public int HttpPort { get; protected set; }

        public abstract bool IsListening { get; }

        public static string GetMessageFromStatusCode(int statusCode)
        {
            return HttpWorkerRequest.GetStatusDescription(statusCode);
        }

        /// <summary>
        /// Text of a request, made safe to log
        /// </summary>
        public static string GetBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        protected int GetRequestId()
        {
            return Interlocked.Increment(ref _lastRequestId);
        }

        /// <summary>
        /// A page may call only from the product's origin; a request without Origin comes from a local program.
        /// </summary>
        /// <returns>The origin to answer to, or null when the request was refused with 403</returns>
        protected string ValidateOrigin(HttpListenerContext context, int requestId)
        {
            var origin = context.Request.Headers["Origin"];
            if (origin == null || origin == ALLOWED_ORIGIN)
            {
                return ALLOWED_ORIGIN;
            }

            Logging.TraceError($"{requestId} Refused request from origin {GetBase64(origin)}", GetType());
            SendErrorResponse(context.Response, 403, requestId);
            return null;
        }

        protected void SendErrorResponse(HttpListenerResponse httpResponse, int statusCode, int requestId)
        {
            SendResponse(httpResponse, statusCode, string.Empty, requestId);
        }

        protected void SendResponse(HttpListenerResponse httpResponse, int statusCode, string responseText, int requestId)
        {
            try
            {
                var data = Encoding.UTF8.GetBytes(responseText);
                httpResponse.StatusCode = statusCode;
                httpResponse.StatusDescription = GetMessageFromStatusCode(statusCode);
                httpResponse.ContentLength64 = data.Length;
                httpResponse.OutputStream.Write(data, 0, data.Length);
                httpResponse.Close();
                Logging.TraceInformation($"{requestId} Sent {statusCode} {httpResponse.StatusDescription} response", GetType());
            }
            catch (Exception ex)
            {
                Logging.TraceError($"{requestId} Failed to send {statusCode} response", ex, GetType());
            }
        }
    }
}

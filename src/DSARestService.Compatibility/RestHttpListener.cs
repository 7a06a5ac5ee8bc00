/*
 * Runs a local HTTP server on the loopback address that answers requests under the /intel/ path.
 * StartListening walks a fixed list of ports, keeps the first that binds and records it in
 * HttpPort. Each accepted request re-arms BeginGetContext before being handled, so the next
 * request can be accepted while the current one is processed. ProcessRequest serves a fixed PNG
 * probe without origin checks; otherwise it validates the origin, parses the route into an
 * ApiMethod, answers OPTIONS preflights directly and hands everything else to a Dispatcher, whose
 * status code picks the response. Dispose stops the listener only when called explicitly, not from
 * the finalizer.
 */
using DSAClientCore.Controllers;
using DSAClientCore.Controllers.DsaWebClient;
using Intel.DSA.CommonCore.Global;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace DSARestService
{
    public class RestHttpListener : BaseHttpListener, IDisposable
    {
        private const string BASE_API_PATH = "/intel/";

        private HttpListener _httpListener;

        /// <summary>
        /// Tried in array order; later ports are used only when every earlier one failed to bind.
        /// </summary>
        private readonly int[] _httpBindingPorts = new int[] { 28385, 28386, 28387, 28388, 28389 };
        private bool _disposedValue;

        /// <summary>
        /// Reads whichever listener instance is current, since StartListening(int) replaces the
        /// field after a failed bind.
        /// </summary>
        public override bool IsListening => _httpListener.IsListening;

        public RestHttpListener() => _httpListener = new HttpListener();

        ~RestHttpListener()
        {
            Dispose(false);
        }

        public bool StartListening()
        {
            // A second start on a running listener throws instead of rebinding it.
            if (IsListening)
            {
                throw new Exception("Tried to start a RestHttpListener that is already listening.");
            }
            bool successfulStart = false;
            int i = 0;

            // For example, if 28385 fails and 28386 binds, the loop makes two attempts, sets
            // HttpPort to 28386 and stops. If all five fail, it logs an error and returns false,
            // leaving HttpPort unassigned here.
            while (!successfulStart && i < _httpBindingPorts.Length)
            {
                if (StartListening(_httpBindingPorts[i]))
                {
                  
                    HttpPort = _httpBindingPorts[i];
                    successfulStart = true;
                }
                ++i;
            }

            if (!successfulStart)
            {
                Logging.TraceError("Unable to start RestHttpListener on any port.", GetType());
            }

            return successfulStart;
        }

        // Tries to bind server to a certain port (httpPort)
        // Returns true if successful, otherwise returns false.
        protected bool StartListening(int httpPort)
        {
            bool successfulStart = false;

            try
            {
                // Clearing first keeps exactly one prefix, for the port being tried, on the
                // listener.
                _httpListener.Prefixes.Clear();
                _httpListener.Prefixes.Add($"http://127.0.0.1:{httpPort}{BASE_API_PATH}");

                _httpListener.Start();
                // The listener itself is passed as state so RestRequestCallback can recover it
                // from AsyncState.
                _httpListener.BeginGetContext(new AsyncCallback(RestRequestCallback), _httpListener);

                Logging.TraceInformation($"Started listening on port {httpPort}", GetType());
                successfulStart = true;
            }
            catch (Exception ex)
            {
                Logging.TraceError($"Error trying to listening on port {httpPort}", ex, GetType());

                try
                {
                    // The failed listener is aborted, with any error from Abort ignored, and
                    // replaced by a new instance so the next port attempt does not reuse it.
                    _httpListener.Abort();
                }
                catch { }

                _httpListener = new HttpListener();
            }

            return successfulStart;
        }

        public void StopListening()
        {
            // Close runs only on a running listener, so repeated calls, or calls after a failed
            // start, do nothing.
            if (_httpListener != null && _httpListener.IsListening)
            {
                _httpListener.Close();
            }
        }

        private void RestRequestCallback(IAsyncResult result)
        {
            try
            {
                if (result.AsyncState is HttpListener listener)
                {
                    var context = listener.EndGetContext(result);
                    // Re-arms the accept loop before handling this request; without it, the
                    // listener would stop accepting after the first request.
                    listener.BeginGetContext(new AsyncCallback(RestRequestCallback), _httpListener);

                    var requestId = GetRequestId();

                    ProcessRequest(context, requestId);
                }
                else
                {
                    throw new Exception("HttpListener not valid in IAsyncResult");
                }
            }
            catch (ObjectDisposedException ex)
            {
                if (ex.ToString().Contains("System.Net.HttpListener"))
                {
                    // There are some crashes in ProductionRuntime
                    // but we don't know what's causing this now.
                    // To avoid our logs being closed, ignore this at the moment.
                }
                else
                {
                    Logging.TraceError(ex, GetType());
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
            }
        }

        private void ProcessRequest(HttpListenerContext context, int requestId)
        {
            HttpListenerRequest request = context.Request;

            Logging.TraceInformation($"{requestId} Received {request.HttpMethod} request for '{GetBase64(request.RawUrl)}' from {GetBase64(request.UserAgent)}", GetType());

            // The probe path is matched case-insensitively and answered before origin validation,
            // so any page can load it. An OPTIONS request for it falls through to the normal CORS
            // handling below.
            if (request.Url.AbsolutePath.ToLowerInvariant() == "/intel/test.png" && request.HttpMethod != "OPTIONS")
            {
                context.Response.ContentType = "image/png";
                context.Response.AddHeader("Cache-Control", "no-cache, no-store");
                context.Response.AddHeader("Strict-Transport-Security", "max-age=31536000");
                context.Response.StatusCode = (int)HttpStatusCode.OK;

                byte[] data = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x01, 0x08, 0x06, 0x00, 0x00, 0x00, 0x1F, 0x15, 0xC4, 0x89, 0x00, 0x00, 0x00, 0x0A, 0x49, 0x44, 0x41, 0x54, 0x78, 0x9C, 0x63, 0x00, 0x01, 0x00, 0x00, 0x05, 0x00, 0x01, 0x0D, 0x0A, 0x2D, 0xB4, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82 };
                // The content length is set before anything is written to OutputStream.
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
                Logging.TraceInformation($"{requestId} Sent 200 {BaseHttpListener.GetMessageFromStatusCode(200)} [test.png] response", GetType());
                return;
            }

            string origin = ValidateOrigin(context, requestId);
            // A null origin ends handling here; this method writes no response in that case.
            if (origin == null)
            {
                return;
            }

            // Strips the leading /intel/, which is seven characters, so /intel/foo/bar becomes
            // foo/bar.
            string parsedApiRoute = request.Url.AbsolutePath.Remove(0, BASE_API_PATH.Length);
            ApiMethod apiMethodCalled;
            try
            {
                apiMethodCalled = new ApiMethod(parsedApiRoute, request);
            }
            catch(Exception ex)
            {
                Logging.TraceError($"{requestId} Failed to parse request", ex, GetType());
                // A request that ApiMethod cannot parse gets a 400 and never reaches the
                // dispatcher.
                SendErrorResponse(context.Response, 400, requestId);
                return;
            }

            if (apiMethodCalled.Parameters.ContainsKey("__requestbody"))
            {
                Logging.TraceInformation($"{requestId} POST data: {GetBase64(apiMethodCalled.Parameters["__requestbody"])}", GetType());
            }

            // A preflight gets a 200 with a JSON body of null plus the private-network and
            // allow-headers CORS headers, without being dispatched.
            if (apiMethodCalled.HttpMethod == "OPTIONS")
            {
                SendPreFlightSuccessResponse(context.Response, null, origin, requestId);
                return;
            }

            var dispatcher = new Dispatcher();
            // .Result blocks this callback thread until dispatch completes; an exception arrives
            // wrapped in an AggregateException and is logged by RestRequestCallback's catch.
            var dispatchResponse = dispatcher.Dispatch(apiMethodCalled).Result;

            // Only 200 produces a JSON body with CORS headers. A 500 is sent without extra
            // logging, and any other code is logged with the dispatcher's message first.
            switch (dispatchResponse.StatusCode)
            {
                case 500:
                    SendErrorResponse(context.Response, dispatchResponse.StatusCode, requestId);
                    break;
                case 200:
                    SendSuccessResponse(context.Response, dispatchResponse.Response, origin, requestId);
                    break;
                default:
                    Logging.TraceError($"{requestId} Dispatch failed: {dispatchResponse.StatusCode} {dispatchResponse.Message}", GetType());
                    SendErrorResponse(context.Response, dispatchResponse.StatusCode, requestId);
                    break;
            }
        }

        private void SendPreFlightSuccessResponse(HttpListenerResponse httpResponse, dynamic response, string origin, int requestId)
        {
            httpResponse.AddHeader("Access-Control-Allow-Private-Network", "true");
            httpResponse.AddHeader("Access-Control-Allow-Headers", "*");
            SendSuccessResponse(httpResponse, response, origin, requestId);
        }
        private void SendSuccessResponse(HttpListenerResponse httpResponse, dynamic response, string origin, int requestId)
        {
            // The dynamic response is serialized with Json.NET defaults, so a null response
            // becomes the text null.
            var responseTxt = JsonConvert.SerializeObject(response);
            // Echoes the origin returned by ValidateOrigin rather than *, so only that origin is
            // allowed to read the response.
            httpResponse.AddHeader("Access-Control-Allow-Origin", origin);
            httpResponse.AddHeader("Access-Control-Allow-Methods", "GET, POST, PUT, PATCH, OPTIONS");
            httpResponse.ContentType = "application/json";

            // STATUS CODE 200
            SendResponse(httpResponse, 200, responseTxt, requestId);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag keeps the finalizer path from touching the managed listener, and
        /// _disposedValue turns repeated Dispose calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    StopListening();
                }

                _disposedValue = true;
            }
        }
    }


}

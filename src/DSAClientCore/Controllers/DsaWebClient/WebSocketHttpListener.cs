/*
 * Runs a WebSocketSharp server on the loopback address, trying a fixed list of ports in order and
 * keeping the first that starts. The chosen port is exposed as HttpPort for the page to connect
 * to. Pages attach to the root service, which has no behaviour of its own, and Broadcast pushes a
 * text message to all of its sessions.
 */
using System;
using System.Net;
using DSAClientCore.Interfaces;
using Intel.DSA.CommonCore.Global;
using WebSocketSharp.Server;

namespace DSAClientCore.Controllers.DsaWebClient
{
    /// <summary>
    /// The websocket port on 127.0.0.1 that pushes results to the product's page
    /// </summary>
    public class WebSocketHttpListener : BaseHttpListener, IWebSocketListener
    {
        private const string SERVICE_PATH = "/";
        /// <summary>
        /// The ports are tried in this order; if all five fail, StartListening returns false and
        /// _server stays null.
        /// </summary>
        private readonly int[] _webSocketPorts = { 28390, 28391, 28392, 28393, 28394 };
        private WebSocketServer _server;

        public override bool IsListening => _server != null && _server.IsListening;

        public bool StartListening()
        {
            foreach (var port in _webSocketPorts)
            {
                try
                {
                    var server = new WebSocketServer(IPAddress.Loopback, port);
                    server.AddWebSocketService<PageSession>(SERVICE_PATH);
                    server.Start();
                    // Assigned only after Start succeeds, so IsListening and HttpPort describe a
                    // running server.
                    _server = server;
                    HttpPort = port;
                    Logging.TraceInformation($"Started listening for websockets on port {port}", GetType());
                    return true;
                }
                catch (Exception ex)
                {
                    Logging.TraceError($"Error trying to listen for websockets on port {port}", ex, GetType());
                }
            }
            Logging.TraceError("Unable to start WebSocketHttpListener on any port.", GetType());
            return false;
        }

        public void StopListening()
        {
            if (IsListening)
            {
                _server.Stop();
            }
        }

        /// <summary>
        /// Sends the message to every connected page
        /// </summary>
        public void Broadcast(string message)
        {
            // Needs a successful StartListening, because a null _server throws
            // NullReferenceException here.
            _server.WebSocketServices[SERVICE_PATH].Sessions.Broadcast(message);
        }

        /// <summary>
        /// Sessions only receive broadcasts; no handler acts on messages from the page.
        /// </summary>
        private class PageSession : WebSocketBehavior
        {
        }
    }
}

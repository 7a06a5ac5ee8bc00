/*
 * Starts the service. Start removes certificates through SslCertificateController, creates the
 * install history, and starts the websocket listener and then the REST listener. The first two are
 * exposed as static properties used elsewhere, for example by WebSocketController. Main then
 * blocks until Ctrl+C and stops both listeners.
 */
using System.Threading;
using DSAClientCore.Controllers;
using DSAClientCore.Controllers.DsaWebClient;
using Intel.DSA.CommonCore.Global;

namespace DSARestService
{
    /// <summary>
    /// The start of the service
    /// </summary>
    public static class DsaApp
    {
        public static WebSocketHttpListener WebSocketHttpListener { get; private set; }
        public static InstallHistoryController InstallHistory { get; private set; }

        public static int Main(string[] args)
        {
            var restHttpListener = Start();
            if (restHttpListener == null)
            {
                // A nonzero exit code means the REST listener could not start. A websocket
                // listener that failed to start does not stop startup, since its result is
                // ignored.
                return 1;
            }

            var stopped = new ManualResetEvent(false);
            System.Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling keeps the process from ending at once, so the shutdown below runs.
                e.Cancel = true;
                stopped.Set();
            };
            stopped.WaitOne();

            Logging.TraceInformation("Stopping", typeof(DsaApp));
            restHttpListener.Dispose();
            WebSocketHttpListener.StopListening();
            return 0;
        }

        /// <summary>
        /// Removes the legacy certificates, creates the install history and starts the listeners
        /// </summary>
        /// <returns>The listening RestHttpListener, or null when no port was free</returns>
        public static RestHttpListener Start()
        {
            new SslCertificateController().RemoveCertificates();
            InstallHistory = new InstallHistoryController();
            WebSocketHttpListener = new WebSocketHttpListener();
            WebSocketHttpListener.StartListening();

            var restHttpListener = new RestHttpListener();
            if (!restHttpListener.StartListening())
            {
                return null;
            }
            Logging.TraceInformation($"REST service listening on http://127.0.0.1:{restHttpListener.HttpPort}/intel/", typeof(DsaApp));
            return restHttpListener;
        }
    }
}

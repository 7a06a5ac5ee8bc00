/*
 * Turns an incoming HttpListenerRequest into a BaseApiMethod. The route after /intel/ splits into
 * Version and Method, while query values and any body go into the shared Parameters dictionary,
 * and the User-Agent marks calls from the integration bridge.
 */
using System.IO;
using System.Net;
using DSAClientCore.Models.Webruntime;

namespace DSAClientCore.Controllers
{
    public class ApiMethod : BaseApiMethod
    {
        public const string REQUEST_BODY = "__requestbody";
        private const string INTEGRATION_BRIDGE_AGENT = "IB.ExeWrapper";

        /// <param name="route">The path after /intel/, e.g. "v1/settings/get"</param>
        public ApiMethod(string route, HttpListenerRequest request)
        {
            // The route splits into at most two parts, so "v1/settings/get" gives Version "v1" and
            // Method "settings/get". A route without "/" leaves Method empty.
            var segments = route.Split(new[] { '/' }, 2);
            Version = segments[0];
            Method = segments.Length > 1 ? segments[1].ToLowerInvariant() : string.Empty;
            HttpMethod = request.HttpMethod;
            FromIntegrationBridge = request.UserAgent != null && request.UserAgent.Contains(INTEGRATION_BRIDGE_AGENT);

            foreach (var key in request.QueryString.AllKeys)
            {
                // A query item without a name has a null key and is skipped.
                if (key != null)
                {
                    // Keys are lowercased so lookups ignore case; keys differing only in case keep
                    // the last one read.
                    Parameters[key.ToLowerInvariant()] = request.QueryString[key];
                }
            }

            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                {
                    // The body is read after the query, so it replaces any query key of the same
                    // name.
                    Parameters[REQUEST_BODY] = reader.ReadToEnd();
                }
            }
        }
    }
}

using System.Collections.Generic;

namespace DSAClientCore.Models.Webruntime
{
    /// <summary>
    /// An API call: /intel/{Version}/{Method}, its query keys and body in Parameters
    /// </summary>
    public class BaseApiMethod
    {
        public string Version { get; protected set; }
        public string Method { get; protected set; }
        public string HttpMethod { get; protected set; }
        public bool FromIntegrationBridge { get; protected set; }
        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }
}

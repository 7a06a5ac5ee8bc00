using System;
using System.Runtime.CompilerServices;
using Intel.DSA.CommonCore.Global;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Logs under the name of the derived class and the calling method
    /// </summary>
    public abstract class LoggingBaseClass
    {
        protected void TraceInformation(string message, [CallerMemberName] string method = null)
        {
            Logging.TraceInformation(message, GetType(), method);
        }

        protected void TraceError(string message, Exception exception, [CallerMemberName] string method = null)
        {
            Logging.TraceError(message, exception, GetType(), method);
        }
    }
}

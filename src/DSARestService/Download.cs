/*
 * Passes download requests to the shared PersistentSession instance. Start logs the update ids and
 * begins their downloads, GetProgress fetches the progress snapshot and logs it as JSON, and
 * Cancel cancels through the session. Each call awaits the session, so its exceptions reach the
 * caller.
 */
using System.Collections.Generic;
using DSAClientCore.Controllers.Session;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Newtonsoft.Json;

namespace DSARestService
{
    public class Download
    {
        public async System.Threading.Tasks.Task Start(List<int> updateIds, bool fromIntegrationBridge = false)
        {
            Logging.TraceInformation(@"ids: " + updateIds.FlattenList(), GetType());
            await PersistentSession.GetInstance().StartDownloads(updateIds, fromIntegrationBridge);
        }

        internal async System.Threading.Tasks.Task<AllDownloadsStatus> GetProgress()
        {
            var result = await PersistentSession.GetInstance().GetDownloadProgress();
            Logging.TraceInformation(JsonConvert.SerializeObject(result), GetType());
            return result;
        }

        public async System.Threading.Tasks.Task<object> Cancel(int? updateId)
        {
            await PersistentSession.GetInstance().CancelDownload(updateId);
            // An empty object is returned so the caller always has a non-null result after the
            // cancel completes.
            return new object();
        }
    }
}

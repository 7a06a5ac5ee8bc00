/*
 * Passes install requests to the shared PersistentSession instance. Start logs the update ids and
 * begins their installs, with InstallMode.All unless told otherwise. GetProgress fetches the
 * progress dictionary and logs it as JSON, and Cancel cancels through the session. Each call
 * awaits the session, so its exceptions reach the caller.
 */
using System.Collections.Generic;
using DSAClientCore.Controllers.Session;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Newtonsoft.Json;

namespace DSARestService
{
    public class Install
    {
        public async System.Threading.Tasks.Task Start(List<int> updateIds, InstallMode installMode = InstallMode.All, bool fromIntegrationBridge = false)
        {
            Logging.TraceInformation(@"ids: " + updateIds.FlattenList(), GetType());
            await PersistentSession.GetInstance().StartInstalls(updateIds, installMode, fromIntegrationBridge);
        }

        internal async System.Threading.Tasks.Task<Dictionary<string, object>> GetProgress()
        {
            var result = await PersistentSession.GetInstance().GetInstallProgress();
            Logging.TraceInformation(JsonConvert.SerializeObject(result), GetType());
            return result;
        }

        public async System.Threading.Tasks.Task<object> Cancel(int? updateId)
        {
            await PersistentSession.GetInstance().CancelInstall(updateId);
            // An empty object is returned so the caller always has a non-null result after the
            // cancel completes.
            return new object();
        }
    }
}

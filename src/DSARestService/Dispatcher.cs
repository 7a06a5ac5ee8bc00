/*
 * Routes versioned REST calls to the client's detection, download, install, settings, self-update,
 * hidden-item, report and websocket operations, and turns each call into one ApiResponse. Dispatch
 * checks the API version, then hands off to V1Dispatch, which switches on the exact method path
 * string. Every named case first checks the HTTP verb, then validates its query parameters or the
 * JSON text stored under "__requestbody", calls a controller, and fills the shared response
 * through Populate. Missing input gives 400 plus a telemetry event, an unknown path gives 405, and
 * exceptions give 500. The collaborators live in properties whose defaults the constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.Models.Settings;
using Intel.DSA.CommonCore.Controllers.Computer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DSAClientCore;
using DSAClientCore.Controllers;
using DSAClientCore.Controllers.Computer;
using DSAClientCore.Controllers.Session;
using DSAClientCore.Interfaces;
using DSAClientCore.Models;
using DSAClientCore.Models.Webruntime;
using Intel.UMP.WebRuntimeEngine.Data;

namespace DSARestService
{
    /// <summary>
    /// Implements IDispatcher. Each call builds its own ApiResponse, and only the injected
    /// collaborator properties persist between calls.
    /// </summary>
    public class Dispatcher : IDispatcher
    {
        public ITelemetry Telemetry { get; set; }
        /// <summary>
        /// Only the setter is public. A caller can replace the implementation the constructor
        /// installs, but only this class can read it back. The same pattern applies to the next
        /// four properties.
        /// </summary>
        public IClientSettings ClientSettings { private get; set; }
        public IWebSocketListener WebSocketListener { private get; set; }
        public IHiddenUpdates HiddenUpdates { private get; set; }
        public IHiddenMessages HiddenMessages { private get; set; }
        public InstallHistoryController InstallHistory { private get; set; }

        /// <summary>
        /// Installs default collaborators. WebSocketListener and InstallHistory are copied from
        /// DsaApp at construction time, so a Dispatcher keeps whatever those held then, even if
        /// DsaApp changes them later. The websocket case copes with a null listener.
        /// </summary>
        public Dispatcher()
        {
            ClientSettings = new ClientSettingsController(new SettingsController());
            WebSocketListener = DsaApp.WebSocketHttpListener;
            HiddenUpdates = new HiddenUpdatesController();
            HiddenMessages = new HiddenMessagesController();
            InstallHistory = DsaApp.InstallHistory;
        }

        private readonly string[] _supportedVerbs = { "GET", "PATCH", "POST", "PUT" };

        /// <summary>
        /// Method to dispatch requests to the proper handler.
        /// </summary>
        /// <param name="method">Structure that contains information received in the HTTP call</param>
        /// <returns>Returns an ApiResponse structure that contains the response</returns>
        public async Task<ApiResponse> Dispatch(BaseApiMethod method)
        {
            // The version gate runs before any routing. A rejected version returns 404 without
            // touching V1Dispatch or telemetry.
            VersionController versionController = new VersionController();
            
            if (!versionController.ValidVersion(method.Version))
            {
                return new ApiResponse
                {
                    StatusCode = 404,
                    Message = string.Format("Dispatcher.Dispatch: API version ${0} not supported", method.Version)
                };
            }

            // This is a second safety net. Any exception that still escapes V1Dispatch becomes a
            // 500 with the exception text, instead of propagating to the HTTP host.
            try
            {
                return await V1Dispatch(method);
            }
            catch (Exception ex)
            {
                return new ApiResponse
                {
                    StatusCode = 500,
                    Message = string.Format("Dispatcher.Dispatch: Unhandled exception: {0}", ex)
                };
            }
        }

        /// <summary>
        /// One ApiResponse is shared by all cases. Each path calls Populate, either directly or
        /// through IsSupportedVerb on a verb mismatch, and the single return at the end sends
        /// whatever was last populated.
        /// </summary>
        private async Task<ApiResponse> V1Dispatch(BaseApiMethod method)
        {
            var response = new ApiResponse();
            // This is declared at method scope only because the hidden-update call fills it as an
            // out argument.
            string hiddenUntilString;

            try
            {
                // The match is an exact, case-sensitive string comparison on the path. For
                // example, "Ping" or "ping/" would fall to the default 405 branch.
                switch (method.Method)
                {
                    case "ping":
                    {
                        // On a verb mismatch, IsSupportedVerb has already written the 405 into
                        // response, so break just leaves that response in place.
                        if(!IsSupportedVerb(method, response, "GET"))
                            break;

                        if (method.Parameters.ContainsKey("id"))
                        {
                            var id = 0;
                            // TryParse rejects text that is not a 32-bit integer, such as "abc" or
                            // "99999999999", and leads to the 400 branch.
                            if (Int32.TryParse(method.Parameters["id"], out id))
                            {
                                // This echoes the id doubled. For example, ?id=21 returns
                                // {"id":42}. The message is null on success.
                                response.Populate(200, null, new Dictionary<string, int> {{"id", id * 2}});
                            }
                            else
                            {
                                response.Populate(400,
                                    "Dispatcher.V1Dispatch: " + method.Method + " called with invalid data");
                                Global.Telemetry.RecordException(new RestInvalidDataException(method.Method),GetType(), false, "V1Dispatch");
                            }
                        }
                        else
                        {
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method + " called without id");
                            // Unlike the invalid-data branch above, this passes
                            // FromIntegrationBridge as the third telemetry argument instead of
                            // false.
                            Global.Telemetry.RecordException(new RestNoIdException(method.Method), GetType(), method.FromIntegrationBridge,"V1Dispatch");
                        }
                    }
                        break;
                    // Three paths share one validation and language setup. They differ only in
                    // which Detect method is awaited below.
                    case "detect/getproductsanddownloads":
                    case "detect/getproductsanddownloadsrefresh":
                    case "detect/getproductsanddownloadsafterinstall":
                    {
                        if(!IsSupportedVerb(method, response, "GET"))
                            break;

                        // The page size stays 0 when "pagesize" is absent. It also stays 0 when
                        // "pagesize" is present but not an integer, because TryParse writes 0 on
                        // failure.
                        var historyPageSize = 0;
                        // Both language and country must be present together. Integration Bridge
                        // requests are allowed through without them.
                        var hasRequiredParameters = (method.Parameters.ContainsKey("language") && method.Parameters.ContainsKey("country"));
                        
                        //The Integration Bridge doesn't know what language to scan with so we use the language setting in that case (or System Default)
                        if (hasRequiredParameters || method.FromIntegrationBridge)
                        {
                            if (method.Parameters.ContainsKey("pagesize"))
                            { 
                                // "0" is returned in case of an int parsing error
                                Int32.TryParse(method.Parameters["pagesize"], out historyPageSize);
                            }

                            UserLanguage userLanguage;
                            // The stored setting is used only when an Integration Bridge request
                            // lacks language or country. If it supplies both, the URI values win,
                            // just as for UI requests.
                            if (method.FromIntegrationBridge && !hasRequiredParameters)
                            {
                                var settingsController = new SettingsReadController();
                                var languageSetting = settingsController.GetLanguageSetting();
                                var systemDefaultLanguage = settingsController.GetSystemDefaultLanguage();
                                userLanguage = Localization.GetUserLanguageFromLanguageSetting(languageSetting, systemDefaultLanguage);
                            }
                            else
                            {
                                userLanguage = Localization.GetUserLanguageFromUriPath(method.Parameters["language"], method.Parameters["country"]);
                            }
                            
                            var detect = new Detect();

                            DSAClientCore.Models.ScanResults results;
                            // The final else handles "detect/getproductsanddownloadsafterinstall".
                            // Only the three case labels above can reach this block, so no other
                            // name arrives here.
                            if (method.Method == "detect/getproductsanddownloads")
                            {
                                results = await detect.GetProductsAndDownloads(userLanguage, historyPageSize, method.FromIntegrationBridge);
                            }
                            else if(method.Method == "detect/getproductsanddownloadsrefresh")
                            {
                                results = await detect.GetProductsAndDownloadsRefresh(userLanguage, historyPageSize, method.FromIntegrationBridge);
                            }
                            else
                            {
                                results = await detect.GetProductsAndDownloadsAfterInstall(userLanguage, historyPageSize, method.FromIntegrationBridge);
                            }

                            // Log out results json in non-prod build
                            if (!Common.IsProdBuild())
                            {
                                try
                                {
                                    // Slashes are replaced so the path does not become a
                                    // subdirectory. For example,
                                    // "detect/getproductsanddownloadsrefresh" is saved as
                                    // "detect-getproductsanddownloadsrefresh.json".
                                    var filename = $"{method.Method.Replace("/", "-")}.json";
                                    var json = JsonConvert.SerializeObject(results, Formatting.Indented);
                                    Logging.SaveLogFile(json, filename);
                                }
                                catch
                                {
                                    // don't crash flow if this debug feature fails for some reason
                                }
                            }

                            // The scan results go back with 200 whether or not the debug log above
                            // was written.
                            response.Populate(200, null, results);
                        }
                        else
                        {
                            // This is reached only when a non-Integration Bridge request lacks
                            // language or country.
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method +
                                " called without valid language, country, or install history size");
                            // One telemetry event is recorded per missing parameter. The list
                            // includes pageindex and pagesize, which this route does not require.
                            // For example, a call with only language set records three events:
                            // country, pageindex and pagesize.
                            if (!method.Parameters.ContainsKey("language"))
                                Global.Telemetry.RecordException(new RestNoLanguageException(method.Method),GetType(), false, "V1Dispatch");
                            if (!method.Parameters.ContainsKey("country"))
                                Global.Telemetry.RecordException(new RestNoCountryException(method.Method),GetType(), method.FromIntegrationBridge,"V1Dispatch");
                            if (!method.Parameters.ContainsKey("pageindex"))
                                Global.Telemetry.RecordException(new RestNoPageIndexException(method.Method),GetType(), false, "V1Dispatch");
                            if (!method.Parameters.ContainsKey("pagesize"))
                                Global.Telemetry.RecordException(new RestNoPageSizeException(method.Method),GetType(), false, "V1Dispatch");
                        }
                    }
                        break;
                    case "download":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        // "__requestbody" carries the raw request body text. Its absence means the
                        // POST had no body.
                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            dynamic downloadRequest = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);
                            // The body must be a JSON object with an integer array "ids", for
                            // example {"ids":[3,7]}. If "ids" is missing, the dynamic lookup
                            // yields null and calling ToObject on it throws, which ends in the 500
                            // handler below.
                            List<int> ids = (downloadRequest.ids).ToObject<List<int>>();
                            var download = new Download();

                            // The download start is awaited before replying, so the 200 with an
                            // empty object is sent only after Start completes without throwing.
                            await download.Start(ids, method.FromIntegrationBridge);
                            response.Populate(200, null, new object());
                        }
                        else
                        {
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method + " called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method), GetType(), method.FromIntegrationBridge,"V1Dispatch");
                        }
                    }
                        break;
                    case "download/progress":
                    {
                        if(!IsSupportedVerb(method, response, "GET"))
                            break;

                        // Progress needs no input. A fresh Download object is created per call, so
                        // any progress state must live outside this instance.
                        var download = new Download();
                        var result = await download.GetProgress();
                        response.Populate(200, null, result);
                    }
                        break;
                    case "download/cancel":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            dynamic request = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);
                            var download = new Download();
                            // A missing or non-integer "id" makes this cast throw, which leads to
                            // a 500.
                            var requestId = (int) request.id;
                            // The id -1 is translated to null before calling Cancel. For example,
                            // {"id":-1} passes null, while {"id":5} passes 5.
                            var result = await download.Cancel(requestId == -1 ? (int?) null : requestId);
                            response.Populate(200, null, result);
                        }
                        else
                        {
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method + " called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method),GetType(), method.FromIntegrationBridge,"V1Dispatch");
                        }
                    }
                        break;
                    case "selfupdate/islatest":
                    {
                        if(!IsSupportedVerb(method, response, "GET"))
                            break;
                        // The call is awaited, and whatever IsLatest returns is sent as the 200
                        // payload.
                        var selfUpdate = new SelfUpdate();
                        var isLatest = await selfUpdate.IsLatest();

                        response.Populate(200, null, isLatest);
                    }
                        break;
                    case "selfupdate/update":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        var selfUpdate = new SelfUpdate();

                        // Telemetry attribution is based solely on whether the call came through
                        // the Integration Bridge. Every other caller counts as the UI.
                        var requestInitiator = method.FromIntegrationBridge
                            ? TelemetryRequestInitiator.IntegrationBridge
                            : TelemetryRequestInitiator.Ui;
                        // The update will start soon but we return the promise at the time the call is made
                        var updateDictionary = selfUpdate.Update(requestInitiator);

                        response.Populate(200, null, updateDictionary);
                    }
                        break;
                    case "settings/get":
                    {
                        if(!IsSupportedVerb(method, response, "GET"))
                            break;

                        // Settings need an explicit language and country. Unlike detect, there is
                        // no Integration Bridge fallback to the stored language.
                        if (method.Parameters.ContainsKey("language") && method.Parameters.ContainsKey("country"))
                        {
                            var userLanguage = Localization.GetUserLanguageFromUriPath(method.Parameters["language"],
                                method.Parameters["country"]);

                            // The settings list is built for the requested language and returned
                            // as-is with 200.
                            List<object> results = ClientSettings.GetAllSettings(userLanguage);

                            response.Populate(200, null, results);
                        }
                        else
                        {
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method +
                                " called without language and/or country");
                            // Each missing parameter records its own telemetry event, so a call
                            // lacking both records two.
                            if (!method.Parameters.ContainsKey("language"))
                                Global.Telemetry.RecordException(new RestNoLanguageException(method.Method),GetType(), false, "V1Dispatch");
                            if (!method.Parameters.ContainsKey("country"))
                                Global.Telemetry.RecordException(new RestNoCountryException(method.Method),GetType(), false, "V1Dispatch");
                        }
                    }
                        break;
                    case "settings/set":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            dynamic request = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);


                            // Both "Name" and "Value" must be JSON strings. For example,
                            // {"Name":"x","Value":1} gets 400. A body without "Name" or "Value"
                            // makes the .Type access throw, which leads to a 500 instead.
                            if (request.Name.Type == JTokenType.String && request.Value.Type == JTokenType.String)
                            {
                                // Whatever SetSetting returns is passed straight back as the 200
                                // payload. Its own success or failure is not inspected here.
                                var result = ClientSettings.SetSetting(request.Name.ToString(), request.Value.ToString());
                                response.Populate(200, null, result);
                            }
                            else
                            {
                                response.Populate(400,
                                    "Dispatcher.V1Dispatch: " + method.Method + " called with invalid data");
                                Global.Telemetry.RecordException(new RestInvalidDataException(method.Method), GetType(), false, "V1Dispatch");
                            }
                        }
                        else
                        {
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method + " called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method), GetType(), false, "V1Dispatch");
                        }
                    }
                        break;
                    case "settings/openicip":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        // This needs no body or parameters, and the controller's result is
                        // returned unchanged. The same holds for the next two cases.
                        var result = ClientSettings.OpenIcip();
                        response.Populate(200, null, result);
                    }
                        break;
                    case "settings/openfolder":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        var result = ClientSettings.OpenFolder();
                        response.Populate(200, null, result);
                    }
                        break;
                    case "settings/openfolderdialog":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        var result = ClientSettings.OpenFolderDialog();
                        response.Populate(200, null, result);
                    }
                        break;
                    case "settings/remainingrefreshes":
                    {
                        if(!IsSupportedVerb(method, response, "GET"))
                            break;
                        // The remaining count is computed fresh on each call from the current UTC
                        // time, using newly created settings and build-kind controllers.
                        var remainingRefreshes =
                            SessionController.GetRemainingRefreshes(DateTime.UtcNow, new SettingsController(), new BuildKindController());

                        // This is wrapped so the client receives an object such as
                        // {"RemainingRefreshes": n} instead of a bare value.
                        response.Populate(200, null, new Dictionary<string, object> { { "RemainingRefreshes", remainingRefreshes } });
                    }
                        break;
                    case "update/sethiddenstatus":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            // The language passed to the hidden-status call comes from the stored
                            // setting, or the system default, not from request parameters.
                            var settingsController = new SettingsReadController();
                            var languageSetting = settingsController.GetLanguageSetting();
                            var systemDefaultLanguage = settingsController.GetSystemDefaultLanguage();
                            var localizedUserLanguage =
                                Localization.GetUserLanguageFromLanguageSetting(languageSetting, systemDefaultLanguage);
                            dynamic request = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);
                            // All three body fields are passed as strings through ToString.
                            // Missing fields make the dynamic call throw, which leads to a 500.
                            // The out argument is read only when the error code is 0.
                            int hideErrorCode = HiddenUpdates.SetUpdateHiddenStatus(request.UpdateId.ToString(),
                                request.Hidden.ToString(),
                                request.Duration.ToString(),
                                localizedUserLanguage,
                                out hiddenUntilString);

                            // Both outcomes return HTTP 200. The caller must read Success and
                            // ErrorCode. HiddenUntil is an empty string whenever the error code is
                            // non-zero.
                            if (hideErrorCode == 0)
                            {
                                response.Populate(200, null, new Dictionary<string, object>()
                                {
                                    {"Success", true},
                                    {"HiddenUntil", hiddenUntilString},
                                    {"ErrorCode", hideErrorCode}
                                });
                            }
                            else
                            {
                                response.Populate(200, null, new Dictionary<string, object>()
                                {
                                    {"Success", false},
                                    {"HiddenUntil", ""},
                                    {"ErrorCode", hideErrorCode}
                                });
                            }
                        }
                        else
                        {
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method + " called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method), GetType(), false, "V1Dispatch");
                        }
                    }
                        break;
                    case "install":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            dynamic installRequest = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);
                            List<int> ids = (installRequest.ids).ToObject<List<int>>();
                            // Non-Integration Bridge callers always install with InstallMode.All.
                            // Any "mode" they send is ignored.
                            var installMode = InstallMode.All;

                            if (method.FromIntegrationBridge)
                            {
                                installMode = installRequest.mode; // IB.ExeWrapper can pass in any valid value, so we don't need to check
                            }
                            try
                            {
                                var install = new Install();

                                // The install is awaited. A 200 with an empty object means Start
                                // finished without throwing.
                                await install.Start(ids, installMode, method.FromIntegrationBridge);
                                response.Populate(200, null, new object());
                            }
                            catch (RebootRequiredException)
                            {
                                response.Populate(200, null, new Dictionary<string, int>() { { "errorCode", 1 } });
                            }
                        }
                        else
                        {
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method + " called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method), GetType(), method.FromIntegrationBridge,"V1Dispatch");
                        }
                    }
                        break;
                    case "install/progress":
                    {
                        if(!IsSupportedVerb(method, response, "GET"))
                            break;

                        var install = new Install();
                        var result = await install.GetProgress();
                        response.Populate(200, null, result);
                    }
                        break;
                    case "install/cancel":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            dynamic request = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);
                            // This uses the same convention as download/cancel: -1 becomes null,
                            // and a missing or non-integer id throws, which leads to a 500.
                            var requestId = (int)request.id;
                            var install = new Install();
                            var result = await install.Cancel(requestId == -1 ? (int?)null : requestId);
                            response.Populate(200, null, result);
                        }
                        else
                        {
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method + " called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method),GetType(), method.FromIntegrationBridge,"V1Dispatch");
                        }
                    }
                        break;
                    case "installhistory/getpage":
                    {
                        if(!IsSupportedVerb(method, response, "GET"))
                            break;

                        // Both paging parameters are required. Their raw string values go to
                        // InstallHistory unparsed, so numeric validation happens there.
                        if (method.Parameters.ContainsKey("pageindex") && method.Parameters.ContainsKey("pagesize"))
                        {
                            var results = InstallHistory.GetInstallHistoryPage(method.Parameters["pageindex"], method.Parameters["pagesize"]);
                            response.Populate(200, null, results);
                        }
                        else
                        {
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method + " called without index and/or size");
                            // Each missing paging parameter records its own telemetry event.
                            if (!method.Parameters.ContainsKey("pageindex"))
                                Global.Telemetry.RecordException(new RestNoPageIndexException(method.Method),GetType(), false, "V1Dispatch");
                            if (!method.Parameters.ContainsKey("pagesize"))
                                Global.Telemetry.RecordException(new RestNoPageSizeException(method.Method),GetType(), false, "V1Dispatch");
                        }
                    }
                        break;
                    case "report/save":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        var report = new Report();
                        var reportHtml = report.ReportHtml();
                        // This is the only success path that sets the message to an empty string
                        // instead of null. The payload is whatever ReportHtml returns.
                        response.Populate(200, string.Empty, reportHtml);
                    }
                        break;
                    case "websocket":
                    {
                        if(!IsSupportedVerb(method, response, "GET"))
                            break;

                        // The port stays null when no listener exists or it reports port 0. For
                        // example, the client then gets {"Port":null} instead of {"Port":0}.
                        int? port = null;
                        if (WebSocketListener != null)
                        {
                            port = WebSocketListener.HttpPort;
                            if (port == 0) port = null;
                        }
                        response.Populate(200, null, new Dictionary<string, int?>() { { "Port", port } });
                    }
                        break;
                    case "message/sethiddenstatus":
                    {
                        if(!IsSupportedVerb(method, response, "POST"))
                            break;

                        // The shape matches update/sethiddenstatus, except that no language is
                        // passed and no HiddenUntil is returned.
                        if (method.Parameters.ContainsKey("__requestbody"))
                        {
                            dynamic request = JsonConvert.DeserializeObject<dynamic>(method.Parameters["__requestbody"]);
                            // Fields are converted with ToString, so a missing MessageId, Hidden
                            // or Duration throws and ends in the 500 handler.
                            int hideErrorCode = HiddenMessages.SetMessageHiddenStatus(request.MessageId.ToString(), request.Hidden.ToString(), request.Duration.ToString());

                            // The HTTP status is 200 either way. Success is true only when the
                            // controller returns 0.
                            if (hideErrorCode == 0)
                            {
                                response.Populate(200, null, new Dictionary<string, object>()
                                {
                                    {"Success", true},
                                    {"ErrorCode", hideErrorCode}
                                });
                            }
                            else
                            {
                                response.Populate(200, null, new Dictionary<string, object>()
                                {
                                    {"Success", false},
                                    {"ErrorCode", hideErrorCode}
                                });
                            }
                        }
                        else
                        {
                            response.Populate(400,
                                "Dispatcher.V1Dispatch: " + method.Method + " called with no data");
                            Global.Telemetry.RecordException(new RestNoDataException(method.Method), GetType(), false, "V1Dispatch");
                        }
                    }
                    break;
                    default:
                        // An unknown path gets 405 without any verb check. Only this branch and
                        // IsSupportedVerb produce 405, and only this one records telemetry for it.
                        response.Populate(405, "Dispatcher.V1Dispatch: " + method.Method + " not supported");
                        Global.Telemetry.RecordException(new RestUnsupportedMethodException(method.Method),GetType(), method.FromIntegrationBridge,"V1Dispatch");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown by a case is logged, returned as a 500 whose message embeds
                // the exception text, and recorded under the exception's full type name plus the
                // method path.
                Logging.TraceError(method.Method + " failed", ex, GetType(), "V1Dispatch");
                response.Populate(500,
                    string.Format("Dispatch.V1Dispatch: {0} failed: {1}", method.Method, ex));
                Global.Telemetry.RecordException(new RestMethodFailedException(ex.GetType().FullName + " " + method.Method), GetType(), method.FromIntegrationBridge, "V1Dispatch");
            }

            // Every path, including the 405, 400 and 500 cases, returns the one response object
            // populated above.
            return response;
        }

        /// <summary>
        /// Checks to see if the method verb is supported. If not, it:
        ///  - populates a 405 response
        ///  - returns false
        ///  
        /// If the method verb is supported, returns true
        /// </summary>
        private static bool IsSupportedVerb(BaseApiMethod method, ApiResponse response, string verb)
        {
            // This is an ordinal, case-sensitive comparison, so an HttpMethod of "get" does not
            // match "GET" and yields 405.
            if (method.HttpMethod != verb)
            {
                response.Populate(405,
                    "Dispatcher.V1Dispatch: " + method.Method + " does not support " + method.HttpMethod);
                return false;
            }
            return true;
        }

    }
}

/*
 * Exposes the client's user settings to callers as lists of ClientSetting objects and lets them
 * change a setting by name, open the downloads folder or the folder picker, and start the ICIP
 * consent dialog. Reads go through a CachedSettingsController that wraps the injected ISettings,
 * while writes and the data-environment flag check in SetSetting go straight to ISettings. Each
 * public action returns a SettingsResult that starts as Success and is downgraded to an error code
 * in place of throwing. The user-facing actions run through replaceable delegates whose defaults
 * call ServiceHelper or the registry. The ICIP dialog finishes on a background task that reports
 * the user's choice over a web socket rather than in the returned result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DSAClientCore.Controllers.Computer;
using DSAClientCore.Controllers.DsaWebClient;
using DSAClientCore.DsaApp;
using DSAClientCore.Interfaces;
using DSAClientCore.Models;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Telemetry;
using Microsoft.Win32;

namespace DSARestService
{
    /// <summary>
    /// Implements IClientSettings; every public method catches its own exceptions and turns them
    /// into an error code or a null, records telemetry in most of those paths, and does not
    /// rethrow.
    /// </summary>
    public class ClientSettingsController : IClientSettings
    {
        /// <summary>
        /// Underlying settings store; SetSetting writes through it and reads the data-environment
        /// flag directly from it.
        /// </summary>
        private readonly ISettings _settings;
        /// <summary>
        /// Wrapper built over _settings in the constructor; GetAllSettings and OpenFolder read from
        /// it.
        /// </summary>
        private readonly ISettingsRead _cachedSettings;
        private readonly ILogging _logging;
        private readonly ITelemetry _telemetry;
        private const string ICIP_OPT_IN_SETTING_NAME = "IcipOptIn";

        /// <summary>
        /// These hooks have public setters but private getters, so callers can replace the
        /// behaviour while only this class invokes it; the constructor installs the defaults.
        /// </summary>
        public Func<string, int> OpenTargetFolder { private get; set; }
        public Action OpenIcipDialog { private get; set; }
        public Action<bool> IcipHandler { private get; set; }

        /// <summary>
        /// Private hooks that are swapped through the two Set methods below; they start out
        /// pointing at the ServiceHelper-based implementations.
        /// </summary>
        private Func<bool, int> _updateTrayLanguage;
        private Action _openFolderDialogViaTray;

        /// <summary>
        /// Replaces the action OpenFolderDialog runs; the constructor installs
        /// OpenFolderDialogViaTray.
        /// </summary>
        public void SetOpenFolderDialogViaTray(Action openFolderDialogViaTray)
        {
            _openFolderDialogViaTray = openFolderDialogViaTray;
        }

        /// <summary>
        /// Replaces the function SetSetting uses for a language change; it must return a
        /// UserLanguage value as an int, or -1 on failure, when called with true.
        /// </summary>
        public void SetUpdateTrayLanguage(Func<bool, int> updateTrayLanguage) {
            _updateTrayLanguage = updateTrayLanguage;
        }

        /// <summary>
        /// Logging and telemetry are taken from Global at construction time, so Global must be
        /// initialised before this controller is created.
        /// </summary>
        public ClientSettingsController(ISettings settings)
        {
            _settings = settings;
            // Built once per controller and shared by every read in this class.
            _cachedSettings = new CachedSettingsController(settings);
            _logging = Global.Logging;
            _telemetry = Global.Telemetry;
            // Defaults: open folders and the consent dialog through ServiceHelper, and record the
            // ICIP choice in the registry.
            OpenTargetFolder = ServiceHelper.OpenFolder;
            OpenIcipDialog = OpenIcipResult;
            IcipHandler = HandleIcipOpt;

            _updateTrayLanguage = UpdateTrayLanguageViaHelper;
            _openFolderDialogViaTray = OpenFolderDialogViaTray;
        }

        /// <summary>
        /// Returns 7 entries (version, frequency, auto download, beta opt-in, downloads directory,
        /// language, ICIP opt-in), or 10 when the data-environment flag is set; on any exception it
        /// returns null, so callers must handle a null list.
        /// </summary>
        public List<object> GetAllSettings(UserLanguage userLanguage)
        {
            try
            {
                // Set first so that the resource strings read below, which follow the thread's UI
                // culture, come out in the caller's language.
                Global.Localization.SetThreadCulture(userLanguage);
                var notificationFrequency = _cachedSettings.GetNotificationFrequency().ToString();
                var notificationFrequencyTranslated = notificationFrequency;

                // Maps the enum name to its localized label; any other name keeps the raw enum
                // name as its translation.
                switch (notificationFrequency)
                {
                    case "Never":
                        notificationFrequencyTranslated = Resources.Resources.NotificationFrequency_Never;
                        break;
                    case "Immediate":
                        notificationFrequencyTranslated = Resources.Resources.NotificationFrequency_Immediate;
                        break;
                    case "Daily":
                        notificationFrequencyTranslated = Resources.Resources.NotificationFrequency_Daily;
                        break;
                    case "Weekly":
                        notificationFrequencyTranslated = Resources.Resources.NotificationFrequency_Weekly;
                        break;
                }

                // Production builds show the bare version string; a non-production build gets "
                // BETA" if it is a beta build, otherwise " DEV" if it is a dev build, and no
                // suffix if it is neither.
                var installedVersion = Common.DsaVersionString;
                if (!Common.IsProdBuild())
                {
                    if (Common.IsBetaBuild())
                    {
                        installedVersion = installedVersion + " BETA";
                    }
                    else if (Common.IsDevBuild())
                    {
                        installedVersion = installedVersion + " DEV";
                    }
                }

                // An entry that fails to build comes back from BuildSettingsObject as null and
                // still takes its place in this list.
                var allSettingsList = new List<object>()
                {
                    BuildSettingsObject("InstalledVersion", installedVersion),

                    BuildSettingsObject("NotificationFrequency", notificationFrequency,
                        notificationFrequencyTranslated),

                    BuildSettingsObject("AutoDownload", _cachedSettings.GetAutoDownload().ToString()),

                    BuildSettingsObject("BetaOptIn", _cachedSettings.GetBetaOptIn().ToString()),

                    BuildSettingsObject("DownloadsDirectory", _cachedSettings.GetDownloadsDirectory()),

                    BuildSettingsObject("LanguageSetting", _cachedSettings.GetLanguageSetting().ToString()),
                };

                // When DCA is not available the ICIP entry still appears, with the fixed value
                // "Uninstalled" in place of the telemetry opt-in.
                if (DcaHelper.IsDcaAvailable())
                {
                    allSettingsList.Add(BuildSettingsObject(ICIP_OPT_IN_SETTING_NAME, _telemetry.GetOptIn().ToString()));
                }
                else
                {
                    allSettingsList.Add(BuildSettingsObject(ICIP_OPT_IN_SETTING_NAME, "Uninstalled"));
                }

                // The three developer-facing entries are listed only when the data-environment
                // flag is on; SetSetting applies the same flag to two of them.
                if (_cachedSettings.GetDataEnvironmentFlag())
                {
                    allSettingsList.Add(BuildSettingsObject("SourceEnvironment", _cachedSettings.GetSourceEnvironment().ToString()));
                    allSettingsList.Add(BuildSettingsObject("DisableAutoSelfUpdate", _cachedSettings.GetDisableAutoSelfUpdate().ToString()));
                    allSettingsList.Add(BuildSettingsObject("OverrideIntelDetection", _cachedSettings.GetOverrideIntelDetection().ToString()));
                }

                // Entries keep the order in which they were added: base settings, ICIP, then the
                // flag-gated ones.
                return allSettingsList;

            }
            catch (Exception e)
            {
                // Uses Global.Telemetry rather than the _telemetry field captured at construction.
                Global.Telemetry.RecordException(e, this.GetType());
                return null;
            }
        }

        /// <summary>
        /// Only the seven names in the switch can be set; names that GetAllSettings lists but that
        /// are absent here, such as "InstalledVersion", "DownloadsDirectory" or
        /// "DisableAutoSelfUpdate", fall into default and return SettingNotFound.
        /// </summary>
        public object SetSetting(string settingName, string settingValue)
        {
            // Starts optimistic; every failure path below overwrites both Success and ErrorCode.
            SettingsResult settingsResult = new SettingsResult
            {
                Success = true,
                ErrorCode = (int)SettingsErrorCode.Success
            };

            // Each case sets at most one of these flags; they are turned into an error code and
            // telemetry after the switch, so a case only has to record what went wrong.
            var wrongTypeError = false;
            var noFlagError = false;

            try
            {
                // Matching is ordinal and case-sensitive on the setting name; "autodownload" falls
                // to default.
                switch (settingName)
                {
                    case "NotificationFrequency":
                        // The generic Enum.TryParse without an ignoreCase argument is
                        // case-sensitive, and it also accepts numeric strings, so "99" parses even
                        // when no member has that value.
                        if (Enum.TryParse<NotificationFrequencyEnum>(settingValue, out var frequency))
                        {
                            // This rejects the numeric strings that parse but name no member, for
                            // example "99" when the enum has no such value.
                            if (Enum.IsDefined(typeof(NotificationFrequencyEnum), frequency))
                            {
                                _settings.SetNotificationFrequency(frequency);
                            }
                            else
                            {
                                wrongTypeError = true;
                            }
                        }
                        else
                        {
                            wrongTypeError = true;
                        }

                        break;
                    case "AutoDownload":
                        // bool.TryParse accepts "true" or "false" in any letter case, with
                        // surrounding whitespace; "1" or "yes" set wrongTypeError.
                        if (bool.TryParse(settingValue, out var autoDownload))
                        {
                            _settings.SetAutoDownload(autoDownload);
                        }
                        else
                        {
                            wrongTypeError = true;
                        }

                        break;
                    case "BetaOptIn":
                        if (bool.TryParse(settingValue, out var betaOptIn))
                        {
                            _settings.SetBetaOptIn(betaOptIn);
                        }
                        else
                        {
                            wrongTypeError = true;
                        }

                        break;
                    case "LanguageSetting":
                        // The new language is saved before the tray is told to update, so the
                        // helper started below can see the new setting.
                        if (Enum.TryParse<LanguageSetting>(settingValue, out var languageSetting))
                        {
                            if (Enum.IsDefined(typeof(LanguageSetting), languageSetting) && !wrongTypeError)
                            {
                                _settings.SetLanguageSetting(languageSetting);
                                // For SystemDefault the tray call waits for the helper process and
                                // its exit code carries the resulting language; for other choices
                                // the call returns immediately with 0, which is ignored.
                                var optForSystemDefault = languageSetting == LanguageSetting.SystemDefault;

                                // With the default hook, true waits for
                                // ServiceHelper.UpdateTrayLanguage's process and returns its exit
                                // code, while false starts it and returns 0.
                                var intUserLanguageFromSettingsApp = _updateTrayLanguage(optForSystemDefault);
                                var userLanguage = UserLanguage.UnknownLanguage;

                                // If the helper reports -1, userLanguage stays UnknownLanguage and
                                // that value is what the thread culture is set to.
                                if (optForSystemDefault)
                                {
                                    if (!(intUserLanguageFromSettingsApp == -1))
                                    {
                                        userLanguage = (UserLanguage)intUserLanguageFromSettingsApp;
                                    }
                                }
                                else
                                {
                                    // An explicit choice is resolved locally from the setting and
                                    // the stored system default language, without waiting on the
                                    // tray helper.
                                    userLanguage = Global.Localization.GetUserLanguageFromLanguageSetting(languageSetting, _settings.GetSystemDefaultLanguage());
                                }
                                
                                // Switches this thread to the new language so that the resource
                                // read on the next line uses it.
                                Global.Localization.SetThreadCulture(userLanguage);
                                // Production builds get DsaUrl and all others get DsaBetaUrl; this
                                // is the only case that fills DsaUrl in the result.
                                settingsResult.DsaUrl = Common.IsProdBuild() ? Intel.DSA.CommonCore.Resources.Resources.DsaUrl : Intel.DSA.CommonCore.Resources.Resources.DsaBetaUrl;
                            }
                            else
                            {
                                wrongTypeError = true;
                            }
                        }
                        else
                        {
                            wrongTypeError = true;
                        }

                        break;
                    // The value is passed to IcipHandler, which by default writes the registry
                    // consent value; an exception there, such as a failed write, is caught below
                    // as SetFailedError.
                    case ICIP_OPT_IN_SETTING_NAME:
                        if (bool.TryParse(settingValue, out var icipOptIn))
                        {
                            IcipHandler(icipOptIn);
                        }
                        else
                        {
                            wrongTypeError = true;
                        }

                        break;
                    case "SourceEnvironment":
                        // Parsing is checked before the flag, so a bad value reports
                        // WrongValueTypeError even when the flag is off.
                        if (Enum.TryParse<SourceEnvironment>(settingValue, out var sourceEnv) &&
                            Enum.IsDefined(typeof(SourceEnvironment), sourceEnv))
                        {
                            // The flag is read from _settings itself, not from the cached reader
                            // used by GetAllSettings.
                            if (_settings.GetDataEnvironmentFlag())
                            {
                                _settings.SetSourceEnvironment(sourceEnv);
                            }
                            else
                            {
                                noFlagError = true;
                            }
                        }
                        else
                        {
                            wrongTypeError = true;
                        }

                        break;
                    case "OverrideIntelDetection":
                        if (bool.TryParse(settingValue, out var overrideIntel))
                        {
                            if (_settings.GetDataEnvironmentFlag())
                            {
                                _settings.SetOverrideIntelDetection(overrideIntel);
                            }
                            else
                            {
                                noFlagError = true;
                            }
                        }
                        else
                        {
                            wrongTypeError = true;
                        }

                        break;
                    // Unknown names are not recorded in telemetry, unlike the other failures.
                    default:
                        settingsResult.Success = false;
                        settingsResult.ErrorCode = (int)SettingsErrorCode.SettingNotFound;
                        break;
                }

                // The telemetry message is the value followed by the name, separated by a space,
                // such as "true SourceEnvironment".
                if (noFlagError)
                {
                    settingsResult.Success = false;
                    settingsResult.ErrorCode = (int)SettingsErrorCode.NoFlagSetError;
                    Global.Telemetry.RecordException(new SettingsNoFlagException(settingValue + " " + settingName), this.GetType());
                }

                // Checked after noFlagError; because a case sets only one flag, the two blocks
                // never both apply.
                if (wrongTypeError)
                {
                    settingsResult.Success = false;
                    settingsResult.ErrorCode = (int)SettingsErrorCode.WrongValueTypeError;
                    Global.Telemetry.RecordException(new SettingsWrongTypeException(settingValue + " " + settingName), this.GetType());
                }
            }
            catch (Exception e)
            {
                // Only the exception type goes into telemetry, together with the value and name;
                // the exception message is not recorded.
                settingsResult.Success = false;
                settingsResult.ErrorCode = (int)SettingsErrorCode.SetFailedError;
                Global.Telemetry.RecordException(new SettingsSetFailedException($"{settingValue} {settingName} {e.GetType()}"), this.GetType());
            }

            return settingsResult;
        }

        /// <summary>
        /// Opens the folder that downloads go to
        /// </summary>
        public object OpenFolder()
        {
            // Success means the open hook ran without throwing; its int return value is ignored.
            SettingsResult settingsResult = new SettingsResult
            {
                Success = true,
                ErrorCode = (int)SettingsErrorCode.Success
            };

            try
            {
                var downloadDir = _cachedSettings.GetDownloadsDirectory();

                // A null or empty directory is reported as OpenFolderError and the hook is never
                // called.
                if (!string.IsNullOrEmpty(downloadDir))
                {
                    OpenTargetFolder(downloadDir);
                }
                else
                {
                    settingsResult.Success = false;
                    settingsResult.ErrorCode = (int)SettingsErrorCode.OpenFolderError;
                    Global.Telemetry.RecordException(new SettingsFolderPathNullOrEmptyException(), this.GetType());
                }
            }
            catch (Exception e)
            {
                // An exception thrown by the hook is reported as the separate
                // OpenFolderFailedError code.
                settingsResult.Success = false;
                settingsResult.ErrorCode = (int)SettingsErrorCode.OpenFolderFailedError;
                Global.Telemetry.RecordException(new SettingsOpenFolderFailedException($"{e.GetType()}"), this.GetType());
            }

            return settingsResult;
        }

        /// <summary>
        /// Opens the user facing ICIP opt dialog
        /// </summary>
        public object OpenIcip()
        {
            SettingsResult settingsResult = new SettingsResult
            {
                Success = true,
                ErrorCode = (int)SettingsErrorCode.Success
            };

            try
            {
                // The dialog is offered only when DCA is available; otherwise the result is
                // SetIcipError with no dialog attempt.
                if (DcaHelper.IsDcaAvailable())
                {
                    // With the default hook this returns as soon as the background task is queued,
                    // so Success here means the dialog was started; the user's choice arrives over
                    // the web socket.
                    OpenIcipDialog();
                }
                else
                {
                    settingsResult.Success = false;
                    settingsResult.ErrorCode = (int)SettingsErrorCode.SetIcipError;
                    Global.Telemetry.RecordException(new IcipNotInstalledException(), this.GetType());
                }
            }
            catch (Exception e)
            {
                // Exceptions thrown while starting the dialog are reported under their own code,
                // separate from DCA not being installed.
                settingsResult.Success = false;
                settingsResult.ErrorCode = (int)SettingsErrorCode.OpenIcipFailedError;
                Global.Telemetry.RecordException(new IcipOpenDialogFailedException(e.GetType().ToString()), this.GetType());
            }

            return settingsResult;
        }

        /// <summary>
        /// Opens the user-facing folder dialog
        /// </summary>
        public object OpenFolderDialog()
        {
            SettingsResult settingsResult = new SettingsResult
            {
                Success = true,
                ErrorCode = (int)SettingsErrorCode.Success
            };

            try
            {
                // With the default hook this only asks ServiceHelper to show the picker; the
                // chosen directory is not returned here.
                _openFolderDialogViaTray();
            }
            catch
            {
                // The bare catch records no telemetry; any failure maps to ChangeDirectoryError.
                settingsResult.Success = false;
                settingsResult.ErrorCode = (int)SettingsErrorCode.ChangeDirectoryError;
            }

            return settingsResult;
        }

        /// <summary>
        /// Get user choice from user facing ICIP dialog and sends that off over the web socket
        /// </summary>
        public void OpenIcipResult()
        {
            // If any process already runs under the DCA executable's file name, nothing is
            // launched and nothing is sent over the web socket.
            var processName = Path.GetFileNameWithoutExtension(DcaHelper.DcaExecutablePath());
            if (Process.GetProcesses().Where(p => p.ProcessName.Equals(processName,
                    StringComparison.OrdinalIgnoreCase)).Any())
                return;

            // The task is not awaited, so OpenIcipResult returns at once and any outcome is
            // reported only through the web socket.
            Task.Run(async () =>
            {
                // Created outside the try block so the catch block can still send an error result.
                var client = new WebSocketController();
                try
                {
                    // ServiceHelper.OpenIcip returns a process id, and WaitForProcess returns that
                    // process's exit code, with -1 treated as failure.
                    var icipOptPid =
                        ServiceHelper.OpenIcip();
                    var icipRet = ProcessController.GetInstance().WaitForProcess(icipOptPid);
                    // Each failure sends WebSocketClosedWithoutResult with a short reason and ends
                    // the task without reading the opt-in.
                    if (icipRet == -1)
                    {
                        _logging.TraceError("Unelevated ServiceHelper returned error", GetType(),
                            "OpenIcipResult");
                        await client.SendIcipDialogResult(WebSocketErrorCode.WebSocketClosedWithoutResult,
                            "Unelevated ServiceHelper returned error");
                        return;
                    }
                    else
                    {
                        // A non-error exit code from the helper is taken to be the process id of
                        // SurConsent, which is waited on in turn.
                        var surconsentPid = icipRet;
                        var surConsentReturn = ProcessController.GetInstance().WaitForProcess(surconsentPid);
                        if (surConsentReturn == -1)
                        {
                            _logging.TraceError("SurConsent returned error", GetType(),
                                "OpenIcipResult");
                            await client.SendIcipDialogResult(WebSocketErrorCode.WebSocketClosedWithoutResult,
                                "SurConsent returned error");
                            return;
                        }

                        // Waits until no process with the DCA executable's name remains,
                        // re-scanning after each exit, so the opt-in is read only after the
                        // consent flow has closed.
                        var process = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals(processName,
                            StringComparison.OrdinalIgnoreCase));
                        // If several such processes exist, they are waited on one at a time until
                        // a scan finds none.
                        while (process != null)
                        {
                            ProcessController.GetInstance().WaitForProcess(process.Id);
                            process = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals(processName,
                                StringComparison.OrdinalIgnoreCase));
                        }

                        // The reported choice is the current telemetry opt-in as a string, not a
                        // value returned by the dialog.
                        await client.SendIcipDialogResult(_telemetry.GetOptIn().ToString());
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including one from the process lookups, is logged and
                    // reported as "Exception".
                    _logging.TraceError(e, GetType(), "OpenIcipResult");
                    await client.SendIcipDialogResult(WebSocketErrorCode.WebSocketClosedWithoutResult, "Exception");
                }
            });
        }

        /// <summary>
        /// Uses the service helper to run the UpdateTrayLanguage message
        /// If waitForProcess is false, we return immediately without waiting for the process exit code, always return 0 exit code
        /// </summary>
        private int UpdateTrayLanguageViaHelper(bool waitForProcess) {
            // SetSetting passes true only for SystemDefault and then reads the exit code as a
            // UserLanguage value, with -1 meaning failure.
            if (waitForProcess) {
                var exitCode =
                    ProcessController.GetInstance().WaitForProcess(ServiceHelper.UpdateTrayLanguage());
                return exitCode;
            }
            else {
                // The exit code is not collected here; 0 is only a placeholder that the caller
                // ignores.
                ServiceHelper.UpdateTrayLanguage();
                return 0;
            }
        }

        /// <summary>
        /// Handles the ICIP opt choice by writing the consent value to the registry
        /// </summary>
        private void HandleIcipOpt(bool opt)
        {
            // Writes 1 for opt-in and 0 for opt-out to the Consent value under that local-machine
            // key; the cast requires Global.Registry to be a BaseRegistryController, otherwise it
            // throws.
            if (opt)
            {
                ((BaseRegistryController)Global.Registry).SetIntvalue(RegistryHive.LocalMachine, "SOFTWARE\\Intel\\SUR\\ICIP", "Consent", 1);
            }
            else
            {
                ((BaseRegistryController)Global.Registry).SetIntvalue(RegistryHive.LocalMachine, "SOFTWARE\\Intel\\SUR\\ICIP", "Consent", 0);
            }
        }

        /// <summary>
        /// Opens the user-facing folder dialog via the service helper
        /// </summary>
        private void OpenFolderDialogViaTray()
        {
            // Any exception propagates to OpenFolderDialog, which turns it into
            // ChangeDirectoryError.
            ServiceHelper.OpenFolderDialog();
        }

        private ClientSetting BuildSettingsObject(string settingName, string settingValue, string translatedValue = null)
        {
            // Stays null for every setting other than the three with a fixed set of choices, so
            // the entry's Values is null for free-form settings.
            List<ClientSetting> clientSettingList = null;
            // With no translation supplied, the displayed text is the raw value; for example
            // "True" for AutoDownload shows as "True".
            translatedValue = translatedValue ?? settingValue;
            try
            {
                // Builds the list of selectable options; the frequency labels and SystemDefault
                // use localized resources, while each language option shows its own native name
                // whatever the UI culture.
                switch (settingName)
                {
                    case "NotificationFrequency":
                        clientSettingList = new List<ClientSetting>()
                        {
                            new ClientSetting
                            {
                                Value = "Never",
                                TranslatedValue = Resources.Resources.NotificationFrequency_Never
                            },
                            new ClientSetting
                            {
                                Value = "Immediate",
                                TranslatedValue = Resources.Resources.NotificationFrequency_Immediate
                            },
                            new ClientSetting
                            {
                                Value = "Daily",
                                TranslatedValue = Resources.Resources.NotificationFrequency_Daily
                            },
                            new ClientSetting
                            {
                                Value = "Weekly",
                                TranslatedValue = Resources.Resources.NotificationFrequency_Weekly
                            }
                        };
                        break;
                    case "LanguageSetting":
                        clientSettingList = new List<ClientSetting>()
                        {
                            new ClientSetting
                            {
                                Value = "SystemDefault",
                                TranslatedValue = Resources.Resources.Settings_DefaultLanguageText
                            },
                            new ClientSetting
                            {
                                Value = "En",
                                TranslatedValue = "English"
                            },
                            new ClientSetting
                            {
                                Value = "Fr",
                                TranslatedValue = "Français"
                            },
                            new ClientSetting
                            {
                                Value = "De",
                                TranslatedValue = "Deutsch"
                            },
                            new ClientSetting
                            {
                                Value = "Es",
                                TranslatedValue = "Español"
                            },
                            new ClientSetting
                            {
                                Value = "Id",
                                TranslatedValue = "Bahasa Indonesia"
                            },
                            new ClientSetting
                            {
                                Value = "PtBr",
                                TranslatedValue = "Português (Brasil)"
                            },
                            new ClientSetting
                            {
                                Value = "Ja",
                                TranslatedValue = "日本語"
                            },
                            new ClientSetting
                            {
                                Value = "Th",
                                TranslatedValue = "ภาษาไทย"
                            },
                            new ClientSetting
                            {
                                Value = "Vi",
                                TranslatedValue = "Tiếng Việt"
                            },
                            new ClientSetting
                            {
                                Value = "Ko",
                                TranslatedValue = "한국어"
                            },
                            new ClientSetting
                            {
                                Value = "ZhCn",
                                TranslatedValue = "简体中文"
                            },
                            new ClientSetting
                            {
                                Value = "ZhTw",
                                TranslatedValue = "繁體中文"
                            }
                        };
                        break;
                    case "SourceEnvironment":
                        clientSettingList = new List<ClientSetting>();
                        // The options follow the enum's declared names, each shown untranslated,
                        // so a new enum member appears here without code changes.
                        var names = Enum.GetNames(typeof(SourceEnvironment));
                        foreach (var name in names)
                        {
                            clientSettingList.Add(new ClientSetting
                            {
                                Value = name,
                                TranslatedValue = name
                            });
                        }
                        break;
                }

                // Name and Value are the setting's machine-readable key and current value;
                // TranslatedValue is what is displayed to the user.
                var userSetting = new ClientSetting
                {
                    Name = settingName,
                    Value = settingValue,
                    TranslatedValue = translatedValue,
                    Values = clientSettingList
                };
                return userSetting;
            }
            catch (Exception e)
            {
                // A failure while building an entry is recorded and yields null, which
                // GetAllSettings adds to its list without checking.
                Global.Telemetry.RecordException(new SettingsSetFailedException(string.Format("{0} {1} {2}", settingValue, settingName, e.GetType())), this.GetType());
                return null;
            }
        }
    }
}

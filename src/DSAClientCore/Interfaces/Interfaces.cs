/*
 * Contracts between the REST layer and its controllers: dispatching a parsed API call, reading and
 * changing settings, the websocket port, and hiding updates or messages. HiddenUpdatesController
 * and HiddenMessagesController implement the hiding contracts, and WebSocketHttpListener exposes
 * the port.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DSAClientCore.Models.Webruntime;
using Intel.DSA.Common.Rules.Enums;
using Intel.UMP.WebRuntimeEngine.Data;

namespace DSAClientCore.Interfaces
{
    public interface IDispatcher
    {
        Task<ApiResponse> Dispatch(BaseApiMethod method);
    }

    public interface IClientSettings
    {
        List<object> GetAllSettings(UserLanguage userLanguage);
        object SetSetting(string settingName, string settingValue);
        object OpenFolder();
        object OpenIcip();
        object OpenFolderDialog();
    }

    public interface IWebSocketListener
    {
        int HttpPort { get; }
    }

    public interface IHiddenUpdates
    {
        int SetUpdateHiddenStatus(string updateId, string hidden, string duration, UserLanguage userLanguage, out string hiddenUntil);
    }

    public interface IHiddenMessages
    {
        int SetMessageHiddenStatus(string messageId, string hidden, string duration);
    }
}

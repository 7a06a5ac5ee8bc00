using DSAClientCore.Controllers.Computer;
using DSAClientCore.Interfaces;
using Intel.DSA.CommonCore.Interfaces;

namespace DSAClientCore.Controllers
{
    public class HiddenMessagesController : IHiddenMessages
    {
        public const string HIDDEN_MESSAGES = "HiddenMessages";

        private readonly ISettings _settings = new SettingsController();

        /// <summary>
        /// Hides a message for a number of days, or shows it again
        /// </summary>
        public int SetMessageHiddenStatus(string messageId, string hidden, string duration)
        {
            return HiddenUpdatesController.SetHiddenStatus(_settings, HIDDEN_MESSAGES, messageId, hidden, duration, out _);
        }
    }
}

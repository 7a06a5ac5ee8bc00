using System;

namespace Intel.DSA.CommonCore.Models.Settings
{
    /// <summary>
    /// An update or message that the user hid, as the settings store keeps it
    /// </summary>
    public class HiddenItem
    {
        public int Id { get; set; }
        public DateTime HiddenUntil { get; set; }
    }
}

using System.Collections.Generic;

namespace DSAClientCore.Models
{
    public class SettingsResult
    {
        public bool Success { get; set; }
        public int ErrorCode { get; set; }
        public string DsaUrl { get; set; }
    }

    /// <summary>
    /// A setting with its value, the value in the user's language, and the values it can take
    /// </summary>
    public class ClientSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string TranslatedValue { get; set; }
        public List<ClientSetting> Values { get; set; }
    }
}

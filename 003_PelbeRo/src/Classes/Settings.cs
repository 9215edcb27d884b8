using System.Collections.Generic;

namespace PelbeRo.Classes
{
    /// <summary>
    /// The local settings that SolverenSettingService keeps in SolverenSetting.xml. The two keys
    /// are "" until set; then they encrypt the connection files.
    /// </summary>
    public class Settings
    {
        public string ComputerName { get; set; } = "";
        public string CurrentUser { get; set; } = "";
        public string ConnectionKey { get; set; } = "";
        public string AdminConnectionKey { get; set; } = "";

        public Dictionary<string, string> GetSettings()
        {
            return new Dictionary<string, string>
            {
                { nameof(ComputerName), ComputerName },
                { nameof(CurrentUser), CurrentUser },
                { nameof(ConnectionKey), ConnectionKey },
                { nameof(AdminConnectionKey), AdminConnectionKey }
            };
        }

        /// <summary>
        /// Names this class does not know are ignored.
        /// </summary>
        public void SetSettings(Dictionary<string, string> settings)
        {
            string value;
            if (settings.TryGetValue(nameof(ComputerName), out value)) ComputerName = value;
            if (settings.TryGetValue(nameof(CurrentUser), out value)) CurrentUser = value;
            if (settings.TryGetValue(nameof(ConnectionKey), out value)) ConnectionKey = value;
            if (settings.TryGetValue(nameof(AdminConnectionKey), out value)) AdminConnectionKey = value;
        }
    }
}

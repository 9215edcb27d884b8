using System.Collections.Generic;

namespace PelbeRo.Classes
{
    /// <summary>
    /// The local settings that SolverenSettingService keeps in SolverenSetting.xml. The two keys
    /// are "" until set; then they encrypt the connection files. The local admin password is kept
    /// as its hash, "" until it is set. LicenseService is the address of the licence service, by default this
    /// machine's stand-in (stubs/License).
    /// </summary>
    public class Settings
    {
        public string ComputerName { get; set; } = "";
        public string CurrentUser { get; set; } = "";
        public string ConnectionKey { get; set; } = "";
        public string AdminConnectionKey { get; set; } = "";
        public bool LocalAdminMode { get; set; }
        public bool DeveloperMode { get; set; }
        public string LocalAdminPasswordHash { get; set; } = "";
        public string LicenseService { get; set; } = "http://127.0.0.1:14340/";

        public Dictionary<string, string> GetSettings()
        {
            return new Dictionary<string, string>
            {
                { nameof(ComputerName), ComputerName },
                { nameof(CurrentUser), CurrentUser },
                { nameof(ConnectionKey), ConnectionKey },
                { nameof(AdminConnectionKey), AdminConnectionKey },
                { nameof(LocalAdminMode), LocalAdminMode.ToString() },
                { nameof(DeveloperMode), DeveloperMode.ToString() },
                { nameof(LocalAdminPasswordHash), LocalAdminPasswordHash },
                { nameof(LicenseService), LicenseService }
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
            if (settings.TryGetValue(nameof(LocalAdminMode), out value)) LocalAdminMode = value == bool.TrueString;
            if (settings.TryGetValue(nameof(DeveloperMode), out value)) DeveloperMode = value == bool.TrueString;
            if (settings.TryGetValue(nameof(LocalAdminPasswordHash), out value)) LocalAdminPasswordHash = value;
            if (settings.TryGetValue(nameof(LicenseService), out value)) LicenseService = value;
        }
    }
}

// Placeholders for the ribbon's callees whose issues have not come yet: each member throws
// NotImplementedException, which the ribbon shows. README lists them; each moves out with its issue.
using System;

namespace Lantalio.Report.Reporting
{
    public static partial class ParseFunc
    {
        private static void NotYet(string job) => throw new NotImplementedException(job + " is not implemented yet.");

        public static void execWizard() => NotYet("Function Wizard");
        public static void execLog() => NotYet("Log");
        public static void execAdminGroup() => NotYet("Groups");
        public static void execAdminUser() => NotYet("Users");
        public static void execReportRights() => NotYet("Report Permissions");
        public static void execDimensions() => NotYet("Dimensions");
        public static void execAccessObjects() => NotYet("Access Objects");
        public static void execViews() => NotYet("Infosets");
        public static void execAccessObjectsRights() => NotYet("Access Objects Permissions");
        public static void execRegisterSpreadsheet() => NotYet("Register Server Spreadsheet");
    }

    public class ConvertForm
    {
        public const string Tag = nameof(ConvertForm);
    }

    public class ConvertAoSForm
    {
        public const string Tag = nameof(ConvertAoSForm);
    }
}

namespace Lantalio.Report.Analytics
{
    using Lantalio.Library.Data;

    public class AnalysisFunc
    {
        public void ShowAnaViewRights(ConnectionDB connection) => throw new NotImplementedException("Analysis view rights are not implemented yet.");
    }

    public class RdiFunc
    {
        public void ShowJobs() => throw new NotImplementedException("Jobs are not implemented yet.");
        public void ShowLog() => throw new NotImplementedException("The log viewer is not implemented yet.");
    }
}

namespace Lantalio.Library.Data
{
    public class ConnectionDB
    {
        public static ConnectionDB GetInstance() => throw new NotImplementedException("Analysis connections are not implemented yet.");
    }
}

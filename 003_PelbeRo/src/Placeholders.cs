// Placeholders for the ribbon's callees whose issues have not come yet: each member throws
// NotImplementedException, which the ribbon shows. README lists them; each moves out with its issue.
using System;

namespace Lantalio.Report.Reporting
{
    public static partial class ParseFunc
    {
        private static void NotYet(string job) => throw new NotImplementedException(job + " is not implemented yet.");

        public static void execAdminGroup() => NotYet("Groups");
        public static void execAdminUser() => NotYet("Users");
        public static void execReportRights() => NotYet("Report Permissions");
        public static void execDimensions() => NotYet("Dimensions");
        public static void execAccessObjects() => NotYet("Access Objects");
        public static void execViews() => NotYet("Infosets");
        public static void execAccessObjectsRights() => NotYet("Access Objects Permissions");
    }
}

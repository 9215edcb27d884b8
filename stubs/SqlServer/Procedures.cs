// The stored procedures of the system database that the add-in calls, each doing what its callers need, over the
// tables of schema.sql.
using System.Data;

namespace SqlServerStandIn;

public static class Procedures
{
    public static readonly Dictionary<string, Func<ProcCall, ProcResult>> All = new(StringComparer.OrdinalIgnoreCase)
    {
    };
}

/*
 * HTML fragments with composite-format placeholders: a report is LogHead, then tables built from
 * the table templates with rows built from the matching row templates, then LogFoot.
 */
namespace LanteNor.Properties
{
    /// <summary>
    /// HTML templates of the log reports (SolverenLogger). A table template takes the run id, the
    /// sheet name and the rows; a row template takes pairs of a cell attribute and a cell text.
    /// </summary>
    public static class Resources
    {
        public const string LogHead =
            "<html><head><meta charset=\"utf-8\"><style>" +
            "body{font-family:Segoe UI,Arial,sans-serif;font-size:12px}" +
            "table{border-collapse:collapse;margin-bottom:16px}" +
            "th,td{border:1px solid #ccc;padding:2px 6px;text-align:left}" +
            "th{background:#eee}.warning{background:#fff3b0}.error{background:#f8c0c0}" +
            "</style></head><body>";

        public const string LogFoot = "</body></html>";

        public const string WarningLogTable =
            "<h3>Warnings, run {0}, sheet {1}</h3><table><tr><th>Cell</th><th>Function</th><th>Message</th></tr>{2}</table>";

        /// <summary>
        /// Even placeholders sit inside the td tag as attributes, odd ones are the cell texts;
        /// unlike the error row, the row itself has no class.
        /// </summary>
        public const string WarningLogTableRows = "<tr><td {0}>{1}</td><td {2}>{3}</td><td {4}>{5}</td></tr>";

        public const string ErrorLogTable =
            "<h3>Errors, run {0}, sheet {1}</h3><table><tr><th>Cell</th><th>Function</th><th>Message</th></tr>{2}</table>";

        /// <summary>
        /// The error class colours the whole row through the .error rule in LogHead.
        /// </summary>
        public const string ErrorLogTableRows = "<tr class=\"error\"><td {0}>{1}</td><td {2}>{3}</td><td {4}>{5}</td></tr>";

        /// <summary>
        /// The total row's colspan of 5 covers Cell to Unused rows %, so {3} to {6} fall under
        /// Load, Match, Print and Total ms.
        /// </summary>
        public const string TimingLogTable =
            "<h3>Timings, run {0}, sheet {1}</h3><table><tr><th>Cell</th><th>Function</th><th>Matches</th><th>Rows</th>" +
            "<th>Unused rows %</th><th>Load ms</th><th>Match ms</th><th>Print ms</th><th>Total ms</th></tr>{2}" +
            "<tr><th colspan=\"5\">Total</th><th>{3}</th><th>{4}</th><th>{5}</th><th>{6}</th></tr></table>";

        /// <summary>
        /// Nine attribute and text pairs, one for each header column of TimingLogTable.
        /// </summary>
        public const string TimingLogTableRows =
            "<tr><td {0}>{1}</td><td {2}>{3}</td><td {4}>{5}</td><td {6}>{7}</td><td {8}>{9}</td>" +
            "<td {10}>{11}</td><td {12}>{13}</td><td {14}>{15}</td><td {16}>{17}</td></tr>";
    }
}

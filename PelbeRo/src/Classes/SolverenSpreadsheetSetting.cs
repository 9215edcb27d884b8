/*
 * Holds the four licence fields, filled from the first row of a DataSet's first table.
 */
using System.Data;

namespace PelbeRo.Classes
{
    /// <summary>
    /// The licence row of this spreadsheet installation, as SOLVEREN_uspGetLicense returns it.
    /// </summary>
    public class SolverenSpreadsheetSetting
    {
        public string CustomerNumber { get; set; }
        public string CustomerPin { get; set; }
        public string ComputerName { get; set; }
        public string Key { get; set; }

        public SolverenSpreadsheetSetting()
        {
        }

        public SolverenSpreadsheetSetting(DataSet dataset)
        {
            // Throws if the data set has no table or no row. A DBNull column becomes an empty
            // string through ToString.
            DataRow row = dataset.Tables[0].Rows[0];
            CustomerNumber = row["CustomerNumber"].ToString();
            CustomerPin = row["CustomerPin"].ToString();
            ComputerName = row["ComputerName"].ToString();
            Key = row["Key"].ToString();
        }
    }
}

using System;
using System.Windows.Forms;
using LanteNor.Classes;
using NLog;
using PelbeRo;
using PelbeRo.DataService;

namespace Lantalio.Report.Analytics
{
    /// <summary>
    /// Runs a query on one of the user's connections, for Compare.
    /// </summary>
    public class QueryDB
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The query's rows as the JSON of Inspect.DataTable2Json; on an error (no connection of that name, or the
        /// database's own) the error is shown and null is given.
        /// </summary>
        public string QueryDataSet(string connectionName, string query)
        {
            try
            {
                SolverenConnection connection = new SolverenConnectionServiceExcel().GetNewConnectionByName(connectionName);
                if (connection == null)
                {
                    throw new ArgumentException("Connection " + connectionName + " not found!");
                }
                connection.Query = query;
                return Inspect.DataTable2Json(connection.getDbData(true));
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Compare: {0}", ex));
                MessageBox.Show(new LantaLioRibbon.ParentWnd(), ex.Message, "Compare", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
    }
}

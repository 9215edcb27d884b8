using LanteNor.Classes;
using PelbeRo;
using PelbeRo.Classes;

namespace Lantalio.Library.Data
{
    /// <summary>
    /// The system connection of the logged-in user, for the Servers menu's windows.
    /// </summary>
    public class ConnectionDB
    {
        private ConnectionDB(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }

        /// <summary>
        /// The add-in's login to SolverenSystem; null, after saying so, when nobody is logged in.
        /// </summary>
        public static ConnectionDB GetInstance()
        {
            SolverenAdminConnection login = Globals.PelbeRo.AdminConnection;
            if (login == null)
            {
                TraceInfo.MessageBoxShow("Nobody is logged in to SolverenSystem: log in first.", "SolverenSystem", "OK");
                return null;
            }
            return new ConnectionDB(login.Username);
        }
    }
}

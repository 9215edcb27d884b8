using System;
using System.Windows.Forms;
using Lantalio.Report.Reporting;
using Microsoft.Office.Tools.Ribbon;
using NLog;

namespace PelbeRo;

public partial class LantaLioRibbon : RibbonBase
{
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    public LantaLioRibbon()
        : base(Globals.Factory.GetRibbonFactory())
    {
        InitializeComponent();
    }

    /// <summary>
    /// Adapts the active spreadsheet window so Forms dialogs can use it as owner.
    /// </summary>
    public class ParentWnd : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Read on every access, so it follows whichever window is active.
        /// </summary>
        public IntPtr Handle => (IntPtr)Globals.PelbeRo.Application.ActiveWindow.Hwnd;
    }

    /// <summary>
    /// Runs a ribbon action; an error is logged with the action's label and shown to the user.
    /// </summary>
    private static void CommonRun(Action action, string label)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            Log.Error(string.Format("{0}: {1}", label, ex));
            MessageBox.Show(new ParentWnd(), ex.Message, label, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void DoLicense()
    {
        Lantalio.Report.Security.Registration.Register();
    }

    /// <summary>
    /// Opens the converter form that the tag names; what its Convert did is shown once it is closed.
    /// </summary>
    private void Convert(object tag)
    {
        CommonRun(() =>
        {
            using (var form = ConvertAoSForm.Tag.Equals(tag) ? new ConvertAoSForm() : new ConvertForm())
            {
                if (form.ShowDialog(new ParentWnd()) == DialogResult.OK)
                {
                    MessageBox.Show(new ParentWnd(), form.Result, form.Text);
                }
            }
        }, "Convert");
    }

    /// <summary>
    /// Sets the controls from the login to SolverenSystem: the 14 that the designer disables are enabled while a
    /// user is logged in (SolverenSystem Connections also in Local Admin Mode; the Admin menu's dialogs of
    /// SolverenSystem only for an administrator), the Login button reads Logout, and the two mode buttons show their state.
    /// </summary>
    internal void setRepoDBButtons()
    {
        bool loggedIn = Globals.PelbeRo.AdminConnection != null;
        foreach (RibbonButton button in new[] { btnOpenDocument, btnSaveDocument, btnManageDocument, btnLogDb, btnJobs, btnRegisterSpreadsheet })
        {
            button.Enabled = loggedIn;
        }
        bool administrator = loggedIn && Globals.PelbeRo.DbUser.RoleSecurityLevel == LanteNor.Classes.SolverenDbUser.AdministratorSecurityLevel;
        foreach (RibbonButton button in new[] { btnGroups, btnUsers, btnReportRights, btnDimensions, btnAccObj, btnAccObjRights, btnViews })
        {
            button.Enabled = administrator;
        }
        btnRepoDBConnections.Enabled = loggedIn || Globals.PelbeRo.Settings.LocalAdminMode;
        btnLogin.Label = loggedIn ? "Logout" : "Login";
        btnAdminMode.Label = "&Local Admin Mode" + (Globals.PelbeRo.Settings.LocalAdminMode ? " (on)" : "");
        btnDevMode.Label = "Developer Mode" + (Globals.PelbeRo.Settings.DeveloperMode ? " (on)" : "");
    }
}

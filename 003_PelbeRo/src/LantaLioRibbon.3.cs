using System;
using System.Windows.Forms;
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
        throw new NotImplementedException("Register is not implemented yet.");
    }

    private void Convert(string tag)
    {
        throw new NotImplementedException("Convert is not implemented yet.");
    }

    private void setRepoDBButtons()
    {
        throw new NotImplementedException("The system database buttons are not implemented yet.");
    }
}

using System;
using Microsoft.Office.Tools.Ribbon;

namespace PelbeRo;

public partial class LantaLioRibbon : RibbonBase
{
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
}

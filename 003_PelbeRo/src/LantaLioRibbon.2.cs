#define TRACE

namespace PelbeRo
{
    using System;
    using System.Windows.Forms;

    using LanteNor.DataHelpers;
    using LanteNor.DataHelpers.LantaLioFileUtility;
    using LanteNor.Providers.FileSystems;
    using LanteNor.Providers.MetaDataTags;
    using LanteNor.Providers.Domains;
    using LanteNor.Properties;
    using LanteNor.Providers.LantaLioSystems;

    using Microsoft.Identity.Client;
    using Microsoft.Office.Tools.Ribbon;
    using LanteNor.Providers.PersistItems;
    using System.Security.Cryptography;


    public partial class LantaLioRibbon : RibbonBase
    {
        #region General Functions

        /// <summary>
        /// This class allows to allow the windows handle to be given to dialog boxes
        /// </summary>
        public class ParentWnd : IWin32Window
        {
            /// <summary>
            /// Read on every access rather than cached, so a dialog shown later is owned by
            /// whichever spreadsheet window is active at that moment.
            /// </summary>
            public IntPtr Handle
            {
                // Hwnd comes back as an integer and is cast to IntPtr to satisfy IWin32Window;
                // this fails if no workbook window is active.
                get { return (IntPtr)Globals.PelbeRo.Application.ActiveWindow.Hwnd; }
            }
        }
        #endregion

    }
}

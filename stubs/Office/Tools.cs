// Stand-in for Microsoft.Office.Tools and Microsoft.Office.Tools.Excel (the VSTO add-in base): the host creates the
// add-in class, hands it the Excel application, runs its start-up and asks it for its ribbons.
using System;
using System.Collections.Generic;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected Microsoft.Office.Interop.Excel.Application HostApplication { get; private set; }

        public IList<IRibbonExtension> Ribbons { get; } = new List<IRibbonExtension>();

        /// <summary>
        /// What Excel does when it loads the add-in.
        /// </summary>
        public void Start(Microsoft.Office.Interop.Excel.Application application)
        {
            HostApplication = application;
            Initialize();
            InternalStartup();
            Startup?.Invoke(this, EventArgs.Empty);
            foreach (var ribbon in CreateRibbonObjects())
            {
                Ribbons.Add(ribbon);
            }
        }

        public void Stop()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Initialize()
        {
        }

        protected abstract void InternalStartup();

        protected virtual IRibbonExtension[] CreateRibbonObjects() => new IRibbonExtension[0];
    }
}

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory
    {
        public RibbonFactory GetRibbonFactory() => new RibbonFactory();
    }
}

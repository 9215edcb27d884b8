// Stand-in for Microsoft.Office.Tools and Microsoft.Office.Tools.Excel (the VSTO add-in base): the host creates the
// add-in class, hands it the Excel application, runs its start-up and asks it for its ribbons; a task pane is docked in
// Excel's window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase
    {
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected Microsoft.Office.Interop.Excel.Application HostApplication { get; private set; }

        public IList<IRibbonExtension> Ribbons { get; } = new List<IRibbonExtension>();

        public CustomTaskPaneCollection CustomTaskPanes { get; private set; }

        /// <summary>
        /// What Excel does when it loads the add-in.
        /// </summary>
        public void Start(Microsoft.Office.Interop.Excel.Application application)
        {
            HostApplication = application;
            CustomTaskPanes = new CustomTaskPaneCollection(application);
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

    public class CustomTaskPaneCollection : IEnumerable<CustomTaskPane>
    {
        private readonly Microsoft.Office.Interop.Excel.Application _application;
        private readonly List<CustomTaskPane> _panes = new List<CustomTaskPane>();

        internal CustomTaskPaneCollection(Microsoft.Office.Interop.Excel.Application application)
        {
            _application = application;
        }

        /// <summary>
        /// A hidden pane holding the control, docked at the right of Excel's window below its ribbon: before the
        /// control that fills the window (the sheet), so it takes its side from the sheet's room.
        /// </summary>
        public CustomTaskPane Add(UserControl control, string title)
        {
            control.Visible = false;
            control.Dock = DockStyle.Right;
            var window = Control.FromHandle((IntPtr)_application.ActiveWindow.Hwnd);
            if (window != null)
            {
                window.Controls.Add(control);
                var fill = window.Controls.Cast<Control>().FirstOrDefault(c => c.Dock == DockStyle.Fill);
                if (fill != null) window.Controls.SetChildIndex(control, window.Controls.GetChildIndex(fill) + 1);
            }
            _panes.Add(new CustomTaskPane(control));
            return _panes[_panes.Count - 1];
        }

        public IEnumerator<CustomTaskPane> GetEnumerator() => _panes.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CustomTaskPane
    {
        private bool _visible;

        internal CustomTaskPane(UserControl control)
        {
            Control = control;
        }

        public UserControl Control { get; }

        /// <summary>
        /// Whether the pane is shown, also while Excel's window is not.
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            set { Control.Visible = _visible = value; }
        }
    }
}

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory
    {
        public RibbonFactory GetRibbonFactory() => new RibbonFactory();
    }
}

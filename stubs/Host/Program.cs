// Stand-in for Excel: opens a workbook (or a blank one), loads the add-in as Excel does, shows the ribbon and the
// active sheet. Scripted runs: ExcelHost.exe [workbook.xlsx] [--select RANGE | --press CONTROL]... [--save PATH]
// select cells and press the named ribbon controls in order, save the workbook and exit; each dialog the add-in opens
// is printed and answered with its default button.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string workbookPath = null, savePath = null;
            string addInPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelbeRo.dll");
            var steps = new List<Tuple<string, string>>();
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--press":
                    case "--select": steps.Add(Tuple.Create(args[i], args[++i])); break;
                    case "--save": savePath = args[++i]; break;
                    case "--addin": addInPath = args[++i]; break;
                    default: workbookPath = args[i]; break;
                }
            }
            var scripted = steps.Count > 0 || savePath != null;

            System.Windows.Forms.Application.EnableVisualStyles();
            var application = new Excel.Application();
            // The add-in starts before the workbook opens, as in Excel, and sees it open in the window that is already
            // there (the owner of its messages); a scripted run answers the dialogs from then on.
            var addIn = StartAddIn(application, addInPath);
            var form = new HostForm(application, addIn.Ribbons.OfType<RibbonBase>().ToList());
            application.ActiveWindow.Hwnd = (int)form.Handle;
            if (scripted) AnswerDialogs(form, Console.WriteLine);
            if (workbookPath != null) application.Workbooks.Open(workbookPath);
            else application.Workbooks.Add();

            var exitCode = 0;
            if (scripted)
            {
                form.Shown += (s, e) => form.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        foreach (var step in steps)
                        {
                            Console.WriteLine(step.Item1.Substring(2) + " " + step.Item2);
                            if (step.Item1 == "--select") application.ActiveSheet.Range[step.Item2].Select();
                            else if (!form.Press(step.Item2)) exitCode = 1;
                        }
                        if (savePath != null)
                        {
                            application.ActiveWorkbook.SaveAs(savePath);
                            Console.WriteLine("saved " + Path.GetFullPath(savePath));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A step or the save that fails ends the run, as a missing control fails it.
                        Console.WriteLine("failed: " + ex.Message);
                        exitCode = 1;
                    }
                    form.Close();
                }));
            }
            System.Windows.Forms.Application.Run(form);
            addIn.Stop();
            return exitCode;
        }

        /// <summary>
        /// Creates the add-in class of the assembly and runs its start-up, as Excel does.
        /// </summary>
        public static AddInBase StartAddIn(Excel.Application application, string addInPath)
        {
            var assembly = Assembly.LoadFrom(addInPath);
            var addInType = assembly.GetTypes().Single(t => typeof(AddInBase).IsAssignableFrom(t) && !t.IsAbstract);
            var addIn = (AddInBase)Activator.CreateInstance(addInType);
            addIn.Start(application);
            return addIn;
        }

        /// <summary>
        /// For runs without a user: every dialog other than main that opens is reported (title and texts) and
        /// answered with its accept button, or closed when it has none.
        /// </summary>
        public static Timer AnswerDialogs(Form main, Action<string> report)
        {
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                foreach (var dialog in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f != main && f.Visible).ToList())
                {
                    // Mono's message box draws its text instead of holding it in a control.
                    var message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog);
                    report("dialog [" + dialog.Text + "] " + string.Join(" | ", new[] { message as string }.Concat(Texts(dialog)).Where(t => !string.IsNullOrEmpty(t))));
                    dialog.AcceptButton?.PerformClick();
                    if (dialog.Visible) dialog.Close();
                }
            };
            timer.Start();
            return timer;
        }

        private static IEnumerable<string> Texts(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child.Text;
                foreach (var text in Texts(child)) yield return text;
            }
        }
    }
}

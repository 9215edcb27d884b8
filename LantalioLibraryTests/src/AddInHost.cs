namespace Lantalio.Library.Tests;

using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using LanteNor.DataService;
using Microsoft.Office.Tools.Ribbon;
using PelbeRo;
using PelbeRo.DataService;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// One add-in, started in the stand-in Excel as the host starts it, with its files in a new folder; the tests that
/// use it run one at a time.
/// </summary>
internal static class AddInHost
{
    public const string ExampleConnectionString =
        "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=lantalio_example;Uid=lantalio;Pwd=lantalio;";

    public static readonly Excel.Application Application = new Excel.Application();

    public static readonly string Home = Path.Combine(Path.GetTempPath(), "lantalio-test-" + Guid.NewGuid().ToString("N"));

    private static readonly Lazy<ThisAddIn> Started = new Lazy<ThisAddIn>(() =>
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
        Application.Workbooks.Add();
        // Excel's window, which owns the add-in's dialogs.
        Application.ActiveWindow.Hwnd = (int)new System.Windows.Forms.Form().Handle;
        return (ThisAddIn)ExcelHost.Program.StartAddIn(Application, typeof(ThisAddIn).Assembly.Location);
    });

    public static ThisAddIn AddIn => Started.Value;

    /// <summary>
    /// Opens the README's example workbook, with its connection "Example" to PostgreSQL in place.
    /// </summary>
    public static Excel.Workbook OpenExample()
    {
        if (AddIn.Connections.All(c => c.ConnectionName != "Example"))
        {
            AddIn.Connections.Add(SolverenConnectionService.GetSolverenConnection("Example", ExampleConnectionString, "ODBC", "127.0.0.1", "5432", "",
                null, 30, 0, "", "", null, "", ""));
            new SolverenConnectionServiceExcel().SaveConnectionsToFile();
        }
        var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "examples", "Example.xlsx"))) directory = directory.Parent;
        return Application.Workbooks.Open(Path.Combine(directory.FullName, "examples", "Example.xlsx"));
    }

    /// <summary>
    /// Presses a control of the ribbon as the host does; returns the dialogs it opened, each answered with its
    /// default button.
    /// </summary>
    public static List<string> Press(string name)
    {
        var dialogs = new List<string>();
        var control = Control(name);
        using (ExcelHost.Program.AnswerDialogs(null, dialogs.Add))
        {
            if (control is RibbonToggleButton toggle && toggle.Enabled) toggle.Checked = !toggle.Checked;
            Assert.True(control.PerformClick(), name + " is not enabled");
        }
        return dialogs;
    }

    /// <summary>
    /// Every control of the add-in's ribbons, the items of menus included.
    /// </summary>
    public static IEnumerable<RibbonControl> Controls =>
        AddIn.Ribbons.OfType<RibbonBase>().SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => All(g.Items));

    public static RibbonControl Control(string name) => Controls.Single(c => c.Name == name);

    public static IEnumerable<RibbonControl> All(IEnumerable<RibbonControl> controls) =>
        controls.SelectMany(c => c is RibbonMenu menu ? All(menu.Items).Prepend(c) : new[] { c });

    public static List<object[]> Query(string sql)
    {
        using (var connection = new OdbcConnection(ExampleConnectionString))
        using (var command = new OdbcCommand(sql, connection))
        {
            connection.Open();
            var rows = new List<object[]>();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }
    }
}

[CollectionDefinition("AddIn")]
public class AddInCollection
{
}

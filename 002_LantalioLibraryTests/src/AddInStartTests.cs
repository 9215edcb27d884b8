namespace Lantalio.Library.Tests;

using System;
using System.IO;
using System.Linq;
using LanteNor.Classes;
using Microsoft.Office.Tools.Ribbon;
using PelbeRo;
using PelbeRo.Classes;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

public class AddInStartTests
{
    [Fact]
    public void Host_Starts_AddIn_With_Its_Settings_And_Ribbon()
    {
        var home = Path.Combine(Path.GetTempPath(), "lantalio-start-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        var application = new Excel.Application();
        application.Workbooks.Add();

        var addIn = (ThisAddIn)ExcelHost.Program.StartAddIn(application, typeof(ThisAddIn).Assembly.Location);

        SolverenCore.listSeparator.ShouldBe(",");
        TraceInfo.traceInfoImp.ShouldBeOfType<TraceInfoExcel>();
        addIn.DataDirectory.ShouldBe(Path.Combine(home, "Lantalio"));
        File.Exists(Path.Combine(addIn.DataDirectory, "SolverenSetting.xml")).ShouldBeTrue();
        addIn.Settings.ComputerName.ShouldBe(Environment.MachineName);
        addIn.Settings.ConnectionKey.ShouldNotBeEmpty();

        var ribbon = addIn.Ribbons.OfType<LantaLioRibbon>().Single();
        ribbon.Tabs.Single().Label.ShouldBe("Lantalio Report");
        ribbon.Tabs.Single().Groups.SelectMany(g => All(g.Items)).Count(c => !c.Enabled).ShouldBe(14);
    }

    private static System.Collections.Generic.IEnumerable<RibbonControl> All(System.Collections.Generic.IEnumerable<RibbonControl> controls) =>
        controls.SelectMany(c => c is RibbonMenu menu ? All(menu.Items).Prepend(c) : new[] { c });
}

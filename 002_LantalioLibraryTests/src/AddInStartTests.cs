namespace Lantalio.Library.Tests;

using System;
using System.IO;
using System.Linq;
using LanteNor.Classes;
using PelbeRo;
using PelbeRo.Classes;
using Shouldly;
using Xunit;

[Collection("AddIn")]
public class AddInStartTests
{
    [Fact]
    public void Host_Starts_AddIn_With_Its_Settings_And_Ribbon()
    {
        var addIn = AddInHost.AddIn;

        SolverenCore.listSeparator.ShouldBe(",");
        TraceInfo.traceInfoImp.ShouldBeOfType<TraceInfoExcel>();
        addIn.DataDirectory.ShouldBe(Path.Combine(AddInHost.Home, "Lantalio"));
        File.Exists(Path.Combine(addIn.DataDirectory, "SolverenSetting.xml")).ShouldBeTrue();
        addIn.Settings.ComputerName.ShouldBe(Environment.MachineName);
        addIn.Settings.ConnectionKey.ShouldNotBeEmpty();

        var ribbon = addIn.Ribbons.OfType<LantaLioRibbon>().Single();
        ribbon.Tabs.Single().Label.ShouldBe("Lantalio Report");
        ribbon.Tabs.Single().Groups.SelectMany(g => AddInHost.All(g.Items)).Count(c => !c.Enabled).ShouldBe(14);
    }
}

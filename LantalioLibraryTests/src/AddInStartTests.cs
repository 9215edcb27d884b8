namespace Lantalio.Library.Tests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanteNor.Classes;
using PelbeRo;
using PelbeRo.Classes;
using PelbeRo.DataService;
using System.Windows.Forms;
using Shouldly;
using Xunit;

/// <summary>
/// Tests in one xunit collection never run in parallel, so they can share the one add-in and Excel
/// instance.
/// </summary>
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
        // Before any login, 14 controls of the tab are disabled; a control added in a disabled
        // state changes this count.
        ribbon.Tabs.Single().Groups.SelectMany(g => AddInHost.All(g.Items)).Count(c => !c.Enabled).ShouldBe(14);
    }

    [Fact]
    public void A_Connections_File_That_The_Start_Cannot_Read_Is_Not_Saved_Over_By_Admin_Connections()
    {
        AddInHost.OpenExample();
        string path = Path.Combine(AddInHost.AddIn.DataDirectory, "SolverenDBC.xml");
        // Half of the stored XML leaves its root unclosed, so the start cannot read the file.
        string stored = File.ReadAllText(path), cut = stored.Substring(0, stored.Length / 2);
        try
        {
            File.WriteAllText(path, cut);
            // Read again so the service holds the failed read before the Connections dialog opens.
            new SolverenConnectionServiceExcel().ReadConnectionsFromFile();
            List<string> dialogs;
            using (SystemDb.Fill("Connections", find =>
            {
                find("txtName").Text = "New";
                ((Button)find("btnSave")).PerformClick();
                ((Button)find("btnClose")).PerformClick();
            }))
            {
                dialogs = AddInHost.Press("btnConnections");
            }
            // The dialog's Save left the cut text in place, so the unread connections were not
            // lost.
            File.ReadAllText(path).ShouldBe(cut);
            dialogs.ShouldContain(d => d.Contains("The connections file SolverenDBC.xml could not be read, so it is not saved over."));
        }
        finally
        {
            // Restored and read again even on a failed assertion, so later tests in the collection
            // see the stored connections.
            File.WriteAllText(path, stored);
            new SolverenConnectionServiceExcel().ReadConnectionsFromFile();
        }
    }
}

/*
 * Opens the Register and Register Servers dialogs through the ribbon with a random customer number
 * and a fixed PIN. It checks the refusal each returns and the versions or server name shown. It
 * also checks that nothing local or in the system database changed. FillAndPress copies the
 * requested labels into the dictionary before typing and pressing. LicenceRow flattens the stored
 * spreadsheet licence row into one string, so the row can be compared before and after.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PelbeRo;
using PelbeRo.DataService;
using Shouldly;
using Xunit;

/// <summary>
/// Register and Register Servers, pressed as the host presses them, against the licence service stand-in
/// (stubs/License, started by .ci/run), which refuses every call.
/// </summary>
[Collection("AddIn")]
public class RegistrationTests
{
    /// <summary>
    /// One random customer per test class load, so the refusal texts the tests look for name this
    /// run's customer.
    /// </summary>
    private static readonly string Customer = "c" + Guid.NewGuid().ToString("N").Substring(0, 10);

    private static IDisposable FillAndPress(string title, string button, Dictionary<string, string> shown) =>
        SystemDb.Fill(title, find =>
        {
            // The keys are copied to a list before the loop writes values back into the same
            // dictionary.
            foreach (var label in new List<string>(shown.Keys)) shown[label] = find(label).Text;
            find("txtCustomerNumber").Text = Customer;
            find("txtCustomerPin").Text = "1234";
            ((Button)find(button)).PerformClick();
        });

    private static string LicenceRow()
    {
        var row = SolverenSpreadsheetSettingService.GetRepoSpreadsheetSetting(SystemDb.ConnectionString);
        // Returns null when no row is stored, so "no row" before and after also compares equal.
        return row == null ? null : string.Join("|", row.ComputerName, row.CustomerNumber, row.CustomerPin, row.Key);
    }

    [Fact]
    public void Register_Shows_The_Versions_And_The_Refusal_And_Stores_Nothing()
    {
        var settings = AddInHost.AddIn.Settings;
        var file = Path.Combine(AddInHost.AddIn.DataDirectory, SolverenSettingService.FileName);
        // The settings and the raw bytes of the settings file are both captured, so the test
        // proves Register wrote nothing, either in memory or on disk.
        var (before, bytes) = (settings.GetSettings(), File.ReadAllBytes(file));
        var shown = new Dictionary<string, string> { ["lblVersion"] = null, ["lblSystemVersion"] = null };
        using (SystemDb.LogIn())
        using (FillAndPress("Register", "btnUnregister", shown))
        {
            AddInHost.Press("btnRegister").ShouldContain(d => d.Contains("refuses Prod/eor/unregister for customer " + Customer));
            (shown["lblVersion"], shown["lblSystemVersion"]).ShouldBe((typeof(ThisAddIn).Assembly.GetName().Version.ToString(), "6.3.0.0"));
            settings.GetSettings().ShouldBe(before);
            File.ReadAllBytes(file).ShouldBe(bytes);

            // A service that does not answer is an error of Register.
            settings.LicenseService = "http://127.0.0.1:1/";
            // finally restores the configured service address after pointing it at a local port
            // nothing answers on, so later tests are unaffected.
            try
            {
                // An unanswered call shows up as a dialog titled License.
                AddInHost.Press("btnRegister").ShouldContain(d => d.StartsWith("dialog [License]"));
            }
            finally
            {
                settings.LicenseService = before["LicenseService"];
            }
        }
    }

    [Fact]
    public void Register_Servers_Shows_The_Server_And_The_Refusal_And_Keeps_The_Licence_Row()
    {
        var shown = new Dictionary<string, string> { ["lblServerName"] = null };
        using (SystemDb.LogIn())
        {
            // Read under the same login before the dialog opens, to compare with the row
            // afterwards.
            var before = LicenceRow();
            using (FillAndPress("Register Servers", "btnRegister", shown))
            {
                AddInHost.Press("btnRegisterSpreadsheet").ShouldContain(d => d.Contains("refuses Prod/ewr/register for customer " + Customer));
            }
            LicenceRow().ShouldBe(before);
        }
        // Checked after the using block, from the copy the callback made while the dialog was
        // open.
        shown["lblServerName"].ShouldBe("SOLVERENSQL");
    }
}

/*
 * Tests the Function Wizard on the sheet Report, for a function built in an empty cell and for an
 * existing one that is read back, refused and then rewritten. Each test selects the cell, sets up
 * a fill for the wizard window and then presses the Guide button.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Windows.Forms;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// The Function Wizard, opened with the ribbon's button on a cell of the example's sheet Report.
/// </summary>
[Collection("AddIn")]
public class FunctionWizardTests
{
    private readonly Excel.Worksheet _sheet;

    public FunctionWizardTests()
    {
        _sheet = AddInHost.OpenExample().Worksheets["Report"];
        // Excel selects only on the active sheet, so Report must be active for the selections
        // below.
        _sheet.Activate();
    }

    private string Formula(string address) => _sheet.Range[address].Formula;

    /// <summary>
    /// Chooses the function in the list as the user does, so that its panel is shown.
    /// </summary>
    private static void Choose(Func<string, Control> find, string function)
    {
        var list = (ComboBox)find("cbFunction");
        list.Focus();
        // Focus is set before the selection, as it would be for a user's pick.
        list.SelectedItem = function;
    }

    [Fact]
    public void A_Function_Made_In_An_Empty_Cell_Is_Written_There_And_Loads()
    {
        _sheet.Range["H14"].Value2 = "select name, city from customers where id = 2";
        _sheet.Range["A14"].Select();

        string shown = null;
        using (ToolsMenuTests.Fill("Function Wizard", (form, find) =>
        {
            ((RadioButton)find("rbtnOut")).Checked = true;
            // Before any choice the box text is empty and the list holds 13 functions, so this
            // part reads "13". Choosing a function then adds the query area the wizard proposes,
            // which gives "13 $A$1:$A$13".
            shown = find("cbFunction").Text + ((ComboBox)find("cbFunction")).Items.Count;
            Choose(find, "SolverenSingleRecordLoad");
            shown += " " + find("tbQueryArea").Text;
            find("Connection").Text = "Example";
            find("tbQueryArea").Text = "H14";
            find("OutputArea1").Text = "B14";
            find("OutputArea2").Text = "C14";
        }))
        {
            // Exactly one dialog opens during the press.
            AddInHost.Press("btnGuide").ShouldHaveSingleItem();
        }

        shown.ShouldBe("13 $A$1:$A$13");
        // Arguments left unfilled are written as empty slots, up to the full argument list.
        Formula("A14").ShouldBe("=CHOOSE(1,\"SolverenSingleRecordLoad\",,\"Example\",H14,B14,C14,,,,,,,,,)");
        AddInHost.Press("btnUpdateReport").ShouldBeEmpty();
        (_sheet.Range["B14"].Value2, _sheet.Range["C14"].Value2).ShouldBe(("Fjord Foods", "Bergen"));
    }

    [Fact]
    public void A_Cells_Function_Is_Shown_And_Rewritten_Unless_Its_Check_Refuses_It()
    {
        const string formula = "=CHOOSE(1,\"SolverenSingleRecordLoad\",\"1\",\"Example\",H3,B4,C4)";
        _sheet.Range["A4"].Select();
        string shown = null, refusal = null;

        using (ToolsMenuTests.Fill("Function Wizard", (form, find) =>
        {
            shown = string.Join(" ", find("cbFunction").Text, find("Connection").Text, find("tbQueryArea").Text, find("OutputArea2").Text);
            // An empty query area makes the wizard refuse the function, and the cell keeps its old
            // formula.
            find("tbQueryArea").Text = "";
            ((Button)find("btnOK")).PerformClick();
            refusal = find("lblRefusal").Text;
        }))
        {
            AddInHost.Press("btnGuide");
        }
        shown.ShouldBe("SolverenSingleRecordLoad Example H3 C4");
        refusal.ShouldBe("(A4) SolverenSingleRecordLoad: Not all ranges are valid!");
        Formula("A4").ShouldBe(formula);

        // Changing only the second output area rewrites A4: D4 replaces C4, the "1" argument
        // stays, and empty slots fill the rest.
        using (ToolsMenuTests.Fill("Function Wizard", (form, find) => find("OutputArea2").Text = "D4"))
        {
            AddInHost.Press("btnGuide");
        }
        Formula("A4").ShouldBe("=CHOOSE(1,\"SolverenSingleRecordLoad\",\"1\",\"Example\",H3,B4,D4,,,,,,,,,)");
    }
}

/*
 * Tests the EOX4-to-EOX6 conversion on the sheet Convert of a second workbook kept beside the
 * example. Each test opens the example first, which also puts the connection Example in place,
 * then drives the Convert window through a fill callback that runs while the ribbon button is
 * pressed. The first test goes from preview to convert, runs Update Report, then previews again.
 * The theory calls one cell's converter directly and compares the rewritten formula with the
 * expected text.
 */
namespace Lantalio.Library.Tests;

using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelbeRo.Converters.LantaLioSystems;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// Tools > Convert EOX4 to EOX6 on the example workbook Convert.xlsx (README): one cell of each old function.
/// </summary>
[Collection("AddIn")]
public class ConvertTests
{
    /// <summary>
    /// The example is opened only for its folder and its connection; Convert.xlsx must lie in that
    /// same folder.
    /// </summary>
    private readonly Excel.Worksheet _sheet = AddInHost.Application.Workbooks
        .Open(Path.Combine(Path.GetDirectoryName(AddInHost.OpenExample().FullName), "Convert.xlsx")).Worksheets["Convert"];

    /// <summary>
    /// Presses Convert; in its window, clicks the named buttons in order and returns the preview's text.
    /// </summary>
    private static string PressConvert(params string[] buttons)
    {
        // Stays null when no button name is given.
        string preview = null;
        using (ToolsMenuTests.Fill("Convert EOX4 to EOX6", (form, find) =>
        {
            foreach (var button in buttons)
            {
                ((Button)find(button)).PerformClick();
                // Read after every click, so the text returned is the one left by the last button.
                preview = find("txtPreview").Text;
            }
            if (form.Visible) form.Close();
        }))
        {
            // The fill is set up before this press opens the window and is disposed right after
            // the press.
            AddInHost.Press("btnConvert");
        }
        return preview;
    }

    [Fact]
    public void Preview_Lists_The_Old_And_New_Formulas_And_Convert_Writes_Them_For_Load_Data()
    {
        var preview = PressConvert("btnPreview");

        // Preview counts the ten old formulas on the sheet but writes nothing, as the unchanged
        // formula in A3 shows.
        preview.ShouldStartWith("To convert on sheet Convert: 10 formulas.");
        preview.ShouldContain("Convert!A8  =LantaLioMatrixExport(");
        preview.ShouldContain("    -> =CHOOSE(1,\"SolverenColumnReplaceLoad\",,\"EXAMPLE\",J3,B3:B5,)");
        preview.ShouldContain("!!!Warning you have to adjust this dimension: UserKey = \"Department\"");
        ((string)_sheet.Range["A3"].Formula).ShouldBe("=LantaLioColReplaceExport(\"Example\",J3,B3:B5)");

        // Convert reports the same count and leaves A15, for instance, as a CHOOSE call naming the
        // new function.
        PressConvert("btnConvert").ShouldStartWith("Converted on sheet Convert: 10 formulas.");
        ((string)_sheet.Range["A15"].Formula).ShouldStartWith("=CHOOSE(1,\"SolverenMatrixMultiLoad\"");
        // The converted formulas must load without any dialog; the values checked below come from
        // this update.
        AddInHost.Press("btnUpdateReport").ShouldBeEmpty();

        ((object[,])_sheet.Range["B3:B5"].Value2).ShouldBe(new object[,] { { "Nordic Boats" }, { "Fjord Foods" }, { 3.0 } });
        ((object[,])_sheet.Range["C9:D11"].Value2).ShouldBe(new object[,] { { 1200.5, 980.0 }, { 450.25, "0" }, { "0", 2200.0 } });
        ((object[,])_sheet.Range["C17:F17"].Value2).ShouldBe(new object[,] { { 1200.5, 1.0, 980.0, 1.0 } });
        ((object)_sheet.Range["C26"].Value2).ShouldBe(60.0);
        ((object)_sheet.Range["D23"].Value2).ShouldBeNull();
        // A second preview finds no old function left on the sheet.
        PressConvert("btnPreview").ShouldStartWith("Nothing to convert on sheet Convert.");
    }

    /// <summary>
    /// InQuery and InUserKeys keep the text around the call; MatrixExport and Matrix map their options; DrillDown
    /// spreads its range lists over its fixed and target cell slots.
    /// </summary>
    [Theory]
    [InlineData("J3", "=\"select id, name from customers where id \"&CHOOSE(1,\"SolverenInQuery\",,\"EXAMPLE\",J6,\"NUMERIC\",)&\" order by id\"")]
    [InlineData("H35", "=\"select code from accobj where code \"&CHOOSE(1,\"SolverenInPermission\",,\"Department\",\"code\",\"TEXT\")")]
    [InlineData("A8", "=CHOOSE(1,\"SolverenMatrixLoad\",,\"EXAMPLE\",J8,B9:B11,C8:D8,,,\"ROWS\",,,\"VERTICALNOMATCH\",,2,\"MATCH\",\"ALWAYS\")")]
    [InlineData("A40", "=CHOOSE(1,\"SolverenDrillDown\",,C9:D11,B9:B11,C8:D8,\"\",\"SALES\",B8,C8,,,,,,,,,E1,F1,,,,,,,,,\"\")",
        "=LantaLioDrillDown(\"\",\"Sales\",LantaLioRangeList(E1,F1),B9:B11,C8:D8,C9:D11,LantaLioRangeList(B8,C8),,)")]
    [InlineData("A40", "=CHOOSE(1,\"SolverenDrillDown\",,C9:D11,B9:B11,C8:D8,\"\",\"SALES\",B8,C8,,,,,,,,,E1,,,,,,,,,,\"\")",
        "=LantaLioDrillDown(\"\",\"Sales\",E1,B9:B11,C8:D8,C9:D11,LantaLioRangeList(B8,C8),,)")]
    [InlineData("A15", "=CHOOSE(1,\"SolverenMatrixMultiLoad\",,\"EXAMPLE\",J15,B17:B18,C15:F16,,,\"ROWSANDCOLUMNS\",,,,,,,\"DATA\",,\"INROWREF\")",
        "=LantaLioMatrix(\"Example\",J15,B17:B18,C15:F16,H15:H17,EmptyColumns:EmptyRows,,,,,,,,,ShowZeroOnData)")]
    public void A_Converter_Maps_Its_Arguments_By_Its_Own_Rule(string cell, string formula, string old = null)
    {
        // Overwrites the cell before converting, so that A40 can be tried with two forms of the
        // old call. With LantaLioRangeList(E1,F1) the targets take the first two of ten target
        // slots, which come after ten fixed slots (B8, C8 and eight empty ones). With E1 alone,
        // only the first target slot is filled.
        if (old != null) _sheet.Range[cell].Formula = old;
        // Exactly one converter found on the sheet must stand at that address; Single throws
        // otherwise.
        LantaLioFunction.FindConverters(_sheet).Single(c => c.FunctionAddress == cell).Convert(false);

        ((string)_sheet.Range[cell].Formula).ShouldBe(formula);
    }
}

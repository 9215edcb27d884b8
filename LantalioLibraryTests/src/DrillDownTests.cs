/*
 * Tests the drill actions. Each test selects a cell on a sheet of the example, presses a drill
 * button and then reads the active sheet, where the drill leaves its result. The returned dialog
 * messages show whether the cell was refused.
 */
namespace Lantalio.Library.Tests;

using System.Collections.Generic;
using System.Linq;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// Drill Down and Drill to Pivot Table, pressed as the host presses them, on the loaded values of the example's sheets
/// Loads and Drill (README).
/// </summary>
[Collection("AddIn")]
public class DrillDownTests
{
    private readonly Excel.Workbook _workbook = AddInHost.OpenExample();

    private static Excel.Worksheet Active => AddInHost.Application.ActiveSheet;

    /// <summary>
    /// Flattens a block row by row, so A1:C3 gives the three cells of the first row, then those of
    /// the second row, and so on.
    /// </summary>
    private static object[] Cells(string address) => ((object[,])Active.Range[address].Value2).Cast<object>().ToArray();

    private List<string> Press(string sheet, string cell, string control)
    {
        // The selection decides which value is drilled.
        _workbook.Worksheets[sheet].Range[cell].Select();
        return AddInHost.Press(control);
    }

    [Fact]
    public void Drill_Down_Pastes_The_Rows_Behind_The_Value_To_A_New_Sheet()
    {
        Press("Loads", "D23", "btnDrillDown2").ShouldBeEmpty();

        Cells("A1:C3").ShouldBe(new object[] { "customer_id", "month", "amount", 1, 2, 980.00m, null, null, null });
    }

    [Fact]
    public void Drill_Down_Goes_To_The_Sheet_That_A_SolverenDrillDown_Names_With_Its_Extra_Fields()
    {
        Press("Drill", "E4", "btnDrillDown2").ShouldBeEmpty();
        // Drilling the same cell twice must reuse the sheet Sales, not add a second one.
        Press("Drill", "E4", "btnDrillDown2").ShouldBeEmpty();

        _workbook.Worksheets.Count(s => s.Name == "Sales").ShouldBe(1);
        Active.Name.ShouldBe("Sales");
        Cells("A1:C4").ShouldBe(new object[] { "customer_id", "month", "amount", 1, 1, 1200.50m, 1, 2, 980.00m, null, null, null });
        Cells("E1:F2").ShouldBe(new object[] { "Customer", 1.0, "Month", "1+2" });
    }

    [Fact]
    public void A_Cell_Outside_Every_Load_Function_Or_Without_Its_Key_Is_Told_So()
    {
        var sheets = _workbook.Worksheets.Count;
        // Clearing the key in B5 leaves C5 without its key, so C5 is refused just like H10, which
        // no function covers.
        _workbook.Worksheets["Drill"].Range["B5"].Value2 = null;

        Press("Drill", "H10", "btnDrillDown2").Single().ShouldContain("No load function has H10 in its output.");
        Press("Drill", "C5", "btnDrillDown2").Single().ShouldContain("No load function has C5 in its output.");

        // Refused drills add no sheet.
        _workbook.Worksheets.Count.ShouldBe(sheets);
        Press("Drill", "C4", "btnDrillDown2").ShouldBeEmpty();
        Cells("A1:C2").ShouldBe(new object[] { "customer_id", "month", "amount", 1, 1, 1200.50m });
    }

    [Fact]
    public void Drill_To_Pivot_Table_Populated_Sums_The_Rows_By_The_Default_Fields()
    {
        Press("Drill", "E4", "btnDrillToPivotPopulated").ShouldBeEmpty();

        // Customer 1's amounts of 1200.5 and 980.0 in months 1 and 2 sum to the totals of 2180.5.
        Cells("A3:D6").ShouldBe(new object[]
        {
            "Sum of amount", "month", null, null,
            "customer_id", 1, 2, "Grand Total",
            1, 1200.5, 980.0, 2180.5,
            "Grand Total", 1200.5, 980.0, 2180.5
        });
    }

    [Fact]
    public void Drill_To_Pivot_Table_Empty_Places_No_Field()
    {
        Press("Drill", "E4", "btnDrillToPivotEmpty").ShouldBeEmpty();

        var pivot = (Excel.PivotTable)Active.PivotTables(1);
        new[] { "customer_id", "month", "amount" }.Select(f => ((Excel.PivotField)pivot.PivotFields(f)).Orientation)
            .ShouldAllBe(o => o == Excel.XlPivotFieldOrientation.xlHidden);
        // With no field placed, the sheet shows no cells at all.
        Active.UsedCells.ShouldBeEmpty();
    }
}

/*
 * Tests the Excel sheet layer of the add-in. Each test writes formulas and values into a fresh
 * sheet through Excel interop, calls a SolverenSpreadSheetExcel method, and then reads back cell
 * values, hidden rows and hidden columns. The constructor takes the add-in's single spreadsheet
 * object from AddInHost and points it at the active sheet of a newly added workbook. Each test
 * therefore works on its own empty sheet while sharing one add-in. The xUnit collection "AddIn"
 * keeps these tests from running in parallel with the other classes in that collection.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using LanteNor.Classes;
using LanteNor.Providers.LantaLioSystems;
using PelbeRo;
using PelbeRo.Classes;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// The Excel sheet layer (SolverenSpreadSheetExcel, SolverenRangeExcel) on the stand-in's sheets, with the add-in
/// started as the host starts it.
/// </summary>
[Collection("AddIn")]
public class SheetLayerTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own new workbook and sheet
    /// here.
    /// </summary>
    private readonly Excel.Worksheet _sheet;
    private readonly SolverenSpreadSheetExcel _spreadSheet;

    public SheetLayerTests()
    {
        _spreadSheet = AddInHost.AddIn.SolverenSpreadSheet;
        var workbook = AddInHost.Application.Workbooks.Add();
        _sheet = workbook.ActiveSheet;
        // The shared spreadsheet object is redirected here so that every call below acts on this
        // test's sheet rather than on the sheet it held before.
        _spreadSheet.setWorksheet(_sheet);
    }

    /// <summary>
    /// Empty cells read as null, which the tuple assertions compare against.
    /// </summary>
    private object Cell(string address) => _sheet.Range[address].Value2;

    /// <summary>
    /// The row is the sheet's 1-based row number.
    /// </summary>
    private bool RowHidden(int row) => _sheet.HiddenRows.Contains(row);

    [Fact]
    public void FindFunctions_Finds_Each_Function_With_Its_Arguments_And_Address()
    {
        // CHOOSE(1, name, ...) evaluates to the name, while the whole argument list stays in the
        // formula text for FindFunctions to parse.
        var formulas = new Dictionary<string, string>
        {
            ["A1"] = "=CHOOSE(1,\"SolverenSingleRecordLoad\",\"1\",\"Db\",H1,H2,H3,H4,H5,H6)",
            ["A2"] = "=CHOOSE(1,\"SolverenListSummation\",\"1\",H1:H5,\"A\",\"s\",I1:J5)",
            ["A3"] = "=CHOOSE(1,\"SolverenActiveUser\",\"1\",H7)",
            ["A4"] = "=CHOOSE(1,\"SolverenEnvironment\",\"1\",H8)",
            ["A5"] = "=CHOOSE(1,\"SolverenWorkbookAndSheet\",\"1\",H9)",
            ["A6"] = "=CHOOSE(1,\"SolverenInputCalendar\",\"1\",H10,\"Date\",H11)",
            ["A7"] = "=CHOOSE(1,\"SolverenInputFilterMulti\",\"1\",\"Db\",H12,H13,\"Pick\")",
            ["A8"] = "=CHOOSE(1,\"SolverenListImport\",\"1\",\"Db\",H14,H15:J20)",
            ["A9"] = "=CHOOSE(1,\"SolverenSinglePictureStore\",\"1\",\"Db\",H21,H22,\"dbo.Pic\")",
        };
        foreach (var formula in formulas) _sheet.Range[formula.Key].Formula = formula.Value;
        // B1 holds a function name only as plain text and B2 holds an ordinary formula, so the
        // exact name list below also proves that neither is picked up.
        _sheet.Range["B1"].Value2 = "SolverenActiveUser is text here";
        _sheet.Range["B2"].Formula = "=SUM(H1:H5)";

        // A null address with the check on scans the whole sheet, and the results come back in
        // cell order A1 to A9.
        var found = _spreadSheet.FindFunctions(null, true);

        found.Select(f => f.FunctionName).ShouldBe(new[]
        {
            "SolverenSingleRecordLoad", "SolverenListSummation", "SolverenActiveUser", "SolverenEnvironment", "SolverenWorkbookAndSheet",
            "SolverenInputCalendar", "SolverenInputFilterMulti", "SolverenListImport", "SolverenSinglePictureStore"
        });
        found.Select(f => f.FunctionAddress).ShouldBe(formulas.Keys);
        // Every found function carries its sheet name, a passed argument check and the spreadsheet
        // object that found it.
        found.ShouldAllBe(f => f.WorkSheetName == _sheet.Name && f.CheckOfArguments && f.SolverenSpreadSheet == _spreadSheet);
        // The Idx properties index into ArgumentList, whose entries keep their formula text, so a
        // string literal keeps its quotes, as the third check shows.
        found[0].ArgumentList[found[0].IdxQueryArea].ShouldBe("H1");
        found[1].ArgumentList[found[1].IdxSummationRange].ShouldBe("I1:J5");
        found[8].ArgumentList[found[8].IdxUdtName].ShouldBe("\"dbo.Pic\"");
        // The SolverenApi formula is added after the scan, with an empty second argument, and is
        // then found by its own address with the check off.
        _sheet.Range["C20"].Formula = "=CHOOSE(1,\"SolverenApi\",\"\",\"Api\",H30,H31:J40)";
        var api = _spreadSheet.FindFunctions("C20", false).Single();
        (api.FunctionName, api.ArgumentList[api.IdxPrintArea]).ShouldBe(("SolverenApi", "H31:J40"));

        // A multi-cell address limits the scan to that range.
        _spreadSheet.FindFunctions("A3:A4", false).Select(f => f.FunctionName).ShouldBe(new[] { "SolverenActiveUser", "SolverenEnvironment" });
        // An empty address with SelectionFunctionType returns only the calendar and the multi
        // filter among the sheet's functions.
        _spreadSheet.FindFunctions("", AProviderFunction.SelectionFunctionType).Select(f => f.FunctionName)
            .ShouldBe(new[] { "SolverenInputCalendar", "SolverenInputFilterMulti" });

        // With the check on, a function whose ranges are not valid is refused.
        _sheet.Range["A10"].Formula = "=CHOOSE(1,\"SolverenListImport\",\"1\",\"Db\",NOTARANGE,H15:J20)";
        // NOTARANGE is not a valid range, so the checked scan throws, while the unchecked scan
        // below still returns the one function.
        Should.Throw<ArgumentException>(() => _spreadSheet.FindFunctions("A10", true));
        _spreadSheet.FindFunctions("A10", false).Count.ShouldBe(1);
    }

    [Fact]
    public void Ranges_Resolve_Addresses_Sheets_And_Relative_Cells()
    {
        // A second sheet whose name has a space tests quoted sheet references.
        var other = _sheet.Parent.Worksheets.Add();
        other.Name = "Other sheet";
        other.Range["C3"].Value2 = "there";
        _sheet.Range["B12"].Value2 = 5d;

        _spreadSheet.get_Range("B12").GetAddress().ShouldBe("$B$12");
        // The row and column overload takes row 12 and column 2, which is B12.
        // GetCellValueAsString is 1-based within the range and gives the number 5 as "5".
        _spreadSheet.get_Range(12, 2).GetCellValueAsString(1, 1).ShouldBe("5");
        // The quoted prefix selects the other sheet. B2:D4 starts at row 2, column 2 and spans 3
        // by 3, so its cell (2,2) is C3.
        var range = _spreadSheet.get_Range("'Other sheet'!B2:D4");
        range.GetSheetName().ShouldBe("Other sheet");
        (range.Row(), range.Column(), range.RowsCount(), range.ColumnsCount()).ShouldBe((2, 2, 3, 3));
        (range.startingRow, range.startingColumn).ShouldBe((0, 0));
        range.GetCellValueAsString(2, 2).ShouldBe("there");
        // Get_range resolves an address relative to the range: B2 inside B2:D4 lands one row and
        // one column past the range's start, on C3.
        range.Get_range("B2").GetAddress().ShouldBe("$C$3");
        // Two ranges combine as the rows of the first with the columns of the second: rows 5-7 and
        // columns C-E give C5:E7.
        _spreadSheet.get_Range(_spreadSheet.get_Range("A5:A7"), _spreadSheet.get_Range("C1:E1")).GetAddress().ShouldBe("$C$5:$E$7");

        // An unknown sheet, a bare name and an empty string are rejected; the second argument
        // decides whether an empty string is accepted instead.
        _spreadSheet.IsValidExcelRange("A1:B2", false).ShouldBeTrue();
        _spreadSheet.IsValidExcelRange("'Other sheet'!A1", false).ShouldBeTrue();
        _spreadSheet.IsValidExcelRange("Missing!A1", false).ShouldBeFalse();
        _spreadSheet.IsValidExcelRange("ABC", false).ShouldBeFalse();
        _spreadSheet.IsValidExcelRange("", false).ShouldBeFalse();
        _spreadSheet.IsValidExcelRange("", true).ShouldBeTrue();
    }

    [Fact]
    public void ListSummation_Writes_Sums_At_Printout_Rows()
    {
        // Trigger markers in A1:A5, numbers in B1:C5: rows 1 and 2 are summed into row 3, row 4 into row 5.
        _sheet.Range["A1:A5"].Value2 = new object[,] { { "A" }, { "A" }, { "S" }, { "A" }, { "S" } };
        // Rows 3 and 5 have no numbers, so the sums written there are the only values those rows
        // get.
        _sheet.Range["B1:C5"].Value2 = new object[,] { { 1d, 10d }, { 2d, 20d }, { null, null }, { 4d, 40d }, { null, null } };
        _sheet.Range["D1"].Formula = "=CHOOSE(1,\"SolverenListSummation\",\"1\",A1:A5,\"A\",\"S\",B1:C5)";

        // Run with null arguments writes each group's sums on its S row: B3 = 1+2 = 3 and C3 =
        // 10+20 = 30, then the group restarts, so B5 = 4 and C5 = 40.
        _spreadSheet.FindFunctions("D1", true).Single().Run(null, null);

        Convert.ToDouble(Cell("B3")).ShouldBe(3d);
        Convert.ToDouble(Cell("C3")).ShouldBe(30d);
        Convert.ToDouble(Cell("B5")).ShouldBe(4d);
        Convert.ToDouble(Cell("C5")).ShouldBe(40d);
    }

    /// <summary>
    /// Two records with a string column and a decimal column; the tests expect the amounts to read
    /// back as decimals.
    /// </summary>
    private static DataTable Table()
    {
        var table = new DataTable();
        table.Columns.Add("Name", typeof(string));
        table.Columns.Add("Amount", typeof(decimal));
        table.Rows.Add("a", 1m);
        table.Rows.Add("b", 2m);
        return table;
    }

    [Fact]
    public void SetRangeValue2_Writes_By_Orientation_And_Hides_The_Trailing_Part()
    {
        // Vertical with a header row in a 5-row area: rows past the data are hidden.
        _sheet.Range["B6"].Value2 = "old";
        // B2:C6 has five rows. With the header flag true, the header fills row 2 and the records
        // fill rows 3-4, so rows 5-6 are hidden and the old B6 value is cleared.
        _spreadSheet.SetRangeValue2(Table(), "B2:C6", "\"ROWS\"", AProviderFunction.VerticalArg, true, null);
        (Cell("B2"), Cell("C2"), Cell("B3"), Cell("C4"), Cell("B6")).ShouldBe(("Name", "Amount", "a", 2m, null));
        new[] { 2, 3, 4 }.ShouldAllBe(r => !RowHidden(r));
        new[] { 5, 6 }.ShouldAllBe(r => RowHidden(r));

        // Horizontal: each record is a column; columns past the data are hidden.
        _spreadSheet.SetRangeValue2(Table(), "B10:F11", "\"COLUMNS\"", AProviderFunction.HorizontalArg, false, null);
        (Cell("B10"), Cell("B11"), Cell("C10"), Cell("C11")).ShouldBe(("a", 1m, "b", 2m));
        _sheet.HiddenColumns.OrderBy(c => c).ShouldBe(new[] { 4, 5, 6 });

        // Horizontal with mapped headers clears and writes right of the header column, inside the area only.
        _sheet.Range["B20:B21"].Value2 = new object[,] { { "Amount" }, { "Name" } };
        _sheet.Range["C21"].Value2 = "old";
        _sheet.Range["F20"].Value2 = "outside";
        // The existing labels in B20:B21 choose each field's row, so Amount goes to row 20 and
        // Name to row 21, with records from column C. F20 lies outside B20:D24 and stays as it
        // was.
        _spreadSheet.SetRangeValue2(Table(), "B20:D24", "", AProviderFunction.HorizontalArg, false, new List<string> { "Amount", "Name" });
        (Cell("C20"), Cell("C21"), Cell("D21"), Cell("F20")).ShouldBe((1m, "a", "b", "outside"));

        // The array form: rowCount items along the orientation, the rest hidden.
        _spreadSheet.SetRangeValue2(new object[,] { { 1d }, { 2d } }, "H30:H33", "\"TRUE\"", AProviderFunction.VerticalArg, 2);
        (Cell("H30"), Cell("H31"), RowHidden(31), RowHidden(32), RowHidden(33)).ShouldBe((1d, 2d, false, true, true));
    }

    [Fact]
    public void SetRangeValue2_Hides_Only_Past_The_Data_With_A_Header_Map_An_Exact_Fit_Or_No_Table()
    {
        // Vertical with mapped headers in B40:C40, not printed: the data takes rows 41-42, rows 43-45 are hidden.
        _sheet.Range["B40:C40"].Value2 = new object[,] { { "Name", "Amount" } };
        // The mapped header stays in row 40, so the records take rows 41-42 and the remaining rows
        // 43-45 are hidden.
        _spreadSheet.SetRangeValue2(Table(), "B40:C45", "\"ROWS\"", AProviderFunction.VerticalArg, false, new List<string> { "Name", "Amount" });
        (Cell("B42"), RowHidden(42), RowHidden(43), RowHidden(45)).ShouldBe(("b", false, true, true));

        // A printed header and the data fill the area: nothing is hidden.
        _spreadSheet.SetRangeValue2(Table(), "B50:C52", "\"ROWS\"", AProviderFunction.VerticalArg, true, null);
        (Cell("B52"), RowHidden(52), RowHidden(53)).ShouldBe(("b", false, false));

        // Horizontal with mapped headers in B60:B61, in an area wider than tall: the data takes columns C-D, the
        // old value in F61 is cleared and columns E-F are hidden.
        _sheet.Range["B60:B61"].Value2 = new object[,] { { "Amount" }, { "Name" } };
        _sheet.Range["F61"].Value2 = "old";
        // Column B holds the labels and the records take C-D, so E-F (columns 5 and 6) are cleared
        // and hidden.
        _spreadSheet.SetRangeValue2(Table(), "B60:F61", "\"COLUMNS\"", AProviderFunction.HorizontalArg, false, new List<string> { "Amount", "Name" });
        (Cell("D61"), Cell("F61")).ShouldBe(("b", null));
        _sheet.HiddenColumns.OrderBy(c => c).ShouldBe(new[] { 5, 6 });

        // No table: the area is cleared and hidden as for an empty one.
        _sheet.Range["H70"].Value2 = "old";
        // A null table is treated like a table with no rows.
        _spreadSheet.SetRangeValue2(null, "H70:H72", "\"ROWS\"", AProviderFunction.VerticalArg, false, null);
        (Cell("H70"), RowHidden(70), RowHidden(72)).ShouldBe((null, true, true));
    }

    [Fact]
    public void SetTextToRange_Writes_Each_Piece_As_Text_Quotes_Included()
    {
        // Splitting on ";" gives two pieces for three cells. The quotes stay inside the text,
        // "007" keeps its leading zeros, and B4 gets nothing.
        _spreadSheet.SetTextToRange("B2:B4", "say \"hi\";007", new[] { ";" });
        (Cell("B2"), Cell("B3"), Cell("B4")).ShouldBe(("say \"hi\"", "007", null));
    }

    [Fact]
    public void Cell_Writes_Clears_And_Hide_Reach_The_Right_Cells()
    {
        _spreadSheet.SetCellValue2(7d, "C3");
        // The array is written with E5 as its top-left cell, so it fills E5:F6.
        _spreadSheet.SetCellValue2(new object[,] { { 1d, 2d }, { 3d, 4d } }, "E5", 0);
        // The CellAddress from $B$2 with 1 and 2 resolves to D3, one row down and two columns
        // right.
        _spreadSheet.SetCellValue2("x", new CellAddress("$B$2", 1, 2));
        (Cell("C3"), Cell("E5"), Cell("F6"), Cell("D3")).ShouldBe((7d, 1d, 4d, "x"));
        // The values are joined row by row with the separator: 1;2;3;4.
        _spreadSheet.GetRangeValue2("E5:F6", ";", false).ShouldBe("1;2;3;4");

        _sheet.Range["G1"].Formula = "=E5+F6";
        _sheet.Range["G2"].Value2 = 5d;
        // Only constants are cleared: G1's formula stays and G2's 5 goes.
        _spreadSheet.SetRangeClearOnlyConstants("G1:G2");
        (_sheet.Range["G1"].Formula, Cell("G2")).ShouldBe(("=E5+F6", null));
        // E5:E6 clears column E only, so F5 keeps its 2.
        _spreadSheet.SetRangeClearContents("E5:E6");
        (Cell("E5"), Cell("F5")).ShouldBe((null, 2d));

        // The flags pair in order with the area's rows and columns: row 10 and column C are
        // hidden, while row 11 and column B are not.
        _spreadSheet.Hide(new[] { true, false }, new[] { false, true }, "B10:C11");
        (RowHidden(10), RowHidden(11), _sheet.HiddenColumns.Contains(2), _sheet.HiddenColumns.Contains(3)).ShouldBe((true, false, false, true));

        // The headers go to row 1 and the data below them on a new sheet, which becomes the active
        // sheet.
        _spreadSheet.PasteDataToNewSheet(new object[,] { { 1d, "a" } }, new object[,] { { "N", "T" } });
        var pasted = AddInHost.Application.ActiveSheet;
        pasted.ShouldNotBe(_sheet);
        (pasted.Range["A1"].Value2, pasted.Range["B2"].Value2).ShouldBe(("N", "a"));
    }

    /// <summary>
    /// A 2x2 output area B2:C3 (keys in A2:A3, headers in B1:C1).
    /// </summary>
    private void CopyValues(object[,] data, int[,] markers, string operation, string showZero, int? round, string hideEmpty = "")
    {
        // Every call writes the same 2x2 area, so within one test a later call sees the values
        // left by earlier ones.
        _spreadSheet.CopyValuesToSheet(_spreadSheet.get_Range("A2:A3"), _spreadSheet.get_Range("B1:C1"), 2, 2, data, markers,
            operation, hideEmpty, showZero, round, true, null);
    }

    [Fact]
    public void CopyValuesToSheet_Combines_Rounds_Zeroes_And_Hides()
    {
        // Adding to the old value, rounding decimals from the database.
        _sheet.Range["B2"].Value2 = 1d;
        // Adding to B2's 1 gives 3.3456, which rounds to 3.35. C2 has no old value and gets 7.126
        // rounded to 7.13. The cells marked 0 in row 3 are not checked here.
        CopyValues(new object[,] { { 2.3456m, 7.126m }, { 0m, null } }, new[,] { { 1, 1 }, { 0, 0 } },
            AProviderFunction.AddToExistingValuesArg, AProviderFunction.ShowZeroOnData[1], 2);
        (Cell("B2"), Cell("C2")).ShouldBe((3.35d, 7.13d));

        // A combination that gives no value leaves the cell empty.
        CopyValues(new object[,] { { 2m, 2m }, { 0m, 0m } }, new[,] { { 0, 0 }, { 0, 1 } },
            AProviderFunction.MultiplyExistingByArg, AProviderFunction.ShowZeroOnData[1], 2);
        Cell("C3").ShouldBeNull();

        // Erasing: results replace the area; "never" drops zeros; a row without results is hidden, also when
        // "always" writes 0 there.
        CopyValues(new object[,] { { 0d, 5d }, { 0d, 0d } }, new[,] { { 1, 1 }, { 2, 2 } },
            AProviderFunction.EraseOldValuesArg, AProviderFunction.ShowZeroNever[1], null, "\"ROWS\"");
        (Cell("B2"), Cell("C2"), RowHidden(2), RowHidden(3)).ShouldBe((null, 5d, false, true));
        // Row 3, marked 2 in both calls, stays hidden even though ShowZeroAlways writes its zeros
        // as the text "0".
        CopyValues(new object[,] { { 0d, 5d }, { 0d, 0d } }, new[,] { { 1, 1 }, { 2, 2 } },
            AProviderFunction.EraseOldValuesArg, AProviderFunction.ShowZeroAlways[1], null, "\"ROWS\"");
        (Cell("B3"), Cell("C3"), RowHidden(2), RowHidden(3)).ShouldBe(("0", "0", false, true));
    }

    [Fact]
    public void CopyRepoReportToSheet_Writes_The_Report_And_Styles_Its_Rows()
    {
        var bold = new SolverenRangeStyle { Bold = true };
        var output = new object[,] { { "Head", "H2" }, { "a", 1d }, { "Sum", 1d } };
        // Output fills A1:B3 as three rows. The first marker array puts row 1 under the bold style
        // and the second puts row 3 under italic, and the checks show each style covers whole
        // output rows while row 2 stays plain.
        _spreadSheet.CopyRepoReportToSheet(output, "A1:B3", "", AProviderFunction.VerticalArg, 3, 2,
            new[,] { { 1 } }, new[] { null, bold }, new SolverenRangeStyle[][] { null, null },
            new[,] { { 3 } }, new[] { null, new SolverenRangeStyle { Italic = true } }, new SolverenRangeStyle[][] { null, null },
            new[] { 2 }, new SolverenRangeStyle(), null, _spreadSheet.get_Range("A1:B3"));

        (Cell("A1"), Cell("B2"), Cell("A3")).ShouldBe(("Head", 1d, "Sum"));
        ((bool)_sheet.Range["A1:B1"].Font.Bold, (bool)_sheet.Range["A2"].Font.Bold, (bool)_sheet.Range["B3"].Font.Italic).ShouldBe((true, false, true));
    }
}

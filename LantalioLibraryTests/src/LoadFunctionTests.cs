/*
 * Tests each load function of the sheet Loads by selecting its cell and pressing Run Function. It
 * then reads the written cells, the hidden rows and the logger's match warnings. Several tests
 * first rewrite keys or the formula itself to reach a particular case. In the data the cases read,
 * customer 1 has 1200.5 and 980 in months 1 and 2, customer 2 has 450.25 and customer 3 has 2200.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Collections.Generic;
using System.Linq;
using LanteNor.Classes.SolverenLog;
using LanteNor.DataService;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// The load functions of the example's sheet Loads (README), each run as Run Function runs it, and the rules of
/// matching a query to the keys of a sheet.
/// </summary>
[Collection("AddIn")]
public class LoadFunctionTests
{
    private readonly Excel.Worksheet _sheet = AddInHost.OpenExample().Worksheets["Loads"];

    private object Cell(string address) => _sheet.Range[address].Value2;

    private object[] Cells(string address) => ((object[,])Cell(address)).Cast<object>().ToArray();

    /// <summary>
    /// Runs the function of the cell as Run Function does; returns the match warnings of the run.
    /// </summary>
    private List<string> Run(string cell, string formula = null)
    {
        // A given formula replaces the cell's own formula before the run.
        if (formula != null) _sheet.Range[cell].Formula = formula;
        _sheet.Range[cell].Select();
        // A run must open no dialog.
        AddInHost.Press("btnExecFunc").ShouldBeEmpty();
        // Gathers the warnings of every workbook and sheet run the logger holds.
        return SolverenLogger._workbookRuns.SelectMany(r => r.sheetRuns).SelectMany(s => s._warnings).Select(w => w.Message).ToList();
    }

    [Fact]
    public void List_Load_Writes_The_Rows_Under_Their_Headers_And_Hides_The_Trailing_Rows()
    {
        Run("A3");

        Cells("B3:D4").ShouldBe(new object[] { "id", "name", "city", 1, "Nordic Boats", "Oslo" });
        Cell("C6").ShouldBe("Arctic Air");
        // Row 7, left over below the written rows, is hidden.
        _sheet.HiddenRows.ShouldBe(new[] { 7 });
    }

    [Fact]
    public void Column_Load_Writes_Each_Keys_Value_Beside_It_Warns_Of_A_Missing_And_A_Twice_Matched_Key_And_Times_Its_Rows_And_Matches()
    {
        var warnings = Run("A9");

        // Key 1 stands twice and gets 2180.5 both times. Customer 3 appears on no key, so its row
        // is reported and C12 stays empty.
        Cells("C9:C12").ShouldBe(new object[] { 2180.5, 450.25, 2180.5, null });
        warnings.ShouldBe(new[] { "V duplicate: 1", "V no match: 3" }, ignoreOrder: true);
        // Customer 3's row matches no key: 2 matches of 3 rows, a third unused.
        SolverenLogger.GetTimingsHTML().ShouldMatch("<td >A9</td><td >SolverenColumnLoad</td><td >2</td><td >3</td><td >33[.,]33</td>");
    }

    [Fact]
    public void Row_Load_Writes_Each_Keys_Value_Below_It()
    {
        Run("A15");

        Cells("C16:E16").ShouldBe(new object[] { 1650.75, 3180.0, null });
    }

    [Fact]
    public void Column_Replace_Load_Replaces_Each_Key_By_Its_Value()
    {
        // A key that no row matches keeps its own value rather than being replaced.
        _sheet.Range["B20"].Value2 = 9;

        Run("A18");

        Cells("B18:B20").ShouldBe(new object[] { "Nordic Boats", "Fjord Foods", 9 });
    }

    [Fact]
    public void Matrix_Load_Writes_The_Value_At_Each_Crossing_Of_Its_Keys()
    {
        Run("A22");

        // Crossings without a matching row stay empty.
        Cells("C23:D26").ShouldBe(new object[] { 1200.5, 980.0, 450.25, null, null, 2200.0, null, null });
    }

    [Fact]
    public void Matrix_Multi_Load_Takes_The_Value_Column_That_The_Keys_Name()
    {
        Run("A28");

        Cells("C30:F31").ShouldBe(new object[] { 1200.5, 1.0, 980.0, 1.0, 450.25, 1.0, null, null });
    }

    [Fact]
    public void Grouped_List_Load_Writes_Each_Group_Under_Its_Header_Row()
    {
        Run("A33");

        Cells("B33:E36").ShouldBe(new object[]
        {
            "Bergen", null, null, null,
            null, "Fjord Foods", 1, 450.25m,
            "Oslo", null, null, null,
            null, "Nordic Boats", 1, 1200.50m
        });
        Cells("B39:C39").ShouldBe(new object[] { null, "Arctic Air" });
        _sheet.HiddenRows.ShouldBe(new[] { 40, 41, 42 }, ignoreOrder: true);
    }

    [Fact]
    public void Single_Picture_Load_Places_The_Picture_In_Its_Cell()
    {
        Run("A44");

        // The picture is anchored at B44, and its data begins with the PNG signature.
        _sheet.Shapes.Single().TopLeftCell.get_Address().ShouldBe("$B$44");
        _sheet.Shapes.Single().Data.Take(4).ShouldBe(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' });
    }

    [Fact]
    public void Hyperlink_Sets_The_Links_Of_The_Query_On_Its_Cells()
    {
        Run("A46");

        _sheet.Range["B46:B47"].Hyperlinks.Select(h => h.Address + " " + h.TextToDisplay)
            .ShouldBe(new[] { "https://www.postgresql.org PostgreSQL", "https://www.mono-project.com Mono" });
    }

    [Fact]
    public void Time_Stamp_Writes_The_Time_Of_The_Run()
    {
        // The time is checked only to within a minute of now, to allow for the run's duration.
        Run("A49");

        ((DateTime)Cell("B49")).ShouldBe(DateTime.Now, TimeSpan.FromMinutes(1));
    }

    [Fact]
    public void Info_Set_Brings_Its_Sql_For_The_Loads_That_Use_It()
    {
        // The InfoSet is stored through the logged-in system service under a unique name.
        using (SystemDb.LogIn())
        {
            var name = "Cities " + Guid.NewGuid().ToString("N");
            InfoSetService.InsertUpdateView("admin", "c", 0, name, "", "select name, city\nfrom customers where id = 2", "Example");
            _sheet.Range["A60"].Formula = "=CHOOSE(1,\"SolverenInfoSet\",\"1\",\"" + name + "\",J60:J63)";
            _sheet.Range["A65"].Formula = "=CHOOSE(1,\"SolverenSingleRecordLoad\",\"1\",\"** Use InfoSet **\",J60:J63,B65,C65)";
            _sheet.Activate();

            AddInHost.Press("btnUpdateReport").ShouldBeEmpty();

            // The InfoSet function writes its name and then the SQL line by line down J60:J62.
            Cells("J60:J62").ShouldBe(new object[] { name, "select name, city", "from customers where id = 2" });
            // The load marked Use InfoSet takes its query from that range.
            Cells("B65:C65").ShouldBe(new object[] { "Fjord Foods", "Bergen" });
        }
    }

    [Theory]
    [InlineData("\"VERTICALNOMATCH\"", new[] { "V no match: 3, 2" })]
    [InlineData("\"HORIZONTALMULTIPLEMATCH\"", new string[0])]
    [InlineData("\"HORIZONTALANDVERTICALNOORMULTIPLEMATCH\"", new[] { "H & V duplicate: 1, 1", "H & V no match: 1, 2", "H & V no match: 3, 2" })]
    public void A_Match_Warning_Names_The_Rows_That_Reach_No_Or_Several_Cells_In_Its_Direction(string warning, string[] expected)
    {
        // The row keys become 1, 1, 2 and empty, and the column key D22 is cleared. So key 1 sits
        // on two rows and some query rows find no cell; each warning names a row by its two key
        // values.
        _sheet.Range["B23:B26"].Value2 = new object[,] { { 1 }, { 1 }, { 2 }, { null } };
        _sheet.Range["D22"].Value2 = null;

        var warnings = Run("A22", "=CHOOSE(1,\"SolverenMatrixLoad\",\"1\",\"Example\",J22,B23:B26,C22:D22,,,,,," + warning + ")");

        warnings.ShouldBe(expected, ignoreOrder: true);
    }

    [Fact]
    public void Key_Parts_Add_And_Subtract_The_Rows_They_Match()
    {
        // With customer totals of 2180.5, 450.25 and 2200, "1+2" gives 2630.75. "SUM-3" gives the
        // sum of all, 4830.75, less 2200, again 2630.75. "3-1" gives 2200 − 2180.5 = 19.5.
        _sheet.Range["B9:B12"].Value2 = new object[,] { { "1+2" }, { "SUM-3" }, { "3-1" }, { null } };

        Run("A9");

        Cells("C9:C12").ShouldBe(new object[] { 2630.75, 2630.75, 19.5, null });
    }

    [Theory]
    [InlineData("select 1 as a, 1 as b, 5 as v union all select 2, 2, 100", "1<3-2", "1<3-2", 5.0)]
    [InlineData("select 2.5 as a, 3000000000 as b, 7 as v", 2.5, "2999999999<3000000001", 7.0)]
    public void Keys_Of_Two_Columns_Take_Each_Pair_Of_Their_Parts_Once_And_Match_Any_Number(string query, object first, object second, double expected)
    {
        _sheet.Range["J70"].Value2 = query;
        // The second case needs a key of 3000000000, beyond the Int32 range, and a fractional key
        // of 2.5.
        _sheet.Range["B70:C70"].Value2 = new[,] { { first, second } };

        Run("A70", "=CHOOSE(1,\"SolverenColumnLoad\",\"1\",\"Example\",J70,B70:C70)");

        Cell("D70").ShouldBe(expected);
    }

    [Fact]
    public void Output_Operations_Add_To_Old_Values_And_Else_Erase_Them()
    {
        // Each old value is 100. With ADDTOEXISTING, key 1 gets 100 + 2180.5 = 2280.5, and the
        // unmatched C12 keeps its 100.
        _sheet.Range["C9:C12"].Value2 = new object[,] { { 100.0 }, { 100.0 }, { 100.0 }, { 100.0 } };
        Run("A9", "=CHOOSE(1,\"SolverenColumnLoad\",\"1\",\"Example\",J9,B9:B12,,,,,,,\"ADDTOEXISTING\")");
        Cells("C9:C12").ShouldBe(new object[] { 2280.5, 550.25, 2280.5, 100.0 });

        // Run again without the option, the values are written afresh, and C12, which nothing
        // matches, is erased.
        Run("A9", "=CHOOSE(1,\"SolverenColumnLoad\",\"1\",\"Example\",J9,B9:B12)");
        Cells("C9:C12").ShouldBe(new object[] { 2180.5, 450.25, 2180.5, null });
    }

    [Fact]
    public void Auto_Fill_Writes_The_Querys_Keys_And_Hides_The_Rows_Left_Over()
    {
        // Both key ranges are emptied, so the run must write the keys itself.
        _sheet.Range["B23:D26"].Value2 = null;
        _sheet.Range["C22:D22"].Value2 = null;

        Run("A22", "=CHOOSE(1,\"SolverenMatrixLoad\",\"1\",\"Example\",J22,B23:B26,C22:D22,\"HORIZONTAL AND VERTICAL\",,,\"ROWS\")");

        Cells("C22:D22").ShouldBe(new object[] { 1, 2 });
        Cells("B23:D26").ShouldBe(new object[] { 1, 1200.5, 980.0, 2, 450.25, null, 3, null, 2200.0, null, null, null });
        // Three row keys fill three of the four rows; row 26 is left over and hidden.
        _sheet.HiddenRows.ShouldBe(new[] { 26 });
    }
}

/*
 * Runs the example workbook's store and import functions through the add-in's ribbon buttons
 * against the example PostgreSQL database and checks the rows that land in its tables. It also
 * checks the query parser those stores rely on. A typical test first resets the rows it will read
 * with AddInHost.Query and selects a cell on the Store sheet. It then presses a button by name and
 * expects the returned list of messages to be empty, unless an error is under test. Rows flattens
 * a query result into one string so that expected tables can be written inline.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using LanteNor.Classes;
using LanteNor.DataService;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// The store and import functions of the example's sheet Store, run as the ribbon runs them against the example
/// PostgreSQL database (README).
/// </summary>
[Collection("AddIn")]
public class StoreFunctionTests
{
    /// <summary>
    /// Each test instance opens the example and edits its Store sheet freely.
    /// </summary>
    private readonly Excel.Worksheet _store = AddInHost.OpenExample().Worksheets["Store"];

    /// <summary>
    /// The rows of a query as "a/b/c", joined by spaces; null is "-".
    /// </summary>
    private static string Rows(string sql) => string.Join(" ", AddInHost.Query(sql).Select(row => string.Join("/",
        row.Select(value => value is DBNull ? "-" : value is decimal number ? number.ToString("0.##", CultureInfo.InvariantCulture) : value.ToString()))));

    private void Set(string address, object value) => _store.Range[address].Value2 = value;

    private System.Collections.Generic.List<string> StoreDataSheet()
    {
        _store.Range["A1"].Select();
        // Pressing btnSave stores the whole sheet; the returned list holds the messages, for
        // example the missing-column error checked further down.
        return AddInHost.Press("btnSave");
    }

    [Theory]
    [InlineData("SolverenMatrixImport", "delete from plan where scenario = 'import' or region is null",
        "select coalesce(region, '-'), month, amount from plan where scenario = 'import' or region is null order by 1, 2", "North/1/100 North/2/110 South/1/200")]
    [InlineData("SolverenMatrixStore", "delete from plan where scenario = 'store'",
        "select region, month, amount from plan where scenario = 'store' order by 1, 2", "East/1/300 East/2/310 West/1/400 West/2/410")]
    [InlineData("SolverenColumnImport", "delete from prices where product in ('Apples', 'Pears') or product is null",
        "select coalesce(product, '-'), price, stock from prices where product in ('Apples', 'Pears') or product is null order by 1", "Apples/2.5/100 Pears/3/50")]
    [InlineData("SolverenColumnStore", "delete from prices where product in ('Plums', 'Cherries')",
        "select product, price, stock from prices where product in ('Plums', 'Cherries') order by 1", "Cherries/8/10 Plums/4/30")]
    [InlineData("SolverenRowImport", "delete from visits where month in (1, 2)", "select * from visits where month in (1, 2) order by 1", "1/1000/50 2/1100/55")]
    [InlineData("SolverenRowStore", "delete from visits where month in (3, 4)", "select * from visits where month in (3, 4) order by 1", "3/1200/60 4/1300/65")]
    [InlineData("SolverenRecordImport", "delete from staff where id in (1, 2)", "select * from staff where id in (1, 2) order by 1", "1/Anna/Oslo 2/Bo/Bergen")]
    [InlineData("SolverenListStore", "delete from staff where id in (3, 4)", "select * from staff where id in (3, 4) order by 1", "3/Cato/Tromso 4/Dina/Bodo")]
    [InlineData("SolverenSingleRecordImport", "delete from staff where id = 5", "select * from staff where id = 5", "5/Eva/Molde")]
    public void Run_Store_Func_Writes_The_Functions_Values_Once(string function, string reset, string read, string expected)
    {
        // The reset empties exactly the rows this function writes, so the read shows only what the
        // run put there.
        AddInHost.Query(reset);
        // Finds the single cell in A1:A45 whose formula names the function in quotes and selects
        // it, since the button works on the selected cell.
        _store.Range["A1:A45"].Cells.Cast<Excel.Range>().Single(c => (c.Formula?.ToString() ?? "").Contains("\"" + function + "\"")).Select();

        AddInHost.Press("btnExecFuncStore").ShouldBeEmpty();
        // A second run must neither fail nor duplicate anything, because the read expects each row
        // once.
        AddInHost.Press("btnExecFuncStore").ShouldBeEmpty();

        Rows(read).ShouldBe(expected);
    }

    [Fact]
    public void Single_Picture_Delete_Deletes_The_Stored_Picture_And_The_Sheets()
    {
        // Row 2 is recreated with a one-byte picture so that the delete has a row to remove.
        AddInHost.Query("delete from pictures where id = 2; insert into pictures values (2, '\\x00')");
        var picture = Path.GetTempFileName();
        File.WriteAllBytes(picture, Picture());
        // The picture is placed at B45's top-left corner, beside the function in A45; -1 for width
        // and height keeps the picture's own size.
        _store.Shapes.AddPicture(picture, false, true, (float)_store.Range["B45"].Left, (float)_store.Range["B45"].Top, -1, -1);
        _store.Range["A45"].Select();

        AddInHost.Press("btnExecFuncStore").ShouldBeEmpty();

        Rows("select count(*) from pictures where id = 2").ShouldBe("0");
        // The run removes both the database row and the picture shape.
        _store.Shapes.Count.ShouldBe(0);
    }

    [Fact]
    public void Single_Picture_Store_Sends_The_Picture_As_A_Row_Of_Its_Table_Type_To_An_MSSQL_Connection()
    {
        var bytes = Picture();
        var picture = Path.GetTempFileName();
        File.WriteAllBytes(picture, bytes);
        _store.Shapes.AddPicture(picture, false, true, (float)_store.Range["B50"].Left, (float)_store.Range["B50"].Top, -1, -1);
        // H50 holds the insert, which reads the picture from @t, the parameter the picture row is
        // sent in.
        Set("H50", "insert into dbo.examplepicture (picture) select picture from @t");
        _store.Range["A50"].Formula = "=CHOOSE(1,\"SolverenSinglePictureStore\",\"1\",\"StandIn\",H50,B50,\"dbo.PictureTable\")";
        _store.Range["A50"].Select();
        // The "StandIn" connection is added only for this run and is removed in the finally block,
        // so later tests don't see it.
        AddInHost.AddIn.Connections.Add(SolverenConnectionService.GetSolverenConnection("StandIn", SystemDb.ConnectionString, "MSSQL", "127.0.0.1", "14330", ""));
        try
        {
            AddInHost.Press("btnExecFuncStore").ShouldBeEmpty();
        }
        finally
        {
            AddInHost.AddIn.Connections.RemoveAll(c => c.ConnectionName == "StandIn");
        }

        // The row is found by its exact bytes and then deleted, so repeated runs leave the table
        // as it was.
        LogTests.SystemSql("select count(*) from dbo.examplepicture where picture = @Value", bytes).ShouldBe(1L);
        LogTests.SystemSql("delete from dbo.examplepicture where picture = @Value", bytes);
    }

    /// <summary>
    /// A picture of one pixel of a colour of its own, as a PNG file's bytes.
    /// </summary>
    private static byte[] Picture()
    {
        using (var bitmap = new Bitmap(1, 1))
        using (var stream = new MemoryStream())
        {
            // A random ARGB value makes a match with bytes stored by an earlier run unlikely.
            bitmap.SetPixel(0, 0, Color.FromArgb(new Random().Next()));
            bitmap.Save(stream, ImageFormat.Png);
            return stream.ToArray();
        }
    }

    [Fact]
    public void Store_Data_Sheet_Updates_A_Changed_Value_And_Skips_A_Row_Without_Its_Key()
    {
        AddInHost.Query("delete from prices; delete from plan");
        // The first save fills the emptied tables from the sheet. The second save then has to
        // update Apples' new price from B15 and skip the row whose key in A17 was blanked.
        StoreDataSheet().ShouldBeEmpty();
        Set("B15", 2.75);
        Set("A17", "");

        StoreDataSheet().ShouldBeEmpty();

        Rows("select coalesce(product, '-'), price from prices order by 1").ShouldBe("Apples/2.75 Cherries/8 Pears/3 Plums/4");
        // The count of plan rows with no region stays 0.
        Rows("select count(*) from plan where region is null").ShouldBe("0");
    }

    [Fact]
    public void Update_Modes_Delete_An_Emptied_Value_Leave_Rows_Unadded_And_Keep_Zero()
    {
        AddInHost.Query("delete from plan; delete from prices");
        StoreDataSheet().ShouldBeEmpty();
        Set("C4", null);
        Set("B21", null);
        // C4 and B21 are emptied and B5 is set to 0 before the second save.
        Set("B5", 0);

        StoreDataSheet().ShouldBeEmpty();

        // DELETEIFEMPTY deletes the row of an emptied cell and of a zero; without it the value is emptied.
        Rows("select region, month from plan where scenario = 'import' order by 1, 2").ShouldBe("North/1");
        Rows("select price from prices where product = 'Plums'").ShouldBe("-");

        // The formula now ends with UPDATEONLY:ZERONOTEMPTY, so the next save uses those modes.
        _store.Range["A2"].Formula = "=CHOOSE(1,\"SolverenMatrixImport\",\"1\",\"Example\",H2,A4:A6,B3:C3,\"UPDATEONLY:ZERONOTEMPTY\")";
        Set("B4", 0);
        StoreDataSheet().ShouldBeEmpty();

        // UPDATEONLY inserts nothing; ZERONOTEMPTY writes zero as a value.
        Rows("select region, month, amount from plan where scenario = 'import' order by 1, 2").ShouldBe("North/1/0");
    }

    /// <summary>
    /// The table and the where parts (column, operator, value) that the stores read from their query, as
    /// LantaLioImportHelper reads them. A cell's line break ("\n") stays in the query where the newline is "\r\n".
    /// </summary>
    [Theory]
    [InlineData("select id\nfrom staff\nwhere city = 'Oslo'", "staff: city = Oslo")]
    [InlineData("select id from staff where id >= 3 and city <= 'M'", "staff: id >= 3, city <= M")]
    [InlineData("select id from staff where brand = 'Iceland Air' or color = 'red'", "staff: brand = Iceland Air, color = red")]
    [InlineData("select id from staff where city = 'Moss and Rygge'", "staff: city = Moss and Rygge")]
    public void Store_Query_Parts_Keep_Their_Columns_Operators_And_Values(string query, string expected)
    {
        var parser = new SimpleParser("", "");
        var tables = parser.GetFromTables(parser.GetClause(query, " FROM "));
        // Each part gives ColumnName, the operator as WhereType and the unquoted value as
        // WhereText1; "and" or "or" inside quotes stays part of the value, as the last two cases
        // show.
        var where = parser.GetWhereParts(parser.GetClause(query, " WHERE"), tables);

        (tables[0].Item1 + ": " + string.Join(", ", where.Select(w => w.ColumnName + " " + w.WhereType + " " + w.WhereText1))).ShouldBe(expected);
    }

    [Fact]
    public void A_Date_And_A_Time_Given_As_Text_Are_Stored_And_Then_Found_Unchanged()
    {
        // The table with a date and a time column is created for this test and dropped in the
        // finally block.
        AddInHost.Query("drop table if exists shifts; create table shifts (id integer, day date, starts time)");
        Set("H55", "select id, day, starts from shifts");
        // Both the day, as a serial number, and the time are given as text.
        Set("A56:C56", new object[,] { { 1, "43831", "08:30" } });
        _store.Range["A55"].Formula = "=CHOOSE(1,\"SolverenListStore\",\"1\",\"Example\",H55,A56:C56,\"id\")";
        _store.Range["A55"].Select();
        try
        {
            AddInHost.Press("btnExecFuncStore").ShouldBeEmpty();
            // Two runs must leave one row, since the formula's key column id matches the first
            // run's row.
            AddInHost.Press("btnExecFuncStore").ShouldBeEmpty();

            Rows("select id, day::text, starts::text from shifts").ShouldBe("1/2020-01-01/08:30:00");
        }
        finally
        {
            AddInHost.Query("drop table shifts");
        }
    }

    [Fact]
    public void Mapping_By_Header_Needs_Every_Column_Of_The_Query()
    {
        // Changing C35's header to "town" leaves the query's city column unmapped, and the message
        // names the sheet and cell of the function.
        Set("C35", "town");

        StoreDataSheet().Single().ShouldContain("(Store!A34) SolverenRecordImport: Column city is missing!");
    }

    [Fact]
    public void One_Bad_Value_Rolls_Back_The_Functions_Rows_Unless_Transactions_Are_Off()
    {
        AddInHost.Query("delete from prices");
        // Text in the price column of the Pears row.
        Set("B16", "cheap");
        _store.Range["A13"].Select();

        AddInHost.Press("btnExecFuncStore").Single().ShouldContain("Not a numeric value: cheap");
        // With transactions on, no row of the function stays in the table.
        Rows("select count(*) from prices").ShouldBe("0");

        // The rewritten formula adds the arguments that, per the test's name, turn transactions
        // off, so Apples, stored before the bad row, stays.
        _store.Range["A13"].Formula = "=CHOOSE(1,\"SolverenColumnImport\",\"1\",\"Example\",H13,A15:A17,B14:C14,\"\",\"TRUE\",\"TRUE\")";
        AddInHost.Press("btnExecFuncStore").Single().ShouldContain("Not a numeric value: cheap");
        Rows("select product from prices").ShouldBe("Apples");
    }

    [Fact]
    public void Mark_Updated_Cells_Colours_The_Rows_Written()
    {
        // Apples is deleted and Pears is restored with its sheet values, so the run writes only
        // the Apples row.
        AddInHost.Query("delete from prices where product = 'Apples'; delete from prices where product = 'Pears'; insert into prices values ('Pears', 3, 50)");
        _store.Range["A13"].Select();

        AddInHost.Press("btnExecFuncStore").ShouldBeEmpty();

        // Row 15, the written Apples row, is filled yellow, while row 16 is checked for a
        // different colour index.
        _store.Range["B15:C15"].Interior.Color.ShouldBe((double)System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Yellow));
        _store.Range["B16:C16"].Interior.ColorIndex.ShouldBe(-4142);
    }

    [Fact]
    public void Trace_Function_Names_The_Function_Whose_Crossing_Holds_The_Cell()
    {
        _store.Range["C5"].Select();

        // C5 lies where the rows and columns of the matrix import in A2 cross, so the trace names
        // that function and its cell.
        AddInHost.Press("btnTraceFunction").Single().ShouldContain("SolverenMatrixImport (A2)");
    }
}

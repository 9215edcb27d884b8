/*
 * Tests the Selections task pane on the example's Selections sheet: the controls it builds for the
 * sheet's input functions, how a choice writes back into the sheet, and how Load Data and Store
 * Data use those choices. The constructor opens the example and activates Selections before each
 * test. ShowPane presses the ribbon toggle until the single task pane is visible, because the pane
 * may be left open or closed. Input finds a control by the address of its function cell, since the
 * pane names each control after that cell.
 */
namespace Lantalio.Library.Tests;

using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools;
using PelbeRo;
using Shouldly;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

/// <summary>
/// The Selections pane, opened with the ribbon's Selections button on the example's sheet Selections, and the
/// selection functions that it shows.
/// </summary>
[Collection("AddIn")]
public class SelectionTests
{
    private readonly Excel.Worksheet _sheet;

    public SelectionTests()
    {
        _sheet = AddInHost.OpenExample().Worksheets["Selections"];
        _sheet.Activate();
    }

    /// <summary>
    /// Single throws unless the add-in holds exactly one task pane.
    /// </summary>
    private static CustomTaskPane Pane => AddInHost.AddIn.CustomTaskPanes.Single();

    private object Cell(string address) => _sheet.Range[address].Value2;

    /// <summary>
    /// Opens the pane on the active sheet, whatever an earlier test left.
    /// </summary>
    private static SelectionsPane ShowPane()
    {
        // The button toggles the pane, so a second press is needed only when the first press hid a
        // pane that was already open.
        AddInHost.Press("btnSelection").ShouldBeEmpty();
        if (!Pane.Visible) AddInHost.Press("btnSelection").ShouldBeEmpty();
        return (SelectionsPane)Pane.Control;
    }

    /// <summary>
    /// Find searches all nested controls; Single requires exactly one control named after the
    /// function cell, such as A3 for the city filter.
    /// </summary>
    private static T Input<T>(SelectionsPane pane, string functionAddress) where T : Control =>
        (T)pane.Controls.Find(functionAddress, true).Single();

    [Fact]
    public void Selections_Shows_A_Labelled_Control_Per_Selection_Function_And_Hides_Again()
    {
        var pane = ShowPane();

        Pane.Visible.ShouldBeTrue();
        // Labels are shown by their text and inputs by name and type, so the list reads label then
        // control for A3, A4 and A5 in turn.
        pane.Controls[0].Controls.Cast<Control>().Select(c => c is Label ? c.Text : c.Name + " " + c.GetType().Name)
            .ShouldBe(new[] { "City", "A3 ListBox", "Note", "A4 TextBox", "Date", "A5 DateTimePicker" });
        AddInHost.Press("btnSelection").ShouldBeEmpty();
        Pane.Visible.ShouldBeFalse();
    }

    [Fact]
    public void Input_Filter_Prints_The_Chosen_City_That_Load_Data_Reads_And_A_Too_Small_Print_Area_Shows_Its_Error()
    {
        // The print area B9 is a single cell while the query in H9 returns three fields, so the
        // function reports a mismatch, shown in the pane as a label named A9.
        _sheet.Range["A9"].Formula = "=CHOOSE(1,\"SolverenInputFilter\",\"1\",\"Example\",H9,B9,\"Too small\")";
        _sheet.Range["H9"].Value2 = "select name, id, city from customers";
        var pane = ShowPane();

        Input<Label>(pane, "A9").Text.ShouldBe("(A9) SolverenInputFilter: The print area does not match the 3 fields of the query!");
        var cities = Input<ListBox>(pane, "A3");
        // The city list allows one choice at a time. Choosing writes only B3; C3 is filled when
        // Load Data runs.
        cities.Items.Cast<string>().ShouldBe(new[] { "Bergen", "Oslo", "Tromso" });
        cities.SelectionMode.ShouldBe(SelectionMode.One);
        cities.SelectedIndex = 0;
        (Cell("B3"), Cell("C3")).ShouldBe(("Bergen", null));
        // After Load Data, C3 holds the chosen city and the load at row 7 returns that city's
        // customer.
        AddInHost.Press("btnUpdateReport").ShouldBeEmpty();
        (Cell("C3"), Cell("B7"), Cell("C7")).ShouldBe(("Bergen", "Fjord Foods", "Bergen"));
    }

    [Fact]
    public void A_Logged_In_Users_Choice_Is_Kept_Under_Its_Input_Tag_And_Shown_Again()
    {
        using (SystemDb.LogIn())
        {
            // While logged in, the choice is kept under the input tag. Hiding the pane and
            // overwriting B3 tests that the kept choice wins when the pane is shown again.
            Input<ListBox>(ShowPane(), "A3").SelectedItem = "Tromso";
            AddInHost.Press("btnSelection").ShouldBeEmpty();
            _sheet.Range["B3"].Value2 = "Oslo";

            Input<ListBox>(ShowPane(), "A3").SelectedItem.ShouldBe("Tromso");
            Cell("B3").ShouldBe("Tromso");
        }
    }

    [Fact]
    public void Input_Text_Shows_The_Sheets_Text_And_Prints_The_Typed_One()
    {
        _sheet.Range["B4"].Value2 = "urgent";
        // The text box starts from B4. Typing writes B4 at once, while C4 waits for Load Data.
        var note = Input<TextBox>(ShowPane(), "A4");

        note.Text.ShouldBe("urgent");
        note.Text = "call back";
        (Cell("B4"), Cell("C4")).ShouldBe(("call back", null));
        // B3 picks the city whose customer Load Data puts in row 7, with the typed note in D7.
        _sheet.Range["B3"].Value2 = "Oslo";
        AddInHost.Press("btnUpdateReport").ShouldBeEmpty();
        (Cell("B7"), Cell("D7")).ShouldBe(("Nordic Boats", "call back"));
    }

    [Fact]
    public void Input_Calendar_Reads_And_Prints_Its_Date_In_Its_Edit_Format()
    {
        // The format argument yyyy-MM-dd together with the last argument "T" must give the picker
        // the custom format yyyy-MM-dd HH:mm.
        _sheet.Range["A5"].Formula = "=CHOOSE(1,\"SolverenInputCalendar\",\"1\",B5,\"Date\",C5,,,,,,,,\"yyyy-MM-dd\",\"T\")";
        _sheet.Range["B5"].Value2 = "2024-02-29 08:15";
        var date = Input<DateTimePicker>(ShowPane(), "A5");

        (date.CustomFormat, date.Value).ShouldBe(("yyyy-MM-dd HH:mm", new DateTime(2024, 2, 29, 8, 15, 0)));
        // Setting the picker writes date and time back to B5 as text in that format; C5 stays
        // empty until a load.
        date.Value = new DateTime(2024, 3, 1, 17, 30, 0);
        (Cell("B5"), Cell("C5")).ShouldBe(("2024-03-01 17:30", null));
    }

    [Fact]
    public void Store_Data_Stops_While_The_Choice_Differs_From_The_Loaded_One_Or_The_Verify_Area_Is_Empty()
    {
        AddInHost.Query("delete from budget");
        // A list import of A10:B10 into budget, where A10 takes the city that Load Data puts in
        // C3.
        _sheet.Range["A9"].Formula = "=CHOOSE(1,\"SolverenListImport\",\"1\",\"Example\",H9,A10:B10)";
        _sheet.Range["H9"].Value2 = "select account, amount from budget";
        _sheet.Range["A10"].Formula = "=C3";
        _sheet.Range["B10"].Value2 = 100;
        var cities = Input<ListBox>(ShowPane(), "A3");
        cities.SelectedItem = "Oslo";
        AddInHost.Press("btnUpdateReport").ShouldBeEmpty();
        // Changing the choice after the load makes it differ from the loaded city in C3, which
        // Store Data must refuse.
        cities.SelectedItem = "Bergen";

        AddInHost.Press("btnSave").Single().ShouldContain("(Selections!A3) SolverenInputFilter: The selections have changed since update! City Store Data is stopped.");
        // count(*) comes back as a long, so the check compares with 0L, proving nothing was
        // written.
        AddInHost.Query("select count(*) from budget").Single()[0].ShouldBe(0L);

        // Loading again brings C3 in line with the choice, so Store Data then writes one row
        // holding the new city.
        AddInHost.Press("btnUpdateReport").ShouldBeEmpty();
        AddInHost.Press("btnSave").ShouldBeEmpty();
        AddInHost.Query("select account from budget").Single()[0].ShouldBe("Bergen");

        // An empty verify area: its warning at Load Data, whose loads run, and Store Data stopped.
        _sheet.Range["A3"].Formula = "=CHOOSE(1,\"SolverenInputFilter\",\"1\",\"Example\",H3,B3,\"City\",C3,D3,,,,\"Pick a city\")";
        // The new A3 adds the message "Pick a city". Load Data reports it but still runs its
        // loads, as B7 shows, while Store Data reports it and stops.
        AddInHost.Press("btnUpdateReport").Single().ShouldContain("(Selections!A3) SolverenInputFilter: Pick a city");
        Cell("B7").ShouldBe("Fjord Foods");
        AddInHost.Press("btnSave").Single().ShouldContain("(Selections!A3) SolverenInputFilter: Pick a city Store Data is stopped.");
    }

    [Fact]
    public void Input_Filter_Multi_Prints_The_Chosen_Rows_Joined_And_The_All_Selected_Message()
    {
        // The list shows the cities, while B3 and C3 receive the chosen names and ids, each joined
        // with commas.
        _sheet.Range["A3"].Formula =
            "=CHOOSE(1,\"SolverenInputFilterMulti\",\"1\",\"Example\",H3,B3:C3,\"Cities\",,,,,,,,,,\"All cities\")";
        _sheet.Range["H3"].Value2 = "select city, name, id from customers order by id";
        // The preset ids 3,1 select customers 1 and 3, listed in id order, so the selection reads
        // in list order.
        _sheet.Range["C3"].Value2 = "3,1";
        var cities = Input<ListBox>(ShowPane(), "A3");

        cities.SelectedItems.Cast<string>().ShouldBe(new[] { "Oslo", "Tromso" });
        // Selecting the middle item makes all three chosen, so B3 shows the all-selected message
        // and C3 all ids in order.
        cities.SetSelected(1, true);
        (Cell("B3"), Cell("C3")).ShouldBe(("All cities", "1,2,3"));
        // Dropping the first item leaves ids 2 and 3, and B3 joins their names.
        cities.SetSelected(0, false);
        (Cell("B3"), Cell("C3")).ShouldBe(("Fjord Foods,Arctic Air", "2,3"));
    }
}

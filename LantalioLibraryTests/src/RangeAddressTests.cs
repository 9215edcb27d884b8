namespace Lantalio.Library.Tests;

using LanteNor.Classes;
using Shouldly;
using Xunit;

public class RangeAddressTests
{
    /// <summary>
    /// Cases without an end part expect null end column, end index and end row, and false for both
    /// end absolute flags. A single cell is not treated as a one-cell range.
    /// </summary>
    [Theory]
    // single cell address
    [InlineData
    (
        address: "D30",
        expectedSheetName: null,
        expectedStartColumnIsAbsolute: false,
        expectedStartColumn: "D",
        expectedStartColumnIndex: 4,
        expectedStartRowIsAbsolute: false,
        expectedStartRow: 30,
        expectedEndColumnIsAbsolute: false,
        expectedEndColumn: null,
        expectedEndColumnIndex: null,
        expectedEndRowIsAbsolute: false,
        expectedEndRow: null
    )]

    // range address without sheet
    [InlineData
    (
        address: "D30:F50",
        expectedSheetName: null,
        expectedStartColumnIsAbsolute: false,
        expectedStartColumn: "D",
        expectedStartColumnIndex: 4,
        expectedStartRowIsAbsolute: false,
        expectedStartRow: 30,
        expectedEndColumnIsAbsolute: false,
        expectedEndColumn: "F",
        expectedEndColumnIndex: 6,
        expectedEndRowIsAbsolute: false,
        expectedEndRow: 50
    )]

    // single cell address with sheet
    [InlineData
    (
        address: "Sheet1!D30",
        expectedSheetName: "Sheet1",
        expectedStartColumnIsAbsolute: false,
        expectedStartColumn: "D",
        expectedStartColumnIndex: 4,
        expectedStartRowIsAbsolute: false,
        expectedStartRow: 30,
        expectedEndColumnIsAbsolute: false,
        expectedEndColumn: null,
        expectedEndColumnIndex: null,
        expectedEndRowIsAbsolute: false,
        expectedEndRow: null
    )]

    // range address with all options
    [InlineData
    (
        address: "'Sheet name with $paces and so.'!$D$30:$F$50",
        expectedSheetName: "'Sheet name with $paces and so.'",
        expectedStartColumnIsAbsolute: true,
        expectedStartColumn: "D",
        expectedStartColumnIndex: 4,
        expectedStartRowIsAbsolute: true,
        expectedStartRow: 30,
        expectedEndColumnIsAbsolute: true,
        expectedEndColumn: "F",
        expectedEndColumnIndex: 6,
        expectedEndRowIsAbsolute: true,
        expectedEndRow: 50
    )]

    // absolut range address without sheet, minimum column, row
    [InlineData
    (
        address: "A1:XFD1048576",
        expectedSheetName: null,
        expectedStartColumnIsAbsolute: false,
        expectedStartColumn: "A",
        expectedStartColumnIndex: 1,
        expectedStartRowIsAbsolute: false,
        expectedStartRow: 1,
        expectedEndColumnIsAbsolute: false,
        expectedEndColumn: "XFD",
        expectedEndColumnIndex: 16384,
        expectedEndRowIsAbsolute: false,
        expectedEndRow: 1048576
    )]

    public void RangeAddress_Should_Parse_Address_Correctly
    (
        string address,
        string? expectedSheetName,
        bool expectedStartColumnIsAbsolute,
        string? expectedStartColumn,
        int? expectedStartColumnIndex,
        bool expectedStartRowIsAbsolute,
        int? expectedStartRow,
        bool expectedEndColumnIsAbsolute,
        string? expectedEndColumn,
        int? expectedEndColumnIndex,
        bool expectedEndRowIsAbsolute,
        int? expectedEndRow
    )
    {
        // RangeAddress takes only the address text. It has no numeric arguments, unlike
        // CellAddress.
        var r = new RangeAddress(address);

        r.SheetName.ShouldBe(expectedSheetName);
        r.StartColIsAbsolute.ShouldBe(expectedStartColumnIsAbsolute);
        r.StartCol.ShouldBe(expectedStartColumn);
        r.StartColIndex.ShouldBe(expectedStartColumnIndex);
        r.StartRowIsAbsolute.ShouldBe(expectedStartRowIsAbsolute);
        r.StartRow.ShouldBe(expectedStartRow);
        r.EndColIsAbsolute.ShouldBe(expectedEndColumnIsAbsolute);
        r.EndCol.ShouldBe(expectedEndColumn);
        r.EndColIndex.ShouldBe(expectedEndColumnIndex);
        r.EndRowIsAbsolute.ShouldBe(expectedEndRowIsAbsolute);
        r.EndRow.ShouldBe(expectedEndRow);
    }

    /// <summary>
    /// Each input must come back from ToString() exactly as written, including each "$", the sheet
    /// quotes, and column-only or row-only forms.
    /// </summary>
    [Theory]
    // single cell address
    [InlineData("D30")]

    // range address without sheet
    [InlineData("D30:F50")]

    // absolute options, single cell address
    [InlineData("$D30")]
    [InlineData("D$30")]
    [InlineData("$D$30")]

    // absolute options, range without sheet
    [InlineData("$D30:F50")]
    [InlineData("D$30:F50")]
    [InlineData("$D$30:F50")]
    [InlineData("D30:$F50")]
    [InlineData("D30:F$50")]
    [InlineData("D30:$F$50")]
    [InlineData("$D30:$F50")]
    [InlineData("$D$30:F$50")]
    [InlineData("$D$30:$F$50")]

    // single cell address with sheet
    [InlineData("Sheet1!D30")]

    // range address with sheet
    [InlineData("Sheet1!D30:F50")]

    // $ absolute options, single cell address with sheet
    [InlineData("Sheet1!$D$30")]

    // $ absolut options, range address with sheet
    [InlineData("Sheet1!$D$30:$F$50")]

    // range address with all options
    [InlineData("'Sheet name with $paces and so.'!$D$30:$F$50")]

    // column only address
    [InlineData("D:F")]
    [InlineData("$D:F")]
    [InlineData("D:$F")]
    [InlineData("$D:$F")]

    // row only address
    [InlineData("42:88")]
    [InlineData("$42:88")]
    [InlineData("42:$88")]
    [InlineData("$42:$88")]

    // absolut range address without sheet, minimum column, row
    [InlineData("A1:XFD1048576")]

    public void RangeAddress_ToString_Address_Should_Match(string address)
    {
        var expectedAddressString = address;

        var r = new RangeAddress(address);

        r.ToString().ShouldBe(expectedAddressString);
    }

    /// <summary>
    /// Each pair is tested in both orders, so Intersect must give the same result whichever range
    /// it is called on.
    /// </summary>
    [Theory]

    // intersection = first range
    [InlineData("A1", "A1", "A1")]
    [InlineData("B2", "B2", "B2")]

    // intersection = first range (extreme bounds check)
    [InlineData("XFD1048576", "XFD1048576", "XFD1048576")]

    // intersection = first range linear (can be appended)
    [InlineData("A1:B2", "A1:B2", "A1:B2")]

    // intersection = single cell address, CellAddress can be appended, is a bit like reverse linear, but hat the same result
    [InlineData("A1:B2", "B2:C3", "B2")]

    // intersection = single cell address, CellAddress can be appended, is a bit like reverse linear, but hat the same result
    [InlineData("B2:C3", "A1:B2", "B2")]

    // intersection = inner second range = intersection range
    [InlineData("H18:N26", "J21:L23", "J21:L23")]

    // intersection = refRange (collapsed to entire column)
    [InlineData("H18:N26", "J:J", "J18:J26")]

    // intersection = refRange (collapsed to entire row)
    [InlineData("H18:N26", "23:23", "H23:N23")]

    // intersection = entire second range, self range collapsed in both dimensions
    [InlineData("H:N", "18:26", "H18:N26")]

    public void RangeAddress_Intersect_Should_Return_Intersection
    (
        string address1,
        string address2,
        string expectedAddress
    )
    {
        // The expected address is parsed too, so the result is compared by value with ShouldBe as
        // well as by its text.
        var r1 = new RangeAddress(address1);
        var r2 = new RangeAddress(address2);
        var r3 = new RangeAddress(expectedAddress);

        var r4 = r1.Intersect(r2);
        var r5 = r2.Intersect(r1);

        // make sure its also working the other way around
        r4.ShouldBe(r3);
        r5.ShouldBe(r3);
        // Comparing r4 with r5 checks that Intersect works the same both ways, apart from the
        // match with the expected range.
        r4.ShouldBe(r5);

        // A whole column or row is cut down to the other range's rows or columns. For example,
        // H18:N26 with J:J gives J18:J26, and H:N with 18:26 gives H18:N26.
        r4.ToString().ShouldBe(expectedAddress);
        r5.ToString().ShouldBe(expectedAddress);
    }

    /// <summary>
    /// Ranges on different sheets never intersect, even when their cells overlap; Sheet1!A1:B2 and
    /// Sheet2!B2:C3 share B2.
    /// </summary>
    [Theory]

    // distinct ranges in X/Y
    [InlineData("A1", "B2")]

    // distinct ranges in X/Y +
    [InlineData("H18:N76", "Q15:U21")]

    // no intersection because sheets are different
    [InlineData("Sheet1!A1:B2", "Sheet2!B2:C3")]

    public void Intersect_Should_Return_Null_For_Non_Intersecting_Ranges
    (
        string address1,
        string address2
    )
    {
        // A non-overlap must give null from Intersect, not an empty range, and must do so in both
        // orders.
        var r1 = new RangeAddress(address1);
        var r2 = new RangeAddress(address2);

        var r3 = r1.Intersect(r2);
        var r4 = r2.Intersect(r1);

        // make sure its also returned from het other way around
        r3.ShouldBeNull();
        r4.ShouldBeNull();
    }

    /// <summary>
    /// Ranges that share only a corner cell, such as A1:B2 and B2:C3, count as intersecting, so the
    /// edges are inclusive.
    /// </summary>
    [Theory]

    // identical ranges
    [InlineData("A1", "A1")]
    [InlineData("B2", "B2")]

    // identical ranges (extreme bounds check)
    [InlineData("XFD1048576", "XFD1048576")]

    // identical linear ranges
    [InlineData("A1:B2", "A1:B2")]

    // ranges sharing a single cell
    [InlineData("A1:B2", "B2:C3")]

    // ranges sharing a single cell, the other way around
    [InlineData("B2:C3", "A1:B2")]

    // inner second range
    [InlineData("H18:N26", "J21:L23")]

    // refRange is an entire column
    [InlineData("H18:N26", "J:J")]

    // refRange is an entire row
    [InlineData("H18:N26", "23:23")]

    // entire self range collapsed in both dimensions
    [InlineData("H:N", "18:26")]

    public void Intersects_Should_Return_True_For_Intersecting_Ranges
    (
        string address1,
        string address2
    )
    {
        var r1 = new RangeAddress(address1);
        var r2 = new RangeAddress(address2);

        // Intersects is expected to agree with whether Intersect returns a range, for the same
        // address pairs.
        var r3 = r1.Intersects(r2);
        var r4 = r2.Intersects(r1);

        // make sure its also working the other way around
        r3.ShouldBeTrue();
        r4.ShouldBeTrue();
    }

    [Theory]

    // distinct ranges in X/Y
    [InlineData("A1", "B2")]

    // distinct ranges in X/Y +
    [InlineData("H18:N76", "Q15:U21")]

    // no intersection because sheets are different
    [InlineData("Sheet1!A1:B2", "Sheet2!B2:C3")]

    public void Intersects_Should_Return_False_For_Non_Intersecting_Ranges
    (
        string address1,
        string address2
    )
    {
        var r1 = new RangeAddress(address1);
        var r2 = new RangeAddress(address2);

        var r3 = r1.Intersects(r2);
        var r4 = r2.Intersects(r1);

        // make sure its also working the other way around
        r3.ShouldBeFalse();
        r4.ShouldBeFalse();
    }

    /// <summary>
    /// Only the column "$" flags carry over to the result. A single cell's column marker goes on
    /// both ends, as "$D30" gives "$D:$D"; row markers are dropped, as "D$30" gives "D:D".
    /// </summary>
    [Theory]

    // single cell address
    [InlineData("D30", "D:D")]

    // range address without sheet
    [InlineData("D30:F50", "D:F")]

    // absolute options, single cell address
    [InlineData("$D30", "$D:$D")]
    [InlineData("D$30", "D:D")]
    [InlineData("$D$30", "$D:$D")]

    // absolute options, range without sheet
    [InlineData("$D30:F50", "$D:F")]
    [InlineData("D$30:F50", "D:F")]
    [InlineData("$D$30:F50", "$D:F")]
    [InlineData("D30:$F50", "D:$F")]
    [InlineData("D30:F$50", "D:F")]
    [InlineData("D30:$F$50", "D:$F")]
    [InlineData("$D30:$F50", "$D:$F")]
    [InlineData("$D$30:F$50", "$D:F")]
    [InlineData("$D$30:$F$50", "$D:$F")]

    // single cell address with sheet
    [InlineData("Sheet1!D30", "Sheet1!D:D")]

    // range address with sheet
    [InlineData("Sheet1!D30:F50", "Sheet1!D:F")]

    // $ absolute options, single cell address with sheet
    [InlineData("Sheet1!$D$30", "Sheet1!$D:$D")]

    // $ absolut options, range address with sheet
    [InlineData("Sheet1!$D$30:$F$50", "Sheet1!$D:$F")]

    // range address with all options
    [InlineData("'Sheet name with $paces and so.'!$D$30:$F$50", "'Sheet name with $paces and so.'!$D:$F")]

    public void RangeAddress_GetColumnRangeAddress_Should_Return_Column_Range_Address
    (
        string address,
        string expectedAddress
    )
    {
        var r1 = new RangeAddress(address);
        var r2 = new RangeAddress(expectedAddress);

        var r3 = r1.GetColumnRangeAddress();

        // The result is compared by value with the parsed expected range and also by its text, so
        // both the flags and the written form must match.
        r3.ShouldBe(r2);
        r3.ToString().ShouldBe(expectedAddress);
    }

    /// <summary>
    /// Only the row "$" flags carry over, the mirror of the column case. "D$30" gives "$30:$30",
    /// while "$D30" gives "30:30".
    /// </summary>
    [Theory]

    // single cell address
    [InlineData("D30", "30:30")]

    // range address without sheet
    [InlineData("D30:F50", "30:50")]

    // absolute options, single cell address
    [InlineData("$D30", "30:30")]
    [InlineData("D$30", "$30:$30")]
    [InlineData("$D$30", "$30:$30")]

    // absolute options, range without sheet
    [InlineData("$D30:F50", "30:50")]
    [InlineData("D$30:F50", "$30:50")]
    [InlineData("$D$30:F50", "$30:50")]
    [InlineData("D30:$F50", "30:50")]
    [InlineData("D30:F$50", "30:$50")]
    [InlineData("D30:$F$50", "30:$50")]
    [InlineData("$D30:$F50", "30:50")]
    [InlineData("$D$30:F$50", "$30:$50")]
    [InlineData("$D$30:$F$50", "$30:$50")]

    // single cell address with sheet
    [InlineData("Sheet1!D30", "Sheet1!30:30")]

    // range address with sheet
    [InlineData("Sheet1!D30:F50", "Sheet1!30:50")]

    // $ absolute options, single cell address with sheet
    [InlineData("Sheet1!$D$30", "Sheet1!$30:$30")]

    // $ absolut options, range address with sheet
    [InlineData("Sheet1!$D$30:$F$50", "Sheet1!$30:$50")]

    // range address with all options
    [InlineData("'Sheet name with $paces and so.'!$D$30:$F$50", "'Sheet name with $paces and so.'!$30:$50")]

    public void RangeAddress_GetRowRangeAddress_Should_Return_Row_Range_Address
    (
        string address,
        string expectedAddress
    )
    {
        var r1 = new RangeAddress(address);
        var r2 = new RangeAddress(expectedAddress);

        var r3 = r1.GetRowRangeAddress();

        r3.ShouldBe(r2);
        r3.ToString().ShouldBe(expectedAddress);
    }
}

/*
 * Checks that CellAddress splits an address string into sheet name, column letters, 1-based column
 * index, row number and the two "$" absolute flags. Each InlineData row feeds one address and the
 * expected parts, including the largest column and row ("XFD1048576").
 */
namespace Lantalio.Library.Tests;

using LanteNor.Classes;
using Shouldly;
using Xunit;

public class CellAddressTests
{
    /// <summary>
    /// XFD gives 16384 as 24·676 + 6·26 + 4, and D gives 4, so column letters count from A = 1.
    /// </summary>
    [Theory]
    [InlineData("D30", null, false, "D", 4, false, 30)]
    [InlineData("Sheet1!D30", "Sheet1", false, "D", 4, false, 30)]
    [InlineData("'Sheet name with $paces and so.'!$D$30", "'Sheet name with $paces and so.'", true, "D", 4, true, 30)]
    [InlineData("XFD1048576", null, false, "XFD", 16384, false, 1048576)]
    public void CellAddress_Should_Parse_Address_Correctly
    (
        string address,
        string expectedSheetName,
        bool expectedColumnIsAbsolute,
        string expectedColumn,
        int expectedColumnIndex,
        bool expectedRowIsAbsolute,
        int expectedRow
    )
    {
        var r = new CellAddress(address, 0, 0);

        // A sheet name exists only before "!", and a quoted name keeps its quotes; any "$" inside
        // it does not mark the address absolute.
        r.SheetName.ShouldBe(expectedSheetName);
        r.ColumnIsAbsolute.ShouldBe(expectedColumnIsAbsolute);
        r.Column.ShouldBe(expectedColumn);
        r.ColumnIndex.ShouldBe(expectedColumnIndex);
        r.RowIsAbsolute.ShouldBe(expectedRowIsAbsolute);
        r.Row.ShouldBe(expectedRow);
    }
}

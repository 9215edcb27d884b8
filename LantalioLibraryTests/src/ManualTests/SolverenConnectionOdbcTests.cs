/*
 * Manual NUnit tests that open an ODBC connection to a local SQL Server database, read its schema
 * metadata and write it as fixed-width text files under C:\Temp. The schema test checks that
 * DbSchema is empty before the reads and non-empty after them, timing each read with one
 * Stopwatch. The writer helpers walk a DataSet table by table and print a header row and then data
 * rows. Each cell is padded to the longest value in its column plus ten spaces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanteNor.Classes;
using NUnit.Framework;
using Shouldly;

namespace Lantalio.Library.Tests.ManualTests;

public class SolverenConnectionOdbcTests
{
    [Test]
    public async Task TestGetDatabaseSchema()
    {
        var myConnection = new SolverenConnectionOdbc
        {
            Connectionstring = "Driver={ODBC Driver 17 for SQL Server};Server=(local);Database=AdventureWorks2017;Trusted_Connection=yes"
        };
        // A new connection must start with no tables, so the later non-zero check shows that the
        // schema reads filled it.
        myConnection.DbSchema.Tables.Count.ShouldBe(0);

        var watch = new Stopwatch();
        watch.Start();
        
        myConnection.GetSimpleTableSchema(true);

        watch.Stop();
        Console.WriteLine($"Table schema: {watch.Elapsed:G}");
        // Restart resets the elapsed time to zero, so the second figure covers only the view read.
        watch.Restart();
        
        // The view schema read replaces the tables in DbSchema with the views.
        myConnection.GetSimpleViewSchema(true);

        watch.Stop();
        Console.WriteLine($"View schema: {watch.Elapsed:G}");

        myConnection.DbSchema.Tables.Count.ShouldNotBe(0);

        // File.CreateText overwrites any existing file and throws if C:\Temp does not exist; the
        // using declaration disposes the writer at method end, after the awaited write finishes.
        using var streamWriter = File.CreateText(@"C:\Temp\EoxDbSchemaOutputTest.txt");
        await WriteDataSetToTextWriter(myConnection.DbSchema, streamWriter);
    }

    [Test]
    public async Task TestGetRestrictionsSchema()
    {
        var myConnection = new SolverenConnectionOdbc
        {
            Connectionstring = "Driver={ODBC Driver 17 for SQL Server};Server=(local);Database=AdventureWorks2017;Trusted_Connection=yes"
        };

        using var streamWriter = File.CreateText(@"C:\Temp\EoxDbSchemaOutputTest_Restrictions.txt");
        var dataTable = myConnection.GetRestrictionsSchema();
        await WriteDataTableToTextWriter(dataTable, streamWriter);
    }

    private static async Task WriteDataSetToTextWriter(DataSet dataSet, TextWriter textWriter)
    {
        foreach (DataTable dataTable in dataSet.Tables)
        {
            await WriteDataTableToTextWriter(dataTable, textWriter);
        }
    }
    
    private static async Task WriteDataTableToTextWriter(DataTable dataTable, TextWriter textWriter)
    {
            await textWriter.WriteLineAsync();
            await textWriter.WriteLineAsync($"DataTable={dataTable.TableName}");
            await textWriter.WriteLineAsync();

            var colWidths = new Dictionary<string, int>();
            foreach (DataColumn col in dataTable.Columns)
            {
                await textWriter.WriteAsync(col.ColumnName);
                // Null or DBNull values count as length 0, and FirstOrDefault yields 0 for a table
                // with no rows.
                int maxRowLength = dataTable.Rows.OfType<DataRow>()
                    .Select(m => (m.Field<object>(col.ColumnName)?.ToString() ?? "").Length).OrderByDescending(m => m).FirstOrDefault();

                colWidths.Add(col.ColumnName, maxRowLength);

                // Pads to column width plus ten; for example, header "Id" with longest value 5
                // gets 5 - 2 + 10 = 13 spaces. The loop writes nothing when the count is zero or
                // negative, which happens when the header is more than ten characters longer than
                // the longest value.
                for (int i = 0; i < (maxRowLength - col.ColumnName.Length) + 10; i++)
                    await textWriter.WriteAsync(" ");
            }

            await textWriter.WriteLineAsync();

            foreach (DataRow dataRow in dataTable.Rows)
            {
                for (int j = 0; j < dataRow.ItemArray.Length; j++)
                {
                    // DBNull prints as an empty string, which matches the zero length it was given
                    // in the width calculation.
                    await textWriter.WriteAsync(dataRow.ItemArray[j].ToString());

                    // ItemArray index j is matched to Columns[j], so values line up under their
                    // headers by position.
                    for (int i = 0; i < (colWidths[dataTable.Columns[j].ColumnName] - dataRow.ItemArray[j].ToString().Length) + 10; i++)
                        await textWriter.WriteAsync(" ");
                }

                await textWriter.WriteLineAsync();
            }
    }

    /// <summary>
    /// Produces the same layout as the text-writer version, except that it writes no table-name
    /// line. It finds the widths with an explicit loop instead of a sorted query.
    /// </summary>
    private static void WriteDataSetToConsole(DataSet dataSet)
    {
        foreach (DataTable dataTable in dataSet.Tables)
        {
            Console.WriteLine();

            var colWidths = new Dictionary<string, int>();
            foreach (DataColumn col in dataTable.Columns)
            {
                Console.Write(col.ColumnName);
                int maxRowLength = 0;
                foreach (DataRow dataRow in dataTable.Rows.OfType<DataRow>())
                {
                    // Keeps the longest string length seen so far, with null values counting as
                    // zero.
                    if ((dataRow.Field<object>(col.ColumnName)?.ToString() ?? "").Length > maxRowLength)
                        maxRowLength = dataRow.Field<object>(col.ColumnName)?.ToString()?.Length ?? 0;
                }

                colWidths.Add(col.ColumnName, maxRowLength);

                for (int i = 0; i < (maxRowLength - col.ColumnName.Length) + 10; i++)
                    Console.Write(" ");
            }

            Console.WriteLine();

            foreach (DataRow dataRow in dataTable.Rows)
            {
                for (int j = 0; j < dataRow.ItemArray.Length; j++)
                {
                    Console.Write(dataRow.ItemArray[j]);

                    for (int i = 0; i < (colWidths[dataTable.Columns[j].ColumnName] - dataRow.ItemArray[j].ToString().Length) + 10; i++)
                        Console.Write(" ");
                }

                Console.WriteLine();
            }
        }
    }
}

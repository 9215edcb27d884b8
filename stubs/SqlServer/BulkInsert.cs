// SqlBulkCopy as SQL Server sees it: a batch that asks for the destination's columns, "insert bulk", then a bulk
// load message with the rows.
using System.Data;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

/// <summary>
/// TryStart answers a batch asking for a table's columns with three result sets (trancount 0, the
/// columns without rows, a collation per text column), or an "insert bulk" batch with a BulkInsert
/// for that table. That instance's Load then inserts each row token's values and stops at any other
/// token.
/// </summary>
public class BulkInsert
{
    private readonly Storage _storage;
    private readonly string _table;

    private BulkInsert(Storage storage, string table)
    {
        _storage = storage;
        _table = table;
    }

    /// <summary>
    /// Answers the two batches of a bulk copy; bulk is set by "insert bulk" and takes the next bulk load.
    /// </summary>
    public static bool TryStart(string sql, Storage storage, TdsWriter answer, out BulkInsert bulk)
    {
        bulk = null;
        var metadata = Regex.Match(sql, @"SET FMTONLY ON\s+select \* from\s+(.+?)\s+SET FMTONLY OFF", RegexOptions.IgnoreCase);
        if (metadata.Success)
        {
            var tranCount = new DataTable();
            tranCount.Columns.Add("trancount", typeof(int));
            tranCount.Rows.Add(0);
            var columns = storage.Run("select * from " + TableName(metadata.Groups[1].Value) + " limit 0", new List<TdsParameter>()).Tables[0];
            var collations = new DataTable();
            collations.Columns.Add("colid", typeof(int));
            collations.Columns.Add("name", typeof(string));
            collations.Columns.Add("tds_collation", typeof(byte[]));
            collations.Columns.Add("collation_name", typeof(string));
            foreach (DataColumn column in columns.Columns)
            {
                var text = column.DataType == typeof(string);
                collations.Rows.Add(column.Ordinal + 1, column.ColumnName, text ? TdsWriter.Collation : null, text ? "SQL_Latin1_General_CP1_CI_AS" : null);
            }
            foreach (var table in new[] { tranCount, columns, collations })
            {
                answer.Table(table);
                answer.Done(0xFD, TdsWriter.DoneMore | TdsWriter.DoneCount, table.Rows.Count);
            }
            answer.Done(0xFD, TdsWriter.DoneFinal, 0);
            return true;
        }
        var insert = Regex.Match(sql, @"^\s*insert\s+bulk\s+(\S+)", RegexOptions.IgnoreCase);
        if (insert.Success)
        {
            bulk = new BulkInsert(storage, TableName(insert.Groups[1].Value));
            answer.Done(0xFD, TdsWriter.DoneFinal, 0);
            return true;
        }
        return false;
    }

    private static string TableName(string name) => Regex.Replace(name, @"[\[\]]", "");

    /// <summary>
    /// COLMETADATA, then a ROW token per row; each row becomes an INSERT into the table.
    /// </summary>
    public int Load(TdsReader reader)
    {
        var columns = new List<TdsParameter>();
        var rows = 0;
        while (!reader.AtEnd)
        {
            var token = reader.Byte();
            if (token == 0x81)
            {
                var count = reader.UShort();
                for (var i = 0; i < count; i++) columns.Add(reader.Column());
            }
            else if (token == 0xD1)
            {
                var values = columns.Select((c, i) => new TdsParameter { Name = "p" + i, Value = reader.Value(c) }).ToList();
                _storage.Run("insert into " + _table + " (" + string.Join(", ", columns.Select(c => "\"" + c.Name + "\"")) + ") values ("
                    + string.Join(", ", values.Select(v => "@" + v.Name)) + ")", values);
                rows++;
            }
            else
            {
                break;
            }
        }
        return rows;
    }
}

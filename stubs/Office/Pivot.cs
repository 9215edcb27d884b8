// Stand-in for Excel's pivot tables (Microsoft.Office.Interop.Excel): a pivot cache over a range whose first row names
// the fields, and a pivot table that lays itself out into its sheet's cells whenever a field is placed, in Excel's
// plainest form: the row keys down, the column keys across, the sum of each data field at each crossing, the totals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPivotTableSourceType
    {
        xlDatabase = 1
    }

    public enum XlPivotFieldOrientation
    {
        xlHidden = 0,
        xlRowField = 1,
        xlColumnField = 2,
        xlPageField = 3,
        xlDataField = 4
    }

    public enum XlConsolidationFunction
    {
        xlSum = -4157
    }

    public class PivotCaches
    {
        public PivotCache Create(XlPivotTableSourceType sourceType, object sourceData, object version = null) => new PivotCache((Range)sourceData);
    }

    public class PivotCache
    {
        private readonly Range _source;

        internal PivotCache(Range source)
        {
            _source = source;
        }

        public PivotTable CreatePivotTable(object tableDestination, object tableName = null)
        {
            var destination = (Range)tableDestination;
            var table = new PivotTable((object[,])_source.Value2, destination, tableName?.ToString());
            destination.Worksheet.Pivots.Add(table);
            return table;
        }
    }

    public class PivotField
    {
        private readonly PivotTable _table;
        private XlPivotFieldOrientation _orientation;

        internal PivotField(PivotTable table, string name, int index, XlPivotFieldOrientation orientation)
        {
            _table = table;
            Name = name;
            Index = index;
            _orientation = orientation;
        }

        public string Name { get; }

        /// <summary>
        /// The field's column in the source.
        /// </summary>
        internal int Index { get; }

        /// <summary>
        /// When the field was placed last: the order of the row and of the column fields.
        /// </summary>
        internal int Placed { get; set; }

        public XlPivotFieldOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                _orientation = value;
                _table.Place(this);
            }
        }
    }

    public class PivotTable
    {
        private readonly Range _destination;
        private readonly List<PivotField> _fields;
        private readonly List<PivotField> _dataFields = new List<PivotField>();
        private readonly List<object[]> _records = new List<object[]>();
        private Range _laidOut;
        private int _placements;

        internal PivotTable(object[,] source, Range destination, string name)
        {
            _destination = destination;
            Name = name;
            int row1 = source.GetLowerBound(0), column1 = source.GetLowerBound(1);
            _fields = Enumerable.Range(0, source.GetLength(1))
                .Select(c => new PivotField(this, source[row1, column1 + c]?.ToString(), c, XlPivotFieldOrientation.xlHidden)).ToList();
            for (var row = row1 + 1; row <= source.GetUpperBound(0); row++)
                _records.Add(Enumerable.Range(0, _fields.Count).Select(c => source[row, column1 + c]).ToArray());
        }

        public string Name { get; set; }

        public object PivotFields(object index) =>
            index is string name ? _fields.First(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) : _fields[Convert.ToInt32(index) - 1];

        public PivotField AddDataField(object field, object caption = null, object function = null)
        {
            var source = (PivotField)field;
            var data = new PivotField(this, caption?.ToString() ?? "Sum of " + source.Name, source.Index, XlPivotFieldOrientation.xlDataField);
            _dataFields.Add(data);
            Place(data);
            return data;
        }

        internal void Place(PivotField field)
        {
            field.Placed = ++_placements;
            LayOut();
        }

        private List<PivotField> Placed(XlPivotFieldOrientation orientation) =>
            _fields.Where(f => f.Orientation == orientation).OrderBy(f => f.Placed).ToList();

        /// <summary>
        /// Writes the table anew from the destination on: a header row (the data field's name and the column fields'
        /// names), a row of keys for each column field, the row fields' names; then a row for each row key, its sums,
        /// and its total; then the totals of the columns. Several data fields each get a column under each column key.
        /// </summary>
        private void LayOut()
        {
            _laidOut?.ClearContents();
            List<PivotField> rowFields = Placed(XlPivotFieldOrientation.xlRowField), columnFields = Placed(XlPivotFieldOrientation.xlColumnField);
            var dataFields = _dataFields.Where(f => f.Orientation == XlPivotFieldOrientation.xlDataField).ToList();
            if (rowFields.Count + columnFields.Count + dataFields.Count == 0) return;
            int data = Math.Max(dataFields.Count, 1), labels = Math.Max(rowFields.Count, 1);
            int header = Math.Max(1, (columnFields.Count > 0 ? columnFields.Count + 1 : 0) + (dataFields.Count > 1 ? 1 : 0));
            var rowKeys = Keys(rowFields);
            var columnKeys = Keys(columnFields);
            // A null key is the total of the columns, or of the rows.
            if (columnFields.Count > 0) columnKeys.Add(null);
            if (rowFields.Count > 0) rowKeys.Add(null);
            var grid = new object[header + rowKeys.Count, labels + columnKeys.Count * data];
            if (dataFields.Count == 1 && columnFields.Count > 0) grid[0, 0] = dataFields[0].Name;
            for (var k = 0; k < columnFields.Count; k++) grid[0, labels + k] = columnFields[k].Name;
            for (var k = 0; k < rowFields.Count; k++) grid[header - 1, k] = rowFields[k].Name;
            for (var c = 0; c < columnKeys.Count * data; c++)
            {
                object[] columnKey = columnKeys[c / data];
                PivotField dataField = dataFields.Count > 0 ? dataFields[c % data] : null;
                for (var k = 0; k < columnFields.Count && c % data == 0; k++) grid[1 + k, labels + c] = columnKey?[k];
                if (columnKey == null) grid[1, labels + c] = dataFields.Count > 1 ? "Total " + dataField.Name : "Grand Total";
                if (dataFields.Count > 1 || columnFields.Count == 0) grid[header - 1, labels + c] = dataField?.Name;
                for (var r = 0; r < rowKeys.Count; r++)
                {
                    for (var k = 0; k < rowFields.Count && c == 0; k++) grid[header + r, k] = rowKeys[r]?[k];
                    if (rowKeys[r] == null) grid[header + r, 0] = "Grand Total";
                    var records = _records.Where(record => Matches(record, rowFields, rowKeys[r]) && Matches(record, columnFields, columnKey)).ToList();
                    if (dataField != null && records.Count > 0) grid[header + r, labels + c] = records.Sum(record => Number(record[dataField.Index]));
                }
            }
            _laidOut = _destination.get_Resize(grid.GetLength(0), grid.GetLength(1));
            _laidOut.Value2 = grid;
        }

        /// <summary>
        /// The keys of the fields in the records, each once, in ascending order; one empty key without fields.
        /// </summary>
        private List<object[]> Keys(List<PivotField> fields) =>
            _records.Select(record => fields.Select(f => record[f.Index]).ToArray())
                .GroupBy(key => string.Join("\u0001", key)).Select(g => g.First())
                .OrderBy(key => key, Comparer<object[]>.Create(Compare)).ToList();

        private static int Compare(object[] a, object[] b)
        {
            for (var i = 0; i < a.Length; i++)
            {
                var order = a[i] is IComparable x && b[i] != null && a[i].GetType() == b[i].GetType() ? x.CompareTo(b[i])
                    : string.CompareOrdinal(a[i]?.ToString(), b[i]?.ToString());
                if (order != 0) return order;
            }
            return 0;
        }

        private static bool Matches(object[] record, List<PivotField> fields, object[] key) =>
            key == null || fields.Select((f, k) => Equals(record[f.Index], key[k])).All(m => m);

        private static double Number(object value) =>
            value is string || !double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? 0 : number;
    }
}

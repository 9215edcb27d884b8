/*
 * Builds small DataTables for two purposes: single-column error lists keyed by their description
 * text, and default field layouts for a web pivot. Each AddDefaultFields method walks a result
 * table's columns in order and gives every column a pivot area by its position. It collects one
 * row per column in a table shaped by GetDataTable, serializes that table to JSON and stores it in
 * WebPivotDefaultFieldsDictionary under the caller's key. Only that dictionary and the DataSets
 * list belong to the instance; the table and JSON helpers are static and keep no state.
 */
using LanteNor.Providers.LantaLioSystems;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace LanteNor.Classes
{
    public class Inspect
    {
        public List<Tuple<DataTable, string, int[]>> DataSets { get; set; }
        public Dictionary<string, string> WebPivotDefaultFieldsDictionary { get; set; }

        public Inspect()
        {
            DataSets = new List<Tuple<DataTable, string, int[]>>();
            WebPivotDefaultFieldsDictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// Description is both the only column and the primary key, so adding a second row with the
        /// same text, through AddRowToErrorDataTable or directly, throws a ConstraintException.
        /// </summary>
        public static DataTable GetErrorDataTable(string name)
        {
            DataTable myDataTable = new DataTable(name);

            myDataTable.Columns.Add("Description", typeof(string));

            var pkColumn = new DataColumn[]
       {
                myDataTable.Columns[myDataTable.Columns[0].ColumnName]
       };
            myDataTable.PrimaryKey = pkColumn;
            return myDataTable;
        }
        /// <summary>
        /// Builds the same table as GetErrorDataTable, with one row holding desc already added.
        /// </summary>
        public static DataTable GetErrorDataTableWithRow(string name, string desc)
        {
            DataTable myDataTable = new DataTable(name);

            myDataTable.Columns.Add("Description", typeof(string));

            var pkColumn = new DataColumn[]
       {
                myDataTable.Columns[myDataTable.Columns[0].ColumnName]
       };
            myDataTable.PrimaryKey = pkColumn;
            var row = myDataTable.NewRow();
            row[0] = desc;
            myDataTable.Rows.Add(row);
            return myDataTable;
        }

        /// <summary>
        /// Writes desc into the first column whatever its name; with a table from GetErrorDataTable
        /// a repeated description is rejected by the primary key.
        /// </summary>
        public static void AddRowToErrorDataTable(DataTable dt, string desc)
        {
            var row = dt.NewRow();
            row[0] = desc;
            dt.Rows.Add(row);
        }

        /// <summary>
        /// Columns are taken by index: the first noOfColumnsToMatch go to RowArea, the next
        /// noOfRowsToMatch to ColumnArea, exactly one to DataArea and the rest to FilterArea.
        /// Example: five columns with 2 and 1 give RowArea, RowArea, ColumnArea, DataArea,
        /// FilterArea. AreaIndex is the column's overall index, not its position inside its area.
        /// </summary>
        public void AddDefaultFieldsForWebPivot(string defaultFieldKey, DataTable theDataTable, int noOfColumnsToMatch, int noOfRowsToMatch)
        {
            var defaultFieldTable = GetDataTable();
            for (var i = 0; i < theDataTable.Columns.Count; i++)
            {
                var fieldName = theDataTable.Columns[i].ColumnName;
                string area;
                if (i < noOfColumnsToMatch)
                {
                    area = "RowArea";
                }
                else if (i < noOfColumnsToMatch + noOfRowsToMatch)
                {
                    area = "ColumnArea";
                }
                else if (i < noOfColumnsToMatch + noOfRowsToMatch + 1)
                {
                    area = "DataArea";
                }
                else
                {
                    area = "FilterArea";
                }

                // Every field starts with empty FilterValues and FilterType "Excluded".
                SetDataRow(defaultFieldTable, fieldName, area, i, "", "Excluded");
            }
            // A table with no columns adds nothing; otherwise Dictionary.Add throws
            // ArgumentException if defaultFieldKey was already stored, so each key can be
            // registered once per instance.
            if (defaultFieldTable.Rows.Count > 0)
            {
                string defaultFields = DataTable2Json(defaultFieldTable);
                WebPivotDefaultFieldsDictionary.Add(defaultFieldKey, defaultFields);
            }
        }

        /// <summary>
        /// Same layout without a column area: the first noOfColumnsToMatch columns are RowArea and
        /// the columns after them are DataArea, because noOfDataFields is the remaining column
        /// count. Example: six columns with 2 give two RowArea and four DataArea fields.
        /// </summary>
        public void AddDefaultFieldsForWebPivotRowLoad(string defaultFieldKey, DataTable theDataTable, int noOfColumnsToMatch)
        {
            var defaultFieldTable = GetDataTable();
            var noOfDataFields = theDataTable.Columns.Count - noOfColumnsToMatch;
            for (var i = 0; i < theDataTable.Columns.Count; i++)
            {
                var fieldName = theDataTable.Columns[i].ColumnName;
                string area;
                if (i < noOfColumnsToMatch)
                {
                    area = "RowArea";
                }
                else if (i < noOfColumnsToMatch + noOfDataFields)
                {
                    area = "DataArea";
                }
                else
                {
                    area = "FilterArea";
                }

                SetDataRow(defaultFieldTable, fieldName, area, i, "", "Excluded");

            }
            if (defaultFieldTable.Rows.Count > 0)
            {
                string defaultFields = DataTable2Json(defaultFieldTable);
                WebPivotDefaultFieldsDictionary.Add(defaultFieldKey, defaultFields);
            }
        }
        /// <summary>
        /// Mirror of the row-load variant: the first noOfRowsToMatch columns go to ColumnArea and
        /// the later columns to DataArea.
        /// </summary>
        public void AddDefaultFieldsForWebPivotColumnLoad(string defaultFieldKey, DataTable theDataTable, int noOfRowsToMatch)
        {
            var defaultFieldTable = GetDataTable();
            var noOfDataFields = theDataTable.Columns.Count - noOfRowsToMatch;
            for (var i = 0; i < theDataTable.Columns.Count; i++)
            {
                var fieldName = theDataTable.Columns[i].ColumnName;
                string area;
                if (i < noOfRowsToMatch)
                {
                    area = "ColumnArea";
                }
                else if (i < noOfRowsToMatch + noOfDataFields)
                {
                    area = "DataArea";
                }
                else
                {
                    area = "FilterArea";
                }

                SetDataRow(defaultFieldTable, fieldName, area, i, "", "Excluded");
            }
            if (defaultFieldTable.Rows.Count > 0)
            {
                string defaultFields = DataTable2Json(defaultFieldTable);
                WebPivotDefaultFieldsDictionary.Add(defaultFieldKey, defaultFields);
            }

        }



        /// <summary>
        /// These five column names are the ones SetDataRow writes to, so the two must stay in step.
        /// </summary>
        public static DataTable GetDataTable()
        {
            return new DataTable
            {
                Columns =
                    {
                        {"FieldName", typeof(string)},
                        {"Area", typeof(string)},
                        {"AreaIndex", typeof(int)},
                        {"FilterValues", typeof(string)},
                        {"FilterType", typeof(string)}
                    }
            };
        }

        public static void SetDataRow(DataTable dt, string field, string area, int areaIndex, string filterValues, string filterType)
        {
            var defaultfieldrow = dt.NewRow();
            defaultfieldrow["FieldName"] = field;
            defaultfieldrow["Area"] = area;
            defaultfieldrow["AreaIndex"] = areaIndex;
            defaultfieldrow["FilterValues"] = filterValues;
            defaultfieldrow["FilterType"] = filterType;

            dt.Rows.Add(defaultfieldrow);
        }

        /// <summary>
        /// Newtonsoft's DataTable handling writes an array with one object per row, keyed by column
        /// name; Json2DataTable reads that form back, with column types taken from the JSON values
        /// rather than the original schema.
        /// </summary>
        public static string DataTable2Json(DataTable table)
        {
            return JsonConvert.SerializeObject(table);
        }

        public static DataTable Json2DataTable(string json)
        {
            return (DataTable)JsonConvert.DeserializeObject(json, (typeof(DataTable)));
        }
    }
}

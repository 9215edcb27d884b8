// Stand-in for Microsoft.Office.Interop.Excel: an in-memory workbook model. Cells hold values and formulas (a
// formula's value is computed when read, by ClosedXML's formula engine); addresses are A1 form, several areas joined
// with ",". Open and save of .xlsx files are handed to ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlCalculation
    {
        xlCalculationAutomatic = -4105,
        xlCalculationManual = -4135,
        xlCalculationSemiautomatic = 2
    }

    public enum XlCellType
    {
        xlCellTypeConstants = 2,
        xlCellTypeFormulas = -4123
    }

    public enum XlReferenceStyle
    {
        xlA1 = 1,
        xlR1C1 = -4150
    }

    public enum XlDVType
    {
        xlValidateList = 3
    }

    public enum XlDVAlertStyle
    {
        xlValidAlertStop = 1
    }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook => Workbooks.Active;
        public Worksheet ActiveSheet => ActiveWorkbook?.ActiveSheet;
        public Window ActiveWindow { get; } = new Window();
        /// <summary>
        /// ScreenUpdating only keeps its value in this stub, and nothing reads it. In Excel,
        /// turning it off stops the window from redrawing until it is turned back on.
        /// </summary>
        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        /// <summary>
        /// Calculation is only stored in this stub: a formula's result is still computed whenever
        /// it is read. Excel set to xlCalculationManual keeps the old results until the workbook is
        /// recalculated.
        /// </summary>
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public object StatusBar { get; set; } = false;

        /// <summary>
        /// Raised after cells of a sheet are written, while events are enabled.
        /// </summary>
        public event AppEvents_SheetChangeEventHandler SheetChange;

        internal void OnSheetChange(Worksheet sheet, Range target) => SheetChange?.Invoke(sheet, target);

        /// <summary>
        /// Raised after Workbooks.Open has opened a workbook and made it the active one, while events are enabled.
        /// </summary>
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;

        internal void OnWorkbookOpen(Workbook workbook)
        {
            if (EnableEvents) WorkbookOpen?.Invoke(workbook);
        }

        private Range _selection;

        /// <summary>
        /// What Range.Select selected last, while its sheet is the active one; else A1 of the active sheet.
        /// </summary>
        public dynamic Selection
        {
            // Falling back to A1 when the last selection is on another sheet differs from Excel.
            // Excel remembers each sheet's own selection and gives it back when that sheet is
            // active.
            get { return _selection != null && _selection.Worksheet == ActiveSheet ? _selection : ActiveSheet?.Cells[1, 1]; }
            internal set { _selection = value; }
        }

        public Range ActiveCell => ((Range)Selection)?.Cells[1, 1];
    }

    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);

    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);

    public class Window
    {
        /// <summary>
        /// The handle of the host's main window, set by the host.
        /// </summary>
        public int Hwnd { get; set; }

        public bool DisplayGridlines { get; set; } = true;
        public bool DisplayHeadings { get; set; } = true;

        /// <summary>
        /// While set, the rows above SplitRow and the columns left of SplitColumn stay in view.
        /// </summary>
        public bool FreezePanes { get; set; }
        public int SplitRow { get; set; }
        public int SplitColumn { get; set; }
    }

    public class Workbooks : IEnumerable<Workbook>
    {
        private readonly Application _application;
        private readonly List<Workbook> _workbooks = new List<Workbook>();

        internal Workbooks(Application application)
        {
            _application = application;
        }

        public Workbook Active { get; internal set; }
        public int Count => _workbooks.Count;
        /// <summary>
        /// Only a 1-based number is taken in this stub. Excel's Workbooks indexer also accepts the
        /// name of an open workbook.
        /// </summary>
        public Workbook this[int index] => _workbooks[index - 1];

        public Workbook Add()
        {
            var workbook = new Workbook(_application, "Book" + (_workbooks.Count + 1));
            workbook.Worksheets.Add();
            return Activate(workbook);
        }

        /// <summary>
        /// Reads the values, formulas, cell formats (fill, bold, italic) and pictures of every sheet of an .xlsx file.
        /// </summary>
        public Workbook Open(string filename)
        {
            var workbook = new Workbook(_application, Path.GetFileName(filename)) { FullName = Path.GetFullPath(filename) };
            using (var xl = new XLWorkbook(filename))
            {
                foreach (var xlSheet in xl.Worksheets)
                {
                    var sheet = workbook.Worksheets.Add();
                    sheet.Name = xlSheet.Name;
                    foreach (var xlCell in xlSheet.CellsUsed())
                    {
                        var cell = sheet.GetCell(xlCell.Address.RowNumber, xlCell.Address.ColumnNumber, true);
                        if (xlCell.HasFormula)
                        {
                            cell.Formula = "=" + xlCell.FormulaA1;
                        }
                        else if (!xlCell.IsEmpty())
                        {
                            cell.Value = xlCell.DataType == XLDataType.Number ? xlCell.GetDouble()
                                : xlCell.DataType == XLDataType.Boolean ? xlCell.GetBoolean()
                                : xlCell.DataType == XLDataType.DateTime ? xlCell.GetDateTime().ToOADate()
                                : (object)xlCell.GetString();
                        }
                    }
                    foreach (var validation in xlSheet.DataValidations.Where(v => v.AllowedValues == XLAllowedValues.List))
                    {
                        var formula = validation.Value.StartsWith("\"") ? validation.Value.Trim('"') : "=" + validation.Value;
                        foreach (var xlCell in validation.Ranges.SelectMany(r => r.Cells())) sheet.GetCell(xlCell.Address.RowNumber, xlCell.Address.ColumnNumber, true).Validation = formula;
                    }
                    foreach (var row in xlSheet.RowsUsed(r => r.IsHidden)) sheet.HiddenRows.Add(row.RowNumber());
                    foreach (var column in xlSheet.ColumnsUsed(c => c.IsHidden)) sheet.HiddenColumns.Add(column.ColumnNumber());
                    foreach (var row in xlSheet.RowsUsed(r => r.OutlineLevel > 0)) sheet.RowLevels[row.RowNumber()] = row.OutlineLevel;
                    foreach (var column in xlSheet.ColumnsUsed(c => c.OutlineLevel > 0)) sheet.ColumnLevels[column.ColumnNumber()] = column.OutlineLevel;
                    foreach (var xlCell in xlSheet.CellsUsed(XLCellsUsedOptions.All, c => !c.Style.Protection.Locked))
                        sheet.GetCell(xlCell.Address.RowNumber, xlCell.Address.ColumnNumber, true).Unlocked = true;
                    // A cell's fill colour (not a theme's) and bold or italic font.
                    foreach (var xlCell in xlSheet.CellsUsed(XLCellsUsedOptions.All, c => c.Style.Fill.PatternType != XLFillPatternValues.None || c.Style.Font.Bold || c.Style.Font.Italic))
                    {
                        var cell = sheet.GetCell(xlCell.Address.RowNumber, xlCell.Address.ColumnNumber, true);
                        var fill = xlCell.Style.Fill;
                        if (fill.PatternType != XLFillPatternValues.None && fill.BackgroundColor.ColorType != XLColorType.Theme) cell.Color = ColorTranslator.ToWin32(fill.BackgroundColor.Color);
                        (cell.Bold, cell.Italic) = (xlCell.Style.Font.Bold, xlCell.Style.Font.Italic);
                    }
                    foreach (var picture in xlSheet.Pictures)
                        sheet.Shapes.Add(CellRange.At(sheet, picture.TopLeftCell.Address.RowNumber, picture.TopLeftCell.Address.ColumnNumber), picture.ImageStream.ToArray());
                    sheet.ProtectContents = xlSheet.IsProtected;
                }
                var active = xl.Worksheets.FirstOrDefault(s => s.TabActive) ?? xl.Worksheets.FirstOrDefault();
                if (active != null) workbook.ActiveSheet = workbook.Worksheets[active.Name];
            }
            if (workbook.Worksheets.Count == 0) workbook.Worksheets.Add();
            Activate(workbook);
            _application.OnWorkbookOpen(workbook);
            return workbook;
        }

        private Workbook Activate(Workbook workbook)
        {
            _workbooks.Add(workbook);
            Active = workbook;
            return workbook;
        }

        public IEnumerator<Workbook> GetEnumerator() => _workbooks.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Workbook
    {
        private Worksheet _activeSheet;

        internal Workbook(Application application, string name)
        {
            Application = application;
            Name = name;
            FullName = name;
            Worksheets = new Sheets(this);
        }

        public Application Application { get; }
        public string Name { get; private set; }
        public string FullName { get; internal set; }
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public PivotCaches PivotCaches() => new PivotCaches();

        public Worksheet ActiveSheet
        {
            get { return _activeSheet ?? Worksheets.FirstOrDefault(); }
            internal set { _activeSheet = value; }
        }

        /// <summary>
        /// Writes the workbook to an .xlsx file, which it is named after from then on.
        /// </summary>
        public void SaveAs(string filename)
        {
            SaveCopyAs(filename);
            FullName = Path.GetFullPath(filename);
            Name = Path.GetFileName(filename);
        }

        /// <summary>
        /// Writes the values, formulas, cell formats, links and pictures of every sheet to an .xlsx file; the workbook
        /// keeps its name. A folder that is not there is refused, as Excel refuses it (ClosedXML would make it).
        /// </summary>
        public void SaveCopyAs(string filename)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!Directory.Exists(folder)) throw new COMException("The folder " + folder + " is not there: the workbook can't be saved.");
            using (var xl = ToClosedXml())
            {
                foreach (var sheet in Worksheets)
                {
                    var xlSheet = xl.Worksheet(sheet.Name);
                    foreach (var cell in sheet.AllCells.Where(c => c.Value.Validation != null))
                    {
                        var formula = cell.Value.Validation;
                        xlSheet.Cell(cell.Key.Item1, cell.Key.Item2).SetDataValidation().List(formula.StartsWith("=") ? formula.Substring(1) : "\"" + formula + "\"");
                    }
                    foreach (var row in sheet.HiddenRows) xlSheet.Row(row).Hide();
                    foreach (var column in sheet.HiddenColumns) xlSheet.Column(column).Hide();
                    foreach (var row in sheet.RowLevels) xlSheet.Row(row.Key).OutlineLevel = row.Value;
                    foreach (var column in sheet.ColumnLevels) xlSheet.Column(column.Key).OutlineLevel = column.Value;
                    foreach (var entry in sheet.AllCells.Where(c => c.Value.Unlocked)) xlSheet.Cell(entry.Key.Item1, entry.Key.Item2).Style.Protection.Locked = false;
                    foreach (var entry in sheet.AllCells.Where(c => c.Value.Color.HasValue || c.Value.Bold || c.Value.Italic || c.Value.Hyperlink != null))
                    {
                        var xlCell = xlSheet.Cell(entry.Key.Item1, entry.Key.Item2);
                        if (entry.Value.Color.HasValue) xlCell.Style.Fill.SetBackgroundColor(XLColor.FromColor(ColorTranslator.FromWin32(entry.Value.Color.Value)));
                        xlCell.Style.Font.SetBold(entry.Value.Bold).Font.SetItalic(entry.Value.Italic);
                        if (entry.Value.Hyperlink != null) xlCell.Hyperlink = new XLHyperlink(entry.Value.Hyperlink);
                    }
                    foreach (var shape in sheet.Shapes) xlSheet.AddPicture(new MemoryStream(shape.Data)).MoveTo(xlSheet.Cell(shape.TopLeftCell.Row, shape.TopLeftCell.Column));
                    if (sheet.ProtectContents) xlSheet.Protect();
                    xlSheet.TabActive = sheet == ActiveSheet;
                }
                xl.SaveAs(filename);
            }
        }

        private XLWorkbook ToClosedXml()
        {
            var xl = new XLWorkbook();
            foreach (var sheet in Worksheets)
            {
                var xlSheet = xl.Worksheets.Add(sheet.Name);
                foreach (var entry in sheet.UsedCells)
                {
                    var xlCell = xlSheet.Cell(entry.Key.Item1, entry.Key.Item2);
                    if (entry.Value.Formula != null)
                    {
                        xlCell.FormulaA1 = entry.Value.Formula.Substring(1);
                    }
                    else if (entry.Value.Value is string text)
                    {
                        xlCell.SetValue(text);
                    }
                    else if (entry.Value.Value != null)
                    {
                        xlCell.Value = entry.Value.Value;
                    }
                }
            }
            return xl;
        }

        private XLWorkbook _calculation;
        private int _calculationVersion;

        /// <summary>
        /// The result of a cell's formula, computed by ClosedXML's formula engine on a copy of the workbook's values
        /// and formulas, made anew after a change; a formula it cannot compute gives Excel's error text.
        /// </summary>
        internal object Compute(Worksheet sheet, int row, int column)
        {
            if (_calculation == null || _calculationVersion != CellValue.Version)
            {
                _calculation?.Dispose();
                _calculation = ToClosedXml();
                foreach (var xlSheet in _calculation.Worksheets) RegisterChoose(xlSheet);
                _calculationVersion = CellValue.Version;
            }
            string error;
            try
            {
                var value = _calculation.Worksheet(sheet.Name).Cell(row, column).Value;
                if (!(value is Enum)) return value is DateTime date ? date.ToOADate() : value is string || value is bool ? value : System.Convert.ToDouble(value);
                // An error value the engine gives instead of throwing, as NA()'s NoValueAvailable.
                error = value + "Exception";
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                error = ex.GetType().Name;
            }
            switch (error)
            {
                case "DivisionByZeroException": return "#DIV/0!";
                case "CellReferenceException": return "#REF!";
                case "NoValueAvailableException": return "#N/A";
                case "NumberInvalidException":
                case "NumberException": return "#NUM!";
                case "NullValueException": return "#NULL!";
                case "NameNotRecognizedException":
                case "ExpressionParseException": return "#NAME?";
                default: return "#VALUE!";
            }
        }

        /// <summary>
        /// ClosedXML 0.95.4's engine lacks CHOOSE; it is registered in each sheet's engine through the engine's own
        /// (internal) RegisterFunction.
        /// </summary>
        private static void RegisterChoose(IXLWorksheet xlSheet)
        {
            var engine = xlSheet.GetType().GetProperty("CalcEngine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(xlSheet);
            var register = engine.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .First(m => m.Name == "RegisterFunction" && m.GetParameters().Length == 4);
            var choose = Delegate.CreateDelegate(register.GetParameters()[3].ParameterType,
                typeof(Workbook).GetMethod(nameof(Choose), BindingFlags.NonPublic | BindingFlags.Static));
            register.Invoke(engine, new object[] { "CHOOSE", 2, 255, choose });
        }

        /// <summary>
        /// CHOOSE(index, value1, value2, ...): the value at the index, given the engine's argument expressions.
        /// </summary>
        private static object Choose(IList arguments)
        {
            object Evaluate(object expression) => expression.GetType().GetMethod("Evaluate", Type.EmptyTypes).Invoke(expression, null);
            var index = System.Convert.ToInt32(Evaluate(arguments[0]));
            if (index < 1 || index >= arguments.Count) throw new ArgumentOutOfRangeException(nameof(arguments));
            return Evaluate(arguments[index]);
        }
    }

    public class Sheets : IEnumerable<Worksheet>
    {
        private readonly Workbook _workbook;
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        internal Sheets(Workbook workbook)
        {
            _workbook = workbook;
        }

        public int Count => _sheets.Count;

        /// <summary>
        /// A sheet by its 1-based position or by its name.
        /// </summary>
        public Worksheet this[object index] =>
            index is string name ? _sheets.First(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)) : _sheets[Convert.ToInt32(index) - 1];

        /// <summary>
        /// Excel's Sheets.Add with no arguments inserts the new sheet before the active one and
        /// makes it active. This stub appends it after the last sheet and leaves the active sheet
        /// as it was.
        /// </summary>
        public Worksheet Add()
        {
            var number = _sheets.Count + 1;
            while (_sheets.Any(s => s.Name == "Sheet" + number)) number++;
            var sheet = new Worksheet(_workbook, "Sheet" + number);
            _sheets.Add(sheet);
            CellValue.Version++;
            return sheet;
        }

        internal int IndexOf(Worksheet sheet) => _sheets.IndexOf(sheet) + 1;

        internal void Remove(Worksheet sheet)
        {
            _sheets.Remove(sheet);
            if (_workbook.ActiveSheet == sheet) _workbook.ActiveSheet = null;
            CellValue.Version++;
        }

        public IEnumerator<Worksheet> GetEnumerator() => _sheets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// What one cell holds.
    /// </summary>
    public class CellValue
    {
        private object _value;
        private string _formula;

        /// <summary>
        /// Counts the changes of values, formulas and sheets, after which formulas are computed anew.
        /// </summary>
        internal static int Version;

        internal int Row, Column;

        public object Value
        {
            get { return _value; }
            set { _value = value; Version++; }
        }

        public string Formula
        {
            get { return _formula; }
            set { _formula = value; Version++; }
        }

        public int? Color;
        public bool Bold;
        public bool Italic;
        public string Hyperlink;
        public bool Unlocked;

        /// <summary>
        /// The Formula1 of the cell's list validation, or null.
        /// </summary>
        public string Validation;

        /// <summary>
        /// Text typed into a cell: a number, TRUE/FALSE or the text itself.
        /// </summary>
        public static object FromText(string text)
        {
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return number;
            if (bool.TryParse(text, out var flag)) return flag;
            return text;
        }
    }

    public class Worksheet
    {
        public const int MaxRows = 1048576;
        public const int MaxColumns = 16384;
        private readonly Dictionary<Tuple<int, int>, CellValue> _cells = new Dictionary<Tuple<int, int>, CellValue>();

        internal Worksheet(Workbook workbook, string name)
        {
            Parent = workbook;
            Name = name;
            Shapes = new Shapes(this);
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            // Any name is accepted in this stub, even one another sheet already has. Excel refuses
            // a name that duplicates another sheet's, contains characters such as / ? * [ ] or is
            // longer than 31 characters.
            set { _name = value; CellValue.Version++; }
        }

        public Workbook Parent { get; }
        public Application Application => Parent.Application;
        public int Index => Parent.Worksheets.IndexOf(this);
        public HashSet<int> HiddenRows { get; } = new HashSet<int>();
        public Shapes Shapes { get; }
        public HashSet<int> HiddenColumns { get; } = new HashSet<int>();
        internal List<PivotTable> Pivots { get; } = new List<PivotTable>();
        public object PivotTables(object index) => Pivots[Convert.ToInt32(index) - 1];
        /// <summary>
        /// Excel refuses to delete the only visible sheet and, while DisplayAlerts is on, asks for
        /// confirmation first. This stub removes any sheet at once, the last one included.
        /// </summary>
        public void Delete() => Parent.Worksheets.Remove(this);

        /// <summary>
        /// The outline (grouping) level of the grouped rows and columns, 1 for the outermost group.
        /// </summary>
        public Dictionary<int, int> RowLevels { get; } = new Dictionary<int, int>();
        public Dictionary<int, int> ColumnLevels { get; } = new Dictionary<int, int>();
        public Outline Outline => new Outline(this);

        /// <summary>
        /// While set, the host refuses the user's edits of locked cells; the code still writes to them, as Excel
        /// allows with UserInterfaceOnly.
        /// </summary>
        public bool ProtectContents { get; internal set; }

        /// <summary>
        /// The password and every other argument are ignored in this stub; Protect only sets
        /// ProtectContents. In Excel, the password is required later to unprotect the sheet.
        /// </summary>
        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null, object UserInterfaceOnly = null)
        {
            ProtectContents = true;
        }

        /// <summary>
        /// The password is not checked in this stub. Excel refuses Unprotect with a wrong or
        /// missing password on a sheet protected with one.
        /// </summary>
        public void Unprotect(object Password = null)
        {
            ProtectContents = false;
        }

        internal IEnumerable<KeyValuePair<Tuple<int, int>, CellValue>> AllCells => _cells;

        public IEnumerable<KeyValuePair<Tuple<int, int>, CellValue>> UsedCells =>
            _cells.Where(c => c.Value.Value != null || c.Value.Formula != null);

        /// <summary>
        /// The whole sheet; its indexer takes an A1 address.
        /// </summary>
        public Range Range => Cells;
        public Range Cells => new CellRange(this, new[] { new Area(1, 1, MaxRows, MaxColumns) }, RangeKind.Cells);

        /// <summary>
        /// From the first to the last used row and column; A1 on an empty sheet.
        /// </summary>
        public Range UsedRange
        {
            get
            {
                var used = UsedCells.Select(c => c.Key).ToList();
                return used.Count == 0 ? Cells[1, 1]
                    : new CellRange(this, new[] { new Area(used.Min(k => k.Item1), used.Min(k => k.Item2), used.Max(k => k.Item1), used.Max(k => k.Item2)) }, RangeKind.Cells);
            }
        }

        public void Activate()
        {
            Parent.ActiveSheet = this;
        }

        public CellValue GetCell(int row, int column, bool create)
        {
            var key = Tuple.Create(row, column);
            if (!_cells.TryGetValue(key, out var cell) && create)
            {
                cell = new CellValue { Row = row, Column = column };
                _cells[key] = cell;
            }
            return cell;
        }
    }

    public class Outline
    {
        private readonly Worksheet _sheet;

        internal Outline(Worksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>
        /// Shows the grouped rows and columns up to Excel's level (1: none of them), hides the deeper ones.
        /// </summary>
        public void ShowLevels(object RowLevels = null, object ColumnLevels = null)
        {
            Show(_sheet.RowLevels, _sheet.HiddenRows, RowLevels);
            Show(_sheet.ColumnLevels, _sheet.HiddenColumns, ColumnLevels);
        }

        private static void Show(Dictionary<int, int> levels, HashSet<int> hidden, object level)
        {
            if (level == null || level == Type.Missing) return;
            foreach (var entry in levels)
            {
                if (entry.Value < Convert.ToInt32(level)) hidden.Remove(entry.Key);
                else hidden.Add(entry.Key);
            }
        }
    }

    /// <summary>
    /// A range of cells (its variant members are dynamic, as in the embedded interop types). Its indexer takes an A1 address relative to the range's first cell, a row and a column
    /// (Cells[row, column]), or a position (the n-th cell, row or column, as the range is a cell, row or column
    /// collection).
    /// </summary>
    public interface Range : IEnumerable
    {
        Range this[object rowIndex, object columnIndex = null] { get; }
        Range Range { get; }
        Range get_Range(object cell1, object cell2 = null);
        Range get_Resize(object rowSize, object columnSize);
        object get_Value(object rangeValueDataType = null);
        Range SpecialCells(XlCellType type);
        Interior Interior { get; }
        Font Font { get; }
        Hyperlinks Hyperlinks { get; }
        Validation Validation { get; }
        dynamic MergeCells { get; }
        Range MergeArea { get; }
        dynamic HasFormula { get; }
        double Left { get; }
        double Top { get; }
        Worksheet Worksheet { get; }
        Application Application { get; }
        int Row { get; }
        int Column { get; }
        int Count { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range Cells { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        dynamic Value2 { get; set; }
        dynamic Value { get; set; }
        dynamic Formula { get; set; }
        dynamic Text { get; }
        dynamic Hidden { get; set; }
        dynamic Locked { get; set; }
        string get_Address(object rowAbsolute = null, object columnAbsolute = null, XlReferenceStyle referenceStyle = XlReferenceStyle.xlA1);
        void ClearContents();
        void Select();
        void ClearHyperlinks();
        void Clear();
    }

    public class Interior
    {
        private readonly CellRange _range;

        internal Interior(CellRange range)
        {
            _range = range;
        }

        /// <summary>
        /// The fill as Excel's BGR number; DBNull when the cells differ.
        /// </summary>
        public object Color
        {
            get { return _range.Common(c => c.Color.HasValue ? (object)(double)c.Color.Value : 16777215d); }
            set { _range.Each(c => c.Color = System.Convert.ToInt32(value)); }
        }

        /// <summary>
        /// 0 or xlColorIndexNone (-4142) removes the fill.
        /// </summary>
        public object ColorIndex
        {
            // The getter gives 1 for any fill in this stub, not the palette index of the cell's
            // colour as Excel does.
            get { return _range.Common(c => c.Color.HasValue ? (object)1 : -4142); }
            // The value is ignored in this stub: any assignment removes the fill. In Excel, an
            // index other than xlColorIndexNone fills the cells with that palette colour.
            set { _range.Each(c => c.Color = null); }
        }
    }

    public class Font
    {
        private readonly CellRange _range;

        internal Font(CellRange range)
        {
            _range = range;
        }

        public object Bold
        {
            get { return _range.Common(c => c.Bold); }
            set { _range.Each(c => c.Bold = System.Convert.ToBoolean(value)); }
        }

        public object Italic
        {
            get { return _range.Common(c => c.Italic); }
            set { _range.Each(c => c.Italic = System.Convert.ToBoolean(value)); }
        }
    }

    public class Hyperlink
    {
        public string Address { get; internal set; }
        public string TextToDisplay { get; internal set; }
    }

    public class Hyperlinks : IEnumerable<Hyperlink>
    {
        private readonly CellRange _range;

        internal Hyperlinks(CellRange range)
        {
            _range = range;
        }

        public int Count => this.Count();

        public Hyperlink Add(object anchor, string address, object subAddress = null, object screenTip = null, object textToDisplay = null)
        {
            var target = (CellRange)anchor;
            target.Each(c =>
            {
                c.Hyperlink = address;
                if (textToDisplay != null) c.Value = textToDisplay;
            });
            return new Hyperlink { Address = address, TextToDisplay = textToDisplay?.ToString() };
        }

        public IEnumerator<Hyperlink> GetEnumerator() =>
            _range.Values().Where(c => c.Hyperlink != null).Select(c => new Hyperlink { Address = c.Hyperlink, TextToDisplay = c.Value?.ToString() }).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// The data validation of a range: list validation only, its Formula1 the values joined by "," or "=" and the
    /// address of the cells that hold them.
    /// </summary>
    public class Validation
    {
        private readonly CellRange _range;

        internal Validation(CellRange range)
        {
            _range = range;
        }

        public string Formula1 => _range.Common(c => c.Validation) as string;

        /// <summary>
        /// Only formula1 is used in this stub. The type, alertStyle, operator and formula2 are
        /// ignored, so every validation added acts as a list validation. In Excel these set the
        /// kind of check, its alert and its bounds.
        /// </summary>
        public void Add(XlDVType type, object alertStyle = null, object @operator = null, object formula1 = null, object formula2 = null)
        {
            _range.Each(c => c.Validation = formula1?.ToString());
        }

        public void Delete()
        {
            foreach (var cell in _range.Values()) cell.Validation = null;
        }
    }

    /// <summary>
    /// A picture placed on a sheet with its top-left corner in a cell. Data (the image file's bytes) is the
    /// stand-in's own member: Excel gives no way to read a picture back.
    /// </summary>
    public class Shape
    {
        private readonly Shapes _shapes;

        internal Shape(Shapes shapes, Range topLeftCell, byte[] data)
        {
            _shapes = shapes;
            TopLeftCell = topLeftCell;
            Data = data;
        }

        public Range TopLeftCell { get; }
        public byte[] Data { get; }

        public void Delete()
        {
            _shapes.Remove(this);
        }
    }

    public class Shapes : IEnumerable<Shape>
    {
        private readonly Worksheet _sheet;
        private readonly List<Shape> _shapes = new List<Shape>();

        internal Shapes(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public int Count => _shapes.Count;

        /// <summary>
        /// Places the picture of the file in the cell at left (column) and top (row), in the units Range.Left and
        /// Range.Top give. A file that is no picture is refused, as Excel refuses it.
        /// </summary>
        public Shape AddPicture(string filename, object linkToFile, object saveWithDocument, float left, float top, float width, float height)
        {
            // In this stub the corner is snapped to the cell under left and top. For example, left
            // 100 and top 40 give row 40 / 15 + 1 = 3 and column 100 / 48 + 1 = 3, so the picture
            // lands in C3. The width, height, linkToFile and saveWithDocument arguments are
            // ignored. Excel places the picture at exactly that point and sizes it to width and
            // height.
            var cell = CellRange.At(_sheet, (int)top / CellRange.RowHeight + 1, (int)left / CellRange.ColumnWidth + 1);
            var data = File.ReadAllBytes(filename);
            try
            {
                Image.FromStream(new MemoryStream(data)).Dispose();
            }
            catch (ArgumentException)
            {
                throw new COMException("The picture can't be inserted: the file is no picture.");
            }
            return Add(cell, data);
        }

        internal Shape Add(Range topLeftCell, byte[] data)
        {
            var shape = new Shape(this, topLeftCell, data);
            _shapes.Add(shape);
            return shape;
        }

        internal void Remove(Shape shape) => _shapes.Remove(shape);

        public IEnumerator<Shape> GetEnumerator() => _shapes.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal enum RangeKind
    {
        Cells,
        Rows,
        Columns
    }

    internal struct Area
    {
        public readonly int Row1, Column1, Row2, Column2;

        public Area(int row1, int column1, int row2, int column2)
        {
            Row1 = Math.Min(row1, row2);
            Column1 = Math.Min(column1, column2);
            Row2 = Math.Max(row1, row2);
            Column2 = Math.Max(column1, column2);
        }

        public int Rows => Row2 - Row1 + 1;
        public int Columns => Column2 - Column1 + 1;
    }

    public class CellRange : Range
    {
        private static readonly Regex PartPattern = new Regex(@"^(\$?)([A-Za-z]{0,3})(\$?)(\d*)$");
        private readonly Area[] _areas;
        private readonly RangeKind _kind;

        internal CellRange(Worksheet worksheet, Area[] areas, RangeKind kind)
        {
            Worksheet = worksheet;
            _areas = areas;
            _kind = kind;
        }

        internal const int RowHeight = 15;
        internal const int ColumnWidth = 48;

        private Area First => _areas[0];

        internal static CellRange At(Worksheet worksheet, int row, int column) =>
            new CellRange(worksheet, new[] { new Area(row, column, row, column) }, RangeKind.Cells);

        public Range Range => this;
        /// <summary>
        /// cell2 is ignored in this stub. Excel's Range[cell1, cell2] spans from cell1 to cell2,
        /// but here only cell1 is parsed.
        /// </summary>
        public Range get_Range(object cell1, object cell2 = null) => this[cell1];
        public Range get_Resize(object rowSize, object columnSize) =>
            new CellRange(Worksheet, new[] { new Area(Row, Column, Row + Convert.ToInt32(rowSize) - 1, Column + Convert.ToInt32(columnSize) - 1) }, RangeKind.Cells);
        public object get_Value(object rangeValueDataType = null) => Value2;
        public Interior Interior => new Interior(this);
        public Font Font => new Font(this);
        public Hyperlinks Hyperlinks => new Hyperlinks(this);
        public Validation Validation => new Validation(this);
        /// <summary>
        /// Always false in this stub. Excel reports whether the cells are merged, and gives DBNull
        /// when only some of them are.
        /// </summary>
        public object MergeCells => false;
        /// <summary>
        /// The range itself is always returned, since no cells are merged in this stub. Excel gives
        /// the whole merged area that contains the range's cell.
        /// </summary>
        public Range MergeArea => this;
        public object HasFormula => Common(c => c.Formula != null);
        /// <summary>
        /// Left and Top assume every column is 48 points wide and every row is 15 points high,
        /// whatever widths, heights or hidden rows the sheet has. For example, C3 gives Left (3 -
        /// 1) * 48 = 96 and Top (3 - 1) * 15 = 30. Excel measures the actual sizes.
        /// </summary>
        public double Left => (Column - 1) * ColumnWidth;
        public double Top => (Row - 1) * RowHeight;

        /// <summary>
        /// The cells holding a value and no formula (constants) or a formula; Excel throws when there are none.
        /// </summary>
        public Range SpecialCells(XlCellType type)
        {
            var found = CellKeys().Where(k =>
            {
                var cell = Worksheet.GetCell(k.Item1, k.Item2, false);
                return cell != null && (type == XlCellType.xlCellTypeFormulas ? cell.Formula != null : cell.Formula == null && cell.Value != null);
            }).Select(k => new Area(k.Item1, k.Item2, k.Item1, k.Item2)).ToArray();
            // Excel raises a COMException when no cells are found. This stub throws
            // InvalidOperationException instead, so a handler that catches only COMException does
            // not catch it here.
            if (found.Length == 0) throw new InvalidOperationException("No cells were found.");
            return new CellRange(Worksheet, found, RangeKind.Cells);
        }

        /// <summary>
        /// The one value every cell of the range shares, or DBNull when they differ.
        /// </summary>
        internal object Common(Func<CellValue, object> read)
        {
            var values = CellKeys().Select(k => read(Worksheet.GetCell(k.Item1, k.Item2, false) ?? new CellValue())).Distinct().Take(2).ToList();
            return values.Count == 1 ? values[0] : DBNull.Value;
        }

        internal void Each(Action<CellValue> write)
        {
            foreach (var key in CellKeys()) write(Worksheet.GetCell(key.Item1, key.Item2, true));
        }

        /// <summary>
        /// The cells of the range that hold anything.
        /// </summary>
        internal IEnumerable<CellValue> Values() =>
            Worksheet.AllCells.Where(c => _areas.Any(a => c.Key.Item1 >= a.Row1 && c.Key.Item1 <= a.Row2 && c.Key.Item2 >= a.Column1 && c.Key.Item2 <= a.Column2))
                .Select(c => c.Value).ToList();
        public Worksheet Worksheet { get; }
        public Application Application => Worksheet.Application;
        public int Row => First.Row1;
        public int Column => First.Column1;

        /// <summary>
        /// Excel's Count raises an overflow error for ranges with more cells than an int holds, and
        /// CountLarge gives the real number. This stub clamps the count instead: the whole sheet's
        /// 1,048,576 × 16,384 cells give 2,147,483,647.
        /// </summary>
        public int Count => _kind == RangeKind.Rows ? _areas.Sum(a => a.Rows)
            : _kind == RangeKind.Columns ? _areas.Sum(a => a.Columns)
            : _areas.Sum(a => (long)a.Rows * a.Columns) > int.MaxValue ? int.MaxValue : _areas.Sum(a => a.Rows * a.Columns);

        public Range Rows => new CellRange(Worksheet, _areas, RangeKind.Rows);
        public Range Columns => new CellRange(Worksheet, _areas, RangeKind.Columns);
        public Range Cells => new CellRange(Worksheet, _areas, RangeKind.Cells);
        public Range EntireRow => new CellRange(Worksheet, _areas.Select(a => new Area(a.Row1, 1, a.Row2, Worksheet.MaxColumns)).ToArray(), RangeKind.Rows);
        public Range EntireColumn => new CellRange(Worksheet, _areas.Select(a => new Area(1, a.Column1, Worksheet.MaxRows, a.Column2)).ToArray(), RangeKind.Columns);

        public Range this[object rowIndex, object columnIndex = null]
        {
            get
            {
                if (rowIndex is string address) return Parse(Worksheet, address, First);
                var first = Convert.ToInt32(rowIndex);
                if (columnIndex != null && columnIndex != Type.Missing)
                {
                    var cellRow = First.Row1 + first - 1;
                    var cellColumn = First.Column1 + Convert.ToInt32(columnIndex) - 1;
                    return new CellRange(Worksheet, new[] { new Area(cellRow, cellColumn, cellRow, cellColumn) }, RangeKind.Cells);
                }
                if (_kind == RangeKind.Rows) return new CellRange(Worksheet, new[] { new Area(First.Row1 + first - 1, First.Column1, First.Row1 + first - 1, First.Column2) }, RangeKind.Rows);
                if (_kind == RangeKind.Columns) return new CellRange(Worksheet, new[] { new Area(First.Row1, First.Column1 + first - 1, First.Row2, First.Column1 + first - 1) }, RangeKind.Columns);
                var row = First.Row1 + (first - 1) / First.Columns;
                var column = First.Column1 + (first - 1) % First.Columns;
                return new CellRange(Worksheet, new[] { new Area(row, column, row, column) }, RangeKind.Cells);
            }
        }

        /// <summary>
        /// An A1 address ("A1", "A1:B2", "A:B", "1:2", "Sheet1!A1", several joined with ",") relative to the first
        /// cell of bounds; whole rows or columns span the bounds.
        /// </summary>
        internal static CellRange Parse(Worksheet worksheet, string address, Area bounds)
        {
            var areas = new List<Area>();
            foreach (var text in address.Split(','))
            {
                var part = text.Trim();
                var sheetEnd = part.LastIndexOf('!');
                if (sheetEnd >= 0)
                {
                    worksheet = worksheet.Parent.Worksheets[part.Substring(0, sheetEnd).Trim('\'')];
                    part = part.Substring(sheetEnd + 1);
                }
                var ends = part.Split(':');
                var start = PartPattern.Match(ends[0]);
                var end = PartPattern.Match(ends[ends.Length - 1]);
                if (ends.Length > 2 || !start.Success || !end.Success || ends[0] == "") throw new ArgumentException("Invalid address: " + address);
                var startColumn = ColumnIndex(start.Groups[2].Value);
                var endColumn = ColumnIndex(end.Groups[2].Value);
                var startRow = start.Groups[4].Value;
                var endRow = end.Groups[4].Value;
                // A single part is a cell; whole columns or rows need both ends ("A:B", "1:2").
                if ((startColumn == 0 && startRow == "") || (startColumn == 0) != (endColumn == 0) || (startRow == "") != (endRow == "")
                    || (ends.Length == 1 && (startColumn == 0 || startRow == ""))) throw new ArgumentException("Invalid address: " + address);
                var row1 = startRow == "" ? bounds.Row1 : int.Parse(startRow) + bounds.Row1 - 1;
                var row2 = endRow == "" ? bounds.Row2 : int.Parse(endRow) + bounds.Row1 - 1;
                var column1 = startColumn == 0 ? bounds.Column1 : startColumn + bounds.Column1 - 1;
                var column2 = endColumn == 0 ? bounds.Column2 : endColumn + bounds.Column1 - 1;
                areas.Add(new Area(row1, column1, row2, column2));
            }
            return new CellRange(worksheet, areas.ToArray(), RangeKind.Cells);
        }

        private static int ColumnIndex(string letters)
        {
            var index = 0;
            foreach (var c in letters.ToUpperInvariant()) index = index * 26 + (c - 'A' + 1);
            return index;
        }

        public static string ColumnName(int column)
        {
            var name = "";
            for (; column > 0; column = (column - 1) / 26) name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }

        private IEnumerable<Tuple<int, int>> CellKeys()
        {
            foreach (var area in _areas)
                for (var row = area.Row1; row <= area.Row2; row++)
                    for (var column = area.Column1; column <= area.Column2; column++)
                        yield return Tuple.Create(row, column);
        }

        public IEnumerator GetEnumerator()
        {
            if (_kind != RangeKind.Cells) return Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
            return CellKeys().Select(k => (Range)new CellRange(Worksheet, new[] { new Area(k.Item1, k.Item2, k.Item1, k.Item2) }, RangeKind.Cells)).GetEnumerator();
        }

        /// <summary>
        /// One cell gives its value; more give a 1-based array of the first area.
        /// </summary>
        private object Read(Func<CellValue, object> read)
        {
            if (First.Rows == 1 && First.Columns == 1) return read(Worksheet.GetCell(Row, Column, false) ?? new CellValue());
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { First.Rows, First.Columns }, new[] { 1, 1 });
            for (var row = 1; row <= First.Rows; row++)
                for (var column = 1; column <= First.Columns; column++)
                    values[row, column] = read(Worksheet.GetCell(First.Row1 + row - 1, First.Column1 + column - 1, false) ?? new CellValue());
            return values;
        }

        /// <summary>
        /// The value of a cell, or of its formula.
        /// </summary>
        private object Result(CellValue cell) =>
            cell.Formula == null ? cell.Value : Worksheet.Parent.Compute(Worksheet, cell.Row, cell.Column);

        /// <summary>
        /// An array is written from the first cell on, whatever its lower bounds; a single value goes to every cell.
        /// </summary>
        private void Write(object value, Action<CellValue, object> write)
        {
            if (value is object[,] values)
            {
                int rowBase = values.GetLowerBound(0), columnBase = values.GetLowerBound(1);
                for (var row = 0; row < Math.Min(values.GetLength(0), First.Rows); row++)
                    for (var column = 0; column < Math.Min(values.GetLength(1), First.Columns); column++)
                        write(Worksheet.GetCell(First.Row1 + row, First.Column1 + column, true), values[row + rowBase, column + columnBase]);
            }
            else
            {
                foreach (var key in CellKeys()) write(Worksheet.GetCell(key.Item1, key.Item2, true), value);
            }
            if (Application.EnableEvents) Application.OnSheetChange(Worksheet, this);
        }

        private static void WriteValue(CellValue cell, object value)
        {
            cell.Formula = null;
            cell.Value = value is string text && text == "" || value is DBNull ? null : value;
        }

        private static void WriteFormula(CellValue cell, object value)
        {
            var text = value?.ToString() ?? "";
            if (text.StartsWith("="))
            {
                cell.Formula = text;
                cell.Value = null;
            }
            else
            {
                cell.Formula = null;
                cell.Value = text == "" ? null : CellValue.FromText(text);
            }
        }

        public object Value2
        {
            get { return Read(Result); }
            set { Write(value, WriteValue); }
        }

        public object Value
        {
            // Value gives exactly what Value2 gives in this stub. In Excel, Value turns cells
            // formatted as dates into DateTime and currency into Decimal, while Value2 gives plain
            // doubles.
            get { return Value2; }
            set { Value2 = value; }
        }

        public object Formula
        {
            get { return Read(c => c.Formula ?? AsText(c.Value)); }
            set { Write(value, WriteFormula); }
        }

        /// <summary>
        /// Whether the cells are closed to the user while the sheet is protected; DBNull when they differ.
        /// </summary>
        public object Locked
        {
            get { return Common(c => !c.Unlocked); }
            set { Each(c => c.Unlocked = !Convert.ToBoolean(value)); }
        }

        /// <summary>
        /// No number format is applied in this stub: a number shows as its invariant-culture text,
        /// such as 0.5. Excel's Text gives the cell as it is displayed, with its format applied.
        /// </summary>
        public object Text => Read(c => AsText(Result(c)));

        private static string AsText(object value) => value is double d ? d.ToString(CultureInfo.InvariantCulture) : value?.ToString() ?? "";

        public object Hidden
        {
            get
            {
                return _kind == RangeKind.Columns
                    ? _areas.All(a => Enumerable.Range(a.Column1, a.Columns).All(Worksheet.HiddenColumns.Contains))
                    : _areas.All(a => Enumerable.Range(a.Row1, a.Rows).All(Worksheet.HiddenRows.Contains));
            }
            set
            {
                var hide = Convert.ToBoolean(value);
                foreach (var area in _areas)
                {
                    var set = _kind == RangeKind.Columns ? Worksheet.HiddenColumns : Worksheet.HiddenRows;
                    var from = _kind == RangeKind.Columns ? area.Column1 : area.Row1;
                    var to = _kind == RangeKind.Columns ? area.Column2 : area.Row2;
                    for (var i = from; i <= to; i++)
                    {
                        if (hide) set.Add(i);
                        else set.Remove(i);
                    }
                }
            }
        }

        /// <summary>
        /// The A1 address of every area, absolute unless asked otherwise, such as "$B$12" or "$A$1:$C$3".
        /// </summary>
        public string get_Address(object rowAbsolute = null, object columnAbsolute = null, XlReferenceStyle referenceStyle = XlReferenceStyle.xlA1)
        {
            // referenceStyle is ignored in this stub: xlR1C1 still gives an A1 address such as
            // "$B$12". In Excel it would give "R12C2".
            var row = rowAbsolute == null || rowAbsolute == Type.Missing || Convert.ToBoolean(rowAbsolute) ? "$" : "";
            var column = columnAbsolute == null || columnAbsolute == Type.Missing || Convert.ToBoolean(columnAbsolute) ? "$" : "";
            return string.Join(",", _areas.Select(a =>
            {
                var start = column + ColumnName(a.Column1) + row + a.Row1;
                var end = column + ColumnName(a.Column2) + row + a.Row2;
                return start == end ? start : start + ":" + end;
            }));
        }

        public void Select()
        {
            // Excel fails Select on a range whose sheet is not active. This stub activates the
            // sheet first, so the call succeeds.
            Worksheet.Activate();
            Application.Selection = this;
        }

        public void ClearHyperlinks()
        {
            foreach (var cell in Values()) cell.Hyperlink = null;
        }

        /// <summary>
        /// Clears values, formulas, formats and hyperlinks.
        /// </summary>
        public void Clear()
        {
            // Excel's Clear also removes number formats, borders and other formatting. In this
            // stub Clear resets only the fill, bold, italic and hyperlink of cells that hold
            // something.
            ClearContents();
            foreach (var cell in Values())
            {
                cell.Color = null;
                cell.Bold = false;
                cell.Italic = false;
                cell.Hyperlink = null;
            }
        }

        public void ClearContents()
        {
            foreach (var cell in Values())
            {
                WriteValue(cell, null);
            }
        }
    }
}

// Stand-in for Microsoft.Office.Interop.Excel, the Excel host that these machines lack: only the
// members that the add-in calls. The host loads named ranges into memory (a single value, or a
// 1-based object[,] block as Excel's Value2 gives it), and WorksheetFunction works on those values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        /// <param name="namedRanges">Range name (as the add-in spells it) to a value or a 1-based object[,].</param>
        public Application(IDictionary<string, object> namedRanges)
        {
            Range = new NamedRanges(new Dictionary<string, object>(namedRanges, StringComparer.OrdinalIgnoreCase));
            WorksheetFunction = new WorksheetFunction();
        }

        public NamedRanges Range { get; }
        public WorksheetFunction WorksheetFunction { get; }
    }

    /// <summary>Application.Range[name]: the named range, or an error when no range has that name.</summary>
    public class NamedRanges
    {
        private readonly Dictionary<string, object> names;

        internal NamedRanges(Dictionary<string, object> names)
        {
            this.names = names;
        }

        public Range this[object Cell1]
        {
            get
            {
                object value;
                if (!names.TryGetValue(Convert.ToString(Cell1), out value))
                {
                    throw new ArgumentException("No range is named " + Cell1);
                }
                return new Range(value);
            }
        }
    }

    public class Range
    {
        private readonly object value;

        internal Range(object value)
        {
            this.value = value;
        }

        /// <summary>Like Excel, every read hands out a new array, so the caller may write into it.</summary>
        public object Value2
        {
            get { return value is Array ? ((Array)value).Clone() : value; }
        }

        /// <summary>Excel's Value differs from Value2 only for cells formatted as dates or currency; no formats are held here.</summary>
        public object Value
        {
            get { return Value2; }
        }
    }

    public class WorksheetFunction
    {
        /// <summary>
        /// The cell in column Arg3 of the row whose first cell equals Arg1 (Arg4 false), or of the last
        /// row whose first cell is not greater than Arg1 (Arg4 true). No such row throws, as Excel does.
        /// </summary>
        public dynamic VLookup(object Arg1, Range Arg2, int Arg3, bool Arg4)
        {
            object[,] table = Arg2.Value2 as object[,] ?? new object[,] { { Arg2.Value2 } };
            int first = table.GetLowerBound(1);
            if (Arg3 < 1 || Arg3 > table.GetLength(1))
            {
                throw new ArgumentException("#REF!: column " + Arg3);
            }
            int found = -1;
            for (int r = table.GetLowerBound(0); r <= table.GetUpperBound(0); r++)
            {
                int? order = Compare(table[r, first], Arg1);
                if (order == 0 && !Arg4)
                {
                    found = r;
                    break;
                }
                if (order <= 0 && Arg4)
                {
                    found = r;
                }
            }
            if (found < 0)
            {
                throw new KeyNotFoundException("#N/A: " + Arg1);
            }
            return table[found, first + Arg3 - 1];
        }

        public double Min(params object[] args)
        {
            return args.Select(ToNumber).Min();
        }

        public double Max(params object[] args)
        {
            return args.Select(ToNumber).Max();
        }

        /// <summary>Numbers compare as numbers and text as text, ignoring case; other pairs never match.</summary>
        private static int? Compare(object cell, object key)
        {
            if (IsNumber(cell) && IsNumber(key))
            {
                return Convert.ToDouble(cell).CompareTo(Convert.ToDouble(key));
            }
            if (cell is string && key is string)
            {
                return string.Compare((string)cell, (string)key, StringComparison.OrdinalIgnoreCase);
            }
            return null;
        }

        private static bool IsNumber(object value)
        {
            return value is double || value is int || value is long;
        }

        /// <summary>Dates count as their serial number, as Excel stores them.</summary>
        private static double ToNumber(object value)
        {
            return value is DateTime ? ((DateTime)value).ToOADate() : Convert.ToDouble(value);
        }
    }
}

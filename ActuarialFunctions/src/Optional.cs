using System;
using System.Linq;
using ExcelDna.Integration;

namespace ActuarialFunctions
{
    /// <summary>
    /// Reads an optional worksheet argument. An argument is omitted when Excel leaves it out
    /// (ExcelMissing), passes an empty cell (ExcelEmpty), or it is null; an omitted argument gives
    /// the default, and any other value is converted to the type asked for.
    /// </summary>
    public static class Optional
    {
        /// <summary>
        /// A range as a vector of numbers, skipping omitted cells; an empty vector when the whole
        /// argument is omitted, so callers can read .Length.
        /// </summary>
        public static double[] Check(object[] values)
        {
            return Check(values, new double[0]);
        }

        public static double[] Check(object[] values, double[] defaultValue)
        {
            double[] given = values == null ? new double[0] : values.Where(v => !IsOmitted(v)).Select(v => Convert.ToDouble(v)).ToArray();
            return given.Length == 0 ? defaultValue : given;
        }

        public static bool Check(object value, bool defaultValue)
        {
            return IsOmitted(value) ? defaultValue : Convert.ToBoolean(value);
        }

        public static double Check(object value, double defaultValue)
        {
            return IsOmitted(value) ? defaultValue : Convert.ToDouble(value);
        }

        public static int Check(object value, int defaultValue)
        {
            return IsOmitted(value) ? defaultValue : Convert.ToInt32(value);
        }

        public static string Check(object value, string defaultValue)
        {
            return IsOmitted(value) ? defaultValue : Convert.ToString(value);
        }

        private static bool IsOmitted(object value)
        {
            return value == null || value is ExcelMissing || value is ExcelEmpty;
        }
    }
}

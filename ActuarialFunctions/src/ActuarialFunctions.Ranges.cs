using System;
using ExcelDna.Integration;

namespace ActuarialFunctions
{
    public partial class ActuarialFunctions
    {
        /// <summary>
        /// A named range as the 1-based object[,] that Excel gives, read through the Excel
        /// application as the lookup helpers reach it; Excel hands out a new array on every read,
        /// so LX may write into it. useValue reads Range.Value instead of Value2.
        /// </summary>
        private static object[,] getRangeValues(string rangeName, bool useValue)
        {
            Microsoft.Office.Interop.Excel.Application xlapp = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            Microsoft.Office.Interop.Excel.Range range = xlapp.Range[rangeName];
            return (object[,])(useValue ? range.Value : range.Value2);
        }

        /// <summary>
        /// A single named cell converted to T.
        /// </summary>
        private static T getRangeValue<T>(string rangeName)
        {
            Microsoft.Office.Interop.Excel.Application xlapp = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            return (T)Convert.ChangeType(xlapp.Range[rangeName].Value2, typeof(T));
        }
    }
}

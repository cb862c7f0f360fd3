using System;
using System.Collections.Generic;
using ExcelDna.Integration;
using Xunit;

// The add-in keeps the Excel application and the LX cache in statics, as Excel-DNA hosts one
// add-in per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the add-in as the example host does: the Excel stand-in loaded with the sample ranges,
    /// then AutoOpen.
    /// </summary>
    public abstract class AddInTest : IDisposable
    {
        protected const string Qx = "'[Belvevel Qx.xlsm]Qx'!";
        protected readonly Dictionary<string, object> Ranges = Example.Program.ReadRanges("sample-ranges.txt");
        private readonly ActuarialFunctions.ActuarialFunctions addIn = new ActuarialFunctions.ActuarialFunctions();

        protected AddInTest()
        {
            ExcelDnaUtil.Application = new Microsoft.Office.Interop.Excel.Application(Ranges);
            addIn.AutoOpen();
        }

        public void Dispose()
        {
            addIn.AutoClose();
        }

        /// <summary>What the cell shows: the result, or the registered handler's answer to an exception.</summary>
        protected static object Cell(Func<object> function)
        {
            try
            {
                return function();
            }
            catch (Exception ex)
            {
                return ExcelIntegration.Handler(ex);
            }
        }

        /// <summary>Column 1 of a named range of the sample data.</summary>
        protected double Column(string name, int row)
        {
            return (double)((object[,])Ranges[name])[row, 1];
        }
    }
}

// Stand-in for ExcelDna.Integration (Excel-DNA), which no registry serves here: only the members
// that the add-in and the example host call. The host (Excel with Excel-DNA, or the example
// program) sets Application, passes ExcelMissing.Value or ExcelEmpty.Value for an argument left
// out or empty, and answers a thrown exception through the handler that AutoOpen registers.
namespace ExcelDna.Integration
{
    public interface IExcelAddIn
    {
        void AutoOpen();
        void AutoClose();
    }

    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    public class ExcelArgumentAttribute : System.Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public delegate object UnhandledExceptionHandler(object exceptionObject);

    public static class ExcelIntegration
    {
        /// <summary>The handler last registered; the host applies it to an exception that escapes a function.</summary>
        public static UnhandledExceptionHandler Handler { get; private set; }

        public static void RegisterUnhandledExceptionHandler(UnhandledExceptionHandler exceptionHandler)
        {
            Handler = exceptionHandler;
        }
    }

    public static class ExcelDnaUtil
    {
        /// <summary>The host's Excel application object.</summary>
        public static object Application { get; set; }
    }

    /// <summary>What the host passes for an argument left out.</summary>
    public sealed class ExcelMissing
    {
        public static readonly ExcelMissing Value = new ExcelMissing();
        private ExcelMissing() { }
    }

    /// <summary>What the host passes for an empty cell.</summary>
    public sealed class ExcelEmpty
    {
        public static readonly ExcelEmpty Value = new ExcelEmpty();
        private ExcelEmpty() { }
    }
}

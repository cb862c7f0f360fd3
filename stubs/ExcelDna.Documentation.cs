// Stand-in for ExcelDna.Documentation, which no registry serves here: the function help attribute
// with the named properties that the add-in sets. It only carries the text; nothing here builds help.
namespace ExcelDna.Documentation
{
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class ExcelFunctionDocAttribute : System.Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string HelpTopic { get; set; }
        public string Summary { get; set; }
        public string Returns { get; set; }
        public string Remarks { get; set; }
        public bool IsThreadSafe { get; set; }
    }
}

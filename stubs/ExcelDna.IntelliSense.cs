// Stand-in for ExcelDna.IntelliSense, which no registry serves here. It shows argument tips inside
// Excel; with no Excel window here there is nothing to show, so Install and Uninstall do nothing.
namespace ExcelDna.IntelliSense
{
    public static class IntelliSenseServer
    {
        public static void Install() { }
        public static void Uninstall() { }
    }
}

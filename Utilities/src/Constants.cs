/*
 * Holds the add-in's fixed strings and the paths worked out at startup in one static class:
 * help-page addresses grouped by function family, folder locations read from the current-user
 * registry through RegistryExtractor, and the name, local path and download address of three data
 * workbooks. The path fields are static initializers, so they run in the order they are written
 * the first time Constants is touched. That is why INSTALLPATH and DataPath must be declared above
 * the fields that build on them. The names, paths and urls arrays are parallel lists, and
 * filesCount gives their shared length.
 */
using Utilities;

public static class Constants
{
    //Add links for help pages
    //Actuarial Functions
    public const string certainHelp = "http://www.addin-help.example/index.php/actuarial-functions/certain/?lang=en";
    public const string getLxHelp = "http://www.addin-help.example/index.php/actuarial-functions/getlx/?lang=en";
    public const string jsHelp = "http://www.addin-help.example/index.php/actuarial-functions/js/?lang=en";
    public const string lifeInsHelp = "http://www.addin-help.example/index.php/actuarial-functions/lifeins/?lang=en";
    public const string lxHelp = "http://www.addin-help.example/index.php/actuarial-functions/lx/?lang=en";
    public const string tpxHelp = "http://www.addin-help.example/index.php/actuarial-functions/tpx/?lang=en";
    public const string tqxHelp = "http://www.addin-help.example/index.php/actuarial-functions/tqx/?lang=en";
    public const string vtTHelp = "http://www.addin-help.example/index.php/actuarial-functions/vt/?lang=en";

    //Actuarial Canada
    public const string annproxyHelp = "http://www.addin-help.example/index.php/actuarial-canada/annproxy/?lang=en";
    public const string aweHelp = "http://www.addin-help.example/index.php/actuarial-canada/awe/?lang=en";
    public const string ciaHelp = "http://www.addin-help.example/index.php/actuarial-canada/cia/?lang=en";
    public const string cpiHelp = "http://www.addin-help.example/index.php/actuarial-canada/cpi/?lang=en";
    public const string cppHelp = "http://www.addin-help.example/index.php/actuarial-canada/cpp/?lang=en";
    public const string maxtransferHelp = "http://www.addin-help.example/index.php/actuarial-canada/maxtransfer/?lang=en"; 
    public const string oasHelp = "http://www.addin-help.example/index.php/actuarial-canada/oas/?lang=en";
    public const string qppHelp = "http://www.addin-help.example/index.php/actuarial-canada/qpp/?lang=en";
    public const string retallowanceHelp = "http://www.addin-help.example/index.php/actuarial-canada/retallowance/?lang=en"; 
    public const string taxstatHelp = "http://www.addin-help.example/index.php/actuarial-canada/taxstat/?lang=en";

    //Actuarial Dates
    public const string addDateHelp = "http://www.addin-help.example/index.php/actuarial-date/adddate/?lang=en";
    public const string eligDateHelp = "http://www.addin-help.example/index.php/actuarial-date/eligdate/?lang=en";
    public const string eligDate2Help = "http://www.addin-help.example/index.php/actuarial-date/eligdate2/?lang=en";
    public const string firstDayOfMonthHelp = "http://www.addin-help.example/index.php/actuarial-date/firstdayofmonth/?lang=en";
    public const string fmtDateHelp = "http://www.addin-help.example/index.php/actuarial-date/fmtdate/?lang=en";
    public const string fmtMonthHelp = "http://www.addin-help.example/index.php/actuarial-date/fmtmonth/?lang=en";
    public const string MonthNumHelp = "http://www.addin-help.example/index.php/actuarial-date/monthnum/?lang=en";
    public const string fmtQuarterHelp = "http://www.addin-help.example/index.php/actuarial-date/fmtquarter/?lang=en";
    public const string LastDayOfMonthHelp = "http://www.addin-help.example/index.php/actuarial-date/lastdayofmonth/?lang=en";
    public const string quarterHelp = "http://www.addin-help.example/index.php/actuarial-date/quarter/?lang=en";
    public const string zDurHelp = "http://www.addin-help.example/index.php/actuarial-date/zdur/?lang=en";
    public const string marketQuoteHelp = "http://www.addin-help.example/index.php/actuarial-date/adddate/?lang=en";

    //Finance Functions
    public const string averageSalHelp = "http://www.addin-help.example/?p=1222";
    public const string bestAverageEarningsHelp = "http://www.addin-help.example/?p=1225";
    public const string bestConsecutiveAverageEarningsHelp = "http://www.addin-help.example/?p=1227";
    public const string fundReturnHelp = "http://www.addin-help.example/?p=1230";
    public const string pVSalHelp = "http://www.addin-help.example/?p=1233";
    public const string sumContribHelp = "http://www.addin-help.example/?p=1236";

    //Misc Functions
    public const string cleanStringHelp = "http://www.addin-help.example/?p=1241";
    public const string findFirstNameHelp = "http://www.addin-help.example/?p=1247";
    public const string findLastNameHelp = "http://www.addin-help.example/?p=1250";
    public const string fmtNumHelp = "http://www.addin-help.example/?p=1253";
    public const string gridHelp = "http://www.addin-help.example/?p=1256";
    public const string invNameHelp = "http://www.addin-help.example/?p=1259";
    public const string invStringHelp = "http://www.addin-help.example/?p=1244";

    //Scalar Functions
    public const string scalAddHelp = "http://www.addin-help.example/?p=1264";
    public const string scalDivHelp = "http://www.addin-help.example/?p=1267";
    public const string scalMulHelp = "http://www.addin-help.example/?p=1270";
    public const string scalSubHelp = "http://www.addin-help.example/?p=1273";

    //Vector Functions
    public const string vecAddHelp = "http://www.addin-help.example/?p=1276";
    public const string vecDivHelp = "http://www.addin-help.example/?p=1279";
    public const string vecInvHelp = "http://www.addin-help.example/?p=1282";
    public const string vecMulHelp = "http://www.addin-help.example/?p=1285";
    public const string vecProductHelp = "http://www.addin-help.example/?p=1288";
    public const string vecSubHelp = "http://www.addin-help.example/?p=1291";
    public const string VecSumHelp = "http://www.addin-help.example/?p=1294";



    /// <summary>
    /// Each value is read with regtype 0, the 32-bit view of HKEY_CURRENT_USER under
    /// RegistryExtractor.gRegPath. A missing key or value comes back as "", so these fields become
    /// empty and the derived paths lose their folder prefix. Any other registry exception escapes
    /// the static initializer as a TypeInitializationException.
    /// </summary>
    public static string XLLPATH32 = RegistryExtractor.GetRegistryValue(0, "XLLPath32").ToString();
    public static string XLLPATH64 = RegistryExtractor.GetRegistryValue(0, "XLLPath64").ToString();
    public static string INSTALLPATH = RegistryExtractor.GetRegistryValue(0, "InstallDir").ToString();
    public static string DataPath = RegistryExtractor.GetRegistryValue(0, "Data").ToString();
    /// <summary>
    /// No separator is inserted here, so the InstallDir value must end in a backslash. The workbook
    /// paths below add "\\" themselves after DataPath.
    /// </summary>
    public static string DocPath = INSTALLPATH + "ActuarialFunctions-AddIn.chm";
    /// <summary>
    /// Appends a Temp subfolder with a trailing separator, e.g. "D:\AppRoot" gives
    /// "D:\AppRoot\Temp\".
    /// </summary>
    public static string TempPath = RegistryExtractor.GetRegistryValue(0, "AppData").ToString() + "\\Temp\\";


    /// <summary>
    /// File name and download address for the version list, kept as a pair like the workbook
    /// entries below.
    /// </summary>
    public static string VERSIONFILENAME = "versions.txt";
    public static string VERSIONFILEURL = "https://files.example/versions.txt?dl=1";

    public static string AUBINQXNAME = "Belvevel Qx.xlsm";
    /// <summary>
    /// Each workbook has a display name, a local path under DataPath and a download address; when
    /// adding a workbook, add all three and place them in the arrays below.
    /// </summary>
    public static string AUBINQXPATH = DataPath + "\\" + AUBINQXNAME;
    public static string AUBINQXURL = "https://files.example/Belvevel-Qx.xlsm?dl=1";

    public static string AUBINSTATNAME = "Belvevel Stat.xlsm";
    public static string AUBINSTATPATH = DataPath + "\\" + AUBINSTATNAME;
    public static string AUBINSTATURL = "https://files.example/Belvevel-Stat.xlsm?dl=1";

    public static string AUBINSTOCKSNAME = "Belvevel Stocks.xlsm";
    public static string AUBINSTOCKSPATH = DataPath + "\\" + AUBINSTOCKSNAME;
    public static string AUBINSTOCKSURL = " https://files.example/Belvevel-Stocks.xlsm?dl=1";

    /// <summary>
    /// names, paths and urls must list the workbooks in the same order, because one index i picks
    /// the matching name, local path and address.
    /// </summary>
    public static string[] names = new string[]
    {
        AUBINQXNAME,
        AUBINSTATNAME,
        AUBINSTOCKSNAME
    };
    public static string[] paths = new string[]
    {
        AUBINQXPATH,
        AUBINSTATPATH,
        AUBINSTOCKSPATH
    };
    public static string[] urls = new string[]
    {
        AUBINQXURL,
        AUBINSTATURL,
        AUBINSTOCKSURL
    };

    /// <summary>
    /// Worked out once from names.Length during type initialization. Adding entries to the array
    /// literal updates it, but replacing names at run time does not.
    /// </summary>
    public static int filesCount = names.Length;
}

namespace ActuarialFunctions
{
    /// <summary>
    /// Month names for FmtDate and FmtMonth, and the workbook-qualified prefixes of the ranges in the
    /// data workbooks named in Constants, in the form '[Workbook]Sheet'! that AWE, CPI and CPP spell out.
    /// </summary>
    public static class Globals
    {
        public static readonly string[] gFrench = { "janvier", "février", "mars", "avril", "mai", "juin", "juillet", "août", "septembre", "octobre", "novembre", "décembre" };
        public static readonly string[] gEnglish = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        /// <summary>Sheet of the mortality tables and projection scales in the Qx workbook.</summary>
        public static readonly string CstQxWS = "'[" + Constants.AUBINQXNAME + "]Qx'!";
        /// <summary>Sheet of the income tax tables (RPPLimits, TransferMax) in the statistics workbook.</summary>
        public static readonly string CstImpotWS = "'[" + Constants.AUBINSTATNAME + "]ImpotStat'!";
        /// <summary>The stocks workbook; MarketQuote adds the sheet and range name.</summary>
        public static readonly string CstStatWSBourse = "'[" + Constants.AUBINSTOCKSNAME + "]";
    }
}

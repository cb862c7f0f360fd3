/*
 * Excel-DNA worksheet functions for pension work. The functions fall into four groups: statistics
 * lookups, mortality and annuity math, salary averages, and date, string and vector helpers. The
 * statistics functions (AWE, CPI, CPP, QPP, OAS, CIA, AnnProxy, TaxStat, MaxTransfer, MarketQuote)
 * build a workbook-qualified range name and pass a year, YYYYMM or YYYYMMDD key to the private
 * VLookup helpers at the end of the class. LX builds a zero-padded lx vector and caches it in a
 * static dictionary set up by AutoOpen. GetLx, TPX, TQX, LifeIns, JS and CERTAIN read that vector
 * at index age + 1. VT, the discount factor over a piecewise rate vector, is used throughout:
 * dividing by it projects a salary, and multiplying by it discounts a payment. The short-named
 * functions (SIM, ICA, IPC, DateAdmis, PSV, RRQ, ImpotStat) only forward to their counterparts,
 * and any exception that escapes becomes the text "#VALUE!" through the handler registered in
 * AutoOpen.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Excel = Microsoft.Office.Interop.Excel;

using ExcelDna.Integration;
using ExcelDna.Documentation;
using ExcelDna.IntelliSense;

namespace ActuarialFunctions
{
    /// <summary>
    /// Defines actuarial functions for use in Excel spreadsheets.
    /// </summary>
    public partial class ActuarialFunctions : IExcelAddIn
    {
        /// <summary>
        /// Application object captured in AutoOpen; the lookup helpers and EligDate do not read
        /// this field, each fetches its own reference through ExcelDnaUtil.Application.
        /// </summary>
        Excel.Application xlapp;
        /// <summary>
        /// Finished lx vectors keyed by LXParams.hash(). The dictionary is static, so every LX call
        /// in the session shares it, and it is created in AutoOpen, so LX needs AutoOpen to have
        /// run first. Entries are never removed, so changes to the mortality or scale tables are
        /// not seen for parameter sets already cached until AutoOpen replaces the dictionary.
        /// </summary>
        static Dictionary<string, double[]> LXParamsDic;

        /// <summary>
        /// Excel-DNA calls this once when the add-in loads, before any worksheet function runs; the
        /// order matters because LX writes into the dictionary created here.
        /// </summary>
        public void AutoOpen()
        {
            // Every exception that escapes a worksheet function lands here and the cell shows the
            // text "#VALUE!". That includes the bare throw in the code switches, a VLookup with no
            // exact match and an index past the end of an array.
            ExcelDna.Integration.ExcelIntegration.RegisterUnhandledExceptionHandler(delegate (object ex) { return "#VALUE!"; });
            IntelliSenseServer.Install();
            LXParamsDic = new Dictionary<string, double[]>();
            xlapp = (Excel.Application)ExcelDnaUtil.Application;
        }
        /// <summary>
        /// Excel-DNA calls this when the add-in unloads; it undoes the IntelliSense install, and
        /// the LX cache is left alone until the next AutoOpen replaces it.
        /// </summary>
        public void AutoClose()
        {
            IntelliSenseServer.Uninstall();
        }
        /// <summary>
        /// Moves a date by a fractional number of years in three steps: whole years, then months
        /// from the fraction, then days from what is left of the month fraction. For example, 2.5
        /// adds 2 years, then 0.5 × 12 = 6 months, and Frac(6) leaves 0 for the day step. EligDate
        /// and EligDate2 build all their candidate dates with this method.
        /// </summary>
        [ExcelFunctionDoc(
             Name = "AddDate",
             Description = "Date calculation",
             HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/adddate/?lang=en",
             Category = "Actuarial - Date",
             Summary = "Calculates a date that is «t-Years» away from «Date»",
             Returns = "the date that is «t-Years» away from «Date»",
             Remarks = "remarks on usage and / or possible errors"
         )]
        public static DateTime AddDate(
            [ExcelArgumentAttribute(Name = "Date", Description = "The date at time=0")] DateTime Dt,
            [ExcelArgumentAttribute(Name = "t-Years", Description = "Number of years added/subtracted to «Date»")] double Add1)
        {
            /*****************************************************************
              *  Calculates a date that is «Num» away from «Dt»
              *  Date calculation
              ****************************************************************/

            var date = Dt;
            // Whole years are the floor of the absolute value times the sign, so -2.7 moves back 2
            // years, not 3; the fraction is handled by the steps below.
            date = date.AddYears(Convert.ToInt32(Math.Floor(Math.Abs(Add1))) * Math.Sign(Add1));
            // Utility.Frac keeps only the fractional part of Add1 for the month and day steps.
            Add1 = Utility.Frac(Add1);
            // The month count is the whole part of fraction × 12; what is left goes to the day step.
            date = date.AddMonths(Convert.ToInt32(Utility.Tronque(Add1 * 12)));
            // What remains after whole months is turned back into a fraction of a year, and the
            // next line converts it to days on a 365-day year.
            Add1 = Utility.Frac(12 * Add1) / 12;
            date = date.AddDays(Convert.ToInt32(Add1 * 365));
            return date;
        }

        /// <summary>
        /// Looks up one column of the proxy statistics range for a date, with a code picking the
        /// column and, for code 1, a rounding rule. Codes not listed in the switch throw, and the
        /// handler from AutoOpen shows "#VALUE!".
        /// </summary>
        [ExcelFunctionDoc(
            Name = "AnnProxy",
            Description = "Calculates the average of the best years of earnings",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/annproxy/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Calculates the average of the best years of earnings",
            Returns = "the best average of the best years of earnings",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static Object AnnProxy(
                [ExcelArgumentAttribute(Name = "Dt", Description = "Number of years considered for the average")] DateTime Dt,
                [ExcelArgumentAttribute(Name = "Code", Description = "1: Select interest rate (rounded), unindexed pension, 2: Ultimate interest rate (rounded), unindexed pension, 3: Select interest rate (rounded), indexed pension, 4: Ultimate interest rate (rounded), indexed pension 5: Select period (i.e. 15 or 10 years), 6: Mortality table (i.e. GAM83, UP94ICA, UP94G, CPM2014G, ...) 7: Select interest rate (not rounded), unindexed pension, 8: Ultimate interest rate (not rounded), unindexed pension, 9: Select interest rate (not rounded), indexed pension, 10: Ultimate interest rate (not rounded), indexed pension 11: Select indexation rate for the additional pension benefit (QC SPPA, 60.1) 12: Ultimate indexation rate for the additional pension benefit (QC SPPA, 60.1)")] int Code_Opt = 1)
        {
            /****************************************************************
            *  Calcule le code de la règle applicable entre 2 dates
            *  Les codes se retrouvent en utilisant la onglet "Proxy"
            *  Autre version de ProxyTable, moins flexible
            ****************************************************************/

            int Code = Code_Opt == 0 ? 1 : Code_Opt;
            // Object return type because some codes yield text (41, 42) and the rest numbers.
            Object ret = 0;// To store the result
            double DateAsDouble = 0;
            string RangeString = @"'[Belvevel Stat.xlsm]ProxyStat'!ProxyStat";
            // The date becomes a numeric YYYYMMDD key for an exact-match VLookup, for example 15
            // March 2010 gives 20100315; a date missing from the first column makes the lookup
            // throw.
            DateAsDouble = (Dt.Year * 10000) + (Dt.Month * 100) + (Dt.Day);

            switch (Code)
            {
                // Code 1 reads column 2 and reuses DateAsDouble to hold the looked-up value before
                // rounding it.
                case 1:
                    DateAsDouble = lookup(DateAsDouble, RangeString, Code + 1, false);
                    // The value is shifted by 0.425, rounded to the nearest quarter and divided by
                    // 100. For example, 5.3 gives 4 × 5.725 = 22.9, which rounds to 23 and divides
                    // to 0.0575.
                    ret = Math.Round(4 * (DateAsDouble + 0.425), 0) / 400;
                    break;

                // Codes 2 to 8 read column Code + 1, so code 2 reads column 3 and code 8 reads
                // column 9.
                case 2:
                    ret = lookup(DateAsDouble, RangeString, Code + 1, false);
                    break;
                case 3:
                    ret = lookup(DateAsDouble, RangeString, Code + 1, false);
                    break;
                case 4:
                    ret = lookup(DateAsDouble, RangeString, Code + 1, false); 
                    break;
                case 5:
                    ret = lookup(DateAsDouble, RangeString, Code + 1, false);
                    break;
                case 6:
                    ret = lookup(DateAsDouble, RangeString, Code + 1, false);
                    break;
                case 7:
                    ret = lookup(DateAsDouble, RangeString, Code + 1, false);
                    break;
                case 8:
                    ret = lookup(DateAsDouble, RangeString, Code + 1, false);
                    break;
                // Codes 21 and 22 do not follow the Code + 1 pattern; they map to fixed columns 10
                // and 11.
                case 21:
                    ret = lookup(DateAsDouble, RangeString, 10, false);
                    break;
                case 22:
                    ret = lookup(DateAsDouble, RangeString, 11, false);
                    break;
                case 41:
                    // Codes 41 and 42 return the cell as text through lookupAsString, which turns
                    // an empty result into "".
                    ret = lookupAsString(DateAsDouble, RangeString, 12, false);
                    break;
                case 42:
                    ret = lookupAsString(DateAsDouble, RangeString, 13, false);
                    break;
                case 43:
                    // Codes 43 to 45 and 91, 92 map to fixed numeric columns 14 to 18.
                    ret = lookup(DateAsDouble, RangeString, 14, false);
                    break;
                case 44:
                    ret = lookup(DateAsDouble, RangeString, 15, false);
                    break;
                case 45:
                    ret = lookup(DateAsDouble, RangeString, 16, false);
                    break;
                case 91:
                    ret = lookup(DateAsDouble, RangeString, 17, false);
                    break;
                case 92:
                    ret = lookup(DateAsDouble, RangeString, 18, false);
                    break;
                default:
                    // Any other code throws, which surfaces as "#VALUE!" through the AutoOpen
                    // handler.
                    throw new Exception();
            }
            return ret;
        }

        /// <summary>
        /// Average of the best NbYears of salary as seen from AgeFut, gathered backward in three
        /// sources. First come the projected future salaries between Age and AgeFut, newest first.
        /// Then, if years are still missing, comes either the salary history or, without history,
        /// salaries deflated backward from SalCourant. Each source contributes fractional year
        /// weights until iPeriode is used up, and the result is the weighted sum over the weight
        /// total.
        /// </summary>
        [ExcelFunctionDoc(
                Name = "AverageSal",
                Description = "Average Earnings calculation - With Projection",
                HelpTopic = "http://help.pension-tools.example/?p=1222",
                Category = "Actuarial - Numbers",
                Summary = "Calculates the average of the best years of earnings at «AgeFut»",
                Returns = "the average of the best years of earnings at «AgeFut»",
                Remarks = "Best earnings may not be consecutives"
            )]
        public static double AverageSal(
            [ExcelArgumentAttribute(Name = "Salary", Description = "Current Salary (from «Age» to «Age»+1)")] double SalCourant,
            [ExcelArgumentAttribute(Name = "Increase", Description = "Rate of annual salary increase (may be a vector)")] double[] TxSal,
            [ExcelArgumentAttribute(Name = "Age", Description = "Age at time 0")] double Age,
            [ExcelArgumentAttribute(Name = "AgeFut", Description = "Future age at which we calculate the average earnings")] double AgeFut,
            [ExcelArgumentAttribute(Name = "NbYears", Description = "Number of years considered for the average.  Must be an integer.")] double iPeriode,
            [ExcelArgumentAttribute(Name = "SalHist", Description = "Vector of historical earnings before «Age».  From oldest to most recent.")] object[] Salaires_Opt = null,
            [ExcelArgumentAttribute(Name = "PartHist", Description = "Vector of historical participation associated with «SalHist».")] object[] Part_Opt = null)
        {
            /*****************************************************************
             *  Calcule le salaire moyen des «Periode» meilleures années du salaire (méthode explicit de projection des salaires)
             *  Average Earnings calculation
             ****************************************************************/
            double ret = 0;
            int j = 0;
            // Optional.Check turns the optional ranges into double arrays; the code below reads
            // .Length on them, so it relies on omitted arguments arriving as arrays, not null.
            double[] Salaires = Optional.Check(Salaires_Opt);
            double[] Part = Optional.Check(Part_Opt);

            int TailleSal = 0;
            double Coeff = 0;
            int k_index = 0;
            double Annees = 0;
            double TmpFract = 0;
            double salAverage = 0;
            double nbr_years = 0;
            double currentSalary = 0;
            try
            {
                // TailleSal is the index of the most recent history year. An empty history
                // selects the backward-projection branch further down.
                if(Salaires.Length!=0)
	            {
                    TailleSal = Salaires.Length-1;
            	}
                // Without a participation vector one is built with 1 for each index from 0 up to
                // TailleSal, so those years count as full years.
                if (Part.Length == 0)
                {
                    Part = new double[TailleSal + 1];
                    j = 0;

                    for (; j <= TailleSal; j++)
                    {
                        Part[j] = 1;
                    }
                }
                
                // Annees is the remaining future span; the loop takes it apart from AgeFut
                // backward, one slice of at most a year per pass, while years are still needed.
                Annees = AgeFut - Age;
                while (Annees > 0 & iPeriode > 0)
                {
                        // A whole Annees gives the slice from Annees - 1 to Annees. A fractional
                        // one gives the slice from its truncated value to Annees, so the first
                        // slice taken is the fractional part. TmpFract is the start of the slice
                        // in years after Age.
                        if (Annees == Utility.Tronque(Annees))
                        {
                            TmpFract = Annees - 1;
                        }
                        else
                        {
                            TmpFract = Utility.Tronque(Annees);
                        }
                        // The slice weight is capped by the slice length, by one year and by the
                        // years still wanted, so iPeriode never goes negative.
                        Coeff = Math.Min(Annees - TmpFract, Math.Min(1, iPeriode));
                        nbr_years = nbr_years + Coeff;
                        iPeriode = iPeriode - Coeff;
                        Annees = Math.Max(Annees - Coeff, 0);
                        // VT is a discount factor, so dividing by it grows the salary: SalCourant
                        // / VT(TxSal, t) equals SalCourant × (1 + r)^t for a flat rate. For
                        // example, with Age 40, AgeFut 42.5, NbYears 5 and 3%, the slices are 0.5
                        // year at S × 1.03², 1 year at S × 1.03 and 1 year at S, which leaves 2.5
                        // years to find.
                        salAverage = SalCourant / VT(TxSal, TmpFract);
                        currentSalary = currentSalary + Coeff * salAverage;
                }
                k_index = 0;
                if (iPeriode > 0)
                {
                    // TmpFract is reused here to hold the value from Utility.GetFirstTaux(TxSal),
                    // which the loop below uses as a flat annual rate for deflating backward.
                    TmpFract = Utility.GetFirstTaux(TxSal);
                }
                if (Salaires.Length == 0)
                {
                    // No history: years before Age are priced by discounting SalCourant one
                    // more year per pass. Continuing the example, the remaining 2.5 years are 1 at
                    // S/1.03, 1 at S/1.03² and 0.5 at S/1.03³.
                    while (iPeriode > 0)
                    {
                        Coeff = Math.Min(1, iPeriode);
                        iPeriode = iPeriode - Coeff;
                        nbr_years = nbr_years + Coeff;
                        currentSalary = currentSalary + Coeff * SalCourant / (Math.Pow(1 + TmpFract, k_index + 1));
                        k_index++;
                    }
                }
                if (Salaires.Length > 0)
                {
                    k_index = 0;
                    // The history is walked from the newest entry (TailleSal) toward the oldest
                    // and stops when the years are filled or index 0 has been used.
                    for (; iPeriode > 0 & (TailleSal - k_index) >= 0; k_index++)
                    {
                        // A part-year entry with participation strictly between 0 and 1 is
                        // annualized, so 20,000 earned with 0.5 participation counts as 40,000 for
                        // half a year; participation 0 or 1 leaves the amount as is.
                        if (Part[TailleSal - k_index] < 1 & Part[TailleSal - k_index] > 0)
                            salAverage = Salaires[TailleSal - k_index] / Part[TailleSal - k_index];
                        else
                            salAverage = Salaires[TailleSal - k_index];
                        // The weight is the participation capped by the years still wanted, so an
                        // entry with participation 0 adds nothing to either sum.
                        Coeff = Math.Min(iPeriode, Part[TailleSal - k_index]);
                        iPeriode = iPeriode - Coeff;
                        currentSalary = currentSalary + Coeff * salAverage;
                        nbr_years = nbr_years + Coeff;

                    }
                }

                // Weighted average over the weight actually gathered. If history runs out first,
                // the average covers fewer years than asked. If nothing was gathered, the division
                // is 0/0 and gives NaN.
                ret = currentSalary / nbr_years;

            }
            catch (Exception e)
            {
                throw e;
            }
            return ret;
        }
    
        /// <summary>
        /// Same result as AWE with the same arguments; the whole body is a forward call.
        /// </summary>
        [ExcelFunctionDoc(
                Name = "SIM",
                Description = "Average Weekly Earnings in Canada (CANSIM table 281-0063)",
                HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/awe/?lang=en",
                Category = "Actuarial - Canada",
                Summary = "Returns of the index of the Average Weekly Earnings in Canada (CANSIM table 281-0063)",
                Returns = "Code = 1: Index of the «Year&Month»; 2: Ratio of the «Year&Month» indices (year over year-1); 3: Average of the 12-month indices ending at «Year&Month»; 4:Ratio of the 12-month average indices ending at «Year&Month» indices (year over year-1)",
                Remarks = "remarks on usage and / or possible errors"
            )]
        public static double SIM(
           [ExcelArgumentAttribute(Name = "Year", Description = "Year of the index (starting in 1983 for Canada and 1991 for provinces)")] int An,
           [ExcelArgumentAttribute(Name = "Month", Description = "month of the index (1 to 12, or 13 if average of the year needed)")] int mois = 13,
           [ExcelArgumentAttribute(Name = "code", Description = "code = 1: index of the «year&month»; 2: ratio of the «year&month» indices (year over year-1); 3: average of the 12-month indices ending at «year&month»; 4:ratio of the 12-month average indices ending at «year&month» indices (year over year-1)")] int code_opt = 1,
           [ExcelArgumentAttribute(Name = "increase", Description = "true = increase of year/year-1, false = ratio of year/year-1.  relevant with code 2 and 4.")]bool augmentation = false,
           [ExcelArgumentAttribute(Name = "province", Description = "CA, AL, BC, MA, NB, NF, NS, ON, PEI, QC, SA (default value is CA - Canada)")] string Region = "")
        {
            return AWE(An, mois, code_opt, augmentation, Region);
        }
     
        /// <summary>
        /// Average weekly earnings index lookup, with the province picking the range and the code
        /// choosing a single value, a year-over-year ratio, a trailing 12-month average or the
        /// ratio of two such averages. Years before the table start return 0 without any lookup. An
        /// unknown code throws, which shows as "#VALUE!".
        /// </summary>
        [ExcelFunctionDoc(
            Name = "AWE",
            Description = "Average Weekly Earnings in Canada (CANSIM table 281-0063)",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/awe/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Returns of the index of the Average Weekly Earnings in Canada (CANSIM table 281-0063)",
            Returns = "Code = 1: Index of the «Year&Month»; 2: Ratio of the «Year&Month» indices (year over year-1); 3: Average of the 12-month indices ending at «Year&Month»; 4:Ratio of the 12-month average indices ending at «Year&Month» indices (year over year-1)",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double AWE(
            [ExcelArgumentAttribute(Name = "Year", Description = "Year of the index (starting in 1983 for Canada and 1991 for provinces)")] int An,
            [ExcelArgumentAttribute(Name = "Month", Description = "Month of the index (1 to 12, or 13 if average of the year needed)")] int Mois = 13,
            [ExcelArgumentAttribute(Name = "Code", Description = "Code = 1: Index of the «Year&Month»; 2: Ratio of the «Year&Month» indices (year over year-1); 3: Average of the 12-month indices ending at «Year&Month»; 4:Ratio of the 12-month average indices ending at «Year&Month» indices (year over year-1)")] int Code_Opt = 1,
            [ExcelArgumentAttribute(Name = "Increase", Description = "True = Increase of year/year-1, False = Ratio of year/year-1.  Relevant with Code 2 and 4.")]bool Augmentation = false,
            [ExcelArgumentAttribute(Name = "Province", Description = "CA, AL, BC, MA, NB, NF, NS, ON, PEI, QC, SA (default value is CA - Canada)")] string Region = "")
        {
            /****************************************************************
             *  Returns the AWE in Canada by province (1991=>)
             *  Average Weekly Earnings in Canada (CANSIM table 281-0063)
             ****************************************************************/
            int code_opt = Code_Opt == 0 ? 1 : Code_Opt;
            double ret = 0;
            int j = 0;
            double d = 0;
            double d2 = 0;
            string rangeString = null;
            string provinceCode = null;
            double temporary = 0;
            

            // On vérifie si on a les bonnes valeurs en données d'entrée
            if (An < 1983 | An < 1991 & !string.IsNullOrEmpty(Region))
            {
                ret = 0;
            }
            else
            {
                // Region is uppercased before mapping. "CA" and "CAN" select the national range,
                // four codes are renamed, and any other value is used unchanged in the range name.
                Region = Region.ToUpper();
                provinceCode = Region;

                switch (Region)
                {
                    case "CAN":
                    case "CA":
                        provinceCode = "";
                        break;
                    case "BC":
                        provinceCode = "CB";
                        break;
                    case "NS":
                        provinceCode = "NE";
                        break;
                    case "PEI":
                        provinceCode = "IPE";
                        break;
                    case "NF":
                        provinceCode = "TN";
                        break;
                }
                // For example, "BC" gives the range 'AWECBStat'!AWECBStat in the statistics
                // workbook, and "" or "CA" gives AWEStat. A region with no such range makes the
                // lookup throw.
                rangeString = @"'[Belvevel Stat.xlsm]AWE" + provinceCode + "Stat'!AWE" + provinceCode + "Stat";

                switch (code_opt)
                {
                    case 1:
                        // Column 1 holds the year key, so month m is in column m + 1; the default
                        // month 13 reads column 14.
                        ret = lookup(An, rangeString, Mois + 1, false);
                        break;
                    case 2:
                        // Same month this year over last year; with Augmentation the ratio becomes
                        // a rate. For example, 105 / 100 returns 1.05, or 0.05 with Augmentation.
                        temporary = lookup(An, rangeString, Mois + 1, false) / lookup(An - 1, rangeString, Mois + 1, false);
                        if (Augmentation)
                        {
                            ret = temporary - 1;
                        }
                        else
                        {
                            ret = temporary;
                        }
                        break;
                    case 3:
                        // Trailing 12 months ending at Mois. The first loop adds months Mois down
                        // to 1 of An and counts them in j. The second adds December backward in An
                        // - 1 until j reaches 12. For Mois 4 that is April to January (4 values),
                        // then December to May of the prior year (8 values). Month 13 is taken as
                        // December, so exactly 12 monthly columns are read.
                        Mois = Math.Min(Mois, 12);
                        while (Mois > 0)
                        {
                            d += lookup(An, rangeString, Mois + 1, false);
                            Mois--;
                            j++;
                        }
                        An--;
                        Mois = 12;

                        for (; j < 12; j++)
                        {
                            d += lookup(An, rangeString, Mois + 1, false);
                            Mois--;
                        }
                        ret = d / 12;
                        break;
                    case 4: 
                        // Same 12-month window as code 3, summed for An into d and for An - 1 into
                        // d2. The result is d / d2, or d / d2 - 1 with Augmentation.
                        Mois = Math.Min(Mois, 12);
                        while (Mois > 0)
                        {
                            d += lookup(An, rangeString, Mois + 1, false);
                            d2 += lookup(An - 1, rangeString, Mois + 1, false);
                            Mois--;
                            j++;
                        }
                        An--;
                        Mois = 12;
                        
                        for (; j < 12; j++)
                        {
                            d += lookup(An, rangeString, Mois + 1, false);
                            d2 += lookup(An - 1, rangeString, Mois + 1, false);
                            Mois--;
                        }

                        if (Augmentation)
                        {
                            ret = d / d2 - 1;
                        }
                        else
                        {
                            ret = d / d2;
                        }
                        break;
                    case 5:
                        // Code 5 reads column 15 directly and ignores Mois.
                        ret = lookup(An, rangeString, 15, false);
                        break;
                    default:
                        // Any other code throws, which shows as "#VALUE!".
                        throw new Exception();
                }
            }
            return ret;
        }
        
        /// <summary>
        /// Average of the NbYears best annualized earnings, not necessarily consecutive, with
        /// fractional service counting as fractional years. Traced on the sample below, the
        /// annualized amounts sorted high to low have services summing to 3.0372, which is under 5,
        /// so all years are taken. Since annualized amount × service is the raw amount, the total
        /// is the raw 170,000 and the result is 170,000 / 3.0372, about 55,973.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "BestAverageEarnings",
            Description = "Average Earnings calculation - No projection",
            HelpTopic = "http://help.pension-tools.example/?p=1225",
            Category = "Actuarial - Numbers",
            Summary = "Calculates the average of the best years of earnings",
            Returns = "the average of the best years of earnings",
            Remarks = "best earnings may not be consecutive"
        )]
        public static double BestAverageEarnings([ExcelArgumentAttribute(Name = "NbYears", Description = "Number of years considered for the average")] int NbYears,
                                                            [ExcelArgumentAttribute(Name = "OutOf", Description = "Number of years of earnings history considered (e.g. best 5 years out of last 10 years)")] int OutOf,
                                                            [ExcelArgumentAttribute(Name = "EarningsHistory", Description = "Annual earnings history (a vector)")] double[] EarningsHistory,
                                                            [ExcelArgumentAttribute(Name = "ServiceHistory", Description = "Annual service history (a vector, each element between 0 and 1)")] double[] ServiceHistory = null)
        {
            /*****************************************************************
              *  Calcule le salaire moyen des «ServiceHistory» meilleures années passées dans un régime, sur un période de «OutOf» années
              *  Average Earnings calculation
              ****************************************************************/
            // Exemple 5 meilleures années, sur 9 années
            // NbYears : 5
            // OutOf : 9
            // EarningsHistory : {15 000; 20 000; 20 000; 18 000; 18 000; 29 000; 29 000; 35 000; 35 000}
            // ServiceHistory : {0.2248; 0.2223; 0; 0.7383; 0.0146; 0; 0.8058; 0.8513; 0.1801}

            if (NbYears <= 0)
            {
                return 0;
            }
            // OutOf below NbYears is raised to NbYears; OutOf 0 means the whole history is used.
            if (OutOf < NbYears & OutOf != 0)
            {
                OutOf = NbYears;
            }
            // Array.Resize keeps the first OutOf entries of the history and drops the rest.
            if (OutOf != 0 & EarningsHistory.Length > OutOf)
            {
                Array.Resize(ref EarningsHistory, OutOf);
            }
            int i = 0;
            // ServiceHistory is aligned to the earnings: missing gives all 1, a longer vector is
            // cut and a shorter one is padded with 1, so both arrays have the same length below.
            if (ServiceHistory == null)
            {
                ServiceHistory = new double[EarningsHistory.Length];
                for (i = 0; i <= ServiceHistory.GetUpperBound(0); i++)
                {
                    ServiceHistory[i] = 1.0;
                }
            }
            else if (ServiceHistory.Length > EarningsHistory.Length)
            {
                Array.Resize(ref ServiceHistory, EarningsHistory.Length);
            }
            else if (ServiceHistory.Length < EarningsHistory.Length)
            {
                int iServiceHistoryLength = ServiceHistory.Length;
                Array.Resize(ref ServiceHistory, EarningsHistory.Length);

                for (i = iServiceHistoryLength; i <= EarningsHistory.GetUpperBound(0); i++)
                {
                    ServiceHistory[i] = 1.0;
                }
            }
            // On uniformise les salaires en les ramenant par rapport à une année de service complète
            for (i = 0; i <= EarningsHistory.Length - 1; i++)
            {
                // Negative earnings count as positive and service is clamped to [0, 1]. An entry
                // with zero service is zeroed; otherwise it is divided by its service to give a
                // full-year rate, for example 18,000 / 0.7383 ≈ 24,380.
                EarningsHistory[i] = Math.Abs(EarningsHistory[i]);
                ServiceHistory[i] = Math.Min(1, Math.Max(0, ServiceHistory[i]));
                if (ServiceHistory[i] == 0)
                {
                    EarningsHistory[i] = 0;
                }
                else
                {
                    EarningsHistory[i] /= ServiceHistory[i];
                }
            }
            // On met les salaires et les services en ordre de salaire décroissant
            Array.Sort(EarningsHistory, ServiceHistory);
            Array.Reverse(EarningsHistory);
            Array.Reverse(ServiceHistory);

            // Sélectionne les meilleures années de salaires et calcule la moyenne
            // j : Nombre d'années faites
            double total = 0;
            double j = 0;
            double t = 0;
            i = 0;
            // Greedy selection from the highest rate. Each year adds min(service, years still
            // wanted), so a partial year can complete the NbYears total. The loop also ends when
            // the history runs out.
            for (; j < NbYears & i < EarningsHistory.Length; i++)
            {
                t = Math.Min(ServiceHistory[i], NbYears - j);
                total = total + EarningsHistory[i] * t;
                j = j + t;
            }
            // j is the service actually taken, which is below NbYears when the history is short;
            // if every service is 0, j stays 0 and the result is NaN.
            return total / j;
        }

        /// <summary>
        /// Best average over a consecutive block of exactly NbYears of service, found with a window
        /// sliding from the oldest entry. The input preparation matches BestAverageEarnings. With
        /// the sample below, total service is 3.0372, which is not above 5, so the early return
        /// gives 170,000 / 3.0372 ≈ 55,973.
        /// </summary>
        [ExcelFunctionDoc(
             Name = "BestConsecutiveAverageEarnings",
             Description = "Average Earnings calculation - No projection",
             HelpTopic = "http://help.pension-tools.example/?p=1227",
             Category = "Actuarial - Numbers",
             Summary = "Calculates the average of the best consecutive years of earnings",
             Returns = "the average of the best consecutive years of earnings",
             Remarks = "best average must be with consecutive earnings"
         )]
        public static double BestConsecutiveAverageEarnings(
              [ExcelArgumentAttribute(Name = "NbYears", Description = "Number of years considered for the average")] int NbYears,
              [ExcelArgumentAttribute(Name = "OutOf", Description = "Number of years of earnings history considered (e.g. best 5 years out of last 10 years)")] int OutOf,
              [ExcelArgumentAttribute(Name = "EarningsHistory", Description = "Annual earnings history (a vector)")] double[] EarningsHistory,
              [ExcelArgumentAttribute(Name = "ServiceHistory", Description = "Annual service history (a vector, each element between 0 and 1)")] double[] ServiceHistory = null)
        {
            /*****************************************************************
            *  Calcule le salaire moyen des «ServiceHistory» meilleures années consécutives passées dans un régime, sur un période de «OutOf» années
            *  Average Earnings calculation
            ****************************************************************/
            // Exemple 5 meilleures années, sur 9 années
            // NbYears : 5
            // OutOf : 9
            // EarningsHistory : {15 000; 20 000; 20 000; 18 000; 18 000; 29 000; 29 000; 35 000; 35 000}
            // ServiceHistory : {0.2248; 0.2223; 0; 0.7383; 0.0146; 0; 0.8058; 0.8513; 0.1801}

            double ret = 0;
            if (NbYears <= 0)
            {
                return 0;
            }
            if (OutOf < NbYears & OutOf != 0)
            {
                OutOf = NbYears;
            }
            if (OutOf != 0 & EarningsHistory.Length > OutOf)
            {
                // Array.Resize keeps the first OutOf history entries, as in
                // BestAverageEarnings.
                Array.Resize(ref EarningsHistory, OutOf);
            }
            double t = 0;
            double total = 0;
            int k1 = 0;
            double remaining = 0;
            int i = 0;
            double sum = 0;
            // Service is aligned to the earnings length by cutting or padding with 1, so the
            // index-based walk below stays in step.
            if (ServiceHistory == null)
            {
                ServiceHistory = new double[EarningsHistory.Length];
                for (i = 0; i <= ServiceHistory.GetUpperBound(0); i++)
                {
                    ServiceHistory[i] = 1.0;
                }
            }
            else if (ServiceHistory.Length > EarningsHistory.Length)
            {
                Array.Resize(ref ServiceHistory, EarningsHistory.Length);
            }
            else if (ServiceHistory.Length < EarningsHistory.Length)
            {
                int iServiceHistoryLength = ServiceHistory.Length;
                Array.Resize(ref ServiceHistory, EarningsHistory.Length);

                for (i = iServiceHistoryLength; i <= EarningsHistory.GetUpperBound(0); i++)
                {
                    ServiceHistory[i] = 1.0;
                }
            }
            // On uniformise les salaires en les ramenant par rapport à une année de service complète
            t = 0;
            total = 0;
            for (i = 0; i <= EarningsHistory.Length - 1; i++)
            {
                EarningsHistory[i] = Math.Abs(EarningsHistory[i]);
                ServiceHistory[i] = Math.Min(1, Math.Max(0, ServiceHistory[i]));
                t = t + ServiceHistory[i];
                if (ServiceHistory[i] == 0)
                {
                    EarningsHistory[i] = 0;
                }
                else
                {
                    total = total + EarningsHistory[i];
                    EarningsHistory[i] /= ServiceHistory[i];
                }
            }
            // No service at all returns 0. Service not above NbYears means no window is possible,
            // so the whole history is averaged over its service.
            if (t == 0)
            {
                return 0;
            }
            else if (t <= NbYears)
            {
                return total / t;
            }
            else
            {
                // Sliding window: k1 is the window start and remaining is the service from k1
                // onward. A window is tried only while that service covers NbYears, so the inner
                // loop always finds enough years without running off the array. For example,
                // earnings {10, 20, 30} with full service and NbYears 2 give windows averaging 15
                // and 25, and 25 is returned.
                k1 = 0;
                remaining = t;
                while (remaining >= NbYears)
                {
                    total = 0;
                    sum = 0;
                    i = k1;
                    while (sum < NbYears)
                    {
                        // Inside a window, a zero-service year adds nothing and uses no time, and
                        // the last year may count only partially so the window holds exactly
                        // NbYears.
                        t = Math.Min(ServiceHistory[i], NbYears - sum);
                        total = total + EarningsHistory[i] * t;
                        sum = sum + t;
                        i++;
                    }
                    // Dividing by NbYears rather than by sum is exact because the inner loop stops
                    // with sum equal to NbYears.
                    double myval = total / NbYears;
                    if (myval > ret)
                    {
                        ret = myval;
                    }
                    // Sliding the start forward drops that year's service from remaining, which
                    // ends the loop once fewer than NbYears are left.
                    remaining -= ServiceHistory[k1];
                    k1++;
                }

                return ret;
            }
        }

       /// <summary>
       /// Present value of $1 a year paid in freq instalments for zDur years after an optional
       /// deferral, summed instalment by instalment. Each term is discounted with VT and can be
       /// scaled by an indexation factor and by a survival-weighted reduction. The sum is divided
       /// by freq, so each instalment is worth 1/freq.
       /// </summary>
       [ExcelFunctionDoc(
            Name = "CERTAIN",
            Description = "Annuity Certain calculation",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-functions/certain/?lang=en",
            Category = "Actuarial",
            Summary = "Calculates the value at time = 0 of an annuity certain paying $1 per year during «Dur» year(s)",
            Returns = "the value at time = 0 of an annuity certain paying $1 per year during «Dur» year(s)",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double CERTAIN(
                [ExcelArgumentAttribute(Name = "Interest", Description = "Interest rate (may be a vector rate1,dur1,rate2,dur2, ... rateN)")] double[] Interet,
                [ExcelArgumentAttribute(Name = "Duration", Description = "Duration of payment of the pension expressed in year(s)")] double zDur,
                [ExcelArgumentAttribute(Name = "Deferred", Description = "Deferment period, expressed in years, for the first instalment payment")] object Differe_Opt = null,
                [ExcelArgumentAttribute(Name = "Freq", Description = "Number of instalment(s) in a year (default value is 12)")] object Freq_Opt = null,
                [ExcelArgumentAttribute(Name = "Due", Description = "TRUE when first instalment made at « Deferred ».  FALSE when first instalment is made at « Deferred » + 1 / « Freq »")] object Due_Opt = null,
                [ExcelArgumentAttribute(Name = "Indexation", Description = "Rate of indexation of the pension (may be a vector rate1,dur1,rate2,dur2, ... rateN)")] object[] Indexation_Opt = null,
                [ExcelArgumentAttribute(Name = "FirstDurIndex", Description = "Period after which indexation starts (default value is 1 year).  Afterward, the annuity is indexed yearly")] object FirstDurIndex_Opt = null,
                [ExcelArgumentAttribute(Name = "CertainReduced", Description = "Indicates if the annuity is reduced after the death of the annuitant. FALSE, if the annuity is not reduced and TRUE otherwise, in which case, it is reduced according to « Reversion ».")] object CertainReduced_Opt = null,
                [ExcelArgumentAttribute(Name = "Age", Description = "Age of the annuitant at time 0. Relevant only when the variable « CertainReduced » is TRUE.")] object Age_Opt = null,
                [ExcelArgumentAttribute(Name = "Reversion", Description = "Reduced annuity after the death of annuitant, e.g. 0,6 or 60% if continuation of 60% of the annuity. Relevant only when the variable « CertainReduced » is TRUE")] object Reversion_Opt = null,
                [ExcelArgumentAttribute(Name = "Lx", Description = "Vector of Lx associated to the annuitant and calculated with the function Lx.  Relevant only when the variable « CertainReduced » is TRUE.")] object[] Lx_Opt = null)
        {
            /*****************************************************************
            *  Calcule la valeur actuelle en t = 0 d'une rente certaine de 1$ par année pendant "Duree"
            *  Annuity Certain calculation
            ****************************************************************/

            bool due = Optional.Check(Due_Opt, true);
            double differe = Optional.Check(Differe_Opt, 0d);
            double freq = Optional.Check(Freq_Opt, 12d);
            double[] indexation = Optional.Check(Indexation_Opt);
            double premieredur = Optional.Check(FirstDurIndex_Opt, 0d);
            bool certainReduit = Optional.Check(CertainReduced_Opt, false);
            double age = Optional.Check(Age_Opt, 0d);
            double PCT = Optional.Check(Reversion_Opt, 0d);
            double[] lx = Optional.Check(Lx_Opt);

            double ret = 0;
            double d = 0;
            double i = 0;
            bool index = false;
            double j = 0;
            double k = 0;
            double o = 0;

            // The instalment index i runs in units of 1/freq years. Due payments start at the
            // deferral; payments in arrears start one instalment later and end one later. For
            // example, zDur 2, freq 12 and no deferral give i = 0..23 (times 0 to 23/12) when due,
            // and i = 1..24 (times 1/12 to 2) otherwise.
            if (due)
            {
                j = differe * freq;
                k = (differe + zDur) * freq - 1;
            }
            else
            {
                j = 1 + differe * freq;
                k = (differe + zDur) * freq;
            }
            o = 1;
            // Utility.IsIndexed is checked once; without indexation o stays 1 for every
            // instalment.
            index = Utility.IsIndexed(indexation);
            for (i = j; i <= k; i++)
            {
                if (index)
                    o = Utility.FindIndex(premieredur, i / freq, indexation);

                if (!certainReduit)
                    d = 1;
                else
                    d = TPX(age, lx, i / freq) + TQX(age, lx, i / freq) * PCT;

                ret = ret + d * VT(Interet, i / freq) * o;
            }

            // Dividing by freq makes each instalment 1/freq, so a year of payments sums to $1
            // before discounting.
            return ret / freq;
        }
        
        /// <summary>
        /// Returns a commuted-value parameter for a date under one set of standards. The set is
        /// given by Standard or, when Standard is 0, picked from the date by Utility.CIAStandard.
        /// Depending on standard and code, the value is a fixed constant, a table name or a column
        /// from the CIA statistics range keyed by YYYYMM. A standard or code not handled below
        /// returns 0.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "CIA",
            Description = "CIA - Standards of Practice - Pension Commuted Values (Section 3500)",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/cia/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Returns the interest rates and other parameters prescribed by the Canadian Institute of Actuaries (CIA) for the calculation of commuted value of pension",
            Returns = "the interest rates and other parameters prescribed by the Canadian Institute of Actuaries (CIA) for the calculation of commuted value of pension",
            Remarks = "Only year and month are relevant.  The day of the month does not influence the result."
        )]
        public static Object CIA(

                [ExcelArgumentAttribute(Name = "Date", Description = "Date for which we look for the information (from January 1, 1988).")] DateTime Date0,
                [ExcelArgumentAttribute(Name = "Code", Description =
                                                                        "1: Select interest rate (rounded), unindexed pension\n" +
                                                                        "2: Ultimate interest rate (rounded), unindexed pension\n" +
                                                                        "3: Select interest rate (rounded), indexed pension\n" +
                                                                        "4: Ultimate interest rate (rounded), indexed pension\n" +
                                                                        "5: Select period (i.e. 15 or 10 years)\n" +
                                                                        "6: Mortality table (i.e. GAM83, UP94ICA, UP94G, CPM2014G, ...)\n" + 
                                                                        "7: Select interest rate (not rounded), unindexed pension\n" +
                                                                        "8: Ultimate interest rate (not rounded), unindexed pension, 9: Select interest rate (not rounded), indexed pension\n" +
                                                                        "10: Ultimate interest rate (not rounded), indexed pension\n" + 
                                                                        "11: Select indexation rate for the additional pension benefit (QC SPPA, 60.1)\n" +
                                                                        "12: Ultimate indexation rate for the additional pension benefit (QC SPPA, 60.1)")] int Code_Opt = 1,
                [ExcelArgumentAttribute(Name = "Standard", Description = "Year of coming into force of the standards which we want to use (e.g. 1988, 1993 or 2005) independently of «Date».  If the parameter «Standard» is not used, the function chooses the standards effective at the given «Date».")] int Standard = 0)
        {
            Object ret = 0;
            int Code = Code_Opt == 0 ? 1 : Code_Opt;
            double Annee = 0, Date = 0;

            Annee = Date0.Year;
            // Dates before 1988 return 0 without any lookup.
            if (Annee < 1988)
            {
                ret = 0;
                return ret;
            }

            if (Standard == 0)
            {
                Standard = Utility.CIAStandard(Date0);
            }

            // On convertit la date de référence en format AAAAMM
            Date = Annee * 100 + Date0.Month;

            switch (Standard)
            {
                // Under 1988 only codes 1 and 3 need a lookup, in columns 10 and 11; codes 2, 4, 5
                // and 6 are fixed values and other codes leave 0.
                case 1988:
                    switch (Code)
                    {
                        case 1:
                            ret = lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", 10, false);
                            break;
                        case 2:
                            ret = 0.06;
                            break;
                        case 3:
                            ret = lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", 11, false);
                            break;
                        case 4:
                            ret = 0.03;
                            break;
                        case 5:
                            ret = 15;
                            break;
                        case 6:
                            ret = "GAM83";
                            break;
                    }
                    break;
                case 1993:
                    // Under the 1993, 2005 and 2009 standards, dates before 1992 return 0.
                    if (Annee < 1992)
                    {
                        ret = 0;
                        return ret;
                    }
                    switch (Code)
                    {
                        case 1:
                            // Under 1993, codes 1 and 3 read columns 13 and 14; the other handled
                            // codes are constants.
                            ret = lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", 13, false);
                            break;
                        case 2:
                            ret = 0.06;
                            break;
                        case 3:
                            ret = lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", 14, false);
                            break;
                        case 4:
                            ret = 0.0325;
                            break;
                        case 5:
                            ret = 15;
                            break;
                        case 6:
                            ret = "GAM83";
                            break;

                    }
                    break;
                case 2005:
                    if (Annee < 1992)
                    {
                        ret = 0;
                        return ret;
                    }
                    switch (Code)
                    {

                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            // Under 2005, codes 1 to 4 map to columns 16 to 19.
                            ret = lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", Code + 15, false);
                            break;
                        case 5:
                            ret = 10;
                            break;
                        case 6:
                            ret = "UP94CIA";
                            break;
                    }
                    break;
                case 2009:
                    if (Annee < 1992)
                    {
                        ret = 0;
                        return ret;
                    }
                    else
                    if (Code >= 20)
                    {
                        ret = (lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", Code + 24, false));
                    }
                    else
                    {

                        switch (Code)
                        {

                            case 1:
                            case 2:
                            case 3:
                            case 4:
                                // Codes 1 to 4 read columns 21 to 24, while codes 7 to 10 read
                                // columns 26 to 29; code 6 returns 0 rather than a table name.
                                ret = lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", Code + 20, false);
                                break;
                            case 5:
                                ret = 10;
                                break;
                            case 6:
                                ret = 0;
                                break;
                            case 7:
                            case 8:
                            case 9:
                            case 10:
                                ret = lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", Code + 19, false);
                                break;
                            case 11:
                            case 12:
                                // Codes 11 and 12 read columns 31 and 32.
                                ret = lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", Code + 20, false);
                                break;

                            case 13:
                                // Codes 13 to 17 read columns 38 to 42. Each uses the helper that
                                // matches the cell type: text for 13 and 15, a Boolean for 14 and
                                // a number for 16 and 17.
                                ret = lookupAsString(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", Code + 25, false);
                                break;
                            case 14:
                                ret = lookupAsBool(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", Code + 25, false);
                                break;
                            case 15:
                                ret = lookupAsString(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", Code + 25, false);
                                break;
                            case 16:
                                ret = lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", Code + 25, false);
                                break;
                            case 17:
                                ret = lookup(Date, @"'[Belvevel Stat.xlsm]CIAStat'!CIAStat", Code + 25, false);
                                break;
                        }
                    }
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Same result as CIA with the same arguments; the body only forwards.
        /// </summary>
        [ExcelFunctionDoc(
             Name = "ICA",
             Description = "ICA - Standards of Practice - Pension Commuted Values (Section 3500)",
             HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/cia/?lang=en",
             Category = "Actuarial - Canada",
             Summary = "Returns the interest rates and other parameters prescribed by the Canadian Institute of Actuaries (CIA) for the calculation of commuted value of pension",
             Returns = "the interest rates and other parameters prescribed by the Canadian Institute of Actuaries (CIA) for the calculation of commuted value of pension",
             Remarks = "Only year and month are relevant.  The day of the month does not influence the result."
         )]
        public static object ICA(
            [ExcelArgumentAttribute(Name = "Date", Description = "Date for which we look for the information (from January 1, 1988).")] DateTime Date0,
            [ExcelArgumentAttribute(Name = "Code", Description =
                                                                    "1: Select interest rate (rounded), unindexed pension\n" +
                                                                    "2: Ultimate interest rate (rounded), unindexed pension\n" +
                                                                    "3: Select interest rate (rounded), indexed pension\n" +
                                                                    "4: Ultimate interest rate (rounded), indexed pension\n" +
                                                                    "5: Select period (i.e. 15 or 10 years)\n" +
                                                                    "6: Mortality table (i.e. GAM83, UP94ICA, UP94G, CPM2014G, ...)\n" +
                                                                    "7: Select interest rate (not rounded), unindexed pension\n" +
                                                                    "8: Ultimate interest rate (not rounded), unindexed pension, 9: Select interest rate (not rounded), indexed pension\n" +
                                                                    "10: Ultimate interest rate (not rounded), indexed pension\n" +
                                                                    "11: Select indexation rate for the additional pension benefit (QC SPPA, 60.1)\n" +
                                                                    "12: Ultimate indexation rate for the additional pension benefit (QC SPPA, 60.1)")] int Code_Opt = 1,
            [ExcelArgumentAttribute(Name = "Standard", Description = "Year of coming into force of the standards which we want to use (e.g. 1988, 1993 or 2005) independently of «Date».  If the parameter «Standard» is not used, the function chooses the standards effective at the given «Date».")] int Standard = 0)
        {
            return CIA(Date0, Code_Opt, Standard);
        }

        /// <summary>
        /// Builds a copy of the text that keeps ASCII letters and digits and replaces accented
        /// Latin-1 letters in the listed ranges with their plain letter. Every other character,
        /// such as a space, a hyphen or an apostrophe, is dropped, so "Côté-Lévis" becomes
        /// "CoteLevis".
        /// </summary>
        [ExcelFunctionDoc(
            Name = "CleanString",
            Description = "String function",
            HelpTopic = "http://help.pension-tools.example/?p=1241",
            Category = "Actuarial - String",
            Summary = "Removes all the non-alphabets and non-numbers characters, removes accents",
            Returns = "the string with only alphabets and numbers",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static string CleanString([ExcelArgumentAttribute(Name = "String", Description = "String of characters")] string Nom)
        {
            /*****************************************************************
            *  Élimine tous les caractères non alphabétiques et numériques d'une chaîne de caractères.  
            *  Élimine les accents
            *  String function
            ****************************************************************/
            string Retour = "";

            foreach (char c in Nom)
            {
                // Plain ASCII digits and letters are kept as they are.
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
                {
                    Retour = Retour + c;
                }
                else if (c >= '\xE0' && c <= '\xE4')
                {
                    //  a
                    Retour = Retour + "a";
                }
                else if (c >= '\xE8' && c <= '\xEB')
                {
                    //  e
                    Retour = Retour + "e";
                }
                else if (c >= '\xEC' && c <= '\xEF')
                {
                    //  i
                    Retour = Retour + "i";
                }
                else if (c >= '\xF2' && c <= '\xF6')
                {
                    //  o
                    Retour = Retour + "o";
                }
                else if (c >= '\xF9' && c <= '\xFC')
                {
                    //  u
                    Retour = Retour + "u";
                }
                else if (c >= '\xC0' && c <= '\xC4')
                {
                    //  A
                    Retour = Retour + "A";
                }
                else if (c >= '\xC8' && c <= '\xCB')
                {
                    //  E
                    Retour = Retour + "E";
                }
                else if (c >= '\xCC' && c <= '\xCF')
                {
                    //  I
                    Retour = Retour + "I";
                }
                else if (c >= '\xD2' && c <= '\xD6')
                {
                    //  O
                    Retour = Retour + "O";
                }
                else if (c >= '\xD9' && c <= '\xDC')
                {
                    //  U
                    Retour = Retour + "U";
                }
            }
            return Retour;
        }

        /// <summary>
        /// Consumer price index lookup, with the same code scheme and province mapping as AWE:
        /// single month, year-over-year ratio, trailing 12-month average, or ratio of two such
        /// averages. Years outside the table start return 0, and unknown codes throw.
        /// </summary>
        [ExcelFunctionDoc(
        Name = "CPI",
        Description = "Canadian Consumer Price Index",
        HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/cpi/?lang=en",
        Category = "Actuarial - Canada",
        Summary = "Returns statistics on the CPI for the «Year & Month» in Canada or Province",
        Returns = "Code = 1: Month index; 2: Ratio of month index year/year-1; 3: Average 12-month index; 4: Ratio of 12-month average index year/year-1 (default value is 1)",
        Remarks = "When Month = 13, returns average 12-month index for the year"
    )]
        public static double CPI(
            [ExcelArgumentAttribute(Name = "Year", Description = "Year")] int An,
            [ExcelArgumentAttribute(Name = "Month", Description = "Month")] int Mois_Opt = 13,
            [ExcelArgumentAttribute(Name = "Code", Description = "1: Month index; 2: Ratio of month index year/year-1; 3: Average 12-month index; 4: Ratio of 12-month average index year/year-1 (default value is 1)")] int Code_Opt = 1,
            [ExcelArgumentAttribute(Name = "Increase", Description = "True or False")] bool Augmentation = false,
            [ExcelArgumentAttribute(Name = "Province", Description = "CA, AL, BC, MA, NB, NF, NS, ON, PEI, QC, SA (default value is CA - Canada)")] string Region = "")
        {
            /**
             * Canadian Consumer Price Index
             **/
            double ret = 0;
            int Code = Code_Opt == 0 ? 1 : Code_Opt;
            // A month of 0 is taken as 13, the annual column.
            int j = Mois_Opt == 0 ? 13 : Mois_Opt; // if Mois_Opt=0 then j=13
            int k = 0;
            double d = 0;
            double d2 = 0;
            string rangeString = null;
            string provinceCode = null;

            // On vérifie si on a les bonnes valeurs en données d'entrée

            if (An < 1914 | An < 1979 & !string.IsNullOrEmpty(Region))
            {
                ret = 0;
            }
            else
            {

                // Before 1961 only the annual column (month 13) is read, whatever month was asked
                // for.
                if (An < 1961)
                {
                    j = 13;
                }
                Region = Region.ToUpper();
                provinceCode = Region;
                // Same mapping as AWE: "CA" and "CAN" select the national range, four codes are
                // renamed, and any other code goes into the range name unchanged.
                switch (Region)
                {
                    case "CAN":
                    case "CA":
                        provinceCode = "";
                        break;
                    case "BC":
                        provinceCode = "CB";
                        break;
                    case "NS":
                        provinceCode = "NE";
                        break;
                    case "PEI":
                        provinceCode = "IPE";
                        break;
                    case "NF":
                        provinceCode = "TN";
                        break;
                }
                rangeString = @"'[Belvevel Stat.xlsm]CPI" + provinceCode + "Stat'!CPI" + provinceCode + "Stat";


                switch (Code)
                {
                    case 1:
                        // Column 1 is the year key, so month j is column j + 1.
                        ret = lookup(An, rangeString, j + 1, false);
                        break;
                    case 2: 
                        // Same month this year over last year; Augmentation subtracts 1 to give a
                        // rate.
                        d = lookup(An, rangeString, j + 1, false) / lookup(An - 1, rangeString, j + 1, false);
                        if (Augmentation)
                        {
                            ret = d - 1;
                        }
                        else
                        {
                            ret = d;
                        }
                        break;
                    case 3:
                        // Trailing 12 months: months j down to 1 of An, then December backward in
                        // An - 1 until k reaches 12, averaged over 12. For j = 4 that is January
                        // to April plus May to December of the prior year; month 13 is December.
                        j = Math.Min(j, 12);
                        while (j > 0)
                        {
                            d += lookup(An, rangeString, j + 1, false);
                            j--;
                            k++;
                        }
                        An--;
                        j = 12;

                        for (; k < 12; k++)
                        {
                            d += lookup(An, rangeString, j + 1, false);
                            j--;
                        }
                        ret = d / 12;
                        break;
                    case 4: 
                        // The same window for An and An - 1, returned as a ratio or, with
                        // Augmentation, as a rate.
                        j = Math.Min(j, 12);
                        while (j > 0)
                        {
                            d += lookup(An, rangeString, j + 1, false);
                            d2 += lookup(An - 1, rangeString, j + 1, false);
                            j--;
                            k++;
                        }
                        An--;
                        j = 12;

                        for (; k < 12; k++)
                        {
                            d += lookup(An, rangeString, j + 1, false);
                            d2 += lookup(An - 1, rangeString, j + 1, false);
                            j--;
                        }

                        if (Augmentation)
                        {
                            
                            ret = d / d2 - 1;
                        }
                        else
                        {
                            ret = d / d2;
                        }
                        break;
                    default:
                        // Unknown codes throw, which shows as "#VALUE!".
                        throw new Exception();
                }
            }
            return ret;
        }

        [ExcelFunctionDoc(
       Name = "IPC",
       Description = "Canadian Consumer Price Index",
       HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/cpi/?lang=en",
       Category = "Actuarial - Canada",
       Summary = "Returns statistics on the CPI for the «Year & Month» in Canada or Province",
       Returns = "Code = 1: Month index; 2: Ratio of month index year/year-1; 3: Average 12-month index; 4: Ratio of 12-month average index year/year-1 (default value is 1)",
       Remarks = "When Month = 13, returns average 12-month index for the year"
   )]
        public static double IPC(
            [ExcelArgumentAttribute(Name = "Year", Description = "Year")] int An,
            [ExcelArgumentAttribute(Name = "Month", Description = "Month")] int Mois_Opt = 13,
            [ExcelArgumentAttribute(Name = "Code", Description = "1: Month index; 2: Ratio of month index year/year-1; 3: Average 12-month index; 4: Ratio of 12-month average index year/year-1 (default value is 1)")] int Code_Opt = 1,
            [ExcelArgumentAttribute(Name = "Increase", Description = "True or False")] bool Augmentation = false,
            [ExcelArgumentAttribute(Name = "Province", Description = "CA, AL, BC, MA, NB, NF, NS, ON, PEI, QC, SA (default value is CA - Canada)")] string Region = "")
        {
            // Same result as CPI with the same arguments.
            return CPI(An, Mois_Opt, Code_Opt, Augmentation, Region);
        }

        /// <summary>
        /// Pension plan parameter for a year, read from column Code + 1 of the CPP statistics
        /// range; years before 1966 return 0.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "CPP",
            Description = "Canada Pension Plan statistics»",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/cpp/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Returns the statistics for Canada Pension Plan for «Year»",
            Returns = "Code = 1: YMPE; 2: Maximum retirement pension at age 65; 3: Basic exemption for the purposes of calculating the contribution; 4: Contribution rate for employee / employer; 5: Maximum contribution",
            Remarks = "Default Code is 1: YMPE"
        )]
        public static double CPP(
            [ExcelArgumentAttribute(Name = "Year", Description = "Year for which we need a statistics (from 1966)")] int An,
            [ExcelArgumentAttribute(Name = "Code", Description = "1: YMPE; 2: Maximum retirement pension at age 65; 3: Basic exemption for the purposes of calculating the contribution; 4: Contribution rate for employee / employer; 5: Maximum contribution")] Object Code_Opt)
        {
            /****************************************************************
             *  Sample CPPStat
             *  Retourne les paramètres pour le calcul du RRQ (au Québec) ou du RPC
             *  Si code = 1 => retourne YMPE
             *  Si code = 2 => retourne ventilation de la Rente de retraite maximale à 65 ans (à compter de 1984) : cellule M27
             *  Si code = 3 => retourne Exemption de base pour les besoins du calcul de la cotisation : cellule M26
             *  Si code = 4 => retourne taux de cotisation employé / employeur : cellule M25 - Taux du régime
             *  Si code = 5 => retourne Cotisation maximale de l'employé pour la période complète de cotisation (à compter de 1967) : cellule F26
             *  Fonction RRQ : RRQ
             ***************************************************************/
            
            double ret = 0;
            // Only the tail of the reference is stored here; the workbook and opening quote are
            // added when the lookup is made.
            string rangeString = @"CPPStat'!CPPStat";
            // Optional.Check supplies 1 when the code is omitted, and the result is then converted
            // to an integer column selector.
            int Code = Convert.ToInt32(Optional.Check(Code_Opt, 1d));

            if (An < 1966)
                ret = 0;
            else
                ret = lookup(An, @"'[Belvevel Stat.xlsm]" + rangeString, Code + 1, false);

            return ret;
        }

        /// <summary>
        /// Earliest or latest date that meets up to three conditions. The first is Min1 years after
        /// Date1; the second is Min2 years after Date2; the third is that the years elapsed from
        /// both dates add up to Min12. Last picks the latest, otherwise the earliest. The result
        /// can then be moved to the first of a month.
        /// </summary>
        [ExcelFunctionDoc(
        Name = "EligDate",
        Description = "Eligibity Date calculation",
        HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/eligdate/?lang=en",
        Category = "Actuarial - Date",
        Summary = "Returns the date which satisfies the eligibility criteria",
        Returns = "the date which satisfies the eligibility criteria",
        Remarks = "remarks on usage and / or possible errors"
    )]
        public static System.DateTime EligDate(
            [ExcelArgumentAttribute(Name = "Date 1", Description = "First date used (e.g. date of birth)")] DateTime Date1,
            [ExcelArgumentAttribute(Name = "Min 1", Description = "Condition 1: Minimum duration after «Date 1», expressed in year(s)")] double Min1,
            [ExcelArgumentAttribute(Name = "Date 2", Description = "Second date used (e.g. a date of employment / membership).")] DateTime Date2,
            [ExcelArgumentAttribute(Name = "Min 2", Description = "Condition 2: Minimum duration after «Date 2», expressed in year(s).")] double Min2 = 0,
            [ExcelArgumentAttribute(Name = "Min 1-2", Description = "Condition on 1 and 2: The sum of points (e.g. age + service), expressed in year(s), calculated according to « Date 1 » and « Date 2 »")] double Min12 = 0,
            [ExcelArgumentAttribute(Name = "Meet All", Description = "If FALSE, returns the first date which meets one of the conditions (Min 1, Min 2 or Min 1-2).  If TRUE, returns the first date which meets all the conditions (default is FALSE)")] bool Last = false,
            [ExcelArgumentAttribute(Name = "Next Month", Description = "If TRUE, returns the date for the first day of the month which follows or coincides with the first date at which the conditions are met.  Otherwise, returns the exact date (nearest day) (default value is TRUE)")] Object Nextt_Opt = null)
        {
            /*****************************************************************
            *  Date de référence pour atteindre des taux de cotisation, 
            *  âge normal de la retraite, conditions de départ à la retraite, ...
            *  Eligibility Date calculation
            ****************************************************************/

            bool nextt = Optional.Check(Nextt_Opt, true);
            // Conditions that are not used keep r1 and r2 equal to the Min1 date, so they never
            // change the min or max taken below.
            DateTime ret = AddDate(Date1, Min1);
            DateTime r1 = ret;
            DateTime r2 = ret;
            Microsoft.Office.Interop.Excel.Application xlapp = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;

            // Both date-2 conditions are skipped when Date2 is DateTime.MinValue.
            if (Date2 > DateTime.MinValue)
            {
                if (Min2 > 0)
                {
                    r1 = AddDate(Date2, Min2);
                }
                // Each year after the later date adds 2 points, one per date, so the remaining
                // points are halved. For example, Date1 1970-01-01, Date2 2000-01-01 and Min12 80
                // give 30 points on 2000-01-01 and (80 - 30) / 2 = 25 more years, so the date is
                // 2025-01-01. If the points are already above Min12, the offset is negative and
                // AddDate moves back.
                if (Min12 > 0)
                {
                    // WorksheetFunction.Min and Max return a serial number, which FromOADate turns
                    // back into a DateTime.
                    DateTime mi = DateTime.FromOADate(xlapp.WorksheetFunction.Min(Date1, Date2));
                    DateTime ma = DateTime.FromOADate(xlapp.WorksheetFunction.Max(Date1, Date2));

                    r2 = AddDate(ma, (Min12 - zDur(mi, ma, false)) / 2);
                }
            }
            if (Last == true)
            {
                ret = DateTime.FromOADate(xlapp.WorksheetFunction.Max(ret, r1, r2));
            }
            else
            {
                ret = DateTime.FromOADate(xlapp.WorksheetFunction.Min(ret, r1, r2));
            }
            if (nextt == true)
            {
                // Moves to the first of the month on or after the date, with no weekday
                // adjustment.
                ret = FirstDayOfMonth(ret, true, false);
            }
            return ret;
        }

        [ExcelFunctionDoc(
            Name = "DateAdmis",
            Description = "Eligibity Date calculation",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/eligdate/?lang=en",
            Category = "Actuarial - Date",
            Summary = "Returns the date which satisfies the eligibility criteria",
            Returns = "the date which satisfies the eligibility criteria",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static System.DateTime DateAdmis(
            [ExcelArgumentAttribute(Name = "Date 1", Description = "First date used (e.g. date of birth)")] DateTime Date1,
            [ExcelArgumentAttribute(Name = "Min 1", Description = "Condition 1: Minimum duration after «Date 1», expressed in year(s)")] double Min1,
            [ExcelArgumentAttribute(Name = "Date 2", Description = "Second date used (e.g. a date of employment / membership).")] DateTime Date2,
            [ExcelArgumentAttribute(Name = "Min 2", Description = "Condition 2: Minimum duration after «Date 2», expressed in year(s).")] double Min2 = 0,
            [ExcelArgumentAttribute(Name = "Min 1-2", Description = "Condition on 1 and 2: The sum of points (e.g. age + service), expressed in year(s), calculated according to « Date 1 » and « Date 2 »")] double Min12 = 0,
            [ExcelArgumentAttribute(Name = "Meet All", Description = "If FALSE, returns the first date which meets one of the conditions (Min 1, Min 2 or Min 1-2).  If TRUE, returns the first date which meets all the conditions (default is FALSE)")] bool Last = false,
            [ExcelArgumentAttribute(Name = "Next Month", Description = "If TRUE, returns the date for the first day of the month which follows or coincides with the first date at which the conditions are met.  Otherwise, returns the exact date (nearest day) (default value is TRUE)")] Object Nextt_Opt = null)
        {
            // Same result as EligDate with the same arguments.
            return EligDate(Date1, Min1, Date2, Min2, Min12, Last, Nextt_Opt);
        }

        /// <summary>
        /// Variant of EligDate where only the calculation date is known and progress toward each
        /// condition is given as Dur1 and Dur2 already accrued at that date. Every candidate date
        /// is on or after Date1, and the earliest or latest is chosen by Last.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "EligDate2",
            Description = "Eligibity Date calculation",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/eligdate2/?lang=en",
            Category = "Actuarial - Date",
            Summary = "Returns the date which satisfies the eligibility criteria",
            Returns = "the date which satisfies the eligibility criteria",
            Remarks = "This function is used when the only date known is the calculation date"
        )]
        public static System.DateTime EligDate2(

            [ExcelArgumentAttribute(Name = "Date", Description = "Date of calculation at which the periods «Dur 1» and «Dur 2» are calculated")] DateTime Date1,
            [ExcelArgumentAttribute(Name = "Dur 1", Description = "Duration (in years) accrued at «Date».  «Dur 1» may represent an age, a period of service, …")] double Dur1,
            [ExcelArgumentAttribute(Name = "Min 1", Description = "Condition 1: Minimum duration after « Date0 » which relates to « Dur 1 »")] double Min1,
            [ExcelArgumentAttribute(Name = "Dur 2", Description = "Duration (in years) accrued at «Date».  «Dur 2» may represent an age, a period of service, …")] double Dur2 = 0,
            [ExcelArgumentAttribute(Name = "Min 2", Description = "Condition 2: Minimum duration after «Date» which relates to «Dur 2»")] double Min2 = 0,
            [ExcelArgumentAttribute(Name = "Min 1-2", Description = "Condition 1 and 2: The sum of points (e.g. age + service), expressed in year(s), calculated according to «Date», «Dur 1»  and «Dur 2»")] double Min12 = 0,
            [ExcelArgumentAttribute(Name = "Meet All", Description = "If FALSE, returns the first date which meets one of the conditions (Min 1, Min 2 or Min 1-2).  If TRUE, returns the first date which meets all the conditions (default is FALSE)")] bool Last = false,
            [ExcelArgumentAttribute(Name = "Next Month", Description = "If TRUE, returns the date for the first day of the month which follows or coincides with the first date at which the conditions are satisfied.  Otherwise, returns the exact date (nearest day) (default value is TRUE)")] Object Nextt_Opt = null)
        {
            /*****************************************************************
            *  Date de référence pour atteindre des taux de cotisation, 
            *  âge normal de la retraite, conditions de départ à la retraite, ...
            *  Eligibility Date calculation
            ****************************************************************/

            bool nextt = Optional.Check(Nextt_Opt, true);
            DateTime ret = new DateTime();
            DateTime r1 = new DateTime();
            DateTime r2 = new DateTime();
            DateTime r = new DateTime();

            // Max(0, …) keeps a condition that is already met at Date1 on Date1 rather than before
            // it.
            ret = AddDate(Date1, Math.Max(0, Min1 - Dur1));

            r1 = ret;
            r2 = ret;

            if (Min2 > 0)
            {
                r1 = AddDate(Date1, Math.Max(0, Min2 - Dur2));
            }
            if (Min12 > 0)
            {
                // Both durations grow together, so the point gap is halved. For example, Dur1 55,
                // Dur2 20 and Min12 80 give (80 - 55 - 20) / 2 = 2.5 years after Date1.
                r2 = AddDate(Date1, Math.Max(0, (Min12 - Dur1 - Dur2) / 2));
            }
            // Last picks the latest of the three dates, otherwise the earliest; conditions not
            // used equal ret and do not change the pick.
            if (Last == true)
            {
                r = ret;
                if (r1 > r)
                {
                    r = r1;
                }
                if (r2 > r)
                {
                    r = r2;
                }
                ret = r;
            }
            else
            {
                r = ret;
                if (r1 < r)
                {
                    r = r1;
                }
                if (r2 < r)
                {
                    r = r2;
                }
                ret = r;
            }
            if (nextt == true)
            {
                // Moves to the first of the month on or after the date, with the working-day
                // option left at its default.
                ret = FirstDayOfMonth(ret, true);
            }
            return ret;
        }

        [ExcelFunctionDoc(
            Name = "FindFirstName",
            Description = "Last name, First name",
            HelpTopic = "http://help.pension-tools.example/?p=1247",
            Category = "Actuarial - String",
            Summary = "Retrieves the First name from a « Last name, First name » string",
            Returns = "the First name from a « Last name, First name » string",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static string FindFirstName(
            [ExcelArgumentAttribute(Name = "Name", Description = "«Last name, First name» character string")] string Str,
            [ExcelArgumentAttribute(Name = "Separator", Description = "The separator between the «First name» and «Last name» (default value is comma «,»)")] string Sep = ",")
        {
            /*****************************************************************
             *  Retourne le prénom d'un Nom écrit sous la forme «last name», comma, «first name»
             *  String function
             ****************************************************************/
            Sep = Sep.Equals("") ? "," : Sep;
            // Returns the trimmed text after the first separator, so "Smith, John" gives "John".
            // With no separator, IndexOf returns -1, Substring(0) keeps the whole string, and the
            // trimmed input is returned.
            return Str.Substring(Str.IndexOf(Sep) + 1).Trim();
        }

        [ExcelFunctionDoc(
            Name = "FindLastName",
            Description = "Last name, First name",
            HelpTopic = "http://help.pension-tools.example/?p=1250",
            Category = "Actuarial - String",
            Summary = "Retrieves the Last name from a « Last name, First name » string",
            Returns = "the Last name from a « Last name, First name » string",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static string FindLastName(
            [ExcelArgumentAttribute(Name = "Name", Description = "«Last name, First name» character string")] string Str,
            [ExcelArgumentAttribute(Name = "Separator", Description = "The separator between the «First name» and «Last name» (default value is comma «,»)")] string Sep = ",")
        {
            /*****************************************************************
            *  Retourne le nom d'un Nom écrit sous la forme «last name», comma, «first name»
            *  String function
            ****************************************************************/
            Sep = Sep.Equals("") ? "," : Sep;
            // Text before the first separator, trimmed, so "Smith, John" gives "Smith". With no
            // separator, Substring gets a length of -1 and throws, which shows as "#VALUE!".
            return Str.Substring(0, Str.IndexOf(Sep)).Trim();
        }

        /// <summary>
        /// First day of the date's month, or of the next month when Prochain holds and the date is
        /// past the 1st. For example, 15 March 2021 gives 1 April 2021, while 1 March 2021 stays 1
        /// March because it already coincides. With Prochain FALSE, 15 March gives 1 March.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "FirstDayOfMonth",
            Description = "First Day of the Month",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/firstdayofmonth/?lang=en",
            Category = "Actuarial - Date",
            Summary = "Returns the date which is the first day of the current month or of the next month",
            Returns = "the date which is the first day of the current month or of the next month",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static System.DateTime FirstDayOfMonth(
            [ExcelArgumentAttribute(Name = "Date", Description = "Date")] System.DateTime Dt,
            [ExcelArgumentAttribute(Name = "Next Month", Description = "TRUE if we want 1st of the following month.  FALSE if we want 1st of the current month.  (default value is TRUE)")] Object Prochain_Opt = null,
            [ExcelArgumentAttribute(Name = "Working Day", Description = "TRUE if we want the first working day of the month (i.e. from Monday to Friday).  FALSE if we want 1st of the month, whether it is a working day or not. (default value is FALSE)")] bool Ouvrable = false)
        {
            /*****************************************************************
            *  Prochain jour d'un mois, sinon le même
            *  Date function
            ****************************************************************/

            bool Prochain = Optional.Check(Prochain_Opt, true);

            if (Dt.Day > 1)
            {
                if (Prochain == true)
                {
                    // AddMonths clamps the day when the next month is shorter (31 January gives 28
                    // or 29 February), which does not matter because only the year and month are
                    // kept.
                    Dt = Dt.AddMonths(1);
                }
            }
            Dt = new DateTime(Dt.Year, Dt.Month, 1);
            if (Ouvrable == true)
            {
                while (Dt.DayOfWeek == DayOfWeek.Sunday | Dt.DayOfWeek == DayOfWeek.Saturday)
                {
                    Dt = Dt.AddDays(1);
                }
            }
            return Dt;
        }

        /// <summary>
        /// Spells out a date in French (day month year) or English (Month day, year) from the month
        /// name arrays in Globals.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "FmtDate",
            Description = "Format a Date",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/fmtdate/?lang=en",
            Category = "Actuarial - Date",
            Summary = "Returns a string of characters representing the «Date» either in French or English",
            Returns = "a string of characters representing the Date either in French or English",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static string FmtDate(
            [ExcelArgumentAttribute(Name = "Date", Description = "Date")] System.DateTime D,
            [ExcelArgumentAttribute(Name = "Language", Description = "Language.  Must be either «F» for French or «E» for English (default value is F)")] string L = "F")
        {
            /*****************************************************************
            *  Date formatée pour impression ou pour inclure dans SWIFT 2
            *  Date function
            ****************************************************************/

            L = L.Equals("") ? "F" : L;
            int m = 0;
            int j = 0;
            int a = 0;
            a = D.Year;
            m = D.Month;
            j = D.Day;

            if (L == "F")
            {
                // Month m reads entry m - 1, so both Globals arrays must hold 12 names. For
                // example, 5 March 2021 gives "5 " + gFrench[2] + " 2021".
                return j.ToString() + " " + Globals.gFrench[m - 1] + " " + a.ToString();
            }
            else
            {
                // Any language other than "F" gives the English form, for example gEnglish[2] + "
                // 5, 2021".
                return Globals.gEnglish[m - 1] + " " + j.ToString() + ", " + a.ToString();
            }
        }

        /// <summary>
        /// Returns the month name of a date from Globals.gFrench for "F" or Globals.gEnglish for
        /// any other language code.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "FmtMonth",
            Description = "Format the Month of a Date",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/fmtmonth/?lang=en",
            Category = "Actuarial - Date",
            Summary = "Returns a string of character representing the month of «Date» either in French or English",
            Returns = "a string of character representing the month of «Date» either in French or English",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static string FmtMonth(
            [ExcelArgumentAttribute(Name = "Date", Description = "Date")] System.DateTime D,
            [ExcelArgumentAttribute(Name = "Language", Description = "Language.  Must be either «F» for French or «E» for English (default value is F)")] string L = "F")
        {
            /*****************************************************************
            *  Retourne le l'intitulé du mois d'une date
            *  Date function
            ****************************************************************/

            L = L.Equals("") ? "F" : L;
            int m = 0;
            m = D.Month;

            if (L == "F")
            {
                return Globals.gFrench[m - 1].Substring(0, 1) + Globals.gFrench[m - 1].Substring(1, Globals.gFrench[m - 1].Length - 1);
            }
            else
            {
                return Globals.gEnglish[m - 1];
            }
        }

        /// <summary>
        /// Formats a number with digit grouping and a currency sign. The number is first rounded to
        /// a whole value, and Dec only appends that many literal zeros after a point. Only the
        /// language "A" puts the sign in front; every other value, including the default, uses
        /// space grouping and a trailing sign. For example, 1234567.891 with Dec 2 under a culture
        /// with comma grouping gives "1 234 568.00 $".
        /// </summary>
        [ExcelFunctionDoc(
            Name = "FmtNum",
            Description = "Format a Number into a string of characters",
            HelpTopic = "http://help.pension-tools.example/?p=1253",
            Category = "Actuarial - String",
            Summary = "Format a number into a string of characters",
            Returns = "a number as a string of characters",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static string FmtNum(
            [ExcelArgumentAttribute(Name = "Number", Description = "Number that is being formatted")] double Num,
            [ExcelArgumentAttribute(Name = "Decimal", Description = "Number of decimal wanted (default value is 0)")] int Dec = 0,
            [ExcelArgumentAttribute(Name = "Language", Description = "Language.  Must be either «F» for French or «E» for English (default value is F)")] string Langue = "F",
            [ExcelArgumentAttribute(Name = "Currency sign", Description = "Currency sign (default value is $)")] string DSign = "$")
        {
            /*****************************************************************
            *  Transforme un nombre en chaîne de caractères
            *  String function
            ****************************************************************/

            Langue = Langue.Equals("") ? "F" : Langue;
            // An empty currency sign is replaced by "F".
            DSign = DSign.Equals("") ? "F" : DSign;
            string ret = null;
            string Decim = null;

            Decim = "";

            if (Dec > 0)
            {
                Decim = ".";
                for (; Dec > 0; Dec--)
                    Decim += "0";
            }
            // "#,##0" rounds to a whole number and groups digits with the current culture's
            // separator; the zeros in Decim are appended after that rounding.
            ret = Num.ToString("#,##0") + Decim;
            if (Langue != "A")
            {
                // Outside the "A" layout, the comma group separators become spaces.
                ret = ret.Replace(",", " ");
                if (ret.IndexOf(".") != 0)
                {
                    ret = ret.Replace(".", ".");
                }
                // The sign is appended with a space unless the text already starts with it.
                if (ret.IndexOf(DSign) != 0)
                {
                    ret = ret + " " + DSign;
                }
            }
            else if (ret.IndexOf(DSign) != 0)
            {
                // "A" layout: the sign goes in front with a space, for example "$ 1,234,568.00".
                ret = DSign + " " + ret;
            }
            return ret;
        }


        /// <summary>
        /// Turns the month of a date into an ordinal quarter label in French for "F" or English for
        /// any other value.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "FmtQuarter",
            Description = "Format the Quarter of a Date",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/fmtquarter/?lang=en",
            Category = "Actuarial - Date",
            Summary = "Retrieves the Quarter of «Date»",
            Returns = "the Quarter of «Date» as a string of characters",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static string FmtQuarter(
            [ExcelArgumentAttribute(Name = "Date", Description = "Date")] System.DateTime D,
            [ExcelArgumentAttribute(Name = "Language", Description = "Language.  Must be either «F» for French or «E» for English (default value is F)")] string L = "F")
        {
            /*****************************************************************
            *  Date function
            ****************************************************************/

            string ret = null;
            L = L.Equals("") ? "F" : L;
            int m = D.Month;

            if (L == "F")
            {
                switch (m)
                {
                    case 1:
                    case 2:
                    case 3:
                        ret = "1er trimestre";
                        break;
                    case 4:
                    case 5:
                    case 6:
                        ret = "2e trimestre";
                        break;
                    case 7:
                    case 8:
                    case 9:
                        ret = "3e trimestre";
                        break;
                    case 10:
                    case 11:
                    case 12:
                        ret = "4e trimestre";
                        break;

                }
            }
            else
            {
                switch (m)
                {
                    case 1:
                    case 2:
                    case 3:
                        ret = "1st Quarter";
                        break;
                    case 4:
                    case 5:
                    case 6:
                        ret = "2nd Quarter";
                        break;
                    case 7:
                    case 8:
                    case 9:
                        ret = "3rd Quarter";
                        break;
                    case 10:
                    case 11:
                    case 12:
                        ret = "4th Quarter";
                        break;

                }
            }
            return ret;
        }

        /// <summary>
        /// Return rate of a fund over a period from its start and end values and its net income.
        /// Net income is divided by the average invested balance, taken as A + B - net income
        /// halved, which is why the formula has the factor 2. For example, A 100, B 110, I 10 and
        /// no expenses give 20 / (210 - 10) = 0.10.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "FundReturn",
            Description = "Performance of assets during a period",
            HelpTopic = "http://help.pension-tools.example/?p=1230",
            Category = "Actuarial - Numbers",
            Summary = "Calculates the performance of assets during a period",
            Returns = "the performance of assets during a period",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double FundReturn(
            [ExcelArgumentAttribute(Name = "Starting value", Description = "Value of assets at the beginning of the period")] double A,
            [ExcelArgumentAttribute(Name = "Ending value", Description = "Value of assets at the end of the period")] double B,
            [ExcelArgumentAttribute(Name = "Investment incomes", Description = "Investment incomes during the period")] double I,
            [ExcelArgumentAttribute(Name = "Expenses", Description = "Expenses during the period")] double Depenses = 0)
        {
            /*****************************************************************
            *  Calcule la performance des actifs
            ****************************************************************/

            if (Depenses < 0)
                Depenses = -Depenses;
            return 2 * (I - Depenses) / (A + B - (I - Depenses));
        }


        /// <summary>
        /// Reads lx at any age from a vector built by LX, whose index 0 is padding, so age a sits
        /// at index a + 1. Fractional ages are interpolated linearly between the two neighbouring
        /// whole ages. For example, age 65.25 gives 0.25 × Lx[67] + 0.75 × Lx[66], a quarter of the
        /// way from age 65 to age 66.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "GetLx",
            Description = "Lx value at age x",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-functions/getlx/?lang=en",
            Category = "Actuarial",
            Summary = "Return the Lx value at age x",
            Returns = "Lx value at age x",
            Remarks = "remarks on usage and / or possible errors"
        )]

        public static double GetLx(
          [ExcelArgumentAttribute(Name = "Age", Description = "Age at which we want the Lx value")] double Age,
          [ExcelArgumentAttribute(Name = "Lx", Description = "Vector of Lx produced by the LX function")] double[] Lx)
        {
            /*****************************************************************
            *  Interpolation de la valeur des Lx pour un âge donné
            *  Lx value function
            ****************************************************************/

            double ret = 0;
            double d = 0;
            int p = 0;

            // d is the fractional part and p the whole age, both taken with Math.Floor so that
            // 65.25 splits into 65 and 0.25.
            d = Age - Convert.ToInt32(Math.Floor(Age));
            p = Convert.ToInt32(Math.Floor(Age));
            if (d == 0)
            {
                // Whole ages read index p + 1; age 120 and above give 0 here rather than reading
                // the last slot.
                if ((p + 1) > 120)
                {
                    ret = 0;
                }
                else
                {
                    ret = Lx[p + 1];
                }
            }
            else if ((p + 2) > 120)
            {
                ret = 0;
            }
            else
            {
                ret = d * Lx[p + 2] + (1 - d) * Lx[p + 1];
            }
            return ret;
        }

        /// <summary>
        /// Builds a bracket label such as "_30-34" for a number, using brackets of width Spread
        /// that start at Minimum. One open bracket sits below Minimum and the last bracket is open
        /// above. Bounds are padded with Utility.FillGrid to the width of the largest bracket start
        /// so the labels line up. For example, with Minimum 20, Spread 5 and 10 brackets, 33 falls
        /// in bracket 4 (30-34), any value from 60 up falls in bracket 10, and any value below 20
        /// falls in bracket 1.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "Grid",
            Description = "Range builder",
            HelpTopic = "http://help.pension-tools.example/?p=1256",
            Category = "Actuarial - String",
            Summary = "Returns a character string indicating the range to which « Number » belongs",
            Returns = "A range, formatted as a character string",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static string Grid(
            [ExcelArgumentAttribute(Name = "Number", Description = "Figure for which we want to obtain « Grid »")] double Number,
            [ExcelArgumentAttribute(Name = "Minimum", Description = "Starting number of the second bracket (default is 0)")] int Minimum = 0,
            [ExcelArgumentAttribute(Name = "Spread", Description = "Spread within each bracket (default is 5)")] object Spread_Opt = null,
            [ExcelArgumentAttribute(Name = "NbSpread", Description = "Number of brackets considered (default is 10)")] object NbSpread_Opt = null)
        {
            /*****************************************************************
            *  Retourne une chaine de caractères indiquant dans quelle fourchette « Number » est comprise
            *  String function
            ****************************************************************/
            int Spread = Optional.Check(Spread_Opt, 5);
            int NbSpread = Optional.Check(NbSpread_Opt, 10);
            int Pos = 0;
            int iTmp = 0;
            int iTmp2 = 0;
            string Tmp = null;
            string Tmp2 = null;
            int k = 0;

            // On calcule le format courant qu'il faut à partir du minimum et du nombre de fourchettes
            k = findLen(Minimum + (NbSpread - 2) * Spread);

            if (Number < Minimum)
            {
                Pos = 1;
            }
            else
            {
                // Bracket number from 2 up, capped at NbSpread. For 33 the calculation is 1 +
                // floor((5 + 33 - 20) / 5) = 1 + 3 = 4, and for 20 it gives 2, so Minimum opens
                // the second bracket.
                Pos = Math.Min(NbSpread, 1 + (int)Math.Floor((Spread + Number - Minimum) / Spread));
            }

            // Limite supérieure de la fourchette courante
            iTmp = Minimum + (Pos - 1) * Spread - 1;

            // Limite inférieure de la fourchette courante
            iTmp2 = iTmp - Spread + 1;

            // The first bracket shows dots for its missing lower bound and Minimum - 1 as its top;
            // the last shows its lower bound and dots for the top. Middle brackets pad the lower
            // bound with "_" and the upper with spaces.
            if (Pos == 1)
            {
                Tmp = new string('.', k);
                Tmp2 = Utility.FillGrid(System.Convert.ToString(Minimum - 1), " ", k);
            }
            else if (Pos == NbSpread)
            {
                Tmp = Utility.FillGrid(iTmp2.ToString(), " ", k);
                Tmp2 = new string('.', k);
            }
            else
            {
                Tmp = Utility.FillGrid(iTmp2.ToString(), "_", k);
                Tmp2 = Utility.FillGrid(iTmp.ToString(), " ", k);
            }
            return "_" + Tmp + "-" + Tmp2;
        }

        /// <summary>
        /// Reorders "Last, First" to "First Last", so "Smith, John" gives "John Smith"; an empty
        /// separator falls back to a comma.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "InvName",
            Description = "Last Name, First Name function",
            HelpTopic = "http://help.pension-tools.example/?p=1259",
            Category = "Actuarial - String",
            Summary = "Returns a string of character with first name first followed by last name",
            Returns = "first name first followed by last name",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static string InvName(
            [ExcelArgumentAttribute(Name = "Name", Description = "Character string  of type «Last name, First name»")] string Str,
            [ExcelArgumentAttribute(Name = "Separator", Description = "A single character that separates the Last name from the First name in Name (default is comma)")] string Sep = ",")
        {
            /*****************************************************************
            *  Retourne le prénom suivi du nom à partir d'une expression du type "LastName,FirstName"
            *  String function
            ****************************************************************/

            if (Sep == "")
            {
                Sep = ",";
            }
            int i = Str.IndexOf(Sep);
            // With no separator, i is -1 and Substring(0, -1) throws, which shows as "#VALUE!".
            string Tmp = Str.Substring(0, i).Trim();
            return Str.Substring(i + 1).Trim() + " " + Tmp;
        }

        /// <summary>
        /// Returns the characters of the string in reverse order, one UTF-16 unit at a time; an
        /// empty string gives an empty string.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "InvString",
            Description = "String function",
            HelpTopic = "http://help.pension-tools.example/?p=1244",
            Category = "Actuarial - String",
            Summary = "Returns a string of character having the same length as String0 but with all characters inverted (the first character becomes the last, …)",
            Returns = "Inverted string",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static string InvString(
            [ExcelArgumentAttribute(Name = "String", Description = "Any character string")] string Str)
        {
            /*****************************************************************
            *  Retourne une chaîne de caractères comportant le même nombre de caractères que Str0
            *  mais avec les caractères dans l'ordre inverse (le premier caractère devient le dernier, …)
            *  String function
            ****************************************************************/

            int i = 0;
            string t = null;
            string ret = "";
            i = Str.Length;
            for (; i >= 1; i--)
            {
                t = Str.Substring(i - 1, 1);
                ret += t;
            }
            return ret;
        }

        /// <summary>
        /// Value of $1 a year of life annuity on one or two lives. JSClass does the instalment sum
        /// from the given options. This method divides that sum by freq and, when qx-pre holds,
        /// scales it by survival of the first life from age1 to the end of the deferral.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "JS",
            Description = "Lifetime annuity function on 1 or 2 lives",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-functions/js/?lang=en",
            Category = "Actuarial",
            Summary = "Returns the value at « Age1 » of the $1 of annual lifetime annuity",
            Returns = "The value at « Age1 » of the $1 of annual lifetime annuity",
            Remarks = "remarks on usage and / or possible errors",
            IsThreadSafe = true
        )]
        public static double JS(
            [ExcelArgumentAttribute(Name = "age1", Description = "Age of the first annuitant")] double age1,
            [ExcelArgumentAttribute(Name = "lx1", Description = "Vector of Lx related to the first annuitant and calculated with the Lx function")] double[] lx1,
            [ExcelArgumentAttribute(Name = "interest", Description = "Interest rate (may be a vector rate1,dur1,rate2,dur2, ... rateN)")] double[] interet,
            [ExcelArgumentAttribute(Name = "age2", Description = "Age of the secondary annuitant.  Relevant only if « Reversion » > 0")] double age2 = 0,
            [ExcelArgumentAttribute(Name = "lx2", Description = "Value of assets at the beginning of the period")] object[] lx2_Opt = null,
            [ExcelArgumentAttribute(Name = "reversion", Description = "Reversion of the annuity to the secondary annuitant after the death of the first annuitant, e.g. 0.6 or 60% if continuation of 60% of the annuity.  No reduction during the « Guarantee »")] double reversion = 0,
            [ExcelArgumentAttribute(Name = "guarantee", Description = "Certain period of the annuity expressed in year(s) and starting after deferment period")] double garantie = 0,
            [ExcelArgumentAttribute(Name = "deferred", Description = "Deferment period, expressed in year(s), for the payment of the first of annuity instalment")] double differe = 0,
            [ExcelArgumentAttribute(Name = "years paid", Description = "Period of payment of annuity, expressed in year(s), and starting after the deferment period « Deferred  » (default value is payable during whole lifetime)")] object annpaye_Opt = null,
            [ExcelArgumentAttribute(Name = "indexation", Description = "Indexation rate (may be a vector rate1,dur1,rate2,dur2, ... rateN)")] object[] indexation_Opt = null,
            [ExcelArgumentAttribute(Name = "first age index", Description = "Age of the first annuitant at which the indexation starts (default is Age1 + 1 + deferred)")] object first_age_index_Opt = null,
            [ExcelArgumentAttribute(Name = "frequency", Description = "Frequency of annual instalment(s) (default is 12)")] object freq_Opt = null,
            [ExcelArgumentAttribute(Name = "due", Description = "TRUE if annuity payments are made at the beginning of each period « Frequency », FALSE otherwise (default is TRUE)")] object due_Opt = null,
            [ExcelArgumentAttribute(Name = "qx-pre", Description = "TRUE if there is a mortality discount during the deferment period « Deferred ».  FALSE otherwise (default is TRUE)")] object qxpre_Opt = null,
            [ExcelArgumentAttribute(Name = "certain reduced", Description = "Indicates if the annuity certain is reduced after the death of the first annuitant.  FALSE, if the annuity is not reduced and TRUE otherwise, in which case it is reduced according to « Reversion » (default is FALSE)")] bool certain_reduced = false,
            [ExcelArgumentAttribute(Name = "percentage married", Description = "Probability that the first annuitant has a spouse at retirement (default is 100%)")] object pcmar_Opt = null)
        {
            double[] lx2 = Optional.Check(lx2_Opt);
            double annpaye = Optional.Check(annpaye_Opt, 120d);
            double first_age_index = Optional.Check(first_age_index_Opt, -1d);
            double freq = Optional.Check(freq_Opt, 12d);
            bool due = Optional.Check(due_Opt, true);
            bool qxpre = Optional.Check(qxpre_Opt, true);
            double pcmar = Optional.Check(pcmar_Opt, 1d);
            double[] indexation = Optional.Check(indexation_Opt);

            // Number of instalments: the default covers 120 years of 12 payments, 1440 in all; a
            // negative count returns 0 at once.
            int TotalPmts = (int)(freq * annpaye);
            if (TotalPmts < 0)
            {
                return 0;
            }

            JSClass js = new JSClass(age1, lx1, interet, age2, lx2, reversion, garantie, differe, annpaye, indexation, first_age_index, freq, due, qxpre, certain_reduced, pcmar, TotalPmts);
            // ret here is lx1 at the end of the deferral, used only as the numerator of the
            // survival ratio below.
            double ret = Utility.interpolateLx(lx1, age1 + differe);
            double sum = js.getSum();


            // Comptabilise les effets de sortie due à un décès avant l'entrée en service effectif de la rente (via la différée)

            double ret2 = sum / freq;
            // With qx-pre, the sum is multiplied by lx(age1 + differe) / lx(age1), the chance the
            // first life survives the deferral. This is skipped when lx at age1 is 0, leaving the
            // unscaled value.
            if (qxpre && Utility.interpolateLx(lx1, age1) != 0d)
            {
                ret2 = ret2 * ret / Utility.interpolateLx(lx1, age1);
            }
            return ret2;
        }

        /// <summary>
        /// Last day of the date's month, found as the first of the next month minus one day; for
        /// example, 15 March 2021 goes to 1 April and back to 31 March.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "LastDayOfMonth",
            Description = "Date function",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/lastdayofmonth/?lang=en",
            Category = "Actuarial - Date",
            Summary = "Returns the date which corresponds to the last day of the month for a given « Date »",
            Returns = "The date which corresponds to the last day of the month for a given « Date »",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static System.DateTime LastDayOfMonth(
            [ExcelArgumentAttribute(Name = "Date", Description = "A date")] DateTime Dt,
            [ExcelArgumentAttribute(Name = "Working Day", Description = "Whether we want the last working day of the month (i.e. from Monday to Friday) or not (default is FALSE)")] bool Ouvrable = false)
        {
            /*****************************************************************
            *  Dernier jour du mois
            *  Date function
            ****************************************************************/

            Dt = new DateTime(Dt.Year, Dt.Month, 1).AddMonths(1);
            Dt = Dt.Subtract(new TimeSpan(1, 0, 0, 0));
            if (Ouvrable == true)
            {
                // With Ouvrable, a Saturday or Sunday result steps back one day at a time to the
                // Friday before.
                while (Dt.DayOfWeek == DayOfWeek.Sunday | Dt.DayOfWeek == DayOfWeek.Saturday)
                {
                    Dt = Dt.Subtract(new TimeSpan(1, 0, 0, 0));
                }
            }
            return Dt;
        }

        /// <summary>
        /// Present value at Age of $1 paid on death in each year of cover from AgeIns. Each year's
        /// deaths from the lx vector are discounted from mid-year, and an optional weight per
        /// policy year is applied. A fractional last year is added separately. The sum is divided
        /// by lx at Age or at AgeIns, depending on Qx-Pre.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "LifeIns",
            Description = "Life Insurance function",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-functions/lifeins/?lang=en",
            Category = "Actuarial",
            Summary = "Returns the value at « Age » of the $1 of payable on the death on and after « Age » but before « AgeIns + Dur »",
            Returns = "The value at « Age » of the $1 of payable on the death on and after « Age » but before « AgeIns + Dur »",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double LifeIns(

                    [ExcelArgumentAttribute(Name = "Age", Description = "Age at which the life insurance value is calculated")] double Age,
                    [ExcelArgumentAttribute(Name = "AgeIns", Description = "Age at which the insurance coverage starts")] double AgeIns,
                    [ExcelArgumentAttribute(Name = "Lx", Description = "Vector of Lx related to the person covered by the life insurance (must use LX function)")] double[] Lx,
                    [ExcelArgumentAttribute(Name = "Interest", Description = "Interest rate (may be a vector rate1,dur1,rate2,dur2, ... rateN)")] double[] Interest,
                    [ExcelArgumentAttribute(Name = "Duration", Description = "Duration of the insurance coverage in years starting at AgeIns (default is lifetime)")] double zzDur = 0,
                    [ExcelArgumentAttribute(Name = "Qx-Pre", Description = "TRUE if there is a mortality discount during the period  from « Age » to « AgeIns ».  FALSE otherwise (default is TRUE)")] object QxPre_Opt = null,
                    [ExcelArgumentAttribute(Name = "Weight", Description = "Vector of weights applied on life insurance volume after « AgeIns ».  Default is 1)")] object[] Weight_Opt = null)
        {
            /*****************************************************************
            *  Calcul l'assurance vie, valeur actuelle en t = 0
            *  Life Insurance function
            ****************************************************************/

            double ret = 0;
            double acc = 0;
            double beta = 0;
            double i = 0;
            int k = 0;
            int t = 0;
            double d = 1;
            double dtmp = 0;
            // Defaults: a single weight of 1, and Qx-Pre off, which conditions on survival to
            // AgeIns.
            double[] Poids = Optional.Check(Weight_Opt, new double[] { 1 });
            bool Qxpre = Optional.Check(QxPre_Opt, false);

            // Cover cannot start before the valuation age.
            AgeIns = Math.Max(Age, AgeIns);

            // Duration 0 means lifetime, taken as 120 years and then capped by the age limit of
            // the loop.
            if (zzDur == 0)
                zzDur = 120;
            k = Poids.Length;

            // One pass per year of cover, from AgeIns up to the last whole year of cover, never
            // past age 119, whose deaths run to age 120.
            for(i=AgeIns; i <= Math.Min(119, AgeIns + zzDur - 1d); i++)
            {
                // t is the policy-year number, 1 for the first year; the 0.2 margin guards the
                // floor against values a hair under a whole number. A weight is read only while t
                // is inside the vector, and beyond it the last weight read stays in force.
                t = Convert.ToInt32(Math.Floor(i - AgeIns + 1 + 0.2));
                if (t <= k)
                {
                    d = Poids[t - 1];
                }
                // Deaths between i and i + 1, discounted from the middle of that year back to Age.
                dtmp = GetLx(i, Lx) - GetLx(i + 1, Lx);
                acc = acc + dtmp * d * VT(Interest, i + 0.5 - Age);
            }

            // For a fractional duration, after the loop i is one past the last whole year. For
            // example, AgeIns 60 and duration 10.5 give i = 70, with deaths from 70 to 70.5
            // discounted from 70.25. No weight is applied to this piece.
            if (zzDur - Convert.ToInt32(Math.Floor(zzDur)) > 0)
            {
                dtmp = GetLx(i, Lx) - GetLx(AgeIns + zzDur, Lx);
                acc = acc + dtmp * VT(Interest, i + 0.5 * (AgeIns + zzDur - i) - Age);
            }
            // Qx-Pre divides by lx at Age, so mortality before AgeIns reduces the value; otherwise
            // the division is by lx at AgeIns, assuming survival to AgeIns.
            if (Qxpre == true)
            {
                beta = Age;
            }
            else
            {
                beta = AgeIns;
            }
            ret = acc / GetLx(beta, Lx);

            return ret;

        }

        /// <summary>
        /// Builds the lx vector used by GetLx, TPX, TQX, LifeIns, JS and CERTAIN. It reads qx for
        /// ages 0 to 119 from a named table, blending the two sexes for Sexe strictly between 1 and
        /// 2. It then applies, in order, a static, age-dependent or generational projection, a load
        /// and an age shift. lx is chained from a radix of 1,000,000, and a 0 is put in front so
        /// that age a is at index a + 1. Results are cached by parameter hash, so repeat calls skip
        /// all table reads.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "LX",
            Description = "Returns a vector of Lx for age = 0 to 120 years.  The function « Lx » cannot be used by itself.  Is used as a parameter to the actuarial functions: JS, tPx, tQx, LifeIns, ...",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-functions/lx/?lang=en",
            Category = "Actuarial",
            Summary = "Returns a vector of Lx for age = 0 to 120 years",
            Returns = "A vector of Lx for age = 0 to 120 years.",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double[] LX(
            [ExcelArgumentAttribute(Name = "Sex", Description = "1 for a man, 2 for a woman.  In between for unisex rates mortality rates (linear interpolation)")] double Sexe,
            [ExcelArgumentAttribute(Name = "Qx Table", Description = "Mortality table used (default is « UP94ICA »)")] Object NomQx_Opt = null,
            [ExcelArgumentAttribute(Name = "AgeMove", Description = "When positive, qx is made older by « AgeMove » year(s).  When negative, qx is made younger by « AgeMove » year(s) (must be an integer)")] int AgeMove = 0,
            [ExcelArgumentAttribute(Name = "Load", Description = "qx rates are increased by multiplying them by (1 + « Load »).  Thus, if « Load » is negative, qx rates will be reduced (default is 0)")] double Load = 0,
            [ExcelArgumentAttribute(Name = "Projection", Description = "Indicate if a projection scale is applied to qx rates (default is FALSE)")] bool Projection = false,
            [ExcelArgumentAttribute(Name = "Projection Scale", Description = "Projection scale used (default is « ECH_AA »)")] Object ProjectionScale_Opt = null,
            [ExcelArgumentAttribute(Name = "Projection Base Year", Description = "Basic year of the mortality table (default is 1994)")] Object ProjectionBaseYear_Opt = null,
            [ExcelArgumentAttribute(Name = "Year of valuation", Description = "Year of valuation.  Used to calculate the number of years of projection")] int AnEval = 0,
            [ExcelArgumentAttribute(Name = "Age at valuation", Description = "Age at the valuation date.  Used only for dynamic projection of mortality rates (when set to 0, no dynamic projection is done)")] int AgeEval = 0)
        {
            /*****************************************************************
             *  Renvoi un vecteur de Lx pour âge = 0 à 120 ans
             *  LX function
             ****************************************************************/
            string NomQx = Optional.Check(NomQx_Opt, "UP94ICA");
            string ProjectionScale = Optional.Check(ProjectionScale_Opt, "ECH_AA");
            int ProjectionBaseYear = Convert.ToInt32(Optional.Check(ProjectionBaseYear_Opt, 1994d));

            // Check LX parameters
            LXParams LXParm = new LXParams(Sexe, NomQx, AgeMove, Load, Projection, ProjectionScale, ProjectionBaseYear, AnEval, AgeEval);
            // Every parameter that changes the output goes into LXParams, so the same arguments
            // give the same key and reuse the cached vector.
            string hashKey = LXParm.hash();

            // Check if we already computed the mortality table
            if (LXParamsDic.ContainsKey(hashKey) == true)
            {
                // A cache hit returns the same array instance already handed to earlier callers.
                double[] val;
                LXParamsDic.TryGetValue(hashKey, out val);
                return val;
            }
            // Else, we calculate the mortality table
            Object[,] tblMortalityTable = null;
            Object[,] tblMortalityTable1 = null;
            Object[,] tblMortalityTable2 = null;
            Object[,] tblScale = null;
            Object[,] tblScale1 = null;
            Object[,] tblScale2 = null;
            Object[,] tblMortalityTableProjected = null;
            int i = 0;
            int k = 0;
            int j = 0;
            int n1 = 0;
            int n2 = 0;
            string strScaleRange = null;
            double[] lx = new double[120 + 1];
            double Coeff = 0;
            double Coeff1 = 0;
            int start = 0;
            int end = 0;
            string nomMortalityTable = null;
            double w = 0;
            bool ecartApplicable = false;

            // Utility.zzNomQx maps Sexe and the table name to the base name of the named ranges
            // read below.
            nomMortalityTable = Utility.zzNomQx(Sexe, NomQx);

            // Sexe 1 or 2 reads one table directly. A value strictly between 1 and 2 blends the
            // tables suffixed "1" and "2". Any other value leaves the table null, so the reads
            // further down throw and the cell shows "#VALUE!".
            if (Sexe == 1 | Sexe == 2)
            {
                tblMortalityTable = getRangeValues(Globals.CstQxWS + nomMortalityTable, false);
            }
            else if ((Sexe > 1) & Sexe < 2)
            {
                // Coeff weights table 1 and Coeff1 weights table 2. For example, Sexe 1.3 gives
                // 0.7 × table 1 + 0.3 × table 2.
                Coeff = 1 - Utility.Frac(Sexe);
                Coeff1 = 1 - Coeff;
                // The table to be overwritten is fetched by a separate call from
                // tblMortalityTable1, so writing blended values into it leaves the table 1 values
                // read on the same line untouched.
                tblMortalityTable = getRangeValues(Globals.CstQxWS + nomMortalityTable + "1", false);
                tblMortalityTable1 = getRangeValues(Globals.CstQxWS + nomMortalityTable + "1", false);
                tblMortalityTable2 = getRangeValues(Globals.CstQxWS + nomMortalityTable + "2", false);

                // Rows 1 to 120 of column 1 are used; row i is the qx that takes lx[i - 1] to
                // lx[i], the rate for age i - 1.
                for (i = 1; i <= 120; i++)
                {
                    tblMortalityTable.SetValue(Coeff * (double)tblMortalityTable1.GetValue(i, 1) + Coeff1 * (double)tblMortalityTable2.GetValue(i, 1), i, 1);
                }
            }
            // Same array, not a copy, so projection, load and age shift all edit the base table in
            // place, each step reading the result of the one before.
            tblMortalityTableProjected = tblMortalityTable;
            if (Projection == true)
            {
                ProjectionScale = ProjectionScale.ToUpper();
                // The scale's first and last years come from named cells "<scale>Start" and
                // "<scale>End", and Utility.FindScaleTab gives the sheet prefix of the scale
                // ranges.
                start = getRangeValue<int>(Globals.CstQxWS + ProjectionScale + "Start");
                end = getRangeValue<int>(Globals.CstQxWS + ProjectionScale + "End");
                strScaleRange = Utility.FindScaleTab(ProjectionScale, start, end);
                // Equal start and end mean a single-column static scale; end is then reset to 1 if
                // start is 1 and to 0 otherwise. Different values mean a scale with one column per
                // calendar year.
                if (start == end)
                {
                    end = Convert.ToInt32(start == 1);
                    ecartApplicable = false;
                }
                else
                {
                    ecartApplicable = true;
                }
                if ((Sexe == 1))
                {
                    tblScale = getRangeValues(strScaleRange + ProjectionScale + "1", false);
                }
                if (Sexe == 2)
                {
                    tblScale = getRangeValues(strScaleRange + ProjectionScale + "2", false);
                }
                // Mixed Sexe blends the two scales with the same Coeff and Coeff1 as the qx
                // tables, column by column for a year-by-year scale.
                if (Sexe > 1 & Sexe < 2)
                {
                    tblScale = getRangeValues(strScaleRange + ProjectionScale + "1", false);
                    tblScale1 = getRangeValues(strScaleRange + ProjectionScale + "1", false);
                    tblScale2 = getRangeValues(strScaleRange + ProjectionScale + "2", false);

                    if (ecartApplicable == false)
                    {
                        for (i = 1; i <= 120; i++)
                        {
                            tblScale.SetValue(Coeff * (double)tblScale1.GetValue(i, 1) + Coeff1 * (double)tblScale2.GetValue(i, 1), i, 1);
                        }
                    }
                    else
                    {
                        for (i = 1; i <= 120; i++)
                        {
                            for (k = 1; k <= end - start + 1; k++)
                            {
                                tblScale.SetValue(Coeff * (double)tblScale1.GetValue(i, k) + Coeff1 * (double)tblScale2.GetValue(i, k), i, k);
                            }
                        }
                    }
                }
                // Static scale: the same improvement rate is applied for every year of projection.
                if (!ecartApplicable)
                {
                    if (AgeEval == 0)
                    {
                        for (i = 1; i <= 120; i++)
                        {
                            // Each qx is scaled by (1 - s)^(AnEval - base year). For example, qx
                            // 0.01, s 0.02 and 10 years give 0.01 × 0.98^10 ≈ 0.00817. If AnEval
                            // is before the base year, the exponent is negative and the rate goes
                            // up.
                            tblMortalityTableProjected.SetValue((double)tblMortalityTable.GetValue(i, 1) * Math.Pow(1 - (double)tblScale.GetValue(i, 1), AnEval - ProjectionBaseYear), i, 1);
                        }
                    }
                    else
                    {
                        for (i = 1; i <= 120; i++)
                        {
                            // Dynamic projection: row i (age i - 1) is projected to the year that
                            // age is reached, AnEval + (i - 1 - AgeEval). For example, AnEval
                            // 2020, base 1994 and AgeEval 60 give row 71 (age 70) 26 + 10 = 36
                            // years of improvement.
                            tblMortalityTableProjected.SetValue((double)tblMortalityTable.GetValue(i, 1) * Math.Pow(1 - (double)tblScale.GetValue(i, 1), AnEval - ProjectionBaseYear + i - AgeEval - 1), i, 1);
                        }
                    }
                }
                else
                {
                    if (AgeEval == 0)
                    {
                        // Year-by-year scale, static. Every row gets the same n1 improvement
                        // years, starting at column n2 and never past column j, so the last
                        // allowed column repeats once it is reached. For example, start 1990, end
                        // 2030, base 1994 and AnEval 2000 give n1 = 6, n2 = 6 and j = min(41, 11)
                        // = 11, so columns 6 to 11 are used. With n1 of 0 or less, w stays 1.
                        n1 = AnEval - ProjectionBaseYear;
                        n2 = ProjectionBaseYear - start + 2;
                        j = Math.Min(end - start + 1, AnEval - start + 1);
                        for (i = 1; i <= 120; i++)
                        {
                            w = 1;
                            for (k = 0; k <= n1 - 1; k++)
                            {
                                w *= 1 - (double)tblScale.GetValue(i, Math.Min(n2 + k, j));
                            }

                            tblMortalityTableProjected.SetValue((double)tblMortalityTable.GetValue(i, 1) * w, i, 1);
                        }
                    }
                    else
                    {
                        // Year-by-year scale, dynamic. n1 and the column cap j are worked out per
                        // row from the year that row's age is reached, so older ages get more
                        // years of improvement.
                        n2 = ProjectionBaseYear - start + 2;
                        for (i = 1; i <= 120; i++)
                        {
                            w = 1;
                            n1 = AnEval - ProjectionBaseYear + i - AgeEval - 1;
                            j = Math.Min(end - start + 1, AnEval + i - AgeEval - start);
                            for (k = 0; k <= n1 - 1; k++)
                            {
                                w *= 1 - (double)tblScale.GetValue(i, Math.Min(n2 + k, j));
                            }
                            tblMortalityTableProjected.SetValue((double)tblMortalityTable.GetValue(i, 1) * w, i, 1);
                        }
                    }
                }
            }

            if (Load != 0)
            {
                // The load is floored at -1 so a rate can at most drop to 0. Each loaded rate is
                // passed through Utility.Clamp with bounds 0 and 1, for example 0.6 with load 1.0
                // gives 1.2 before clamping.
                Load = Math.Max(-1, Load);
                for (i = 1; i <= 120; i++)
                {
                    double val = Utility.Clamp<double>((double)tblMortalityTableProjected.GetValue(i, 1) * (1 + Load), 0, 1);
                    tblMortalityTableProjected.SetValue(val, i, 1);
                }
            }
            if (AgeMove > 0)
            {
                // Shifting older reads row i + AgeMove, which is never below i, so walking upward
                // reads only rows not yet overwritten. Rows past 120 - AgeMove all repeat row 120.
                for (i = 1; i <= 120; i++)
                {
                    double val = Utility.Clamp<double>((double)tblMortalityTableProjected.GetValue(Math.Max(1, Math.Min(i + AgeMove, 120)), 1), 0, 1);
                    tblMortalityTableProjected.SetValue(val, i, 1);
                }
            }

            if (AgeMove < 0)
            {
                // Shifting younger reads a lower row, so the loop walks downward to read rows
                // before they are overwritten. Rows whose source would be below 1 take row 1.
                for (i = 120; i >= 1; i--)
                {
                    double val = Utility.Clamp<double>((double)tblMortalityTableProjected.GetValue(Math.Max(1, Math.Min(i + AgeMove, 120)), 1), 0, 1);
                    tblMortalityTableProjected.SetValue(val, i, 1);
                }
            }
            // Calculer la table de mortalité
            lx[0] = 1000000.0;
            for (i = 1; i <= 120; i++)
            {
                lx[i] = (lx[i - 1] * (1 - (double)tblMortalityTableProjected.GetValue(i, 1)));
            }
            // Insérer une valeur 0 dans le premier élément de lx
            lx = insertZeroAtIndex0(lx);

            // Ajoute le résultat dans le dictionnaire
            LXParamsDic.Add(hashKey, lx);
            return lx;
        }

        /// <summary>
        /// Month-end market quote read from column Code + 1 of the quotes range, keyed by YYYYMM.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "MarketQuote",
            Description = "Market quotes: stock markets, bond markets.  End of month value returned",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/adddate/?lang=en",
            Category = "Actuarial - Markets",
            Summary = "Return a market quote",
            Returns = "A market quote»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double MarketQuote(
            [ExcelArgumentAttribute(Name = "Date", Description = "Date of the needed market quote (end of month value)")] DateTime Dt,
            [ExcelArgumentAttribute(Name = "Code", Description = "Code of the quote needed")]  Object Code_Opt = null)
        {
            /*****************************************************************
            * Returns indices of quotations on market : stock markets, bond markets.  End of month-only
            * Market quotes: stock markets, bond markets.  End of month value returned
            ****************************************************************/

            double ret = 0;
            // Optional.Check gives the default of 1 when the code is omitted.
            int intCode = Optional.Check(Code_Opt, 1);
            // YYYYMM key, for example June 2015 gives 201506; the day is ignored.
            long longdate = 100 * Dt.Year + Dt.Month;

            // Keys before 191901 return 0, except 190001, which is still looked up.
            if (longdate < 191901 & longdate != 190001)
            {
                ret = 0;//error
            }
            else
            {
                ret = lookup(longdate, Globals.CstStatWSBourse + "Quotes'!Quotes", intCode + 1, false);
            }
            return ret;
        }

        /// <summary>
        /// Transfer factor by age from the TransferMax table, with the age first held between 49
        /// and 96. For a fractional age, the factor is interpolated toward the next whole age only
        /// when that factor is higher, otherwise the lower age's factor is kept. For example, age
        /// 60.5 with a higher factor at 61 gives 0.5 × f(61) + 0.5 × f(60).
        /// </summary>
        [ExcelFunctionDoc(
            Name = "MaxTransfer",
            Description = "Canada - Returns the factor for the maximum transfer from a registered DB pension plan to a RRSP as per paragraph 8517 of the Income Tax Regulation",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/maxtransfer/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Canada - Returns the factor for the maximum transfer from a registered DB pension plan",
            Returns = "Canada - The factor for the maximum transfer from a registered DB pension plan",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double MaxTransfer(
            [ExcelArgumentAttribute(Name = "Age", Description = "Age at the date of the transfer")] double Age)
        {
            /*****************************************************************
            * Retourne le facteur de transfère maximum d'un régime de retraite
            * enregistré à un REER en vertu de l'article 8517, régime de l'impôt
            * fédéral canadien
            * Canada - Returns the factor for the maximum transfer from a registered DB pension plan to a RRSP as per paragraph 8517 of the Income Tax
            ****************************************************************/

            double ret = 0;
            double x = 0;
            double y = 0;

            // On limite l'âge de 49 à 96 ans selon l'art. 8517
            if (Age < 49)
                Age = 49;
            else if (Age > 96)
                Age = 96;

            // i is the whole age taken with Math.Floor; y is looked up only when Age has a
            // fraction, so a whole age makes a single lookup.
            int i = Convert.ToInt32(Math.Floor(Age));
            x = lookup(i, Globals.CstImpotWS + "TransferMax", 2, false);
            if (i != Age)
                y = lookup(i + 1, Globals.CstImpotWS + "TransferMax", 2, false);

            if (y > x & i != Age)
                ret = Utility.Frac(Age) * y + (1 - Utility.Frac(Age)) * x;
            else
                ret = x;

            return ret;
        }

        /// <summary>
        /// Maps a three-letter English month abbreviation, in any letter case, to 1 to 12. Anything
        /// else, including full month names, gives 1.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "MonthNum",
            Description = "Conversion of a month from string to number",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/monthnum/?lang=en",
            Category = "Actuarial - Date",
            Summary = "Returns 1 to 12 for the months of «Jan» to «Dec»",
            Returns = "Returns 1 to 12 for the months of «Jan» to «Dec»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static int MonthNum(
            [ExcelArgumentAttribute(Name = "Month string", Description = "Value of assets at the beginning of the period")] string S)
        {
            //   Conversion des saisies de mois en valeurs numériques
            //   Date function

            string iMois = S.ToLower();

            if (iMois.Equals("jan"))
            {
                return 1;
            }
            else if (iMois.Equals("feb"))
            {
                return 2;
            }
            else if (iMois.Equals("mar"))
            {
                return 3;
            }
            else if (iMois.Equals("apr"))
            {
                return 4;
            }
            else if (iMois.Equals("may"))
            {
                return 5;
            }
            else if (iMois.Equals("jun"))
            {
                return 6;
            }
            else if (iMois.Equals("jul"))
            {
                return 7;
            }
            else if (iMois.Equals("aug"))
            {
                return 8;
            }
            else if (iMois.Equals("sep"))
            {
                return 9;
            }
            else if (iMois.Equals("oct"))
            {
                return 10;
            }
            else if (iMois.Equals("nov"))
            {
                return 11;
            }
            else if (iMois.Equals("dec"))
            {
                return 12;
            }
            else { return 1; }
        }

        /// <summary>
        /// Old Age Security parameter for a year, read from column Code + 1 of the OAS statistics
        /// range; years before 1952 return 0 and code 0 means 1.
        /// </summary>
        [ExcelFunctionDoc(
           Name = "OAS",
           Description = "Canadian Old Age Security statistics",
           HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/oas/?lang=en",
           Category = "Actuarial - Canada",
           Summary = "Returns statistics on the OAS pension during the «Year»",
           Returns = "Code = 1: Max. pension 1st Quarter, 2: Max. pension 2nd Quarter, 3: Max. pension 3rd Quarter, 4: Max. pension 4th Quarter, 5: Minimum annual income recovery threshold",
           Remarks = "Default value of Code is 1: Max. pension 1st Quarter"
        )]
        public static double OAS(
            [ExcelArgumentAttribute(Name = "Year", Description = "Year for which we need a statistics (from 1952)")] int Year0,
            [ExcelArgumentAttribute(Name = "Code", Description = "Code 1: Max. pension 1st Quarter, 2: Max. pension 2nd Quarter, 3: Max. pension 3rd Quarter, 4: Max. pension 4th Quarter, 5:  Minimum annual income recovery threshold")] int Code_Opt = 1)
        {
            /*****************************************************************
            *  Sample OASStat
            *  Retourne les paramètres pour le calcul de la PSV (partout au Canada)
            *  Si code = 1 => retourne Pension de sécurité de vieillesse maximum : cellule A1-NO (1952-58)
            *  Si code = 2 => retourne Seuil de récupération du revenu annuel minimum : cellule O3
            *  Fonction PSV : OAS
            ****************************************************************/
            string rangeString = "OASStat'!OASStat";
            int Code = Code_Opt == 0 ? 1 : Code_Opt;
            if (Year0 < 1952)
            {
                return 0;
            }
            else
            {
                return lookup(Year0, @"'[Belvevel Stat.xlsm]" + rangeString, Code + 1, false);
            }
        }

        [ExcelFunctionDoc(
            Name = "PSV",
            Description = "Canadian Old Age Security statistics",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/oas/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Returns statistics on the OAS pension during the «Year»",
            Returns = "Code = 1: Max. pension 1st Quarter, 2: Max. pension 2nd Quarter, 3: Max. pension 3rd Quarter, 4: Max. pension 4th Quarter, 5: Minimum annual income recovery threshold",
            Remarks = "Default value of Code is 1: Max. pension 1st Quarter"
        )]
        public static double PSV(
            [ExcelArgumentAttribute(Name = "Year", Description = "Year for which we need a statistics (from 1952)")] int Year0,
            [ExcelArgumentAttribute(Name = "Code", Description = "Code 1: Max. pension 1st Quarter, 2: Max. pension 2nd Quarter, 3: Max. pension 3rd Quarter, 4: Max. pension 4th Quarter, 5:  Minimum annual income recovery threshold")] int Code_Opt = 1)
        {
            // Same result as OAS with the same arguments.
            return OAS(Year0, Code_Opt);
        }

        /// <summary>
        /// Present value at Age1 of a salary paid from Age1 to Age2. Each whole year is paid at
        /// mid-year, and the salary grows by TxSal from the second year on. Dividing by VT grows
        /// the salary and multiplying by VT discounts it. For example, Sal 50,000 over 2 whole
        /// years at 3% growth and 5% interest gives 50,000 × (1/1.05^0.5 + 1.03/1.05^1.5) ≈ 96,661.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "PVSal",
            Description = "Calculates the present value at age «Age1» of the future salaries paid between «Age1» and «Age2»",
            HelpTopic = "http://help.pension-tools.example/?p=1233",
            Category = "Actuarial - Numbers",
            Summary = "Calculates the present value at age «Age1» of the future salaries paid between «Age1» and «Age2»»",
            Returns = "The present value at age «Age1» of the future salaries paid between «Age1» and «Age2»»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double PVSal([ExcelArgumentAttribute(Name = "Sal", Description = "Salary payable salary from «Age1» to «Age1 + 1»)")] double Sal,
            [ExcelArgumentAttribute(Name = "Age1", Description = "Age at time 0)")] double Ag1,
            [ExcelArgumentAttribute(Name = "Age2", Description = "Last age considered.  The last salary is paid from «Age2 - 1» to «Age2»")] double Ag2,
            [ExcelArgumentAttribute(Name = "Sal increases", Description = "Salary increase rate (may be a vector rate1,dur1,rate2,dur2, ... rateN)")] double[] TxSal,
            [ExcelArgumentAttribute(Name = "Interest", Description = "Interest rate (may be a vector rate1,dur1,rate2,dur2, ... rateN)")] double[] TxInt)
        {
            /*****************************************************************
            *  Calcule la valeur acutelle à Age1 d'un salaire à Sal durant la période < Age2 - Age1 >
            ****************************************************************/

            double ret = 0;
            int i = 0;
            int j = 0;
            double d = 0;

            // j whole years and d the fraction; the fraction is paid at the middle of its own
            // part-year, at j + d/2, with j years of salary growth.
            j = Convert.ToInt32(Utility.Tronque(Ag2 - Ag1));
            d = Utility.Frac(Ag2 - Ag1);

            for (i = 1; i <= j; i++)
            {
                // Year i's salary has grown i - 1 times and is discounted from i - 0.5 years.
                ret = ret + VT(TxInt, i - 0.5) / VT(TxSal, i - 1);
            }

            ret = ret + d * VT(TxInt, j + d / 2) / VT(TxSal, j);

            return Sal * ret;

        }

        /// <summary>
        /// Quebec plan parameter for a year, read from column Code + 1 of the QPP statistics range;
        /// years before 1966 return 0.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "QPP",
            Description = "Quebec Pension Plan statistics»",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/qpp/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Returns the statistics for Quebec Pension Plan for «Year»",
            Returns = "Code = 1: YMPE; 2: Maximum retirement pension at age 65; 3: Basic exemption for the purposes of calculating the contribution; 4: Contribution rate for employee / employer; 5: Maximum contribution (default value is 1)",
            Remarks = "Default value of Code is 1: YMPE"
        )]
        public static double QPP(
            [ExcelArgumentAttribute(Name = "Year", Description = "Year for which we need a statistics (from 1966)")] int An,
            [ExcelArgumentAttribute(Name = "Code", Description = "1: YMPE; 2: Maximum retirement pension at age 65; 3: Basic exemption for the purposes of calculating the contribution; 4: Contribution rate for employee / employer; 5: Maximum contribution")] Object Code_Opt)
        {
            /*****************************************************************
            *  Sample QPPStat
            *  Retourne les paramètres pour le calcul du RRQ (au Québec) ou du RPC
            *  Si code = 1 => retourne YMPE
            *  Si code = 2 => retourne ventilation de la Rente de retraite maximale à 65 ans (à compter de 1984) : cellule M27
            *  Si code = 3 => retourne Exemption de base pour les besoins du calcul de la cotisation : cellule M26
            *  Si code = 4 => retourne taux de cotisation employé / employeur : cellule M25 - Taux du régime
            *  Si code = 5 => retourne Cotisation maximale de l'employé pour la période complète de cotisation (à compter de 1967) : cellule F26
            *  Fonction RRQ : RRQ
            ****************************************************************/
            string rangeString = "QPPStat'!QPPStat";
            // Optional.Check supplies 1 when the code is omitted, and the result is then converted
            // to the integer column selector.
            int Code = Convert.ToInt32(Optional.Check(Code_Opt, 1d));
            if (An < 1966)
            {
                return 0;
            }
            else
            {
                return lookup(An, @"'[Belvevel Stat.xlsm]" + rangeString, Code + 1, false);
            }
        }
        [ExcelFunctionDoc(
            Name = "RRQ",
            Description = "Quebec Pension Plan statistics»",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/qpp/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Returns the statistics for Quebec Pension Plan for «Year»",
            Returns = "Code = 1: YMPE; 2: Maximum retirement pension at age 65; 3: Basic exemption for the purposes of calculating the contribution; 4: Contribution rate for employee / employer; 5: Maximum contribution (default value is 1)",
            Remarks = "Default value of Code is 1: YMPE"
        )]
        public static double RRQ(
            [ExcelArgumentAttribute(Name = "Year", Description = "Year for which we need a statistics (from 1966)")] int An,
            [ExcelArgumentAttribute(Name = "Code", Description = "1: YMPE; 2: Maximum retirement pension at age 65; 3: Basic exemption for the purposes of calculating the contribution; 4: Contribution rate for employee / employer; 5: Maximum contribution")] int Code_Opt = 1)
        {
            // Same result as QPP, with the integer code passed through QPP's object parameter.
            return QPP(An, Code_Opt);
        }

        /// <summary>
        /// Quarter number 1 to 4 of a date given as an Excel serial number, converted with
        /// DateTime.FromOADate.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "Quarter",
            Description = "Date function",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/quarter/?lang=en",
            Category = "Actuarial - Date",
            Summary = "Returns the quarter of a date (1, 2, 3 or 4)",
            Returns = "The quarter of a date (1, 2, 3 or 4)",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static int Quarter(
            [ExcelArgumentAttribute(Name = "Date", Description = "Date for which we need the quarter")] double Dt)
        {
            /*****************************************************************
            *  Retourne le trimestre.  1, 2, 3 ou 4.
            *  Date function
            ****************************************************************/

            int ret = 0;
            DateTime Date1 = DateTime.FromOADate(Dt);

            switch (Date1.Month)
            {
                case 1:
                case 2:
                case 3:
                    ret = 1;
                    break;
                case 4:
                case 5:
                case 6:
                    ret = 2;
                    break;
                case 7:
                case 8:
                case 9:
                    ret = 3;
                    break;
                case 10:
                case 11:
                case 12:
                    ret = 4;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Retiring-allowance limit from whole years of service rounded with Math.Round, which
        /// rounds halves to even. 2000 is counted per year from the start of the hire year to the
        /// earlier of 1995-12-31 and the start of the termination year. 1500 is counted per year
        /// from the hire year to 1990 or to the start of the joining year if earlier. For example,
        /// hire 1980-06-15, termination 2000-03-01 and joining 1985-07-01 give 2000 × 16 + 1500 × 5
        /// = 39,500.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "RetAllowance",
            Description = "Canada - Returns the maximum amount of retiring allowance that can be transferred to a RRSP or RPP free of tax following a cessation of employment as per paragraph 60.j.1 of the Canadian Income Tax Act.",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/retallowance/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Calculates the maximum amount of retiring allowance",
            Returns = "The maximum amount of retiring allowance",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double RetAllowance(
            [ExcelArgumentAttribute(Name = "Date of Hire", Description = "Date of employment")] DateTime DtEmploi,
            [ExcelArgumentAttribute(Name = "Date of Termination", Description = "Date of termination of employment")] DateTime DtCess,
            [ExcelArgumentAttribute(Name = "Date Joined Plan", Description = "Date of membership in the pension plan of the employer")] DateTime DtAdh)
        {
            /*****************************************************************
             *  Calcule l'allocation de départ maximum
             *  Canada - Returns the maximum amount of retiring allowance that can be transferred to a RRSP or RPP free of tax following
             *  a cessation of employment as per paragraph 60.j.1 of the Canadian Income Tax Act.
             ****************************************************************/

            double ret = 0;
            double d = 0;

            // Only the hire year counts, so every hire date is moved to 1 January of its year.
            DtEmploi = new DateTime(DtEmploi.Year, 1, 1);
            DateTime tmp1 = new DateTime(1995, 12, 31);
            DateTime tmp2 = new DateTime(DtCess.Year, 1, 1);

            // Service for the 2000 part stops at 1995-12-31 or at the start of the termination
            // year, whichever is earlier.
            if (tmp1 < tmp2)
            {
                DtCess = tmp1;
            }
            else
            {
                DtCess = tmp2;
            }

            // zDur with negatives off returns 0 for hires after the cut-off, so this part is then
            // 0. In the example, 1980-01-01 to 1995-12-31 is 15 + 364/365 years, which rounds to
            // 16.
            d = 2000 * Math.Round(zDur(DtEmploi, DtCess, false), 0);

            if (DtAdh == DateTime.MinValue)
            {
                d = d + 1500 * Math.Round(zDur(DtEmploi, new DateTime(1990, 1, 1), false), 0);
            }
            else
            {
                DtAdh = new DateTime(DtAdh.Year, 1, 1);
                tmp2 = new DateTime(1990, 1, 1);

                // Joining before 1990 counts the years from hire to the joining year; otherwise
                // they run from hire to 1990-01-01.
                if (tmp2 > DtAdh)
                {
                    d = d + 1500 * Math.Round(zDur(DtEmploi, DtAdh, false));
                }
                else
                {
                    d = d + 1500 * Math.Round(zDur(DtEmploi, tmp2, false));
                }
            }
            ret = d;
            return ret;
        }

        [ExcelFunctionDoc(
            Name = "ScalAdd",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1264",
            Category = "Actuarial - Vector",
            Summary = "Add a constant to each element of a vector",
            Returns = "A vector with each element incremented by «constant»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double[] ScalAdd(
            [ExcelArgumentAttribute(Name = "Vector", Description = "Vector")] double[] V1,
            [ExcelArgumentAttribute(Name = "Constant", Description = "Constant to be added to each element of the «Vector»")] double scal)
        {
            /*****************************************************************
            *  Additionne la valeur scal à chaque élément du vecteur @V1
            *  Vector add
            ****************************************************************/

            double[] RetVal = null;
            RetVal = new double[V1.Length];

            for (int i = 0; i <= V1.Length - 1; i++)
            {
                RetVal[i] = scal + V1[i];
            }
            return RetVal;
        }

        [ExcelFunctionDoc(
            Name = "ScalDiv",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1267",
            Category = "Actuarial - Vector",
            Summary = "Divide each element of a vector «Vector» by the value «Divider»",
            Returns = "A vector with each element divided by «Divider»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double[] ScalDiv(
            [ExcelArgumentAttribute(Name = "Vector", Description = "Vector")] double[] V1,
            [ExcelArgumentAttribute(Name = "Divider", Description = "Divider")] double scal)
        {
            /*****************************************************************
            *  Divise sur la valeur scal chaque élément du vecteur @V1
            *  Vector divide
            ****************************************************************/

            double[] RetVal = null;
            RetVal = new double[V1.Length];

            for (int i = 0; i <= V1.Length - 1; i++)
            {
                RetVal[i] = V1[i] / scal;
            }
            return RetVal;
        }

        [ExcelFunctionDoc(
            Name = "ScalMul",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1270",
            Category = "Actuarial - Vector",
            Summary = "Divide each element of a vector «Vector» by the value «Multiplier»",
            Returns = "A vector with each element multiplied by «Multiplier»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double[] ScalMul(
            [ExcelArgumentAttribute(Name = "Vector", Description = "Vector")] double[] V1,
            [ExcelArgumentAttribute(Name = "Multiplier", Description = "Multiplier")] double scal)
        {
            /*****************************************************************
            *  Multiplie par la valeur scal chaque élément du vecteur @V1
            *  Vector multiply
            ****************************************************************/

            double[] RetVal = null;
            RetVal = new double[V1.Length];

            for (int i = 0; i <= V1.Length - 1; i++)
            {
                RetVal[i] = scal * V1[i];
            }
            return RetVal;
        }

        [ExcelFunctionDoc(
            Name = "ScalSub",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1273",
            Category = "Actuarial - Vector",
            Summary = "Subtract a «Constant» from each element of a vector «Vector»",
            Returns = "A vector with each element reduced by «Constant»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double[] ScalSub(
            [ExcelArgumentAttribute(Name = "Vector", Description = "Vector")] double[] V1,
            [ExcelArgumentAttribute(Name = "Constant", Description = "Constant")] double scal)
        {
            /*****************************************************************
            *  Soustraie la valeur scal à chaque élément du vecteur @V1
            *  Vector substract
            ****************************************************************/

            double[] RetVal = null;
            RetVal = new double[V1.Length];

            for (int i = 0; i <= V1.Length - 1; i++)
            {
                RetVal[i] = V1[i] - scal;
            }

            return RetVal;
        }

        /// <summary>
        /// Value at Age2 of contributions paid from Age1 to Age2, plus the starting balance grown
        /// with interest. Each year's contribution is a rate on the growing salary and can be split
        /// at the YMPE into two rates. IndexFirstYear sets where in the year a contribution is
        /// credited, with a default of 0.5 (mid-year). For example, Age1 30, Age2 32, a 5% rate on
        /// 40,000 with no growth and 4% interest give 2000 × 1.04^1.5 + 2000 × 1.04^0.5 ≈ 4,161.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "SumContrib",
            Description = "Where Age1 ≤ Age2, returns the value at Age2 of the contributions made from Age1 to Age2 accumulated with interest until Age2 according to the given contribution formula and the initial contributions",
            HelpTopic = "http://help.pension-tools.example/?p=1236",
            Category = "Actuarial - Numbers",
            Summary = "Returns the value at Age2 of the contributions made from Age1 to Age2 accumulated with interest",
            Returns = "The value at Age2 of the contributions made from Age1 to Age2 accumulated with interest",
            Remarks = "remarks on usage and / or possible errors"
        )]

        public static double SumContrib(
            [ExcelArgumentAttribute(Name = "Age1", Description = "Age at time 0")] double Ag1,
            [ExcelArgumentAttribute(Name = "Age2", Description = "Age at which we want to accumulate the contributions with interest")] double Ag2,
            [ExcelArgumentAttribute(Name = "Contribution rate 1", Description = "Rate of contributions on the salary.  If « Contribution rate 2 » is > 0, then « Contribution rate 1 » is only applied on the portion of the salary lower than the « YMPE »")] double Tx1,
            [ExcelArgumentAttribute(Name = "Salary", Description = "Salary during the first year, payable from « Age1 » to « Age1 + 1 »")] double Sal,
            [ExcelArgumentAttribute(Name = "Salary increases", Description = "Salary increase rate (may be a vector rate1,dur1,rate2,dur2, ... rateN)")] double[] TxSal,
            [ExcelArgumentAttribute(Name = "Interest", Description = "Interest rate (may be a vector rate1,dur1,rate2,dur2, ... rateN)")] double[] TxInt,
            [ExcelArgumentAttribute(Name = "Contribution rate 2", Description = "Rate of contributions on the portion of salary in excess of the « YMPE ».")] double Tx2 = 0,
            [ExcelArgumentAttribute(Name = "YMPE", Description = "« YMPE » during the first year, from « Age1 » to « Age1 + 1 »")] double MAGA = 0,
            [ExcelArgumentAttribute(Name = "YMPE increases", Description = "YMPE increase rate (may be a vector rate1,dur1,rate2,dur2, ... rateN)")] double[] TxMAGA = null,
            [ExcelArgumentAttribute(Name = "Starting contributions", Description = "Contributions accumulated with interests at « Age1 »")] double CotIni = 0,
            [ExcelArgumentAttribute(Name = "IndexFirstYear", Description = "")] Object IndexFirstYear_Opt = null)
        {
            /*****************************************************************
             *  Calcule la capitalisation des cotisations
             *  Sum contributions
             ****************************************************************/

            double IndexFirstYear = Optional.Check(IndexFirstYear_Opt, 0.5);
            double ret = 0;
            double cot = 0;
            double cot2 = 0;

            int j = 0;
            int i = 0;
            double d = 0;

            // A cast to int truncates, so j is the whole years and d the fraction left.
            j = (int)(Ag2 - Ag1);
            d = Utility.Frac(Ag2 - Ag1);

            for (i = 0; i <= j - 1; i++)
            {
                // cot2 keeps its starting 0 when no YMPE is given, so only the Tx1 part counts.
                if (MAGA == 0)
                    cot = Tx1 * Sal / VT(TxSal, i);
                else
                {
                    // With a YMPE, Tx1 applies to the salary up to the YMPE, grown at TxSal, and
                    // Tx2 applies to the excess over the YMPE, grown at TxMAGA.
                    cot = Tx1 * Math.Min(Sal, MAGA) / VT(TxSal, i);
                    cot2 = Tx2 * Math.Max(0d, Sal - MAGA) / VT(TxMAGA, i);
                }

                // Year i's contribution earns interest for j - i - (1 - IndexFirstYear) years,
                // which is j - i - 0.5 by default.
                ret = ret + (cot + cot2) / VT(TxInt, j - i - (1 - IndexFirstYear));
            }

            // The fractional last year contributes d times a year's amount, at year-j salary
            // levels.
            if (MAGA == 0)
                cot = d * Tx1 * Sal / VT(TxSal, j);
            else
            {
                cot = d * Tx1 * Math.Min(Sal, MAGA) / VT(TxSal, j);
                cot2 = d * Tx2 * Math.Max(0d, Sal - MAGA) / VT(TxMAGA, j);
            }

            // The whole years' total then earns d more years of interest, and the fractional
            // year's contribution d × IndexFirstYear; both are nothing when d is 0.
            ret = ret / VT(TxInt, d) + (cot + cot2) / VT(TxInt, d * IndexFirstYear);
            // The starting balance earns interest for the full span Age2 - Age1.
            return ret + CotIni / VT(TxInt, Ag2 - Ag1);
        }

        /// <summary>
        /// Tax-limit figure for a year from column Code + 1 of the RPPLimits table; years before
        /// 1990 and codes outside 1 to 6 return 0 without a lookup.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "TaxStat",
            Description = "Returns statistics on certain limits of the Canadian Income Tax Act for year «Year» since 1990",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/taxstat/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Returns statistics on certain limits of the Canadian Income Tax Act for year «Year»",
            Returns = "Code = 1: DB pension; 2: DC contribution; 3: RRSP contributionx; 4: DPSP contribution, 5: Pension Adjustment (PA), 6: deduction in the PA calculation for the year (that is $1,000 before 1997 and $600 since 1997)",
            Remarks = "remarks on usage and / or possible errors"
        )]

        public static double TaxStat(
            [ExcelArgumentAttribute(Name = "Year", Description = "Year for which we need a statistic (from 1990)")] int Year,
            [ExcelArgumentAttribute(Name = "Code", Description = "1: DB pension; 2: DC contribution; 3: RRSP contributionx; 4: DPSP contribution, 5: Pension Adjustment (PA), 6: deduction in the PA calculation for the year (that is $1,000 before 1997 and $600 since 1997)")] int Code_Opt = 1)
        {
            /*****************************************************************
            *  Retourne différentes statistiques sur les limites de la LIR depuis 1990
            ****************************************************************/

            int Code = Code_Opt == 0 ? 1 : Code_Opt;
            double ret = 0;

            if (Year < 1990 | Code < 1 | Code > 6)
            {
                ret = 0;
            }
            else
            {
                ret = lookup(Year, Globals.CstImpotWS + "RPPLimits", Code + 1, false);
            }
            return ret;
        }

        [ExcelFunctionDoc(
            Name = "ImpotStat",
            Description = "Returns statistics on certain limits of the Canadian Income Tax Act for year «Year» since 1990",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-canada/taxstat/?lang=en",
            Category = "Actuarial - Canada",
            Summary = "Returns statistics on certain limits of the Canadian Income Tax Act for year «Year»",
            Returns = "Code = 1: DB pension; 2: DC contribution; 3: RRSP contributionx; 4: DPSP contribution, 5: Pension Adjustment (PA), 6: deduction in the PA calculation for the year (that is $1,000 before 1997 and $600 since 1997)",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double ImpotStat(
            [ExcelArgumentAttribute(Name = "Year", Description = "Year for which we need a statistic (from 1990)")] int Year,
            [ExcelArgumentAttribute(Name = "Code", Description = "1: DB pension; 2: DC contribution; 3: RRSP contributionx; 4: DPSP contribution, 5: Pension Adjustment (PA), 6: deduction in the PA calculation for the year (that is $1,000 before 1997 and $600 since 1997)")] int Code_Opt = 1)
        {
            // Same result as TaxStat with the same arguments.
            return TaxStat(Year, Code_Opt);
        }

        /// <summary>
        /// Chance of surviving NbYears from Age, as lx at Age + NbYears over lx at Age, read from
        /// an LX vector (age a at index a + 1). Whole ages read the table directly; otherwise each
        /// end is found on a straight line between table ages. For example, Age 65 and NbYears 1
        /// give Lx[67] / Lx[66], which is l66 / l65.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "TPX",
            Description = "Survival probability",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-functions/tpx/?lang=en",
            Category = "Actuarial",
            Summary = "Calculates a survival probability between «Age» and «Age+NbYears»",
            Returns = "the survival probability between «Age» and «Age+NbYears»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double TPX(
            [ExcelArgumentAttribute(Name = "Age", Description = "Age of the person at time 0")] double Age,
            [ExcelArgumentAttribute(Name = "Lx", Description = "Vector of Lx produced by the LX function")] double[] Lx,
            [ExcelArgumentAttribute(Name = "Nb Years", Description = "Period in year(s) considered since «Age» (default value is 1)")] Object zDur_Opt = null)
        {
            /*****************************************************************
            *  Calcule la probabilité de survie pour un assuré entre l'âge Age et Age+NbYears
            *  Survival probability
            ****************************************************************/

            double zDur = Optional.Check(zDur_Opt, 1d);
            double d1 = 0;
            double d2 = 0;
            int i1 = 0;
            int i2 = 0;

            // Whole ages and fractions are taken with Math.Floor, as GetLx takes them, so each end
            // lies on the line between table ages i and i + 1.
            d1 = Age - Convert.ToInt32(Math.Floor(Age));
            i1 = Convert.ToInt32(Math.Floor(Age));
            i2 = Convert.ToInt32(Math.Floor(Age + zDur));
            d2 = Age + zDur - Convert.ToInt32(Math.Floor(Age + zDur));

            if (d1 == 0 & d2 == 0)
            {
                // An end age past 119 with whole ages, or past 118 otherwise, gives 0 rather than
                // reading beyond the vector.
                if ((i2 + 1) > 120)
                {
                    return 0;
                }
                return Lx[i2 + 1] / Lx[i1 + 1];
            }
            else if ((i2 + 2) > 120)
            {
                return 0;
            }
            else
            {
                return (d2 * Lx[i2 + 2] + (1 - d2) * Lx[i2 + 1]) / (d1 * Lx[i1 + 2] + (1 - d1) * Lx[i1 + 1]);
            }
        }

        [ExcelFunctionDoc(
            Name = "TQX",
            Description = "Mortality probability",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-functions/tqx/?lang=en",
            Category = "Actuarial",
            Summary = "Calculates a mortality probability between «Age» and «Age+NbYears»",
            Returns = "a mortality probability between «Age» and «Age+NbYears»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double TQX(
            [ExcelArgumentAttribute(Name = "Age", Description = "Age of the person at time 0")] double Age,
            [ExcelArgumentAttribute(Name = "Lx", Description = "Vector of Lx produced by the LX function")] double[] Lx,
            [ExcelArgumentAttribute(Name = "Nb Years", Description = "Period in year(s) considered since «Age» (default value is 1)")] Object zDur_Opt = null)
        {
            /*****************************************************************
            *  Calcule la probabilité de mortalité pour un assuré entre l'âge Age et Age+NbYears
            *  Mortality probability
            ****************************************************************/

            double zDur = Optional.Check(zDur_Opt, 1d);
            // Mortality over the period is the complement of TPX with the same age, vector and
            // span.
            return 1 - TPX(Age, Lx, zDur);
        }

        [ExcelFunctionDoc(
            Name = "VecAdd",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1276",
            Category = "Actuarial - Vector",
            Summary = "Add the corresponding elements of two vectors having the same length",
            Returns = "A vector»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double[] VecAdd(
            [ExcelArgumentAttribute(Name = "Vector 1", Description = "Vector")] double[] V1,
            [ExcelArgumentAttribute(Name = "Vector 2", Description = "Vector")] double[] V2)
        {
            /*****************************************************************
            *  Additionne chaque élément d'un Vecteur avec son équivalent dans l'autre
            *  Vector Sum
            ****************************************************************/

            double[] RetVal = null;
            RetVal = new double[V1.Length];

            for (int i = 0; i <= V1.Length - 1; i++)
            {
                RetVal[i] = V1[i] + V2[i];
            }
            return RetVal;
        }

        [ExcelFunctionDoc(
            Name = "VecDiv",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1279",
            Category = "Actuarial - Vector",
            Summary = "Divide each element of «Vector 1» by the corresponding elements «Vector 2».  Both vectors must have the same length",
            Returns = "A vector»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double[] VecDiv(
            [ExcelArgumentAttribute(Name = "Vector 1", Description = "Vector")] double[] V1,
            [ExcelArgumentAttribute(Name = "Vector 2", Description = "Vector")] double[] V2)
        {
            /*****************************************************************
            *  Divise chaque élément d'un Vecteur par son équivalent dans l'autre
            *  Vector divide
            ****************************************************************/

            double[] RetVal = null;
            RetVal = new double[V1.Length];

            for (int i = 0; i <= V1.Length - 1; i++)
            {
                RetVal[i] = V1[i] / V2[i];
            }
            return RetVal;
        }

        [ExcelFunctionDoc(
            Name = "VecInv",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1282",
            Category = "Actuarial - Vector",
            Summary = "Inverse all the elements of a vector.  First becomes last, ...",
            Returns = "A vector with all the elements inverted»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double[] VecInv(

            [ExcelArgumentAttribute(Name = "Vector", Description = "Vector")] double[] V1)
        {
            /*****************************************************************
            *  Place les éléments en ordre inverse: le 1er devient le dernier, ...
            *  Vector
            ****************************************************************/

            double[] RetVal = null;
            RetVal = new double[V1.Length];

            for (int i = 0; i <= V1.Length - 1; i++)
            {
                RetVal[V1.Length - i - 1] = V1[i];
            }
            return RetVal;
        }

        [ExcelFunctionDoc(
            Name = "VecMul",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1285",
            Category = "Actuarial - Vector",
            Summary = "Multiply each element of «Vector 1» by the corresponding elements «Vector 2».  Both vectors must have the same length",
            Returns = "A vector»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double[] VecMul(
            [ExcelArgumentAttribute(Name = "Vector 1", Description = "Vector")] double[] V1,
            [ExcelArgumentAttribute(Name = "Vector 2", Description = "Vector")] double[] V2)
        {
            /*****************************************************************
            *  Multiplie chaque élément d'un Vecteur par son équivalent dans l'autre
            *  Vector multiply
            ****************************************************************/

            double[] RetVal = null;
            RetVal = new double[V1.Length];

            for (int i = 0; i <= V1.Length - 1; i++)
            {
                RetVal[i] = V1[i] * V2[i];
            }
            return RetVal;
        }

        [ExcelFunctionDoc(
            Name = "VecProduct",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1288",
            Category = "Actuarial - Vector",
            Summary = "Calculate the product of each element of a single vector",
            Returns = "A scalar equal to the product of each element of a single vector",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double VecProduct(
            [ExcelArgumentAttribute(Name = "Vector", Description = "Vector")] double[] V1)
        {
            /*****************************************************************
            *  Calcule le produit des éléments d'un vecteur
            *  Vector multiply
            ****************************************************************/

            double RetVal = 1;
            for (int i = 0; i <= V1.Length - 1; i++)
            {
                RetVal = RetVal * V1[i];
            }
            return RetVal;
        }

        [ExcelFunctionDoc(
            Name = "VecSum",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1294",
            Category = "Actuarial - Vector",
            Summary = "Calculate the sum of each element of a single vector",
            Returns = "A scalar equal to the sum of each element of a single vector",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double VecSum(
            [ExcelArgumentAttribute(Name = "Vector", Description = "Vector")] double[] V1)
        {
            /*****************************************************************
             *  Calcule la somme des éléments d'un vecteur
             *  Vector sum
             ****************************************************************/

            double RetVal = 0;

            foreach (double value in V1)
            {
                RetVal += value;
            }

            return RetVal;
        }

        [ExcelFunctionDoc(
            Name = "VecSub",
            Description = "Vector function",
            HelpTopic = "http://help.pension-tools.example/?p=1291",
            Category = "Actuarial - Vector",
            Summary = "Subtract each element of «Vector 2» from the corresponding elements of «Vector 1».  Both vectors must have the same length",
            Returns = "A vector»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double[] VecSub(
            [ExcelArgumentAttribute(Name = "Vector 1", Description = "Vector")] double[] V1,
            [ExcelArgumentAttribute(Name = "Vector 2", Description = "Vector")] double[] V2)
        {
            /*****************************************************************
             *  Soustraie à chaque élément d'un Vecteur son équivalent dans l'autre
             *  Vector substract
             ****************************************************************/
            double[] RetVal = null;
            RetVal = new double[V1.Length];

            for (int i = 0; i <= V1.Length - 1; i++)
            {
                RetVal[i] = V1[i] - V2[i];
            }
            return RetVal;
        }

        /// <summary>
        /// Discount factor for $1 due in Dur years, under a flat rate or a piecewise vector {rate1,
        /// dur1, rate2, dur2, …, rateN}. Each listed rate applies for its duration in turn, and the
        /// final rate applies to whatever time is left. For example, {0.05, 10, 0.04} with Dur 15
        /// gives 1 / (1.05^10 × 1.04^5). Callers that divide by VT use it to grow an amount
        /// instead.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "VT",
            Description = "Commuted Value",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-functions/vt/?lang=en",
            Category = "Actuarial",
            Summary = "Returns the discounted value at time = 0 of $1 payable at time «Duration» according to the rate of interest («Interest»)",
            Returns = "the discounted value at time = 0 of $1 payable at time «Duration»",
            Remarks = "remarks on usage and / or possible errors"
        )]
        public static double VT(
            [ExcelArgumentAttribute(Name = "Interest", Description = "Rate of interest.  May be a vector (rate1, dur1, rate2, dur2, ..., rateN.")] double[] Interest,
            [ExcelArgumentAttribute(Name = "Duration", Description = "Time, expressed in year(s), used to discount with interest.")] double Dur)
        {
            /*****************************************************************
             *  Renvoi un $ payable dans Dur avec le Taux Interest
             *  Le taux Interest peut être un vecteur de type {taux1, dur1, taux2, dur2, ... tauxN, N/A}
             *  Commuted Value
             ****************************************************************/

            double ret = 0;
            int J = 0;
            int I = 0;
            double Tmp = 0;

            // A vector of one or two entries leaves J at 0, so only its first entry is used, as a
            // flat rate.
            if (Interest.Length > 2)
                J = Interest.Length;

            Tmp = 1;
            for (I = 1; I <= J - 2; I += 2)
            {
                // Rate I - 1 covers at most its own duration, and Dur is then reduced by that
                // duration, down to no less than 0, for the next segment.
                Tmp /= System.Math.Pow(1 + Interest[I - 1], Math.Min(Dur, Interest[I]));
                Dur = Math.Max(0, Dur - Interest[I]);
            }

            if (J > 0)
            {
                // The last entry of the vector is the rate for the remaining time after all listed
                // segments.
                ret = Tmp / System.Math.Pow(1 + Interest[J - 1], Dur);
            }
            else
            {
                ret = Tmp / Math.Pow(1 + Interest[0], Dur);
            }
            return ret;
        }

        /// <summary>
        /// Years between two dates: the whole years up to the last anniversary of Date1 on or
        /// before Date2, plus the days since that anniversary over 365. For example, 1980-06-15 to
        /// 2021-03-01 gives 40 whole years from the 2020-06-15 anniversary plus 259/365, about
        /// 40.71. A negative result becomes 0 unless AccepteNegatif is TRUE.
        /// </summary>
        [ExcelFunctionDoc(
            Name = "zDur",
            Description = "Time elapsed between two dates",
            HelpTopic = "http://help.pension-tools.example/index.php/actuarial-date/zdur/?lang=en",
            Category = "Actuarial - Date",
            Summary = "Returns the time elapsed (in years) between Date 1 and Date 2",
            Returns = "the time elapsed (in years) between «Date 1» and «Date 2»",
            Remarks = "Will return 0 if «Date 2» is before «Date 1» and NegAllowed is FALSE"
        )]
        public static double zDur(
            [ExcelArgumentAttribute(Name = "Date 1", Description = "Date")] DateTime Date1,
            [ExcelArgumentAttribute(Name = "Date 2", Description = "Date")] DateTime Date2,
            [ExcelArgumentAttribute(Name = "Negative Allowed", Description = "TRUE if we want to allow negative results.  FALSE otherwise. (default value is FALSE)")] bool AccepteNegatif = false)
        {
            /*****************************************************************
            *  Difference entre deux dates au format a1m1j1 et a2m2j2
            *  Date function
            ****************************************************************/

            double ret = 0;
            int a1 = 0;
            int m1 = 0;
            int j1 = 0;
            int a2 = 0;
            int m2 = 0;
            int j2 = 0;
            double So = 0;
            a1 = Date1.Year;
            m1 = Date1.Month;
            j1 = Date1.Day;
            a2 = Date2.Year;
            m2 = Date2.Month;
            j2 = Date2.Day;
            // If Date2's month-day falls before Date1's, the anniversary is in the year before
            // Date2; otherwise it is in Date2's year. AddYears moves a 29 February to the 28th in
            // a common year.
            if ((100 * m2 + j2) < (100 * m1 + j1))
            {
                So = a2 - 1 - a1;
                Date1 = Date1.Date.AddYears(a2 - 1 - a1);
            }
            else
            {
                So = a2 - a1;
                Date1 = Date1.Date.AddYears(a2 - a1);
            }
            TimeSpan t = Date2.Subtract(Date1);
            // Days since the anniversary over 365, so a full leap year adds slightly more than 1.
            So = So + t.Days / 365.0f;
            if (AccepteNegatif == true)
            {
                ret = So;
            }
            else
            {
                ret = Math.Max(0, So);
            }
            return ret;
        }

        /// <summary>
        /// Exact-match VLookup through the Excel worksheet function on a range given as a
        /// workbook-qualified address. Every statistics function above goes through this helper or
        /// its two typed variants. A key that is not found makes WorksheetFunction.VLookup throw,
        /// which shows as "#VALUE!".
        /// </summary>
        private static double lookup(double key, string range, int column_index, bool range_lookup)
        {
            Microsoft.Office.Interop.Excel.Application xlapp = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            return xlapp.WorksheetFunction.VLookup(key, xlapp.Range[range], column_index, range_lookup);
        }

        private static bool lookupAsBool(double key, string range, int column_index, bool range_lookup)
        {
            Microsoft.Office.Interop.Excel.Application xlapp = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            // Same lookup, with the cell converted by Convert.ToBoolean; CIA code 14 under the
            // 2009 standards reads its value this way.
            return Convert.ToBoolean(xlapp.WorksheetFunction.VLookup(key, xlapp.Range[range], column_index, range_lookup));
        }
        private static string lookupAsString(double key, string range, int column_index, bool range_lookup)
        {
            Microsoft.Office.Interop.Excel.Application xlapp = (Microsoft.Office.Interop.Excel.Application)ExcelDnaUtil.Application;
            // Same lookup returned as text; concatenating with "" turns a null result into ""
            // rather than throwing.
            return "" + xlapp.WorksheetFunction.VLookup(key, xlapp.Range[range], column_index, range_lookup);
        }

        /// <summary>
        /// Returns a new array one longer with the input shifted up by one and index 0 left at 0;
        /// LX uses it so age a sits at index a + 1.
        /// </summary>
        internal static double[] insertZeroAtIndex0(double[] array)
        {
            double[] newArray = new double[array.Length + 1];

            Array.Copy(array, 0, newArray, 1, array.Length);
            return newArray;
        }

        /// <summary>
        /// Counts the decimal digits of the whole part by dividing by 10, so 60 gives 2 and any
        /// value below 10, including negatives, gives 1; Grid uses it for its padding width.
        /// </summary>
        private static int findLen(double number)
        {
            int length = 1;
            while (number >= 10)
            {
                number = number / 10;
                length++;
            }
            return length;
        }
    }
}

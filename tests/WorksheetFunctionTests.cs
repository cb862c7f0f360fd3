/*
 * Checks the add-in's worksheet functions against values rebuilt independently from the sample
 * ranges that AddInTest loads before AutoOpen. Most tests call the functions directly, and Cell
 * shows what a worksheet cell would display, with a thrown exception turned into the registered
 * handler's answer. The actuarial checks rebuild survival, discount and annuity sums term by term
 * with L, so each expected value can be traced to the table rows it reads. The cache tests rely on
 * LX returning the same array instance for identical arguments, so reference equality shows which
 * parameters are part of the cache key.
 */
using System;
using System.Linq;
using ExcelDna.Integration;
using Xunit;
using AF = ActuarialFunctions.ActuarialFunctions;

namespace Tests
{
    public class WorksheetFunctionTests : AddInTest
    {
        /// <summary>
        /// A flat 5% rate given as a one-element vector; the sums below discount every year by
        /// 1.05.
        /// </summary>
        private static readonly double[] Five = { 0.05 };

        /// <summary>lx at a whole age from an LX vector (age a at index a + 1), 0 past the table.</summary>
        private static double L(double[] lx, int age)
        {
            // For age 65 this reads lx[66]; returning 0 past the end lets the 120-term sums run
            // beyond the table's last age.
            return age + 1 < lx.Length ? lx[age + 1] : 0;
        }

        [Fact]
        public void AutoOpenRegistersTheHandlerThatShowsValueErrors()
        {
            Assert.Equal(1074.0, Cell(() => AF.AWE(2020, 6)));
            // The extra third argument makes AWE throw, and Cell shows #VALUE! instead of an
            // exception.
            Assert.Equal("#VALUE!", Cell(() => AF.AWE(2020, 6, 9)));
        }

        [Fact]
        public void DateFunctions()
        {
            // 1.5 years from 31 January 2020 is 18 whole months, landing on 31 July 2021.
            Assert.Equal(new DateTime(2021, 7, 31), AF.AddDate(new DateTime(2020, 1, 31), 1.5));
            // 0.96 year: 11 whole months, then 0.52 month of days.
            Assert.Equal(new DateTime(2021, 1, 16), AF.AddDate(new DateTime(2020, 1, 31), 0.96));
            // 40 whole years reach 15 June 2020, then 259 days run to 1 March 2021, counted over
            // 365.
            Assert.Equal(40 + 259 / 365.0, AF.zDur(new DateTime(1980, 6, 15), new DateTime(2021, 3, 1)), 6);
            // A 29 February's anniversary in a common year is the 28th.
            Assert.Equal(21 + 1 / 365.0, AF.zDur(new DateTime(2000, 2, 29), new DateTime(2021, 3, 1)), 6);
            // Age 65 comes in 2035, 80 points of age plus service in 2025.
            Assert.Equal(new DateTime(2025, 1, 1), AF.EligDate(new DateTime(1970, 1, 1), 65, new DateTime(2000, 1, 1), 0, 80));
            // With the flag set the later date wins: 2035 from age 65 rather than 2025 from 80
            // points.
            Assert.Equal(new DateTime(2035, 1, 1), AF.EligDate(new DateTime(1970, 1, 1), 65, new DateTime(2000, 1, 1), 0, 80, true));
            // The middle and the first of the month both give the month's last day.
            Assert.Equal(new DateTime(2021, 3, 31), AF.LastDayOfMonth(new DateTime(2021, 3, 15)));
            Assert.Equal(new DateTime(2021, 3, 31), AF.LastDayOfMonth(new DateTime(2021, 3, 1)));
            // 1 May 2021 is a Saturday.
            Assert.Equal(new DateTime(2021, 5, 3), AF.FirstDayOfMonth(new DateTime(2021, 5, 15), false, true));
            // Code F gives a French month name in day-month-year order, E an English one in
            // month-day-year order.
            Assert.Equal("15 mars 2020", AF.FmtDate(new DateTime(2020, 3, 15), "F"));
            Assert.Equal("March 15, 2020", AF.FmtDate(new DateTime(2020, 3, 15), "E"));
            Assert.Equal("March", AF.FmtMonth(new DateTime(2020, 3, 15), "E"));
        }

        [Fact]
        public void StatisticsLookups()
        {
            Assert.Equal(1074.0, AF.AWE(2020, 6));
            Assert.Equal(133.7, AF.CPI(2019, 6));
            // Codes 3 and 4 with the default month 13 take the 12 months of the year.
            var awe = (object[,])Ranges["'[Belvevel Stat.xlsm]AWEStat'!AWEStat"];
            var cpi = (object[,])Ranges["'[Belvevel Stat.xlsm]CPIStat'!CPIStat"];
            // Adds columns 2 to 13 of a row, its twelve monthly values; code 4 is the ratio of row
            // 3's total to row 2's.
            Func<object[,], int, double> months = (table, row) => Enumerable.Range(2, 12).Sum(col => (double)table[row, col]);
            Assert.Equal(months(awe, 3) / 12, AF.AWE(2020, 13, 3), 10);
            Assert.Equal(months(awe, 3) / months(awe, 2), AF.AWE(2020, 13, 4), 10);
            Assert.Equal(months(cpi, 3) / 12, AF.CPI(2020, 13, 3), 10);
            Assert.Equal(58700.0, AF.CPP(2020, 1));
            Assert.Equal(57400.0, AF.QPP(2019, 1));
            Assert.Equal(613.53, AF.OAS(2020));
            Assert.Equal(0.0813, AF.CIA(new DateTime(1995, 1, 15)));
            Assert.Equal("UP94", AF.AnnProxy(new DateTime(2010, 3, 15), 41));
            Assert.Equal(3092.22, AF.TaxStat(2020));
            // Age 60.5 takes half of each value, halfway between 11.2 and 11.4.
            Assert.Equal(0.5 * 11.2 + 0.5 * 11.4, AF.MaxTransfer(60.5), 10);
            Assert.Equal(14468.2, AF.MarketQuote(new DateTime(2015, 7, 31), 1));
        }

        [Fact]
        public void MortalityAndAnnuities()
        {
            double[] lx = AF.LX(1);
            // Rebuilt as 1e6 times survival through rows 1 to 65 of UP94ICA1, it should equal
            // lx[66], the entry for age 65.
            double l65 = 1e6;
            for (int row = 1; row <= 65; row++)
            {
                l65 *= 1 - Column(Qx + "UP94ICA1", row);
            }
            Assert.Equal(l65, lx[66], 6);
            Assert.Equal(l65, AF.GetLx(65, lx));
            // A fractional age interpolates linearly: 65.25 takes 75% of lx at 65 and 25% of lx at
            // 66.
            Assert.Equal(0.25 * lx[67] + 0.75 * lx[66], AF.GetLx(65.25, lx), 6);
            Assert.Equal(lx[76] / lx[66], AF.TPX(65, lx, 10), 12);
            Assert.Equal(1 - lx[76] / lx[66], AF.TQX(65, lx, 10), 12);
            // The vector reads rate, years, rate: 5% for 10 years, then 4% for the remaining 5
            // years of the 15.
            Assert.Equal(1 / (Math.Pow(1.05, 10) * Math.Pow(1.04, 5)), AF.VT(new[] { 0.05, 10, 0.04 }, 15), 12);
            // Ten years at the default frequency of 12 make 120 monthly payments of 1/12, each
            // discounted by 1.05^(-i/12) from its start.
            Assert.Equal(Enumerable.Range(0, 120).Sum(i => Math.Pow(1.05, -i / 12.0)) / 12, AF.CERTAIN(Five, 10), 10);
            // With freq 1, payment k at the start of year k is survival from 65 to 65+k times
            // 1.05^-k.
            double annuity = Enumerable.Range(0, 120).Sum(k => L(lx, 65 + k) / l65 * Math.Pow(1.05, -k));
            Assert.Equal(annuity, AF.JS(65, lx, Five, freq_Opt: 1.0), 8);
            // Deaths in year k are discounted to mid-year, hence the exponent -k-0.5.
            double insurance = Enumerable.Range(0, 120).Sum(k => (L(lx, 65 + k) - L(lx, 66 + k)) / l65 * Math.Pow(1.05, -k - 0.5));
            Assert.Equal(insurance, AF.LifeIns(65, 65, lx, Five), 8);
            // Weights by policy year: 1 for the first, then 0.5 from the second on.
            double weighted = Enumerable.Range(0, 120).Sum(k => (k == 0 ? 1 : 0.5) * (L(lx, 65 + k) - L(lx, 66 + k)) / l65 * Math.Pow(1.05, -k - 0.5));
            Assert.Equal(weighted, AF.LifeIns(65, 65, lx, Five, 0, null, new object[] { 1.0, 0.5 }), 8);
            // 2000 × 16 years to 1995, then 1500 a year from hire to joining, or to 1990 without a joining date.
            Assert.Equal(2000 * 16 + 1500 * 5, AF.RetAllowance(new DateTime(1980, 6, 15), new DateTime(2000, 3, 1), new DateTime(1985, 7, 1)));
            // DateTime.MinValue as the joining date gives 10 years at 1500 instead of 5.
            Assert.Equal(2000 * 16 + 1500 * 10, AF.RetAllowance(new DateTime(1980, 6, 15), new DateTime(2000, 3, 1), DateTime.MinValue));
        }

        [Fact]
        public void JointLifeWithReversionGuaranteeAndDeferral()
        {
            double[] lx1 = AF.LX(1), lx2 = AF.LX(2);
            // The spouse's table is passed as object[], the form the function takes for the second
            // life.
            object[] wife = lx2.Cast<object>().ToArray();
            double single = AF.JS(65, lx1, Five, freq_Opt: 1.0);
            // Spouse aged 62 on table 2, with 60% continuing after the member's death.
            double joint = AF.JS(65, lx1, Five, 62, wife, 0.6, freq_Opt: 1.0);
            // Year k adds 60% of $1 when the member has died and the spouse lives.
            double reversion = Enumerable.Range(0, 120).Sum(k =>
                0.6 * (1 - L(lx1, 65 + k) / L(lx1, 65)) * L(lx2, 62 + k) / L(lx2, 62) * Math.Pow(1.05, -k));
            Assert.Equal(single + reversion, joint, 8);
            // Five guaranteed years are paid whatever happens.
            double guaranteed = AF.JS(65, lx1, Five, garantie: 5, freq_Opt: 1.0);
            // For each of the first 5 years the probability that the member has died is paid too,
            // which makes those payments certain.
            double certain = Enumerable.Range(0, 5).Sum(k => (1 - L(lx1, 65 + k) / L(lx1, 65)) * Math.Pow(1.05, -k));
            Assert.Equal(single + certain, guaranteed, 8);
            // Deferred 10 years: the annuity at 75, discounted and weighted by survival to 75.
            double deferred = AF.JS(65, lx1, Five, differe: 10, freq_Opt: 1.0);
            Assert.Equal(AF.JS(75, lx1, Five, freq_Opt: 1.0) * Math.Pow(1.05, -10) * L(lx1, 75) / L(lx1, 65), deferred, 8);
        }

        [Fact]
        public void SalaryAndFund()
        {
            double s = 50000;
            // The 5-year window ending at 42.5 spans ages 37.5 to 42.5: ages 38 to 41 count in
            // full and the half years at each end count 0.5, with the salary at 40 grown or shrunk
            // by 3% a year.
            double average = (0.5 * s * 1.03 * 1.03 + s * 1.03 + s + s / 1.03 + s / (1.03 * 1.03) + 0.5 * s / Math.Pow(1.03, 3)) / 5;
            Assert.Equal(average, AF.AverageSal(s, new[] { 0.03 }, 40, 42.5, 5, new object[] { ExcelMissing.Value }, new object[] { ExcelMissing.Value }), 6);
            // Without participation every history year counts in full, the oldest and a lone one too.
            Assert.Equal((s + 45000 + 40000) / 3, AF.AverageSal(s, new[] { 0.03 }, 40, 41, 3, new object[] { 40000.0, 45000.0 }, new object[] { ExcelMissing.Value }), 6);
            // A single history entry still counts in full beside the current salary.
            Assert.Equal((s + 45000) / 2, AF.AverageSal(s, new[] { 0.03 }, 40, 41, 2, new object[] { 45000.0 }, new object[] { ExcelMissing.Value }), 6);
            double[] earnings = { 15000, 20000, 20000, 18000, 18000, 29000, 29000, 35000, 35000 };
            double[] service = { 0.2248, 0.2223, 0, 0.7383, 0.0146, 0, 0.8058, 0.8513, 0.1801 };
            // Of the nine years only those with nonzero service count: their earnings total 170000
            // and their service 3.0372, so the two zero-service years drop out.
            Assert.Equal(170000 / 3.0372, AF.BestAverageEarnings(5, 9, earnings, service), 6);
            // With 0 all three entries are searched, and the best consecutive pair is 20 and 30.
            Assert.Equal(25, AF.BestConsecutiveAverageEarnings(2, 0, new double[] { 10, 20, 30 }), 10);
            // Out of 2 years, only the first 2 entries are considered.
            Assert.Equal(15, AF.BestAverageEarnings(2, 2, new double[] { 10, 20, 30 }), 10);
            // The consecutive version also keeps to the first 2 entries, giving the same 15.
            Assert.Equal(15, AF.BestConsecutiveAverageEarnings(2, 2, new double[] { 10, 20, 30 }), 10);
            Assert.Equal(0.10, AF.FundReturn(100, 110, 10), 12);
            // Two yearly salaries from 40 to 42, growing 3% a year, each discounted at 5% from
            // mid-year.
            Assert.Equal(s * (Math.Pow(1.05, -0.5) + 1.03 * Math.Pow(1.05, -1.5)), AF.PVSal(s, 40, 42, new[] { 0.03 }, Five), 6);
            // The extra 0.6 year adds a partial salary weighted 0.6 and discounted from its
            // midpoint, 2.3 years out.
            Assert.Equal(s * (Math.Pow(1.05, -0.5) + 1.03 * Math.Pow(1.05, -1.5) + 0.6 * 1.03 * 1.03 * Math.Pow(1.05, -2.3)), AF.PVSal(s, 40, 42.6, new[] { 0.03 }, Five), 6);
            // 5% of 40000 is 2000 a year; each year's contribution earns 4% from mid-year to age
            // 32, 1.5 and 0.5 years.
            Assert.Equal(2000 * Math.Pow(1.04, 1.5) + 2000 * Math.Pow(1.04, 0.5),
                AF.SumContrib(30, 32, 0.05, 40000, new[] { 0.0 }, new[] { 0.04 }, TxMAGA: new double[0]), 6);
            // A half year more: the whole years earn it in full, its own contribution a quarter year.
            Assert.Equal(2000 * Math.Pow(1.04, 2) + 2000 * Math.Pow(1.04, 1) + 1000 * Math.Pow(1.04, 0.25),
                AF.SumContrib(30, 32.5, 0.05, 40000, new[] { 0.0 }, new[] { 0.04 }, TxMAGA: new double[0]), 6);
        }

        [Fact]
        public void TextFunctions()
        {
            // Accents are stripped and the hyphen removed.
            Assert.Equal("CoteLevis", AF.CleanString("Côté-Lévis"));
            Assert.Equal("John", AF.FindFirstName("Smith,John"));
            Assert.Equal("Smith", AF.FindLastName("Smith,John"));
            Assert.Equal("John Smith", AF.InvName("Smith,John"));
            Assert.Equal("cba", AF.InvString("abc"));
            // With the default band arguments age 33 falls in the band 30-34.
            Assert.Equal("_30-34", AF.Grid(33, 20));
            // Rounded to 2 decimals with a thousands separator, the symbol and a space before the
            // number.
            Assert.Equal("$ 1,235.00", AF.FmtNum(1234.567, 2, "A", "$"));
        }

        [Fact]
        public void ScalarAndVectorFunctions()
        {
            // VecInv reverses the order of the entries, not their values.
            Assert.Equal(new double[] { 4, 2 }, AF.VecInv(new double[] { 2, 4 }));
            Assert.Equal(new double[] { 4, 6 }, AF.VecAdd(new double[] { 1, 2 }, new double[] { 3, 4 }));
            Assert.Equal(new double[] { 3, 6 }, AF.ScalMul(new double[] { 1, 2 }, 3));
            Assert.Equal(9, AF.VecSum(new double[] { 2, 3, 4 }));
            Assert.Equal(24, AF.VecProduct(new double[] { 2, 3, 4 }));
        }

        [Fact]
        public void ExactLookupOfAnAbsentKeyShowsValueError()
        {
            // 2021 has no row in the AWE table, so the exact lookup throws and the cell shows
            // #VALUE!.
            Assert.Equal("#VALUE!", Cell(() => AF.AWE(2021, 6)));
        }

        [Fact]
        public void CiaStandardFollowsTheDate()
        {
            // Constants that differ between standards, on each side of each change.
            Assert.Equal(0.03, AF.CIA(new DateTime(1993, 8, 31), 4));
            Assert.Equal(0.0325, AF.CIA(new DateTime(1993, 9, 1), 4));
            Assert.Equal(15, AF.CIA(new DateTime(2005, 1, 31), 5));
            Assert.Equal(10, AF.CIA(new DateTime(2005, 2, 1), 5));
            Assert.Equal("UP94CIA", AF.CIA(new DateTime(2009, 3, 31), 6));
            // From April 2009 item 6 gives 0 instead of a table name.
            Assert.Equal(0, AF.CIA(new DateTime(2009, 4, 1), 6));
            // An explicit standard overrides the date.
            Assert.Equal(0.03, AF.CIA(new DateTime(2020, 1, 15), 4, 1988));
        }

        [Fact]
        public void OmittedOptionalArgumentsTakeTheirDefaults()
        {
            // A missing table name takes UP94ICA, and the cache returns the very same array.
            double[] lx = AF.LX(1, ExcelMissing.Value);
            Assert.Same(AF.LX(1, "UP94ICA"), lx);
            // An empty cell takes the same default as an omitted argument.
            Assert.Equal(AF.MarketQuote(new DateTime(2015, 7, 31), 1), AF.MarketQuote(new DateTime(2015, 7, 31), ExcelEmpty.Value));
            Assert.Equal(AF.Grid(33, 20, 5, 10), AF.Grid(33, 20, ExcelMissing.Value, ExcelMissing.Value));
            Assert.Equal(AF.TPX(65, lx, 1.0), AF.TPX(65, lx, ExcelMissing.Value));
            Assert.Equal(AF.CERTAIN(Five, 10, 0.0, 12.0, true), AF.CERTAIN(Five, 10, ExcelMissing.Value, ExcelMissing.Value, ExcelMissing.Value, new object[] { ExcelMissing.Value }));
            DateTime date1 = new DateTime(1970, 1, 15), date2 = new DateTime(2000, 1, 1);
            Assert.Equal(AF.EligDate(date1, 65, date2, 0, 0, false, true), AF.EligDate(date1, 65, date2, 0, 0, false, ExcelMissing.Value));
        }

        [Fact]
        public void LxCacheKeysOnEveryParameter()
        {
            // OTHER1 copies the rates of UP94ICA1, so a different instance proves the name, not
            // the contents, is in the cache key; the Application is rebuilt from the updated
            // ranges so OTHER1 can be read.
            Ranges[Qx + "OTHER1"] = Ranges[Qx + "UP94ICA1"];
            ExcelDnaUtil.Application = new Microsoft.Office.Interop.Excel.Application(Ranges);
            double[] first = AF.LX(1, "UP94ICA", 0, 0, true, "ECH_AA", 2014, 2020, 0);
            // Identical arguments must return the cached instance; each line below changes one
            // argument.
            Assert.Same(first, AF.LX(1, "UP94ICA", 0, 0, true, "ECH_AA", 2014, 2020, 0));
            Assert.NotSame(first, AF.LX(2, "UP94ICA", 0, 0, true, "ECH_AA", 2014, 2020, 0));
            Assert.NotSame(first, AF.LX(1, "OTHER", 0, 0, true, "ECH_AA", 2014, 2020, 0));
            Assert.NotSame(first, AF.LX(1, "UP94ICA", 1, 0, true, "ECH_AA", 2014, 2020, 0));
            Assert.NotSame(first, AF.LX(1, "UP94ICA", 0, 0.1, true, "ECH_AA", 2014, 2020, 0));
            Assert.NotSame(first, AF.LX(1, "UP94ICA", 0, 0, false, "ECH_AA", 2014, 2020, 0));
            Assert.NotSame(first, AF.LX(1, "UP94ICA", 0, 0, true, "CPM_B", 2014, 2020, 0));
            Assert.NotSame(first, AF.LX(1, "UP94ICA", 0, 0, true, "ECH_AA", 2015, 2020, 0));
            Assert.NotSame(first, AF.LX(1, "UP94ICA", 0, 0, true, "ECH_AA", 2014, 2019, 0));
            Assert.NotSame(first, AF.LX(1, "UP94ICA", 0, 0, true, "ECH_AA", 2014, 2020, 60));
        }

        [Fact]
        public void MixedSexStaticProjectionBlendsTablesAndScales()
        {
            // Sex 1.3 blends 70% of table 1 with 30% of table 2, for both the rates and the ECH_AA
            // scale, which is applied for 2020 - 1994 years.
            double[] lx = AF.LX(1.3, "UP94ICA", 0, 0, true, "ECH_AA", 1994, 2020, 0);
            double l = 1e6;
            for (int row = 1; row <= 65; row++)
            {
                double qx = 0.7 * Column(Qx + "UP94ICA1", row) + 0.3 * Column(Qx + "UP94ICA2", row);
                double scale = 0.7 * Column(Qx + "ECH_AA1", row) + 0.3 * Column(Qx + "ECH_AA2", row);
                l *= 1 - qx * Math.Pow(1 - scale, 2020 - 1994);
            }
            Assert.Equal(l, lx[66], 6);

            // A year-by-year scale blends every column: 2014 to 2020 uses columns 2 to 7, and
            // column 7 differs between the sexes.
            lx = AF.LX(1.5, "UP94ICA", 0, 0, true, "CPM_B", 2014, 2020, 0);
            var scale1 = (object[,])Ranges["'[Belvevel Qx.xlsm]CPM_B'!CPM_B1"];
            var scale2 = (object[,])Ranges["'[Belvevel Qx.xlsm]CPM_B'!CPM_B2"];
            l = 1e6;
            // Rows up to 70 end at lx[71], the entry for age 70.
            for (int row = 1; row <= 70; row++)
            {
                double qx = 0.5 * Column(Qx + "UP94ICA1", row) + 0.5 * Column(Qx + "UP94ICA2", row);
                for (int col = 2; col <= 7; col++)
                {
                    // Sex 1.5 takes each year's improvement as the mean of the two sexes' columns.
                    qx *= 1 - 0.5 * ((double)scale1[row, col] + (double)scale2[row, col]);
                }
                l *= 1 - qx;
            }
            Assert.Equal(l, lx[71], 6);
        }
    }
}

using System;

namespace ActuarialFunctions
{
    /// <summary>
    /// Helpers shared by the worksheet functions.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Fractional part with the sign of the number, so 2.5 gives 0.5 and -2.7 gives -0.7.
        /// </summary>
        public static double Frac(double x)
        {
            return x - Math.Truncate(x);
        }

        /// <summary>
        /// Whole part, toward zero.
        /// </summary>
        public static double Tronque(double x)
        {
            return Math.Truncate(x);
        }

        /// <summary>
        /// First rate of a rate vector {rate1, dur1, rate2, ...}.
        /// </summary>
        public static double GetFirstTaux(double[] taux)
        {
            return taux[0];
        }

        /// <summary>
        /// True when an indexation vector was given.
        /// </summary>
        public static bool IsIndexed(double[] indexation)
        {
            return indexation.Length > 0;
        }

        /// <summary>
        /// Indexation factor at time t: one yearly increase for each whole year passed after
        /// premieredur, at the rates of the indexation vector. With premieredur 0 the first
        /// increase comes at t = 1.
        /// </summary>
        public static double FindIndex(double premieredur, double t, double[] indexation)
        {
            return 1 / ActuarialFunctions.VT(indexation, Math.Max(0, Math.Floor(t - premieredur)));
        }

        /// <summary>
        /// The CIA commuted value standards in force at a date: 1988 until August 1993, 1993 until
        /// January 2005, 2005 until March 2009, and 2009 from then on.
        /// </summary>
        public static int CIAStandard(DateTime date)
        {
            if (date < new DateTime(1993, 9, 1))
            {
                return 1988;
            }
            if (date < new DateTime(2005, 2, 1))
            {
                return 1993;
            }
            if (date < new DateTime(2009, 4, 1))
            {
                return 2005;
            }
            return 2009;
        }

        /// <summary>
        /// Pads a bracket bound on the left with pad up to width characters.
        /// </summary>
        public static string FillGrid(string value, string pad, int width)
        {
            while (value.Length < width)
            {
                value = pad + value;
            }
            return value;
        }

        /// <summary>
        /// lx at an age, read as GetLx reads it.
        /// </summary>
        public static double interpolateLx(double[] lx, double age)
        {
            return ActuarialFunctions.GetLx(age, lx);
        }

        /// <summary>
        /// Base name of the mortality table ranges: the table name followed by the sex, 1 or 2. For
        /// a blend of the sexes it is the table name alone, and LX adds "1" and "2" itself.
        /// </summary>
        public static string zzNomQx(double Sexe, string NomQx)
        {
            if (Sexe == 1 | Sexe == 2)
            {
                return NomQx + Convert.ToInt32(Sexe);
            }
            return NomQx;
        }

        /// <summary>
        /// Sheet prefix of a projection scale's ranges. A single-column scale (start = end) sits on
        /// the mortality table sheet; a scale with one column per year has a sheet of its own name.
        /// </summary>
        public static string FindScaleTab(string scale, int start, int end)
        {
            if (start == end)
            {
                return Globals.CstQxWS;
            }
            return "'[" + Constants.AUBINQXNAME + "]" + scale + "'!";
        }

        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            if (value.CompareTo(max) > 0)
            {
                return max;
            }
            return value;
        }
    }
}

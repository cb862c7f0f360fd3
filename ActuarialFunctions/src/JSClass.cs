namespace ActuarialFunctions
{
    /// <summary>
    /// The instalment sum behind JS: each of TotalPmts instalments of $1 paid from the end of the
    /// deferral, weighted by the chance that it is paid, indexed, and discounted to age1 with VT. The
    /// first life is taken as alive at the end of the deferral; JS divides the sum by freq and, with
    /// qx-pre, applies the first life's survival over the deferral.
    /// </summary>
    public class JSClass
    {
        private readonly double age1;
        private readonly double[] lx1;
        private readonly double[] interet;
        private readonly double age2;
        private readonly double[] lx2;
        private readonly double reversion;
        private readonly double garantie;
        private readonly double differe;
        private readonly double[] indexation;
        private readonly double first_age_index;
        private readonly double freq;
        private readonly bool due;
        private readonly bool certain_reduced;
        private readonly double pcmar;
        private readonly int TotalPmts;

        public JSClass(double age1, double[] lx1, double[] interet, double age2, double[] lx2, double reversion, double garantie, double differe, double annpaye,
            double[] indexation, double first_age_index, double freq, bool due, bool qxpre, bool certain_reduced, double pcmar, int TotalPmts)
        {
            this.age1 = age1;
            this.lx1 = lx1;
            this.interet = interet;
            this.age2 = age2;
            this.lx2 = lx2;
            this.reversion = reversion;
            this.garantie = garantie;
            this.differe = differe;
            this.indexation = indexation;
            // The omitted first age index (-1) means age1 + 1 + deferred, a year after payments start.
            this.first_age_index = first_age_index == -1 ? age1 + 1 + differe : first_age_index;
            this.freq = freq;
            this.due = due;
            this.certain_reduced = certain_reduced;
            this.pcmar = pcmar;
            this.TotalPmts = TotalPmts;
        }

        public double getSum()
        {
            double sum = 0;
            bool index = Utility.IsIndexed(indexation);
            for (int k = 0; k < TotalPmts; k++)
            {
                // Years since payments started: a due instalment k is paid at k / freq, otherwise
                // one instalment later; t counts from age1.
                double s = (due ? k : k + 1) / freq;
                double t = differe + s;
                double p1 = ActuarialFunctions.TPX(age1 + differe, lx1, s);
                double paid;
                if (k < garantie * freq)
                {
                    // Guaranteed instalments are paid in full, or cut to the reversion after the
                    // first death when the certain part is reduced.
                    paid = certain_reduced ? p1 + (1 - p1) * reversion : 1;
                }
                else
                {
                    // After the guarantee: the first life's instalment, plus the reversion to a
                    // spouse (present with probability pcmar) who outlives the first life.
                    paid = p1;
                    if (reversion != 0)
                    {
                        paid += pcmar * reversion * (1 - p1) * ActuarialFunctions.TPX(age2, lx2, t);
                    }
                }
                if (index)
                {
                    // The first increase comes at first_age_index, then one a year.
                    paid *= Utility.FindIndex(first_age_index - age1 - 1, t, indexation);
                }
                sum += paid * ActuarialFunctions.VT(interet, t);
            }
            return sum;
        }
    }
}

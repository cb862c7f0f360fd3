using System.Globalization;

namespace ActuarialFunctions
{
    /// <summary>
    /// The nine parameters of one LX call; hash() is the key of the LX cache.
    /// </summary>
    public class LXParams
    {
        private readonly double Sexe;
        private readonly string NomQx;
        private readonly int AgeMove;
        private readonly double Load;
        private readonly bool Projection;
        private readonly string ProjectionScale;
        private readonly int ProjectionBaseYear;
        private readonly int AnEval;
        private readonly int AgeEval;

        public LXParams(double Sexe, string NomQx, int AgeMove, double Load, bool Projection, string ProjectionScale, int ProjectionBaseYear, int AnEval, int AgeEval)
        {
            this.Sexe = Sexe;
            this.NomQx = NomQx;
            this.AgeMove = AgeMove;
            this.Load = Load;
            this.Projection = Projection;
            this.ProjectionScale = ProjectionScale;
            this.ProjectionBaseYear = ProjectionBaseYear;
            this.AnEval = AnEval;
            this.AgeEval = AgeEval;
        }

        /// <summary>
        /// Every parameter in a fixed order, the doubles in round-trip form, joined by "|", which no
        /// Excel range name holds; two parameter sets share a key only when all nine are equal.
        /// </summary>
        public string hash()
        {
            return string.Join("|", Sexe.ToString("R", CultureInfo.InvariantCulture), NomQx, AgeMove, Load.ToString("R", CultureInfo.InvariantCulture),
                Projection, ProjectionScale, ProjectionBaseYear, AnEval, AgeEval);
        }
    }
}

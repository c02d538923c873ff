using System;

namespace EoS.Phases
{
    /// <summary>
    /// A phase model. x is the phase's slice of a composition vector; p is pressure and T
    /// temperature.
    /// </summary>
    public interface IPhase
    {
        int XLength { get; }

        double Mass(double[] x);

        double Atoms(double[] x);

        double Volume(double p, double T, double[] x);

        double Compressibility(double p, double T, double[] x);

        double Expansivity(double p, double T, double[] x);

        double Energy(double p, double T, double[] x);

        double Entropy(double p, double T, double[] x);

        double IsobaricHeatCapacity(double p, double T, double[] x);

        double IsochoricHeatCapacity(double p, double T, double[] x);

        /// <summary>
        /// Bulk and shear modulus.
        /// </summary>
        Tuple<double, double> Moduli(double p, double T, double[] x);
    }
}

/*
 * Declares Mineral, a constant-property IPhase built from XML attributes. It then deserializes a
 * two-phase collection naming Mineral by assembly-qualified type. Finally it prints the mixture's
 * volume and density at p = 1e5 and T = 298.15 for phase fractions 0.6 and 0.4.
 */
using EoS.Phases;
using EoS.Xml;
using System;
using System.Xml.Linq;

/// <summary>
/// A caller's own phase model: constant molar mass and volume, read from XML attributes.
/// </summary>
internal sealed class Mineral : IPhase
{
    private readonly double mass, volume;

    public Mineral(XFormatter context, XElement element)
    {
        // The explicit conversion from XAttribute to double throws if the attribute is missing or
        // not a number. The context argument is not used.
        mass = (double)element.Attribute("mass");
        volume = (double)element.Attribute("volume");
    }

    /// <summary>
    /// With one composition variable and every property independent of p, T and x, each value below
    /// is a constant.
    /// </summary>
    public int XLength => 1;
    public double Mass(double[] x) => mass;
    public double Atoms(double[] x) => 1;
    public double Volume(double p, double T, double[] x) => volume;
    /// <summary>
    /// Zero compressibility and expansivity keep the volume fixed at every pressure and
    /// temperature.
    /// </summary>
    public double Compressibility(double p, double T, double[] x) => 0;
    public double Expansivity(double p, double T, double[] x) => 0;
    public double Energy(double p, double T, double[] x) => 0;
    public double Entropy(double p, double T, double[] x) => 0;
    public double IsobaricHeatCapacity(double p, double T, double[] x) => 0;
    public double IsochoricHeatCapacity(double p, double T, double[] x) => 0;
    public Tuple<double, double> Moduli(double p, double T, double[] x) => Tuple.Create(1.0, 1.0);
}

internal static class PhaseExample
{
    internal static void Run()
    {
        // A caller's type is named assembly-qualified, the library's own by full name.
        string mineral = typeof(Mineral).AssemblyQualifiedName;
        XElement xml = XElement.Parse($@"
            <eos:collection xmlns:eos='urn:eos' type='EoS.Phases.PhaseCollection'>
              <eos:phase type='{mineral}' mass='60.08' volume='22.69'/>
              <eos:phase type='{mineral}' mass='40.30' volume='11.25'/>
            </eos:collection>");
        PhaseCollection rock = new XFormatter().Deserialize<PhaseCollection>(xml);
        // Two values, one for each of the two phases, each of which has an XLength of 1.
        double[] x = { 0.6, 0.4 };
        Console.WriteLine($"Volume: {rock.Volume(1e5, 298.15, x)} cm3");
        Console.WriteLine($"Density: {rock.Density(1e5, 298.15, x)} g/cm3");
    }
}

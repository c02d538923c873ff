/*
 * Tests phase mixtures built from IPhase. PhaseCollection weights each phase by the sum of its
 * slice of a shared fraction vector, and Combination sums fixed multiples of phases. P is a phase
 * with constant properties that can be built directly or from an eos:phase element. The XML tests
 * read fragments with XFormatter after Xml has placed them under a root that declares the eos
 * prefix and a let binding n to 2.
 */
using EoS.Phases;
using EoS.Xml;
using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class PhaseTests
{
    /// <summary>A phase with constant properties; Energy and Entropy show p and T arrive.</summary>
    public sealed record P(string Name, int N, double M, double V, double K, double G) : IPhase
    {
        /// <summary>
        /// The XML form reads only name, m and v, and fixes N, K and G at 1.
        /// </summary>
        public P(XFormatter f, XElement e)
            : this((string)e.Attribute("name"), 1, (double)e.Attribute("m"), (double)e.Attribute("v"), 1, 1) { }
        /// <summary>
        /// XLength is the number of fraction-vector entries this phase reads.
        /// </summary>
        public int XLength => N;
        public double Mass(double[] x) => M;
        public double Atoms(double[] x) => M / 2;
        public double Volume(double p, double T, double[] x) => V;
        public double Compressibility(double p, double T, double[] x) => 1 / K;
        public double Expansivity(double p, double T, double[] x) => 1 / K;
        public double Energy(double p, double T, double[] x) => M * p - T;
        public double Entropy(double p, double T, double[] x) => V * T;
        public double IsobaricHeatCapacity(double p, double T, double[] x) => V;
        public double IsochoricHeatCapacity(double p, double T, double[] x) => V;
        public Tuple<double, double> Moduli(double p, double T, double[] x) => Tuple.Create(K, G);
        public override string ToString() => Name;
    }

    static readonly string PType = typeof(P).AssemblyQualifiedName;
    /// <summary>
    /// A reads two fractions and B reads one. Zero has K = 0, so its compressibility and
    /// expansivity are infinite.
    /// </summary>
    static readonly P A = new P("A", 2, 10, 2, 100, 50), B = new P("B", 1, 4, 1, 25, 100), Zero = new P("Z", 1, 1000, 1000, 0, 0);

    [Fact]
    public void CollectionWeightsPhasesBySliceSumsAndSkipsEmptySlices()
    {
        var c = new PhaseCollection(new IPhase[] { A, Zero, B });
        // A reads x[0..1] (f 0.5), Z reads x[2] (f 0, skipped), B reads x[3] (f 1).
        double[] x = { 0.25, 0.25, 0.0, 1.0 };
        // XLength sums the parts: 2 + 1 + 1.
        Assert.Equal(4, c.XLength);
        // Volume is 0.5×2 + 1×1 = 2, and density is the mass 0.5×10 + 4 = 9 over that volume.
        // Compressibility is volume-weighted, (1×0.01 + 1×0.04) / 2. Zero's infinite value would
        // give NaN as 0 × ∞, so a slice summing to zero has to be skipped, not multiplied.
        Assert.Equal(0.5 * 2 + 1, c.Volume(1, 300, x), 12);
        Assert.Equal((0.5 * 10 + 4) / 2.0, c.Density(1, 300, x), 12);
        Assert.Equal((1 * 0.01 + 1 * 0.04) / 2.0, c.Compressibility(1, 300, x), 12);
        Assert.Equal(0.5 * 10 + 4, c.Mass(x), 12);
        var moduli = c.Moduli(1, 300, x);
        // Volume weights 1 and 1: Hill = mean of Voigt (M1 + M2) / 2 and Reuss 2 / (1/M1 + 1/M2).
        Assert.Equal(((100 + 25) / 2.0 + 2 / (0.01 + 0.04)) / 2, moduli.Item1, 9);
        Assert.Equal(((50 + 100) / 2.0 + 2 / (0.02 + 0.01)) / 2, moduli.Item2, 9);
    }

    /// <summary>
    /// Returns the first element inside x, with the eos prefix and the let for n in scope from the
    /// enclosing root.
    /// </summary>
    static XElement Xml(string body) => XElement.Parse(
        "<root xmlns:eos='urn:eos'><eos:let name='n' value='2'/><x>" + body + "</x></root>").Element("x").Elements().First();

    [Fact]
    public void CombinationReadFromXmlUsesLetsAndDefaultQuantity()
    {
        var e = Xml($@"<eos:phase type='EoS.Phases.Combination'>
            <eos:contribution quantity='n'><eos:phase type='{PType}' name='A' m='10' v='2'/></eos:contribution>
            <eos:contribution><eos:phase type='{PType}' name='B' m='4' v='1'/></eos:contribution>
          </eos:phase>");
        IPhase c = new XFormatter().Deserialize<IPhase>(e);
        Assert.IsType<Combination>(c);
        Assert.Equal(1, c.XLength);
        // The first quantity n resolves to 2 through the let, and the second defaults to 1. That
        // gives mass 2×10 + 4 = 24 and atoms 2×5 + 2 = 12.
        Assert.Equal(2 * 10 + 4, c.Mass(null));
        Assert.Equal(2 * 5 + 2, c.Atoms(null));
        // p = 3 and T = 7 reach each part: energy is 2×(30 − 7) + (12 − 7) = 51, and entropy is
        // 2×14 + 7 = 35.
        Assert.Equal(2 * (10 * 3 - 7) + (4 * 3 - 7), c.Energy(3, 7, null));
        Assert.Equal(2 * 2 * 7 + 1 * 7, c.Entropy(3, 7, null));
        Assert.Equal("2 × A + 1 × B", c.ToString());
    }

    [Fact]
    public void CollectionReadFromXml()
    {
        var e = Xml($@"<eos:collection type='EoS.Phases.PhaseCollection'>
            <eos:phase type='{PType}' name='A' m='10' v='2'/><eos:phase type='{PType}' name='B' m='4' v='1'/>
          </eos:collection>");
        var c = new XFormatter().Deserialize<PhaseCollection>(e);
        Assert.Equal(2, c.XLength);
        // Each XML phase has N = 1, so A reads x[0] = 0.5 and B reads x[1] = 1, and volume is
        // 0.5×2 + 1 = 2.
        Assert.Equal(0.5 * 2 + 1, c.Volume(1, 1, new[] { 0.5, 1.0 }));
        // The expected parts set K and G to 1 to match the XML constructor, since the comparison
        // is by record value.
        Assert.Equal(new PhaseCollection(new IPhase[] { new P("A", 1, 10, 2, 1, 1), new P("B", 1, 4, 1, 1, 1) }), c);
    }

    [Fact]
    public void EqualityAndHash()
    {
        var c = new PhaseCollection(new IPhase[] { A, B });
        // A with { } is a copy with equal members, so the collection must compare its phases by
        // value.
        var same = new PhaseCollection(new IPhase[] { A with { }, B with { } });
        Assert.True(c.Equals(same));
        Assert.Equal(c.GetHashCode(), same.GetHashCode());
        Assert.False(c.Equals(new PhaseCollection(new IPhase[] { A })));
        // Order matters, so B then A differs from A then B.
        Assert.False(c.Equals(new PhaseCollection(new IPhase[] { B, A })));

        var k = new Combination(new[] { Tuple.Create<IPhase, double>(A, 2), Tuple.Create<IPhase, double>(B, 1) });
        var kSame = new Combination(new[] { Tuple.Create<IPhase, double>(A with { }, 2), Tuple.Create<IPhase, double>(B with { }, 1) });
        Assert.True(k.Equals(kSame));
        Assert.Equal(k.GetHashCode(), kSame.GetHashCode());
        // Combination equality includes each multiplier, not just the phases.
        Assert.False(k.Equals(new Combination(new[] { Tuple.Create<IPhase, double>(A, 2), Tuple.Create<IPhase, double>(B, 3) })));
        Assert.False(k.Equals(new Combination(new[] { Tuple.Create<IPhase, double>(A, 2) })));
    }

    /// <summary>
    /// The cases are a missing type attribute, an unknown type name, and a quantity naming a let
    /// that does not exist. The exception message must contain the given text.
    /// </summary>
    [Theory]
    [InlineData("<eos:phase name='A' m='1' v='1'/>", "type attribute")]
    [InlineData("<eos:phase type='No.Such.Phase'/>", "No.Such.Phase")]
    [InlineData("<eos:phase type='EoS.Phases.Combination'><eos:contribution quantity='missing'><eos:phase type='TYPE' name='A' m='1' v='1'/></eos:contribution></eos:phase>", "missing")]
    public void BadXmlThrowsNamingTheFault(string body, string named)
    {
        // TYPE is replaced with the test phase's assembly-qualified name, so in the third case
        // only the quantity is wrong.
        var e = Xml(body.Replace("TYPE", PType));
        var ex = Assert.ThrowsAny<Exception>(() => new XFormatter().Deserialize<IPhase>(e));
        Assert.Contains(named, ex.Message);
    }
}

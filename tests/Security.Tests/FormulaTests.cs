/*
 * Tests chemical formulas. An element is a formula with a single item, and a Composite is a list
 * of (formula, amount) pairs whose mass, atom count and validity are computed through nested
 * parts. The tests cover list-like members, value equality and hashing, scaling by a number, the
 * Bare encoding of formulas, and FormulaTool.Convert between mass, molar and atomic fractions.
 * RoundTrip uses a fresh Bare context and requires that no bytes are left over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EoS;
using EoS.Chemistry;
using Xunit;
using Zaldaren.ByteString.Bare;

public class FormulaTests
{
    static Tuple<Formula, double> I(Formula f, double a) => Tuple.Create(f, a);

    /// <summary>
    /// Each call returns a new instance, so the equality tests compare distinct objects with equal
    /// contents.
    /// </summary>
    static Composite Forsterite() => new Composite(new[] { I(ElementModule.Mg, 2), I(ElementModule.Si, 1), I(ElementModule.O, 4) });

    static readonly Composite MgO = new Composite(new[] { I(ElementModule.Mg, 1), I(ElementModule.O, 1) });
    static readonly Composite SiO2 = new Composite(new[] { I(ElementModule.Si, 1), I(ElementModule.O, 2) });

    static Encoding<Formula> Bare() => new Context(null).GetEncoding<Formula>();

    static Formula RoundTrip(Formula f)
    {
        var bytes = new List<byte>();
        Bare().Encode(bytes, f);
        var result = Bare().Decode(new ArraySegment<byte>(bytes.ToArray()));
        Assert.True(result.IsOk, result.IsOk ? "" : result.ErrorValue);
        Assert.Equal(0, result.ResultValue.Item2.Count);
        return result.ResultValue.Item1;
    }

    /// <summary>
    /// Compares only the amounts, in order and to nine decimal places, and ignores the formulas in
    /// each item.
    /// </summary>
    static void AssertAmounts(double[] expected, IEnumerable<Tuple<Formula, double>> actual)
    {
        var a = actual.ToArray();
        Assert.Equal(expected.Length, a.Length);
        for (int i = 0; i < a.Length; i++)
            Assert.Equal(expected[i], a[i].Item2, 9);
    }

    [Fact]
    public void Forsterite_HasMassAtomsAndItems()
    {
        var fo = Forsterite();
        // Mg2SiO4, that is 2 Mg, 1 Si and 4 O, weighs about 140.69 and has 7 atoms.
        Assert.Equal(140.69, fo.Mass, 2);
        Assert.Equal(7.0, fo.Atoms);
        Assert.True(fo.IsValid);
        Assert.Equal(new[] { "Mg", "Si", "O" }, fo.Select(item => ((Element)item.Item1).Symbol));
        Assert.Equal(new[] { 2.0, 1.0, 4.0 }, fo.Select(item => item.Item2));
        // A composite of composites sums through its parts, with fractional amounts.
        var mix = new Composite(new[] { I(MgO, 0.5), I(SiO2, 1.5) });
        // MgO (40.304) and SiO2 (60.083) are weighted by 0.5 and 1.5, and the atom count is 0.5×2
        // + 1.5×3 = 5.5.
        Assert.Equal(0.5 * 40.304 + 1.5 * 60.083, mix.Mass, 9);
        Assert.Equal(0.5 * 2 + 1.5 * 3, mix.Atoms, 9);
        // An element is its own single item.
        Assert.Equal(new[] { I(ElementModule.O, 1.0) }, ElementModule.O.ToArray());
        // Index 1 is past an element's only item, so it throws IndexOutOfRangeException.
        Assert.Throws<IndexOutOfRangeException>(() => ElementModule.O[1]);
    }

    [Fact]
    public void NegativeAmount_MakesCompositeInvalid_AlsoWhenNested()
    {
        var bad = new Composite(new[] { I(ElementModule.Mg, 2), I(ElementModule.O, -1) });
        Assert.False(bad.IsValid);
        // Invalidity carries upward: a composite holding an invalid composite is itself invalid,
        // and a NaN amount also makes it invalid.
        Assert.False(new Composite(new[] { I(bad, 1.0) }).IsValid);
        Assert.False(new Composite(new[] { I(ElementModule.O, double.NaN) }).IsValid);
    }

    [Fact]
    public void EqualComposites_AreEqualAndHashAlike()
    {
        // Equals is called directly: xunit would compare a Formula as a sequence of items.
        Assert.True(Forsterite().Equals(Forsterite()));
        Assert.Equal(Forsterite().GetHashCode(), Forsterite().GetHashCode());
        // A changed amount, a missing item or an extra item each breaks equality.
        Assert.False(Forsterite().Equals(new Composite(new[] { I(ElementModule.Mg, 2), I(ElementModule.Si, 1), I(ElementModule.O, 3) })));
        Assert.False(Forsterite().Equals(new Composite(new[] { I(ElementModule.Mg, 2), I(ElementModule.Si, 1) })));
        Assert.False(Forsterite().Equals(new Composite(new[] { I(ElementModule.Mg, 2), I(ElementModule.Si, 1), I(ElementModule.O, 4), I(ElementModule.H, 1) })));
    }

    [Fact]
    public void ContainsIndexOfAndCopyTo()
    {
        var fo = Forsterite();
        Assert.True(fo.Contains(I(ElementModule.O, 4)));
        Assert.False(fo.Contains(I(ElementModule.O, 3)));
        Assert.Equal(1, fo.IndexOf(I(ElementModule.Si, 1)));
        // IndexOf matches both formula and amount, and Fe is absent, so it gives -1.
        Assert.Equal(-1, fo.IndexOf(I(ElementModule.Fe, 1)));
        var target = new Tuple<Formula, double>[4];
        fo.CopyTo(target, 1);
        Assert.Null(target[0]);
        Assert.Equal(fo.ToArray(), target.Skip(1));
        // Three items at offset 1 need four slots, so a three-slot target throws
        // IndexOutOfRangeException.
        Assert.Throws<IndexOutOfRangeException>(() => fo.CopyTo(new Tuple<Formula, double>[3], 1));
    }

    [Fact]
    public void ScalingByNumber()
    {
        // Multiplying or dividing scales every amount, and the mass scales with them.
        Assert.Equal(new[] { 4.0, 2.0, 8.0 }, (Forsterite() * 2).Select(item => item.Item2));
        Assert.Equal(new[] { 1.0, 0.5, 2.0 }, (Forsterite() / 2).Select(item => item.Item2));
        Assert.Equal(Forsterite().Mass * 2, (Forsterite() * 2).Mass, 9);
    }

    [Fact]
    public void Bare_RoundTripsEveryElementAndNestedComposite()
    {
        // Every public static element property decodes back to the very same instance, not to an
        // equal copy.
        foreach (var property in typeof(ElementModule).GetProperties(BindingFlags.Public | BindingFlags.Static))
            Assert.Same(property.GetValue(null), RoundTrip((Formula)property.GetValue(null)));
        var nested = new Composite(new[] { I(Forsterite(), 0.25), I(ElementModule.Fe, 1.5) });
        var back = RoundTrip(nested);
        Assert.True(nested.Equals(back));
        // The nested forsterite comes back as a Composite, not flattened into its elements.
        Assert.IsType<Composite>(back[0].Item1);
    }

    [Fact]
    public void Bare_UnknownElementThrows_AndOtherTagIsError()
    {
        var bytes = new List<byte>();
        // Tag 0 followed by a symbol string is read as an element, and an unknown symbol throws
        // out of Decode instead of returning an error.
        EncodingModule.ofUInt.Encode(bytes, 0UL);
        EncodingModule.ofString.Encode(bytes, "Xx");
        Assert.ThrowsAny<Exception>(() => Bare().Decode(new ArraySegment<byte>(bytes.ToArray())));

        bytes.Clear();
        // Tag 2 is outside the union and yields an error result.
        EncodingModule.ofUInt.Encode(bytes, 2UL);
        var result = Bare().Decode(new ArraySegment<byte>(bytes.ToArray()));
        Assert.True(result.IsError);
        Assert.Equal("Invalid union tag", result.ErrorValue);
    }

    [Fact]
    public void Convert_MassToMolarAndBack()
    {
        var mass = new[] { I(MgO, 0.4), I(SiO2, 0.6) };
        // Moles 0.4 / 40.304 and 0.6 / 60.083, each over their sum.
        double mgo = 0.4 / 40.304, sio2 = 0.6 / 60.083;
        // Mass to molar divides each amount by its formula's mass and then normalises, and the
        // items keep the same formula instances.
        var molar = FormulaTool.Convert("mass", "molar", mass).ToArray();
        AssertAmounts(new[] { mgo / (mgo + sio2), sio2 / (mgo + sio2) }, molar);
        Assert.Same(MgO, molar[0].Item1);
        // Converting back recovers the original mass fractions.
        AssertAmounts(new[] { 0.4, 0.6 }, FormulaTool.Convert("molar", "mass", molar));
    }

    [Fact]
    public void Convert_AtomicToMolarAndBack()
    {
        // 0.4 of the atoms in MgO (2 atoms) and 0.6 in SiO2 (3 atoms) is 0.2 : 0.2 in moles.
        var molar = FormulaTool.Convert("atomic", "molar", new[] { I(MgO, 4), I(SiO2, 6) });
        // The inputs 4 and 6 are not fractions, yet they come out normalised: 4/2 = 2 and 6/3 = 2
        // moles, hence 0.5 each.
        AssertAmounts(new[] { 0.5, 0.5 }, molar);
        AssertAmounts(new[] { 0.4, 0.6 }, FormulaTool.Convert("molar", "atomic", molar));
        // Molar to molar only normalises: 1 and 3 over their sum of 4.
        AssertAmounts(new[] { 0.25, 0.75 }, FormulaTool.Convert("molar", "molar", new[] { I(MgO, 1), I(SiO2, 3) }));
        // An unknown basis name on either side throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => FormulaTool.Convert("volume", "molar", new[] { I(MgO, 1) }));
        Assert.Throws<KeyNotFoundException>(() => FormulaTool.Convert("molar", "weight", new[] { I(MgO, 1) }));
    }
}

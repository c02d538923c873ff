/*
 * Builds composite formulas from element and count pairs and prints forsterite's molar mass and
 * atom count. It then passes a mass-fraction mix of MgO and SiO2 to FormulaTool.Convert and prints
 * the mole fractions.
 */
using System;
using System.Linq;
using EoS;
using EoS.Chemistry;

internal static class FormulaExample
{
    internal static void Run()
    {
        // Forsterite, Mg2SiO4, from its elements.
        var forsterite = new Composite(new[] {
            Tuple.Create(ElementModule.Mg, 2.0),
            Tuple.Create(ElementModule.Si, 1.0),
            Tuple.Create(ElementModule.O, 4.0) });
        Console.WriteLine($"Mg2SiO4: mass {forsterite.Mass:F3} g/mol, {forsterite.Atoms} atoms");

        // 40 wt% MgO and 60 wt% SiO2 as mole fractions.
        var mgo = new Composite(new[] { Tuple.Create(ElementModule.Mg, 1.0), Tuple.Create(ElementModule.O, 1.0) });
        var sio2 = new Composite(new[] { Tuple.Create(ElementModule.Si, 1.0), Tuple.Create(ElementModule.O, 2.0) });
        // Each pair is a formula and its fraction in the "mass" basis. ToArray lets the next line
        // index the two results by position.
        var molar = FormulaTool.Convert("mass", "molar", new[] { Tuple.Create<Formula, double>(mgo, 0.4), Tuple.Create<Formula, double>(sio2, 0.6) }).ToArray();
        Console.WriteLine($"40 wt% MgO + 60 wt% SiO2 = {molar[0].Item2:F4} MgO + {molar[1].Item2:F4} SiO2 (mole fractions)");
    }
}

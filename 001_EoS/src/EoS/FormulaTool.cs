using System;
using System.Collections.Generic;
using System.Linq;
using EoS.Chemistry;
using FormulaFunctions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace EoS
{
    /// <summary>
    /// Converts (formula, amount) compositions between the "molar", "mass" and "atomic" bases.
    /// Converters[basis] turns mole amounts into fractions in that basis; AlternateConverters[basis]
    /// turns amounts given in that basis back into mole fractions. The tables themselves are
    /// built in Bindings.FormulaTool from the converters below.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class FormulaTool
    {
        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpMap<string, FSharpFunc<IEnumerable<Tuple<Formula, double>>, IEnumerable<Tuple<Formula, double>>>> Converters => Bindings.FormulaTool.Converters;

        [CompilationMapping(SourceConstructFlags.Value)]
        public static FSharpMap<string, FSharpFunc<IEnumerable<Tuple<Formula, double>>, IEnumerable<Tuple<Formula, double>>>> AlternateConverters => Bindings.FormulaTool.AlternateConverters;

        /// <summary>
        /// Reads the items in basis from and gives their fractions in basis to; for example a
        /// mass composition of MgO and SiO2 from "mass" to "molar" gives their mole fractions.
        /// An unknown basis throws KeyNotFoundException, as the map does.
        /// </summary>
        public static IEnumerable<Tuple<Formula, double>> Convert(string from, string to, IEnumerable<Tuple<Formula, double>> items)
        {
            return Converters[to].Invoke(AlternateConverters[from].Invoke(items));
        }

        /// <summary>
        /// Each amount over the sum of the amounts, so the results add up to 1.
        /// </summary>
        internal static IEnumerable<Tuple<Formula, double>> OverSum(Tuple<Formula, double>[] items)
        {
            double total = items.Sum(item => item.Item2);
            return ArrayModule.Map(new FormulaTupleFunctions.DivideAmount(total), items);
        }

        internal sealed class MolarFractions : FSharpFunc<IEnumerable<Tuple<Formula, double>>, IEnumerable<Tuple<Formula, double>>>
        {
            internal static readonly MolarFractions Instance = new MolarFractions();

            public override IEnumerable<Tuple<Formula, double>> Invoke(IEnumerable<Tuple<Formula, double>> items)
            {
                return OverSum(SeqModule.ToArray(items));
            }
        }

        /// <summary>
        /// Mass fractions: amount × Mass over the total mass (SumMass).
        /// </summary>
        internal sealed class MassFractions : FSharpFunc<IEnumerable<Tuple<Formula, double>>, IEnumerable<Tuple<Formula, double>>>
        {
            internal static readonly MassFractions Instance = new MassFractions();

            public override IEnumerable<Tuple<Formula, double>> Invoke(IEnumerable<Tuple<Formula, double>> items)
            {
                Tuple<Formula, double>[] array = SeqModule.ToArray(items);
                double total = ArrayModule.Fold(FormulaTupleFunctions.SumMass.Instance, 0.0, array);
                return ArrayModule.Map(new FormulaTupleFunctions.DivideAmount(total), array.Select(item => Tuple.Create(item.Item1, item.Item2 * item.Item1.Mass)).ToArray());
            }
        }

        /// <summary>
        /// Atomic fractions: amount × Atoms over the total atoms (SumAtoms).
        /// </summary>
        internal sealed class AtomicFractions : FSharpFunc<IEnumerable<Tuple<Formula, double>>, IEnumerable<Tuple<Formula, double>>>
        {
            internal static readonly AtomicFractions Instance = new AtomicFractions();

            public override IEnumerable<Tuple<Formula, double>> Invoke(IEnumerable<Tuple<Formula, double>> items)
            {
                Tuple<Formula, double>[] array = SeqModule.ToArray(items);
                double total = ArrayModule.Fold(FormulaTupleFunctions.SumAtoms.Instance, 0.0, array);
                return ArrayModule.Map(new FormulaTupleFunctions.DivideAmount(total), array.Select(item => Tuple.Create(item.Item1, item.Item2 * item.Item1.Atoms)).ToArray());
            }
        }

        internal sealed class FromMolar : FSharpFunc<IEnumerable<Tuple<Formula, double>>, IEnumerable<Tuple<Formula, double>>>
        {
            internal static readonly FromMolar Instance = new FromMolar();

            public override IEnumerable<Tuple<Formula, double>> Invoke(IEnumerable<Tuple<Formula, double>> items)
            {
                return OverSum(SeqModule.ToArray(items));
            }
        }

        /// <summary>
        /// From mass amounts: amount / Mass gives moles, then over their sum.
        /// </summary>
        internal sealed class FromMass : FSharpFunc<IEnumerable<Tuple<Formula, double>>, IEnumerable<Tuple<Formula, double>>>
        {
            internal static readonly FromMass Instance = new FromMass();

            public override IEnumerable<Tuple<Formula, double>> Invoke(IEnumerable<Tuple<Formula, double>> items)
            {
                return OverSum(items.Select(item => Tuple.Create(item.Item1, item.Item2 / item.Item1.Mass)).ToArray());
            }
        }

        /// <summary>
        /// From atomic amounts: amount / Atoms gives moles, then over their sum.
        /// </summary>
        internal sealed class FromAtomic : FSharpFunc<IEnumerable<Tuple<Formula, double>>, IEnumerable<Tuple<Formula, double>>>
        {
            internal static readonly FromAtomic Instance = new FromAtomic();

            public override IEnumerable<Tuple<Formula, double>> Invoke(IEnumerable<Tuple<Formula, double>> items)
            {
                return OverSum(items.Select(item => Tuple.Create(item.Item1, item.Item2 / item.Item1.Atoms)).ToArray());
            }
        }
    }
}

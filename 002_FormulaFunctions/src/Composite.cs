using System;
using System.Collections.Generic;
using FormulaFunctions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace EoS.Chemistry
{
    /// <summary>
    /// A formula made of (formula, amount) items, such as Mg2SiO4 from (Mg, 2), (Si, 1), (O, 4).
    /// Amounts may be fractional; a negative amount makes the composite invalid.
    /// </summary>
    public sealed class Composite : Formula
    {
        internal readonly Tuple<Formula, double>[] items;

        /// <summary>
        /// The items are copied once, in order; they are not merged or checked.
        /// </summary>
        public Composite(IEnumerable<Tuple<Formula, double>> items)
        {
            this.items = SeqModule.ToArray(items);
        }

        public override bool IsValid => SeqModule.ForAll(FormulaTupleFunctions.IsValidNonNegative.Instance, items);

        public override double Mass => SeqModule.Fold(FormulaTupleFunctions.SumMass.Instance, 0.0, items);

        public override double Atoms => SeqModule.Fold(FormulaTupleFunctions.SumAtoms.Instance, 0.0, items);

        public override int Count => items.Length;

        public override Tuple<Formula, double> this[int index] => items[index];

        /// <summary>
        /// Equal when both hold the same number of items and each pair, in order, has an equal
        /// formula and exactly the same amount.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Composite other
                && items.Length == other.items.Length
                && SeqModule.ForAll2(FormulaTupleFunctions.CompareFormulaAmounts.Instance, items, other.items);
        }

        public override int GetHashCode() => SeqModule.Fold(FormulaTupleFunctions.HashFormulaAmount.Instance, 0, items);

        public bool Contains(Tuple<Formula, double> item) => SeqModule.Exists(new FormulaTupleFunctions.MatchesFormulaAmount(item), items);

        /// <summary>
        /// The position of the first equal item, or -1 when there is none.
        /// </summary>
        public int IndexOf(Tuple<Formula, double> item)
        {
            FSharpOption<int> index = SeqModule.TryFindIndex(new FormulaTupleFunctions.EqualsFormulaAmount(item), items);
            return index == null ? -1 : index.Value;
        }

        public void CopyTo(Tuple<Formula, double>[] array, int start)
        {
            SeqModule.IterateIndexed(new FormulaTupleFunctions.ArrayElementSetter(array, start), items);
        }

        public static Composite operator *(Composite composite, double scale)
        {
            return new Composite(SeqModule.Map(new FormulaTupleFunctions.ScaleAmount(scale), composite.items));
        }

        public static Composite operator /(Composite composite, double scale)
        {
            return new Composite(SeqModule.Map(new FormulaTupleFunctions.DivideAmount(scale), composite.items));
        }
    }
}

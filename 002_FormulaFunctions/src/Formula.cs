using System;
using System.Collections;
using System.Collections.Generic;
using FormulaFunctions;
using Microsoft.FSharp.Collections;
using Zaldaren.ByteString.Bare;

namespace EoS.Chemistry
{
    /// <summary>
    /// A chemical formula seen as its (formula, amount) items: an Element is its own single item
    /// and a Composite holds items that may themselves be composites. A BARE Context encodes
    /// every Formula with FormulaEncoding, as the attribute names it.
    /// </summary>
    [Encoding("EoS.Chemistry.FormulaEncoding")]
    public abstract class Formula : IEnumerable<Tuple<Formula, double>>
    {
        internal Formula()
        {
        }

        public abstract bool IsValid { get; }

        /// <summary>
        /// Molar mass in g/mol.
        /// </summary>
        public abstract double Mass { get; }

        /// <summary>
        /// Atoms per formula unit; a double because a composite may hold fractional amounts.
        /// </summary>
        public abstract double Atoms { get; }

        public abstract int Count { get; }

        public abstract Tuple<Formula, double> this[int index] { get; }

        public IEnumerator<Tuple<Formula, double>> GetEnumerator()
        {
            return SeqModule.Initialize(Count, new FormulaTupleFunctions.FormulaItemGetter(this)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

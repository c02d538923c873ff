using System;

namespace EoS.Chemistry
{
    /// <summary>
    /// One chemical element, by symbol and standard atomic weight. The instances live in
    /// ElementModule, so each element is one object and compares by reference.
    /// </summary>
    public sealed class Element : Formula
    {
        internal Element(string symbol, double weight)
        {
            Symbol = symbol;
            this.weight = weight;
        }

        internal readonly double weight;

        public string Symbol { get; }

        public override bool IsValid => true;

        public override double Mass => weight;

        public override double Atoms => 1.0;

        public override int Count => 1;

        /// <summary>
        /// The only item is the element itself with amount 1; any other index throws
        /// IndexOutOfRangeException, as an array does.
        /// </summary>
        public override Tuple<Formula, double> this[int index]
        {
            get
            {
                if (index != 0)
                    throw new IndexOutOfRangeException();
                return new Tuple<Formula, double>(this, 1.0);
            }
        }
    }
}

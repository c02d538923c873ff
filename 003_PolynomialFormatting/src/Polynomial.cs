using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using PolynomialFormatting;
using System;
using System.Collections.Generic;
using System.Text;

namespace EoS.PolynomialModel.Math
{
    /// <summary>
    /// A sum of terms c * x^power, each optionally times log x, in one named variable. Powers may
    /// be negative or fractional. The terms are held in a map keyed by (power, log flag).
    /// </summary>
    public class Polynomial
    {
        internal readonly string variable;

        internal readonly FSharpMap<Tuple<double, bool>, double> terms;

        /// <summary>
        /// Each term is (power, log flag, coefficient). Like terms add up; terms whose coefficients
        /// sum to zero are dropped.
        /// </summary>
        public Polynomial(string variable, IEnumerable<Tuple<double, bool, double>> terms)
        {
            this.variable = variable;
            var map = MapModule.Empty<Tuple<double, bool>, double>();
            foreach (var term in terms)
            {
                var key = new Tuple<double, bool>(term.Item1, term.Item2);
                FSharpOption<double> old = map.TryFind(key);
                map = map.Add(key, (old == null ? 0.0 : old.Value) + term.Item3);
            }
            foreach (var entry in map)
            {
                if (entry.Value == 0.0)
                {
                    map = map.Remove(entry.Key);
                }
            }
            this.terms = map;
        }

        /// <summary>
        /// The terms as (power, log flag, coefficient), lowest power first.
        /// </summary>
        public IEnumerable<Tuple<double, bool, double>> Terms =>
            SeqModule.Map(PolynomialFormatter.TermTupleConverter.Instance, this.terms);

        /// <summary>
        /// Writes the terms from the highest power down, for example "-2 x^2 + 3 log x - 1 / x";
        /// the zero polynomial prints as "0".
        /// </summary>
        public override string ToString()
        {
            var acc = new StringBuilder();
            foreach (var term in SeqModule.Reverse(this.Terms))
            {
                if (acc.Length == 0)
                {
                    acc.Append(term.Item3 < 0.0 ? "-" : "");
                }
                else
                {
                    acc.Append(term.Item3 < 0.0 ? " - " : " + ");
                }
                PolynomialFormatter.AppendTerm(this, term.Item1, term.Item2, term.Item3, acc);
            }
            return acc.Length == 0 ? "0" : acc.ToString();
        }

        public double Evaluate(double x) =>
            SeqModule.Fold(new PolynomialFormatter.PowerTermEvaluator(x), 0.0, this.terms);

        /// <summary>
        /// The antiderivative without a constant. Throws InvalidOperationException for a log x / x
        /// term, whose antiderivative (log x)^2 / 2 has no term of this form.
        /// </summary>
        public Polynomial Integrate()
        {
            var result = new List<Tuple<double, bool, double>>();
            foreach (var term in this.Terms)
            {
                double p = term.Item1 + 1.0;
                double c = term.Item3;
                if (!term.Item2)
                {
                    result.Add(p == 0.0 ? new Tuple<double, bool, double>(0.0, true, c) : new Tuple<double, bool, double>(p, false, c / p));
                }
                else if (p == 0.0)
                {
                    throw new InvalidOperationException("log " + this.variable + " / " + this.variable + " cannot be integrated to a polynomial");
                }
                else
                {
                    result.Add(new Tuple<double, bool, double>(p, true, c / p));
                    result.Add(new Tuple<double, bool, double>(p, false, -c / (p * p)));
                }
            }
            return new Polynomial(this.variable, result);
        }

        public double DefiniteIntegral(double x0, double x1) =>
            SeqModule.Fold(new PolynomialFormatter.DefiniteIntegralAccumulator(x0, x1), 0.0, this.Integrate().terms);

        /// <summary>
        /// Multiplies by x^shift: every power moves by shift.
        /// </summary>
        public Polynomial ShiftPower(double shift) =>
            new Polynomial(this.variable, SeqModule.Map(new PolynomialFormatter.ExponentShifter(shift), this.Terms));

        public static Polynomial operator -(Polynomial p) =>
            new Polynomial(p.variable, SeqModule.Map(PolynomialFormatter.TermNegator.Instance, p.Terms));

        public static Polynomial operator *(Polynomial p, double scale) =>
            new Polynomial(p.variable, SeqModule.Map(new PolynomialFormatter.TermScaler(scale), p.Terms));

        public static Polynomial operator /(Polynomial p, double scale) =>
            new Polynomial(p.variable, SeqModule.Map(new PolynomialFormatter.TermDivider(scale), p.Terms));

        /// <summary>
        /// Equal when the terms match exactly; the variable name is not compared.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is Polynomial other
            && this.terms.Count == other.terms.Count
            && SeqModule.ForAll2(PolynomialFormatter.TermEqualityComparer.Instance, this.Terms, other.Terms);

        public override int GetHashCode() =>
            SeqModule.Fold(PolynomialFormatter.TermHashCombiner.Instance, 0, this.Terms);
    }
}

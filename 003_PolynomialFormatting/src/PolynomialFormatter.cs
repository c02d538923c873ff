using EoS.PolynomialModel.Math;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace PolynomialFormatting
{
    internal static class PolynomialFormatter
    {
        /// <summary>
        /// Appends the variable with its power; a negative power becomes a "/ " prefix and the
        /// exponent keeps its absolute value, so -2 gives "/ x^2" and -1 gives "/ x". The caller
        /// must supply any numerator before the slash.
        /// </summary>
        internal static StringBuilder AppendPowerTerm(Polynomial @this, double power, StringBuilder acc)
        {
            acc.Append((power < 0.0) ? "/ " : "").Append(@this.variable);
            double num = Math.Abs(power);
            if (num == 1.0)
            {
                return acc;
            }
            return acc.Append('^').Append(num);
        }

        /// <summary>
        /// Writes one term without its sign: the magnitude of c, then the log factor and the power
        /// factor. A magnitude of exactly 1 is left out, except for a plain constant, which prints
        /// as "1", and a reciprocal, which prints as "1 / x". The caller must emit the sign, since
        /// only |c| is used here.
        /// </summary>
        internal static void AppendTerm(Polynomial @this, double power, bool lnpow, double c, StringBuilder acc)
        {
            double num = Math.Abs(c);

            int num2 = Math.Sign(power);

            if (num == 1.0)
            {
                if (num2 == 0)
                {
                    if (lnpow)
                    {
                        acc.Append("log ").Append(@this.variable);
                    }
                    else
                    {
                        acc.Append('1');
                    }
                }
                else if (lnpow)
                {
                    AppendPowerTerm(@this, power, acc.Append("log ").Append(@this.variable).Append(' '));
                }
                else if (num2 < 0)
                {
                    AppendPowerTerm(@this, power, acc.Append("1 "));
                }
                else
                {
                    AppendPowerTerm(@this, power, acc);
                }
            }
            else if (num2 == 0)
            {
                if (lnpow)
                {
                    acc.Append(num).Append(' ').Append("log ").Append(@this.variable);
                }
                else
                {
                    acc.Append(num);
                }
            }
            else if (!lnpow)
            {
                AppendPowerTerm(@this, power, acc.Append(num).Append(' '));
            }
            else if (num2 < 0)
            {
                // For a negative power the log factor goes before the reciprocal, giving "2 log x
                // / x^3"; for a positive power it goes after, giving "2 x^2 log x".
                AppendPowerTerm(@this, power, acc.Append(num).Append(' ').Append("log ").Append(@this.variable).Append(' '));
            }
            else
            {
                AppendPowerTerm(@this, power, acc.Append(num).Append(' ')).Append(' ').Append("log ").Append(@this.variable);
            }
        }

        [Serializable]
        internal sealed class SingleStringFuncAdapter : FSharpFunc<string
            , Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string
                , Unit> Inner;

            [DebuggerNonUserCode]
            internal SingleStringFuncAdapter(FSharpFunc<string
            , Unit> inner)
            {
                this.Inner = inner;
            }

            public override Unit Invoke(string arg20)
            {
                return this.Inner.Invoke(arg20);
            }
        }

        [Serializable]
        internal sealed class CurriedStringFunc : FSharpFunc<string
            , FSharpFunc<string
                , Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<string
                , FSharpFunc<string
                , Unit>> Inner;

            [DebuggerNonUserCode]
            internal CurriedStringFunc(FSharpFunc<string

                , FSharpFunc<string
                , Unit>> inner)
            {

                this.Inner = inner;
            }

            /// <summary>
            /// Applies the first argument right away and wraps the partial result, so the second
            /// argument is passed through as a separate call.
            /// </summary>
            public override FSharpFunc<string
                , Unit> Invoke(string arg10)
            {

                FSharpFunc<string
                , Unit> applied = this.Inner.Invoke(arg10);

                return new SingleStringFuncAdapter(applied);
            }
        }

        [Serializable]
        internal sealed class TermTupleConverter : FSharpFunc<KeyValuePair<Tuple<double, bool>, double>, Tuple<double, bool, double>>
        {
            internal static readonly TermTupleConverter Instance = new TermTupleConverter();

            [DebuggerNonUserCode]
            internal TermTupleConverter()
            {
            }

            /// <summary>
            /// Flattens a map entry keyed by (power, log flag) into a (power, log flag,
            /// coefficient) triple.
            /// </summary>
            public override Tuple<double, bool, double> Invoke(KeyValuePair<Tuple<double, bool>, double> _arg1)
            {
                Tuple<double, bool> key = _arg1.Key;
                return new Tuple<double, bool, double>(key.Item1, key.Item2, _arg1.Value);
            }
        }

        [Serializable]
        internal sealed class ExponentShifter : FSharpFunc<Tuple<double, bool, double>, Tuple<double, bool, double>>
        {
            public double shift;

            [DebuggerNonUserCode]
            internal ExponentShifter(double shift)
            {
                this.shift = shift;
            }

            /// <summary>
            /// Adds shift to the power alone; the log flag and the coefficient stay as they are.
            /// Example: power 2 with shift -1 gives power 1.
            /// </summary>
            public override Tuple<double, bool, double> Invoke(Tuple<double, bool, double> tupledArg)
            {
                double item = tupledArg.Item1;
                bool item2 = tupledArg.Item2;
                double item3 = tupledArg.Item3;
                return new Tuple<double, bool, double>(item + this.shift, item2, item3);
            }
        }

        [Serializable]
        internal sealed class PowerTermEvaluator : OptimizedClosures.FSharpFunc<double, KeyValuePair<Tuple<double, bool>, double>, double>
        {
            public double EvaluationPoint;

            [DebuggerNonUserCode]
            internal PowerTermEvaluator(double x)
            {
                this.EvaluationPoint = x;
            }

            /// <summary>
            /// Folds one term into a running sum at EvaluationPoint: coefficient * x^power, times
            /// ln x when the log flag is set. Example: key (2, false) with value 3 at x = 2 adds
            /// 12. A log term at x &lt;= 0 yields NaN or an infinity, which then spreads through
            /// the sum.
            /// </summary>
            public override double Invoke(double acc, KeyValuePair<Tuple<double, bool>, double> _arg2)
            {
                Tuple<double, bool> key = _arg2.Key;
                double value = _arg2.Value;
                double item = key.Item1;
                bool item2 = key.Item2;
                double x = acc;
                double y;
                if (item2)
                {
                    y = value * Math.Pow(this.EvaluationPoint, item) * Math.Log(this.EvaluationPoint);

                    return x + y;
                }
                y = value * Math.Pow(this.EvaluationPoint, item);

                return x + y;
            }
        }

        [Serializable]
        internal sealed class DefiniteIntegralAccumulator : OptimizedClosures.FSharpFunc<double, KeyValuePair<Tuple<double, bool>, double>, double>
        {
            public double LowerBound;

            public double UpperBound;

            [DebuggerNonUserCode]
            internal DefiniteIntegralAccumulator(double x0, double x1)
            {
                this.LowerBound = x0;
                this.UpperBound = x1;
            }

            /// <summary>
            /// Folds one term into UpperBound - LowerBound differences, so the coefficient is
            /// applied to the already-integrated form. Example: key (2, false) with value 1 on [1,
            /// 3] adds 9 - 1 = 8.
            /// </summary>
            public override double Invoke(double acc, KeyValuePair<Tuple<double, bool>, double> _arg3)
            {
                Tuple<double, bool> key = _arg3.Key;
                double value = _arg3.Value;
                double item = key.Item1;
                bool item2 = key.Item2;
                double x = acc;
                double num;

                if (item2)
                {
                    // A log term with power 0 takes the ratio form below; any other power uses
                    // x^power * ln x evaluated at both bounds.
                    if (Math.Sign(item) != 0)
                    {
                        num = value * (Math.Pow(this.UpperBound, item) * Math.Log(this.UpperBound) - Math.Pow(this.LowerBound, item) * Math.Log(this.LowerBound));

                        return x + num;
                    }
                    // ln(x1 / x0) equals ln x1 - ln x0 but needs only one logarithm; it is NaN or
                    // infinite when the bounds differ in sign or one is zero.
                    num = value * Math.Log(this.UpperBound / this.LowerBound);

                    return x + num;
                }
                num = value * (Math.Pow(this.UpperBound, item) - Math.Pow(this.LowerBound, item));

                return x + num;
            }
        }

        [Serializable]
        internal sealed class TermEqualityComparer : OptimizedClosures.FSharpFunc<Tuple<double, bool, double>, Tuple<double, bool, double>, bool>
        {
            internal static readonly TermEqualityComparer Instance = new TermEqualityComparer();

            [DebuggerNonUserCode]
            internal TermEqualityComparer()
            {
            }

            public override bool Invoke(Tuple<double, bool, double> x, Tuple<double, bool, double> y)
            {
                double item = x.Item1;
                bool item2 = x.Item2;
                double item3 = x.Item3;
                double item4 = y.Item1;
                bool item5 = y.Item2;
                double item6 = y.Item3;
                // Exact double comparison on power, flag and coefficient; two terms that differ
                // only by rounding count as unequal, and a NaN coefficient never matches.
                if (item == item4 && item2 == item5)
                {
                    return item3 == item6;
                }

                return false;
            }
        }

        [Serializable]
        internal sealed class TermHashCombiner : OptimizedClosures.FSharpFunc<int, Tuple<double, bool, double>, int>
        {
            internal static readonly TermHashCombiner Instance = new TermHashCombiner();

            [DebuggerNonUserCode]
            internal TermHashCombiner()
            {
            }

            public override int Invoke(int acc, Tuple<double, bool, double> it)
            {
                // The sum is order-independent, so terms held in any order combine to the same
                // hash; the result wraps on overflow.
                return acc + ((object)it).GetHashCode();
            }
        }

        [Serializable]
        internal sealed class TermNegator : FSharpFunc<Tuple<double, bool, double>, Tuple<double, bool, double>>
        {
            internal static readonly TermNegator Instance = new TermNegator();

            [DebuggerNonUserCode]
            internal TermNegator()
            {
            }

            /// <summary>
            /// Flips only the coefficient's sign; power and log flag are unchanged.
            /// </summary>
            public override Tuple<double, bool, double> Invoke(Tuple<double, bool, double> tupledArg)
            {
                double item = tupledArg.Item1;
                bool item2 = tupledArg.Item2;
                double item3 = tupledArg.Item3;
                return new Tuple<double, bool, double>(item, item2, -item3);
            }
        }

        [Serializable]
        internal sealed class TermScaler : FSharpFunc<Tuple<double, bool, double>, Tuple<double, bool, double>>
        {
            public double scale;

            [DebuggerNonUserCode]
            internal TermScaler(double scale)
            {
                this.scale = scale;
            }

            public override Tuple<double, bool, double> Invoke(Tuple<double, bool, double> tupledArg)
            {
                double item = tupledArg.Item1;
                bool item2 = tupledArg.Item2;
                double item3 = tupledArg.Item3;
                return new Tuple<double, bool, double>(item, item2, item3 * this.scale);
            }
        }

        [Serializable]
        internal sealed class TermDivider : FSharpFunc<Tuple<double, bool, double>, Tuple<double, bool, double>>
        {
            public double scale;

            [DebuggerNonUserCode]
            internal TermDivider(double scale)
            {
                this.scale = scale;
            }
            /// <summary>
            /// A scale of 0 gives infinite or NaN coefficients rather than an exception.
            /// </summary>
            public override Tuple<double, bool, double> Invoke(Tuple<double, bool, double> tupledArg)
            {
                double item = tupledArg.Item1;
                bool item2 = tupledArg.Item2;
                double item3 = tupledArg.Item3;
                return new Tuple<double, bool, double>(item, item2, item3 / this.scale);
            }
        }
    }
}

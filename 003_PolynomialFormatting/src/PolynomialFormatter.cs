/*
 * Renders polynomial terms as text and supplies the small function objects that term-level code
 * passes to F# folds and maps. Each term is keyed by an exponent and a flag that adds a
 * natural-log factor, and carries a double coefficient. AppendTerm writes a term's coefficient
 * magnitude into a StringBuilder and hands the exponent part to AppendPowerTerm. The sign of the
 * coefficient is not written here. The closure classes derive from F# function types: some turn
 * dictionary entries into (power, log, coefficient) triples and transform them, while others fold
 * entries into a running sum, either at one point or across two bounds.
 */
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
        /// Writes the variable and the absolute value of its exponent. A negative exponent becomes
        /// a "/ " prefix rather than a minus sign, and an exponent of magnitude 1 is left bare. For
        /// example, -2 gives "/ x^2", 3 gives "x^3" and -1 gives "/ x". It returns the same builder
        /// so calls can chain.
        /// </summary>
        internal static StringBuilder AppendPowerTerm(Polynomial polynomial, double power, StringBuilder acc)
        {
            acc.Append((power < 0.0) ? "/ " : "").Append(polynomial.variable);
            double absPower = Math.Abs(power);
            // The comparison is exact, so an exponent such as 1.0000001 still prints as
            // "^1.0000001".
            if (absPower == 1.0)
            {
                return acc;
            }
            return acc.Append('^').Append(absPower);
        }

        /// <summary>
        /// Writes one term using only |c|, so callers must write the sign between terms themselves.
        /// A unit coefficient is dropped unless the term would otherwise be empty or start with
        /// "/". A log factor goes before a negative power but after a positive one. With variable
        /// x: (c=1, p=0, log) gives "log x", (c=-1, p=-2) gives "1 / x^2", (c=3, p=-1, log) gives
        /// "3 log x / x", and (c=3, p=2, log) gives "3 x^2 log x".
        /// </summary>
        internal static void AppendTerm(Polynomial polynomial, double power, bool lnpow, double c, StringBuilder acc)
        {
            double magnitude = Math.Abs(c);

            // Math.Sign throws ArithmeticException for a NaN power, so a NaN exponent fails here
            // before anything is appended.
            int powerSign = Math.Sign(power);

            if (magnitude == 1.0)
            {
                if (powerSign == 0)
                {
                    if (lnpow)
                    {
                        acc.Append("log ").Append(polynomial.variable);
                    }
                    else
                    {
                        acc.Append('1');
                    }
                }
                else if (lnpow)
                {
                    // With a unit coefficient, the log factor comes first for either power sign,
                    // so power 2 gives "log x x^2".
                    AppendPowerTerm(polynomial, power, acc.Append("log ").Append(polynomial.variable).Append(' '));
                }
                else if (powerSign < 0)
                {
                    // The "1 " is kept so that the term does not begin with the "/ " written by
                    // AppendPowerTerm.
                    AppendPowerTerm(polynomial, power, acc.Append("1 "));
                }
                else
                {
                    AppendPowerTerm(polynomial, power, acc);
                }
            }
            else if (powerSign == 0)
            {
                if (lnpow)
                {
                    acc.Append(magnitude).Append(' ').Append("log ").Append(polynomial.variable);
                }
                else
                {
                    acc.Append(magnitude);
                }
            }
            else if (!lnpow)
            {
                AppendPowerTerm(polynomial, power, acc.Append(magnitude).Append(' '));
            }
            else if (powerSign < 0)
            {
                AppendPowerTerm(polynomial, power, acc.Append(magnitude).Append(' ').Append("log ").Append(polynomial.variable).Append(' '));
            }
            else
            {
                // For a positive power with a log factor, the power term is written first and the
                // log is appended after it, giving for example "3 x^2 log x".
                AppendPowerTerm(polynomial, power, acc.Append(magnitude).Append(' ')).Append(' ').Append("log ").Append(polynomial.variable);
            }
        }

        /// <summary>
        /// Wraps a string-to-unit F# function and forwards each call unchanged, so
        /// CurriedStringFunc can return its own function object for the second argument.
        /// </summary>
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

            public override Unit Invoke(string second)
            {
                return this.Inner.Invoke(second);
            }
        }

        /// <summary>
        /// Adapts a curried two-string F# function. Applying the first string invokes the wrapped
        /// function, and the partial result is wrapped in SingleStringFuncAdapter, so the second
        /// string remains a separate call.
        /// </summary>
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

            public override FSharpFunc<string
                , Unit> Invoke(string first)
            {

                FSharpFunc<string
                , Unit> applied = this.Inner.Invoke(first);

                return new SingleStringFuncAdapter(applied);
            }
        }

        /// <summary>
        /// Flattens a dictionary entry keyed by (power, has-log) into a (power, has-log,
        /// coefficient) triple, the shape the term transformers below consume. It holds no state,
        /// so the shared Instance can be reused.
        /// </summary>
        [Serializable]
        internal sealed class TermTupleConverter : FSharpFunc<KeyValuePair<Tuple<double, bool>, double>, Tuple<double, bool, double>>
        {
            internal static readonly TermTupleConverter Instance = new TermTupleConverter();

            [DebuggerNonUserCode]
            internal TermTupleConverter()
            {
            }

            public override Tuple<double, bool, double> Invoke(KeyValuePair<Tuple<double, bool>, double> entry)
            {
                Tuple<double, bool> key = entry.Key;
                return new Tuple<double, bool, double>(key.Item1, key.Item2, entry.Value);
            }
        }

        /// <summary>
        /// Adds a fixed amount to each term's power and keeps the log flag and coefficient; a shift
        /// of -1 turns (3, false, 2) into (2, false, 2).
        /// </summary>
        [Serializable]
        internal sealed class ExponentShifter : FSharpFunc<Tuple<double, bool, double>, Tuple<double, bool, double>>
        {
            public double shift;

            [DebuggerNonUserCode]
            internal ExponentShifter(double shift)
            {
                this.shift = shift;
            }

            public override Tuple<double, bool, double> Invoke(Tuple<double, bool, double> tupledArg)
            {
                double power = tupledArg.Item1;
                bool hasLog = tupledArg.Item2;
                double coefficient = tupledArg.Item3;
                return new Tuple<double, bool, double>(power + this.shift, hasLog, coefficient);
            }
        }

        /// <summary>
        /// Fold step that adds coefficient * x^power to the running sum, multiplied by ln x when
        /// the log flag is set. For x = 2 and the entry ((3, false), 0.5) it adds 0.5 * 8 = 4. For
        /// a log term, Math.Log makes x = 0 give infinity and negative x give NaN.
        /// </summary>
        [Serializable]
        internal sealed class PowerTermEvaluator : OptimizedClosures.FSharpFunc<double, KeyValuePair<Tuple<double, bool>, double>, double>
        {
            public double EvaluationPoint;

            [DebuggerNonUserCode]
            internal PowerTermEvaluator(double x)
            {
                this.EvaluationPoint = x;
            }

            public override double Invoke(double acc, KeyValuePair<Tuple<double, bool>, double> entry)
            {
                Tuple<double, bool> key = entry.Key;
                double value = entry.Value;
                double power = key.Item1;
                bool hasLog = key.Item2;
                if (hasLog)
                {
                    return acc + value * Math.Pow(this.EvaluationPoint, power) * Math.Log(this.EvaluationPoint);
                }

                return acc + value * Math.Pow(this.EvaluationPoint, power);
            }
        }

        /// <summary>
        /// Fold step that adds coefficient * (term at x1 - term at x0) for each entry, where the
        /// term is x^power, multiplied by ln x if flagged. A non-log entry with power 0 adds 0,
        /// because x^0 cancels. For the entry ((2, false), 3) over [1, 2] it adds 3 * (4 - 1) = 9.
        /// </summary>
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

            public override double Invoke(double acc, KeyValuePair<Tuple<double, bool>, double> entry)
            {
                Tuple<double, bool> key = entry.Key;
                double value = entry.Value;
                double power = key.Item1;
                bool hasLog = key.Item2;
                if (hasLog)
                {
                    if (Math.Sign(power) != 0)
                    {
                        return acc + value * (Math.Pow(this.UpperBound, power) * Math.Log(this.UpperBound) - Math.Pow(this.LowerBound, power) * Math.Log(this.LowerBound));
                    }
                    // A log term with power 0 is just ln x, so its difference is taken as the
                    // single logarithm ln(x1 / x0). With x0 = 1, x1 = e and coefficient 2 it adds
                    // 2.
                    return acc + value * Math.Log(this.UpperBound / this.LowerBound);
                }
                return acc + value * (Math.Pow(this.UpperBound, power) - Math.Pow(this.LowerBound, power));
            }
        }

        /// <summary>
        /// Two terms are equal only when power, log flag and coefficient all match by ==, so a NaN
        /// in either triple makes them unequal.
        /// </summary>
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
                double xPower = x.Item1;
                bool xHasLog = x.Item2;
                double xCoefficient = x.Item3;
                double yPower = y.Item1;
                bool yHasLog = y.Item2;
                double yCoefficient = y.Item3;
                if (xPower == yPower && xHasLog == yHasLog)
                {
                    return xCoefficient == yCoefficient;
                }

                return false;
            }
        }

        /// <summary>
        /// Fold step that sums the triples' hash codes. Because addition is order-independent, the
        /// same terms in any order give the same total, and in an unchecked context the sum wraps
        /// on overflow.
        /// </summary>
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
                return acc + it.GetHashCode();
            }
        }

        /// <summary>
        /// Flips the sign of a term's coefficient and keeps its power and log flag, so (2, true, 3)
        /// becomes (2, true, -3).
        /// </summary>
        [Serializable]
        internal sealed class TermNegator : FSharpFunc<Tuple<double, bool, double>, Tuple<double, bool, double>>
        {
            internal static readonly TermNegator Instance = new TermNegator();

            [DebuggerNonUserCode]
            internal TermNegator()
            {
            }

            public override Tuple<double, bool, double> Invoke(Tuple<double, bool, double> tupledArg)
            {
                double power = tupledArg.Item1;
                bool hasLog = tupledArg.Item2;
                double coefficient = tupledArg.Item3;
                return new Tuple<double, bool, double>(power, hasLog, -coefficient);
            }
        }

        /// <summary>
        /// Multiplies only the coefficient by a fixed factor and leaves the power and log flag
        /// unchanged.
        /// </summary>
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
                double power = tupledArg.Item1;
                bool hasLog = tupledArg.Item2;
                double coefficient = tupledArg.Item3;
                return new Tuple<double, bool, double>(power, hasLog, coefficient * this.scale);
            }
        }

        /// <summary>
        /// Divides only the coefficient by a fixed value. Under IEEE rules a value of 0 gives
        /// infinity or NaN rather than an exception.
        /// </summary>
        [Serializable]
        internal sealed class TermDivider : FSharpFunc<Tuple<double, bool, double>, Tuple<double, bool, double>>
        {
            public double scale;

            [DebuggerNonUserCode]
            internal TermDivider(double scale)
            {
                this.scale = scale;
            }
            public override Tuple<double, bool, double> Invoke(Tuple<double, bool, double> tupledArg)
            {
                double power = tupledArg.Item1;
                bool hasLog = tupledArg.Item2;
                double coefficient = tupledArg.Item3;
                return new Tuple<double, bool, double>(power, hasLog, coefficient / this.scale);
            }
        }
    }
}

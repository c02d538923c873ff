/*
 * Reads phase contributions from XML and folds them into totals. ContributionSequence is a lazy
 * enumerator over the eos:contribution children of one element, and each child becomes a pair of a
 * deserialized phase and an amount. The accumulator function objects take a running total and one
 * such pair, and add amount times the phase's mass, atom count, energy or entropy.
 * PhaseQuantityEquality and PhaseHashAccumulator compare and hash the same pairs. The EoS.Xml part
 * finds a named let element and exposes the EoS namespace and element names that the sequence uses
 * for lookups.
 */
namespace FormulaFunctions
{
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Core.CompilerServices;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    internal static partial class PhaseFunctions
    {
        [Serializable]
        internal sealed partial class ContributionWriter : OptimizedClosures.FSharpFunc<int, Tuple<EoS.Phases.IPhase, double>, Unit>
        {
            /// <summary>
            /// Held by reference, so whatever this object appends is visible to the caller that
            /// supplied the builder.
            /// </summary>
            public StringBuilder buf;

            [DebuggerNonUserCode]
            internal ContributionWriter(StringBuilder buf) => this.buf = buf;
        }

        /// <summary>
        /// Lazy sequence of (phase, amount) pairs, one for each eos:contribution child of element,
        /// in document order. Nothing is read until the first GenerateNext call, so XML errors
        /// surface while the sequence is enumerated rather than when it is built.
        /// </summary>
        [Serializable, CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class ContributionSequence : GeneratedSequenceBase<Tuple<EoS.Phases.IPhase, double>>
        {
            public EoS.Xml.XFormatter context;
            public System.Xml.Linq.XElement element;
            /// <summary>
            /// Enumerator over the contribution children; it is created on the first step and
            /// disposed and nulled once the sequence ends or is closed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public System.Collections.Generic.IEnumerator<System.Xml.Linq.XElement> @enum;
            /// <summary>
            /// 0 = not started, 1 = children enumerator just obtained, 2 = a pair was produced, 3 =
            /// finished or closed.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public int State;
            /// <summary>
            /// Pair most recently produced, exposed through LastGenerated; it is reset to null when
            /// enumeration ends.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] public Tuple<EoS.Phases.IPhase, double> current;

            public ContributionSequence(EoS.Xml.XFormatter context, System.Xml.Linq.XElement element, System.Collections.Generic.IEnumerator<System.Xml.Linq.XElement> @enum, int State, Tuple<EoS.Phases.IPhase, double> current)
            {
                this.context = context;
                this.element = element;
                this.@enum = @enum;
                this.State = State;
                this.current = current;
            }

            /// <summary>
            /// Advances the state machine one step. It returns 1 after storing a new pair in
            /// current, or 0 when there is nothing more, and it never assigns next. For example,
            /// with two contribution children the calls return 1, 1, 0, and any later call in state
            /// 3 returns 0 at once.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<Tuple<EoS.Phases.IPhase, double>> next)
            {
                bool advance;
                switch (State)
                {
                    case 1:
                        // In state 1 MoveNext is skipped and execution falls through to the
                        // finishing block below.
                        advance = false;
                        break;
                    case 2:
                        advance = true;
                        break;
                    case 3:
                        current = null;
                        return 0;
                    default:
                        // First call: enumerate the children named contribution in the EoS
                        // namespace; children with other names or namespaces are ignored.
                        @enum = element.Elements(EoS.Xml.XNamespace.EoS + "contribution").GetEnumerator();
                        State = 1;
                        advance = true;
                        break;
                }

                if (advance && @enum.MoveNext())
                {
                    System.Xml.Linq.XElement contribution = @enum.Current;
                    State = 2;
                    // The phase comes from the contribution's eos:phase child through the
                    // formatter, and the amount comes from GetQuantity called with "1" and the
                    // contribution element itself. An error thrown by either call escapes before
                    // State changes from 2.
                    current = new System.Tuple<EoS.Phases.IPhase, double>(context.Deserialize<EoS.Phases.IPhase>(contribution.Element(EoS.Xml.XName.EoSPhase)), context.GetQuantity("1", contribution));
                    return 1;
                }

                // The enumerator is released as soon as it runs dry, so a consumer that reads to
                // the end does not need Close.
                State = 3;
                LanguagePrimitives.IntrinsicFunctions.Dispose(@enum);
                @enum = null;
                current = null;
                return 0;
            }

            /// <summary>
            /// Early-exit cleanup. State is set to 3 before Dispose runs, so the loop ends after
            /// one pass even if Dispose throws. That exception is kept and rethrown once the state
            /// is final.
            /// </summary>
            public override void Close()
            {
                System.Exception error = null;

                while (State != 3)
                {
                    try
                    {
                        if (State != 0)
                        {
                            State = 3;
                            LanguagePrimitives.IntrinsicFunctions.Dispose(@enum);
                        }

                        State = 3;
                        current = null;
                    }
                    catch (System.Exception ex)
                    {
                        error = ex;
                    }
                }

                if (error != null)
                {
                    throw error;
                }
            }

            /// <summary>
            /// True while a children enumerator may still be open (states 1 and 2), telling the
            /// sequence base that Close has work to do. It is false when nothing was started or
            /// everything is already released.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    switch (State)
                    {
                        case 0:
                        case 3:
                            {
                                return false;
                            }
                        case 1:
                            {
                                return true;
                            }
                        default:
                            {
                                return true;
                            }
                    }
                }
            }

            [DebuggerNonUserCode]
            public override Tuple<EoS.Phases.IPhase, double> LastGenerated
            {
                get
                {
                    return current;
                }
            }

            [DebuggerNonUserCode]
            public override System.Collections.Generic.IEnumerator<Tuple<EoS.Phases.IPhase, double>> GetFreshEnumerator()
            {
                // Each new enumeration starts from state 0 with the same context and element, so
                // the XML is walked again rather than replayed from cached pairs.
                return new PhaseFunctions.ContributionSequence(context, element, null, 0, null);
            }
        }

        /// <summary>
        /// Two pairs are equal when their phases are equal under F# generic equality and their
        /// amounts are exactly equal as doubles. So (P, 1.0) and (P, 1.0000001) differ, and a NaN
        /// amount never equals anything.
        /// </summary>
        [Serializable]
        internal sealed class PhaseQuantityEquality : OptimizedClosures.FSharpFunc<Tuple<EoS.Phases.IPhase, double>, Tuple<EoS.Phases.IPhase, double>, bool>
        {
            [DebuggerNonUserCode]
            internal PhaseQuantityEquality()
            {
            }

            public override bool Invoke(Tuple<EoS.Phases.IPhase, double> x, Tuple<EoS.Phases.IPhase, double> y)
            {
                EoS.Phases.IPhase phaseX = x.Item1;
                double amountX = x.Item2;
                EoS.Phases.IPhase phaseY = y.Item1;
                double amountY = y.Item2;
                // The amounts are compared only when the phases already match.
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(LanguagePrimitives.GenericEqualityComparer, phaseX, phaseY) ? amountX == amountY : false)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            internal static readonly PhaseQuantityEquality Instance = new PhaseQuantityEquality();
        }

        /// <summary>
        /// Fold step that builds a combined hash from the pairs, adding each pair's contribution to
        /// the running int.
        /// </summary>
        [Serializable]
        internal sealed class PhaseHashAccumulator : OptimizedClosures.FSharpFunc<int, Tuple<EoS.Phases.IPhase, double>, int>
        {
            [DebuggerNonUserCode]
            internal PhaseHashAccumulator()
            {
            }

            public override int Invoke(int acc, Tuple<EoS.Phases.IPhase, double> contribution)
            {
                EoS.Phases.IPhase phase = contribution.Item1;
                double amount = contribution.Item2;
                // The amount is cut to an int before multiplying. Amount 2.7 with a phase hash of
                // 10 adds 20, and any amount between -1 and 1 exclusive adds nothing.
                return acc + (int)amount * phase.GetHashCode();
            }

            internal static readonly PhaseHashAccumulator Instance = new PhaseHashAccumulator();
        }

        /// <summary>
        /// Fold step for total mass: the seed plus the sum of amount × phase.Mass(null).
        /// </summary>
        [Serializable]
        internal sealed class MassAccumulator : OptimizedClosures.FSharpFunc<double, Tuple<EoS.Phases.IPhase, double>, double>
        {
            [DebuggerNonUserCode]
            internal MassAccumulator()
            {
            }

            public override double Invoke(double m, Tuple<EoS.Phases.IPhase, double> contribution)
            {
                EoS.Phases.IPhase phase = contribution.Item1;
                double amount = contribution.Item2;
                // For example, seed 0 with (A, 2) where A's mass is 18 and (B, 1) where B's mass
                // is 32 gives 0 + 36 + 32 = 68.
                return m + amount * phase.Mass(null);
            }

            internal static readonly MassAccumulator Instance = new MassAccumulator();
        }

        /// <summary>
        /// Fold step for the total atom count, weighted by amount the same way as MassAccumulator.
        /// </summary>
        [Serializable]
        internal sealed class AtomsAccumulator : OptimizedClosures.FSharpFunc<double, Tuple<EoS.Phases.IPhase, double>, double>
        {
            [DebuggerNonUserCode]
            internal AtomsAccumulator()
            {
            }

            public override double Invoke(double c, Tuple<EoS.Phases.IPhase, double> contribution)
            {
                EoS.Phases.IPhase phase = contribution.Item1;
                double amount = contribution.Item2;
                return c + amount * phase.Atoms(null);
            }

            internal static readonly AtomsAccumulator Instance = new AtomsAccumulator();
        }

        /// <summary>
        /// Fold step for total energy. Every pair is evaluated at the pressure and temperature
        /// fixed when this object was constructed.
        /// </summary>
        [Serializable]
        internal sealed class EnergyAccumulator : OptimizedClosures.FSharpFunc<double, Tuple<EoS.Phases.IPhase, double>, double>
        {
            public double Pressure;
            public double Temperature;

            [DebuggerNonUserCode]
            internal EnergyAccumulator(double Pressure, double Temperature)
            {
                this.Pressure = Pressure;
                this.Temperature = Temperature;
            }

            public override double Invoke(double G, Tuple<EoS.Phases.IPhase, double> contribution)
            {
                EoS.Phases.IPhase phase = contribution.Item1;
                double amount = contribution.Item2;
                return G + amount * phase.Energy(Pressure, Temperature, null);
            }
        }

        /// <summary>
        /// Fold step for total entropy, evaluated at the constructor's pressure and temperature in
        /// the same way as EnergyAccumulator.
        /// </summary>
        [Serializable]
        internal sealed class EntropyAccumulator : OptimizedClosures.FSharpFunc<double, Tuple<EoS.Phases.IPhase, double>, double>
        {
            public double Pressure;
            public double Temperature;

            [DebuggerNonUserCode]
            internal EntropyAccumulator(double Pressure, double Temperature)
            {
                this.Pressure = Pressure;
                this.Temperature = Temperature;
            }

            public override double Invoke(double S, Tuple<EoS.Phases.IPhase, double> contribution)
            {
                EoS.Phases.IPhase phase = contribution.Item1;
                double amount = contribution.Item2;
                return S + amount * phase.Entropy(Pressure, Temperature, null);
            }
        }
    }
}

namespace EoS.Xml
{
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Linq;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// XElement helpers opened automatically wherever the EoS.Xml namespace is in scope.
    /// </summary>
    [AutoOpen, CompilationMapping(SourceConstructFlags.Module)]
    public static class XElementExtensions
    {
        /// <summary>
        /// Returns the single eos:let child of element whose name attribute equals name, using
        /// ordinal comparison. It returns null when none matches, and ExactlyOneOrDefault throws
        /// when more than one matches. Only direct children are searched.
        /// </summary>
        internal static XElement FindLetByName(string name, System.Xml.Linq.XElement element)
        {
            return ExtraTopLevelOperators.query.ExactlyOneOrDefault<XElement, System.Collections.IEnumerable>(ExtraTopLevelOperators.query.Select<XElement, System.Collections.IEnumerable, System.Xml.Linq.XElement>(ExtraTopLevelOperators.query.Where<System.Xml.Linq.XElement, System.Collections.IEnumerable>(ExtraTopLevelOperators.query.For<XElement, IEnumerable, XElement, object>(new QuerySource<XElement, IEnumerable>(element.Elements(XNamespace.EoS + "let")), SingletonSource.Instance), new NameMatcher(name)), Identity.Instance));
        }

        /// <summary>
        /// Query step that wraps each let element in a one-item source, so the For step yields that
        /// element unchanged.
        /// </summary>
        [Serializable]
        internal sealed class SingletonSource : FSharpFunc<System.Xml.Linq.XElement, QuerySource<System.Xml.Linq.XElement, object>>
        {
            [DebuggerNonUserCode]
            internal SingletonSource()
            {
            }

            public override QuerySource<System.Xml.Linq.XElement, object> Invoke(System.Xml.Linq.XElement it)
            {
                return new QuerySource<XElement, object>(SeqModule.Singleton<System.Xml.Linq.XElement>(it));
            }

            internal static readonly SingletonSource Instance = new SingletonSource();
        }

        /// <summary>
        /// Filter for FindLetByName. Every let element it sees must carry an unqualified name
        /// attribute, because reading Value on a missing attribute throws.
        /// </summary>
        [Serializable]
        internal sealed class NameMatcher : FSharpFunc<System.Xml.Linq.XElement, bool>
        {
            public string name;

            [DebuggerNonUserCode]
            internal NameMatcher(string name)
            {
                this.name = name;
            }

            public override bool Invoke(System.Xml.Linq.XElement it)
            {
                return string.Equals((it.Attribute(System.Xml.Linq.XNamespace.None + "name")).Value, name);
            }
        }

        /// <summary>
        /// Selection step that passes each matched element through unchanged.
        /// </summary>
        [Serializable]
        internal sealed class Identity : FSharpFunc<System.Xml.Linq.XElement, System.Xml.Linq.XElement>
        {
            [DebuggerNonUserCode]
            internal Identity()
            {
            }

            public override System.Xml.Linq.XElement Invoke(System.Xml.Linq.XElement it)
            {
                return it;
            }

            internal static readonly Identity Instance = new Identity();
        }
    }

    /// <summary>
    /// Element names in the EoS namespace used for lookups, such as the phase child read by
    /// ContributionSequence. The values are held in FormulaFunctions.XmlValues.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class XName
    {
        [CompilationMapping(SourceConstructFlags.Value)]
        public static System.Xml.Linq.XName EoSPhase => FormulaFunctions.XmlValues.EoSPhase;

        [CompilationMapping(SourceConstructFlags.Value)]
        public static System.Xml.Linq.XName EoSCollection => FormulaFunctions.XmlValues.EoSCollection;
    }

    /// <summary>
    /// EoS namespace that ContributionSequence and FindLetByName combine with local names, such as
    /// "contribution" and "let", to build qualified names.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class XNamespace
    {
        [CompilationMapping(SourceConstructFlags.Value)]
        public static System.Xml.Linq.XNamespace EoS => FormulaFunctions.XmlValues.EoSNamespace;
    }
}

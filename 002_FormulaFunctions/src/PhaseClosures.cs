/*
 * Closure objects for F#-style folds over a set of phases that each own a slice of a shared
 * composition vector. OffsetAccumulator running-sums phase lengths into starting offsets, and
 * PhaseCollectionItemFactory pairs each phase with its offset. PositiveSliceFolder walks those
 * items, cuts each phase's slice from the full vector and sums it. It passes the state, phase,
 * slice total and slice to a four-argument folder only when the total is positive. The
 * pressure–temperature accumulators are such folders, adding each phase's property scaled by that
 * total. Other closures compare or hash items by phase alone or read a phase from XML.
 */
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;
using System.Xml.Linq;

namespace FormulaFunctions
{
    internal static class PhaseClosures
    {
        /// <summary>
        /// Fold step that turns phase lengths into offsets: starting from 0 with phases of XLength
        /// 2 and 3, the states are 2 and then 5, so each phase's slice begins where the previous
        /// one ended.
        /// </summary>
        [Serializable]
        internal sealed class OffsetAccumulator : OptimizedClosures.FSharpFunc<int, EoS.Phases.IPhase, int>
        {
            /// <summary>
            /// The closure has no fields, so this single instance, created in the static
            /// constructor, can be reused by every caller.
            /// </summary>
            internal static readonly OffsetAccumulator SharedInstance;

            [DebuggerNonUserCode]
            internal OffsetAccumulator()
            {
            }

            public override int Invoke(int xoffset, EoS.Phases.IPhase phase)
            {
                return xoffset + phase.XLength;
            }

            static OffsetAccumulator()
            {
                OffsetAccumulator.SharedInstance = new OffsetAccumulator();
            }
        }

        /// <summary>
        /// Mapping step that wraps a phase together with its starting offset into a collection
        /// item, typically taking offsets produced by OffsetAccumulator.
        /// </summary>
        [Serializable]
        internal sealed class PhaseCollectionItemFactory : OptimizedClosures.FSharpFunc<EoS.Phases.IPhase, int, EoS.Phases.PhaseCollectionItem>
        {
            internal static readonly PhaseCollectionItemFactory SharedInstance;

            [DebuggerNonUserCode]
            internal PhaseCollectionItemFactory()
            {
            }

            public override EoS.Phases.PhaseCollectionItem Invoke(EoS.Phases.IPhase phase, int xoffset)
            {
                return new EoS.Phases.PhaseCollectionItem(phase, xoffset);
            }

            static PhaseCollectionItemFactory()
            {
                PhaseCollectionItemFactory.SharedInstance = new PhaseCollectionItemFactory();
            }
        }

        /// <summary>
        /// Fold step over collection items that filters out phases with no positive share before
        /// handing off to the inner folder, so the inner folder never sees a phase whose slice sums
        /// to zero or less.
        /// </summary>
        [Serializable]
        internal sealed class PositiveSliceFolder<TState> : OptimizedClosures.FSharpFunc<TState, EoS.Phases.PhaseCollectionItem, TState>
        {
            /// <summary>
            /// Curried four-argument folder receiving state, phase, slice total and slice; the
            /// accumulator classes below have this shape.
            /// </summary>
            public FSharpFunc<TState, FSharpFunc<EoS.Phases.IPhase, FSharpFunc<double, FSharpFunc<double[], TState>>>> folder;

            /// <summary>
            /// Full composition vector covering all phases; each item extracts its own part of it.
            /// </summary>
            public double[] Values;

            [DebuggerNonUserCode]
            internal PositiveSliceFolder(FSharpFunc<TState, FSharpFunc<EoS.Phases.IPhase, FSharpFunc<double, FSharpFunc<double[], TState>>>> folder, double[] x)
            {
                this.folder = folder;
                this.Values = x;
            }

            public override TState Invoke(TState acc, EoS.Phases.PhaseCollectionItem it)
            {
                EoS.Phases.IPhase phase = it.fi;
                // The slice comes from the item's own offset and phase, so Values must be long
                // enough to cover every item's range.
                double[] slice = it.XSlice(Values);
                // A null slice is rejected with an ArgumentNullException before summing.
                if (slice == null)
                {
                    throw new ArgumentNullException("array");
                }
                double sum = 0.0;
                for (int i = 0; i < slice.Length; i++)
                {
                    sum += slice[i];
                }
                // With slice [0.2, 0.3] the total is 0.5 and the folder runs with 0.5 as weight;
                // an empty slice or [0, 0] gives 0, so acc is returned unchanged and the phase
                // contributes nothing.
                if (sum > 0.0)
                {
                    // InvokeFast applies the curried folder to all four arguments in one call when
                    // it is an optimized multi-argument closure, avoiding intermediate partial
                    // applications.
                    return FSharpFunc<TState, EoS.Phases.IPhase>.InvokeFast<double, double[], TState>(folder, acc, phase, sum, slice);
                }
                return acc;
            }
        }

        /// <summary>
        /// Converts one XML element into a phase by delegating to the captured formatter, which is
        /// held for every element this closure maps.
        /// </summary>
        [Serializable]
        internal sealed class PhaseDeserializer : FSharpFunc<XElement, EoS.Phases.IPhase>
        {
            public EoS.Xml.XFormatter context;

            [DebuggerNonUserCode]
            internal PhaseDeserializer(EoS.Xml.XFormatter context)
            {
                this.context = context;
            }

            public override EoS.Phases.IPhase Invoke(XElement element)
            {
                return context.Deserialize<EoS.Phases.IPhase>(element);
            }
        }

        /// <summary>
        /// Pairwise equality of collection items that looks only at their phases; offsets are
        /// ignored, so two items holding equal phases at different offsets compare equal.
        /// </summary>
        [Serializable]
        internal sealed class PhaseEqualityComparer : FSharpFunc<Tuple<EoS.Phases.PhaseCollectionItem, EoS.Phases.PhaseCollectionItem>, bool>
        {
            internal static readonly PhaseEqualityComparer SharedInstance;

            [DebuggerNonUserCode]
            internal PhaseEqualityComparer()
            {
            }

            public override bool Invoke(Tuple<EoS.Phases.PhaseCollectionItem, EoS.Phases.PhaseCollectionItem> tupledArg)
            {
                EoS.Phases.PhaseCollectionItem first = tupledArg.Item1;
                EoS.Phases.PhaseCollectionItem second = tupledArg.Item2;
                // F# generic equality is used, so the phase types' own equality implementation
                // decides the result.
                return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<EoS.Phases.IPhase>(first.fi, second.fi);
            }

            static PhaseEqualityComparer()
            {
                PhaseEqualityComparer.SharedInstance = new PhaseEqualityComparer();
            }
        }

        /// <summary>
        /// Fold step that adds up phase hash codes; because addition is commutative, the total does
        /// not depend on the order of the items.
        /// </summary>
        [Serializable]
        internal sealed class PhaseHashAccumulator : OptimizedClosures.FSharpFunc<int, EoS.Phases.PhaseCollectionItem, int>
        {
            internal static readonly PhaseHashAccumulator SharedInstance;

            [DebuggerNonUserCode]
            internal PhaseHashAccumulator()
            {
            }

            public override int Invoke(int acc, EoS.Phases.PhaseCollectionItem it)
            {
                return acc + it.fi.GetHashCode();
            }

            static PhaseHashAccumulator()
            {
                PhaseHashAccumulator.SharedInstance = new PhaseHashAccumulator();
            }
        }

        /// <summary>
        /// Folder that accumulates total volume as the sum of slice total times phase volume at the
        /// captured pressure and temperature.
        /// </summary>
        [Serializable]
        internal sealed class VolumeAccumulator : OptimizedClosures.FSharpFunc<double, EoS.Phases.IPhase, double, double[], double>
        {
            public double Pressure;

            public double Temperature;

            [DebuggerNonUserCode]
            internal VolumeAccumulator(double p, double T)
            {
                this.Pressure = p;
                this.Temperature = T;
            }

            public override double Invoke(double V, EoS.Phases.IPhase it, double f, double[] x)
            {
                return V + f * it.Volume(Pressure, Temperature, x);
            }
        }

        /// <summary>
        /// Folder carrying a (mass, volume) pair; both terms use the same weight f, so phases with
        /// a larger slice total contribute proportionally more to each.
        /// </summary>
        [Serializable]
        internal sealed class MassAndVolumeAccumulator : OptimizedClosures.FSharpFunc<Tuple<double, double>, EoS.Phases.IPhase, double, double[], Tuple<double, double>>
        {
            public double Pressure;

            public double Temperature;

            [DebuggerNonUserCode]
            internal MassAndVolumeAccumulator(double p, double T)
            {
                this.Pressure = p;
                this.Temperature = T;
            }

            public override Tuple<double, double> Invoke(Tuple<double, double> tupledArg, EoS.Phases.IPhase it, double f, double[] x)
            {
                double mass = tupledArg.Item1;
                double volume = tupledArg.Item2;
                return new Tuple<double, double>(mass + f * it.Mass(x), volume + f * it.Volume(Pressure, Temperature, x));
            }
        }

        /// <summary>
        /// Folder carrying total weighted volume and the sum of f times compressibility times phase
        /// volume.
        /// </summary>
        [Serializable]
        internal sealed class VolumeAndCompressibilityAccumulator : OptimizedClosures.FSharpFunc<Tuple<double, double>, EoS.Phases.IPhase, double, double[], Tuple<double, double>>
        {
            public double Pressure;

            public double Temperature;

            [DebuggerNonUserCode]
            internal VolumeAndCompressibilityAccumulator(double p, double T)
            {
                this.Pressure = p;
                this.Temperature = T;
            }

            public override Tuple<double, double> Invoke(Tuple<double, double> tupledArg, EoS.Phases.IPhase it, double f, double[] x)
            {
                double volume = tupledArg.Item1;
                double weightedCompressibility = tupledArg.Item2;
                double phaseVolume = it.Volume(Pressure, Temperature, x);
                // The compressibility term is weighted by phase volume as well as f, so dividing
                // the second component by the first gives a volume-weighted mean; with f = 1, V =
                // 2 and compressibility 0.5 the pair grows by (2, 1).
                return new Tuple<double, double>(volume + f * phaseVolume, weightedCompressibility + f * it.Compressibility(Pressure, Temperature, x) * phaseVolume);
            }
        }

        /// <summary>
        /// Same scheme as the compressibility folder, with the second component summing f times
        /// expansivity times phase volume.
        /// </summary>
        [Serializable]
        internal sealed class VolumeAndExpansivityAccumulator : OptimizedClosures.FSharpFunc<Tuple<double, double>, EoS.Phases.IPhase, double, double[], Tuple<double, double>>
        {
            public double Pressure;

            public double Temperature;

            [DebuggerNonUserCode]
            internal VolumeAndExpansivityAccumulator(double p, double T)
            {
                this.Pressure = p;
                this.Temperature = T;
            }

            public override Tuple<double, double> Invoke(Tuple<double, double> tupledArg, EoS.Phases.IPhase it, double f, double[] x)
            {
                double volume = tupledArg.Item1;
                double weightedExpansivity = tupledArg.Item2;
                double phaseVolume = it.Volume(Pressure, Temperature, x);
                return new Tuple<double, double>(volume + f * phaseVolume, weightedExpansivity + f * it.Expansivity(Pressure, Temperature, x) * phaseVolume);
            }
        }

        /// <summary>
        /// Folder carrying a five-part state: total weighted volume, then for bulk and shear moduli
        /// both the volume-weighted sum of the modulus and the volume-weighted sum of its
        /// reciprocal.
        /// </summary>
        [Serializable]
        internal sealed class VolumeModuliAccumulator : OptimizedClosures.FSharpFunc<Tuple<double, double, double, double, double>, EoS.Phases.IPhase, double, double[], Tuple<double, double, double, double, double>>
        {
            public double Pressure;

            public double Temperature;

            [DebuggerNonUserCode]
            internal VolumeModuliAccumulator(double p, double T)
            {
                this.Pressure = p;
                this.Temperature = T;
            }

            public override Tuple<double, double, double, double, double> Invoke(Tuple<double, double, double, double, double> tupledArg, EoS.Phases.IPhase it, double f, double[] x)
            {
                double volume = tupledArg.Item1;
                double bulkSum = tupledArg.Item2;
                double bulkReciprocalSum = tupledArg.Item3;
                double shearSum = tupledArg.Item4;
                double shearReciprocalSum = tupledArg.Item5;
                double weightedVolume = f * it.Volume(Pressure, Temperature, x);
                Tuple<double, double> moduli = it.Moduli(Pressure, Temperature, x);
                double bulkModulus = moduli.Item1;
                double shearModulus = moduli.Item2;
                // Each modulus yields a product and a quotient with the same weighted volume,
                // giving the terms for an arithmetic and a harmonic volume-weighted mean; with
                // weighted volume 2 and bulk modulus 4, the bulk sums grow by 8 and 0.5.
                return new Tuple<double, double, double, double, double>(volume + weightedVolume, bulkSum + weightedVolume * bulkModulus, bulkReciprocalSum + weightedVolume / bulkModulus, shearSum + weightedVolume * shearModulus, shearReciprocalSum + weightedVolume / shearModulus);
            }
        }

        /// <summary>
        /// Folder accumulating the slice-total-weighted sum of each phase's energy at the captured
        /// pressure and temperature.
        /// </summary>
        [Serializable]
        internal sealed class EnergyAccumulator : OptimizedClosures.FSharpFunc<double, EoS.Phases.IPhase, double, double[], double>
        {
            public double Pressure;

            public double Temperature;

            [DebuggerNonUserCode]
            internal EnergyAccumulator(double p, double T)
            {
                this.Pressure = p;
                this.Temperature = T;
            }

            public override double Invoke(double G, EoS.Phases.IPhase it, double f, double[] x)
            {
                return G + f * it.Energy(Pressure, Temperature, x);
            }
        }

        /// <summary>
        /// Folder accumulating the slice-total-weighted sum of each phase's entropy at the captured
        /// pressure and temperature.
        /// </summary>
        [Serializable]
        internal sealed class EntropyAccumulator : OptimizedClosures.FSharpFunc<double, EoS.Phases.IPhase, double, double[], double>
        {
            public double Pressure;

            public double Temperature;

            [DebuggerNonUserCode]
            internal EntropyAccumulator(double p, double T)
            {
                this.Pressure = p;
                this.Temperature = T;
            }

            public override double Invoke(double S, EoS.Phases.IPhase it, double f, double[] x)
            {
                return S + f * it.Entropy(Pressure, Temperature, x);
            }
        }

        /// <summary>
        /// Folder accumulating the slice-total-weighted sum of each phase's isobaric heat capacity
        /// at the captured conditions.
        /// </summary>
        [Serializable]
        internal sealed class IsobaricHeatCapacityAccumulator : OptimizedClosures.FSharpFunc<double, EoS.Phases.IPhase, double, double[], double>
        {
            public double Pressure;

            public double Temperature;

            [DebuggerNonUserCode]
            internal IsobaricHeatCapacityAccumulator(double p, double T)
            {
                this.Pressure = p;
                this.Temperature = T;
            }

            public override double Invoke(double Cp, EoS.Phases.IPhase it, double f, double[] x)
            {
                return Cp + f * it.IsobaricHeatCapacity(Pressure, Temperature, x);
            }
        }

        /// <summary>
        /// Folder for isochoric heat capacity, capturing pressure and temperature like the other
        /// property accumulators.
        /// </summary>
        [Serializable]
        internal sealed class IsochoricHeatCapacityAccumulator : OptimizedClosures.FSharpFunc<double, EoS.Phases.IPhase, double, double[], double>
        {
            public double Pressure;

            public double Temperature;

            [DebuggerNonUserCode]
            internal IsochoricHeatCapacityAccumulator(double p, double T)
            {
                this.Pressure = p;
                this.Temperature = T;
            }

            public override double Invoke(double Cv, EoS.Phases.IPhase it, double f, double[] x)
            {
                // Isochoric heat capacities are added, weighted by fraction.
                return Cv + f * it.IsochoricHeatCapacity(Pressure, Temperature, x);
            }
        }
    }
}

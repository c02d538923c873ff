/*
 * Provides function values over the (Formula, amount) pairs that a Formula's indexer yields and a
 * Composite is built from, plus the steps that decode tagged bytes back into formulas. Each nested
 * class subclasses an F# function type. Any captured values live in public fields set once by its
 * constructor, and the work happens in Invoke. Classes that capture nothing share a single static
 * Instance. The pair functions cover indexing, scaling, equality, validation, folding mass, atom
 * count and hash, and boxing to and from object arrays. Decoding runs through DecodeFormulaByTag,
 * which uses the tag to choose between an element name and a list of pairs, and passes each
 * remaining byte segment on in its result.
 */
namespace FormulaFunctions {
    using EoS.Chemistry;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    
    static class FormulaTupleFunctions {
      /// <summary>
      /// Wraps a Formula as a function from an index to that formula's (Formula, amount) pair, so
      /// its indexer can be passed wherever an F# function of int is expected; an index out of
      /// range fails inside the indexer, not here.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class FormulaItemGetter : FSharpFunc<int, System.Tuple<Formula, double>> {
        public Formula @this;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal FormulaItemGetter(Formula @this) {
          this.@this = @this;
        }

        public override System.Tuple<Formula, double> Invoke(int i) {
          return this.@this[i];
        }
      }
      
      /// <summary>
      /// Multiplies a pair's amount by the captured scale and keeps the formula unchanged; for
      /// example (f, 2.0) with scale 3 gives (f, 6.0), a scale of 0 zeroes every amount, and a
      /// negative scale flips its sign.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class ScaleAmount : FSharpFunc<System.Tuple<Formula, double>, System.Tuple<Formula, double>> {
        public double scale;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ScaleAmount(double scale) {
          this.scale = scale;
        }
        public override System.Tuple<Formula, double> Invoke(System.Tuple<Formula, double> tupledArg) {
          Formula formula = tupledArg.Item1;
          double amount = tupledArg.Item2;
          return new System.Tuple<Formula, double>(formula, amount * scale);
        }
      }
      
      /// <summary>
      /// Divides the amount by the captured value, which the field still calls scale; with 4 the
      /// pair (f, 2.0) becomes (f, 0.5). Dividing by 0 follows double rules and gives infinity, or
      /// NaN when the amount is also 0, rather than throwing.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class DivideAmount : FSharpFunc<System.Tuple<Formula, double>, System.Tuple<Formula, double>> {
        public double scale;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal DivideAmount(double scale) {
          this.scale = scale;
        }
        public override System.Tuple<Formula, double> Invoke(System.Tuple<Formula, double> tupledArg) {
          Formula formula = tupledArg.Item1;
          double amount = tupledArg.Item2;
          return new System.Tuple<Formula, double>(formula, amount / scale);
        }
      }
      
      /// <summary>
      /// Tests a pair against the captured item with F# structural equality on the formula and
      /// exact double equality on the amount, so (f, 0.1 + 0.2) does not match (f, 0.3), and a NaN
      /// amount never matches, not even the same pair.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class MatchesFormulaAmount : FSharpFunc<System.Tuple<Formula, double>, bool> {
        public System.Tuple<Formula, double> item;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal MatchesFormulaAmount(System.Tuple<Formula, double> item) {
          this.item = item;
        }
        public override bool Invoke(System.Tuple<Formula, double> y) {
          Formula itemFormula = this.item.Item1;
          double itemAmount = this.item.Item2;
          Formula otherFormula = y.Item1;
          double otherAmount = y.Item2;
          return (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Formula>(LanguagePrimitives.GenericEqualityComparer, itemFormula, otherFormula) && (itemAmount == otherAmount));
        }
      }
      
      /// <summary>
      /// Same test as MatchesFormulaAmount, captured item first and argument second; because of
      /// &amp;&amp;, the amounts are compared only when the formulas are equal.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class EqualsFormulaAmount : FSharpFunc<System.Tuple<Formula, double>, bool> {
        public System.Tuple<Formula, double> item;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal EqualsFormulaAmount(System.Tuple<Formula, double> item) {
          this.item = item;
        }
        public override bool Invoke(System.Tuple<Formula, double> y) {
          Formula itemFormula = this.item.Item1;
          double itemAmount = this.item.Item2;
          Formula otherFormula = y.Item1;
          double otherAmount = y.Item2;
          return (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Formula>(LanguagePrimitives.GenericEqualityComparer, itemFormula, otherFormula) && (itemAmount == otherAmount));
        }
      }
      
      /// <summary>
      /// Stores each item at start + i in the captured array, so stepping through a sequence with
      /// its indices copies it into a block beginning at start; an index that lands past the array
      /// end throws IndexOutOfRangeException.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class ArrayElementSetter : OptimizedClosures.FSharpFunc<int, System.Tuple<Formula, double>, Unit> {
        public System.Tuple<Formula, double>[] target;
        public int start;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ArrayElementSetter(System.Tuple<Formula, double>[] target, int start) {
          this.target = target;
          this.start = start;
        }
        /// <summary>
        /// Returns null, the value of F# unit, since the write is the function's only effect.
        /// </summary>
        public override Unit Invoke(int i, System.Tuple<Formula, double> item) {
          this.target[(this.start + i)] = item;
          return null;
        }
      }
      
      /// <summary>
      /// Accepts a pair only when its formula reports IsValid and its amount is at least zero; 0
      /// and -0.0 pass, while NaN fails because every comparison with NaN is false.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class IsValidNonNegative : FSharpFunc<System.Tuple<Formula, double>, bool> {
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal IsValidNonNegative() {
        }
        public override bool Invoke(System.Tuple<Formula, double> tupledArg) {
          Formula formula = tupledArg.Item1;
          double amount = tupledArg.Item2;
          bool valid = formula.IsValid;
          bool nonNegative = (amount >= 0);
          // The non-short-circuit & reads IsValid even when the amount is already negative.
          return (valid & nonNegative);
        }
        
        internal static readonly IsValidNonNegative Instance = new IsValidNonNegative();
      }
      
      /// <summary>
      /// Fold step that adds amount times formula mass to the running total; starting from 0 with a
      /// pair of amount 2.0 whose Mass is 18.0, the total becomes 36.0.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class SumMass : OptimizedClosures.FSharpFunc<double, System.Tuple<Formula, double>, double> {
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal SumMass() {
        }
        public override double Invoke(double acc, System.Tuple<Formula, double> tupledArg) {
          Formula formula = tupledArg.Item1;
          double amount = tupledArg.Item2;
          return (acc + (amount * formula.Mass));
        }
        
        internal static readonly SumMass Instance = new SumMass();
      }
      
      /// <summary>
      /// Fold step for the total atom count, weighting each formula's Atoms by its amount the same
      /// way SumMass weights mass.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class SumAtoms : OptimizedClosures.FSharpFunc<double, System.Tuple<Formula, double>, double> {
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal SumAtoms() {
        }
        public override double Invoke(double acc, System.Tuple<Formula, double> tupledArg) {
          Formula formula = tupledArg.Item1;
          double amount = tupledArg.Item2;
          // Atoms is a double, so fractional amounts give fractional totals. For example, 3 atoms
          // × 0.5 gives 1.5.
          return (acc + (amount * formula.Atoms));
        }
        
        internal static readonly SumAtoms Instance = new SumAtoms();
      }
      
      /// <summary>
      /// Two-argument form of the pair equality used by MatchesFormulaAmount, shared as one
      /// Instance because it captures nothing, for callers that pass both pairs at once.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class CompareFormulaAmounts : OptimizedClosures.FSharpFunc<System.Tuple<Formula, double>, System.Tuple<Formula, double>, bool> {
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal CompareFormulaAmounts() {
        }
        public override bool Invoke(System.Tuple<Formula, double> x, System.Tuple<Formula, double> y) {
          Formula xFormula = x.Item1;
          double xAmount = x.Item2;
          Formula yFormula = y.Item1;
          double yAmount = y.Item2;
          return (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Formula>(LanguagePrimitives.GenericEqualityComparer, xFormula, yFormula) && (xAmount == yAmount));
        }
        
        internal static readonly CompareFormulaAmounts Instance = new CompareFormulaAmounts();
      }
      
      /// <summary>
      /// Fold step for a hash that adds the formula's F# structural hash times the amount truncated
      /// to int. The cast drops the fraction, so an amount of 0.5 adds nothing and 2.7 adds twice
      /// the hash.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class HashFormulaAmount : OptimizedClosures.FSharpFunc<int, System.Tuple<Formula, double>, int> {
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal HashFormulaAmount() {
        }
        public override int Invoke(int acc, System.Tuple<Formula, double> tupledArg) {
          Formula formula = tupledArg.Item1;
          double amount = tupledArg.Item2;
          return (acc + ((int)amount * LanguagePrimitives.HashCompare.GenericHashIntrinsic<Formula>(formula)));
        }
        
        internal static readonly HashFormulaAmount Instance = new HashFormulaAmount();
      }
      
      /// <summary>
      /// Boxes a pair into a two-element object array with the formula at index 0 and the amount at
      /// index 1, the layout FromObjectArray reads back.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class ToObjectArray : FSharpFunc<System.Tuple<Formula, double>, object[]> {
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ToObjectArray() {
        }
        public override object[] Invoke(System.Tuple<Formula, double> tupledArg) {
          Formula formula = tupledArg.Item1;
          double amount = tupledArg.Item2;
          return new object[] {
                formula,
                amount};
        }
        
        internal static readonly ToObjectArray Instance = new ToObjectArray();
      }
      
      [global::System.Serializable()]
      internal sealed class FromObjectArray : FSharpFunc<object[], System.Tuple<Formula, double>> {
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal FromObjectArray() {
        }
        /// <summary>
        /// The cast (double)o[1] unboxes, so it needs exactly a boxed double; a boxed int or float
        /// there throws InvalidCastException, and an array shorter than two throws
        /// IndexOutOfRangeException.
        /// </summary>
        public override System.Tuple<Formula, double> Invoke(object[] o) {
          return new System.Tuple<Formula, double>(LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<Formula>(o[0]), ((double)(o[1])));
        }
        
        internal static readonly FromObjectArray Instance = new FromObjectArray();
      }
      
      /// <summary>
      /// Finishes decoding an element from the symbol name already read and the bytes left after
      /// it. It looks up a public static property of that name on ElementModule and casts its value
      /// to Formula as the decoded element. The remaining bytes pass through untouched.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class DecodeElementByName : FSharpFunc<System.Tuple<string, ArraySegment<byte>>, System.Tuple<Formula, ArraySegment<byte>>> {
        public FormulaEncoding @this;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal DecodeElementByName(FormulaEncoding @this) {
          this.@this = @this;
        }

        public override System.Tuple<Formula, ArraySegment<byte>> Invoke(System.Tuple<string, ArraySegment<byte>> tupledArg) {
          string name = tupledArg.Item1;
          ArraySegment<byte> rest = tupledArg.Item2;
          PropertyInfo property = this.@this.ElementModule.GetProperty(name, BindingFlags.Static | BindingFlags.Public);
          if ((property == null)) {
            // An unknown name raises an exception whose message is formatted with %A, so the
            // failure escapes the Result that DecodeFormulaByTag returns instead of becoming an
            // Error value.
            return PrintfModule.PrintFormatToStringThenFail<FSharpFunc<string, System.Tuple<Formula, ArraySegment<byte>>>, System.Tuple<Formula, ArraySegment<byte>>>(new PrintfFormat<FSharpFunc<string, System.Tuple<Formula, ArraySegment<byte>>>, Unit, string, System.Tuple<Formula, ArraySegment<byte>>, string>("Unknown element %A")).Invoke(name);
          }
          // GetValue with a null target reads the static property; the second null means it takes
          // no index arguments.
          return new System.Tuple<Formula, ArraySegment<byte>>(LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<Formula>(property.GetValue(null, null)), rest);
        }
      }
      
      /// <summary>
      /// Turns decoded (Formula, amount) pairs and the remaining bytes into a Composite of those
      /// pairs, leaving the bytes unchanged for the caller's next read.
      /// </summary>
      [global::System.Serializable()]
      internal sealed class BuildComposite : FSharpFunc<System.Tuple<IEnumerable<System.Tuple<Formula, double>>, ArraySegment<byte>>, System.Tuple<Formula, ArraySegment<byte>>> {
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal BuildComposite() {
        }
        public override System.Tuple<Formula, ArraySegment<byte>> Invoke(System.Tuple<IEnumerable<System.Tuple<Formula, double>>, ArraySegment<byte>> tupledArg) {
          IEnumerable<System.Tuple<Formula, double>> items = tupledArg.Item1;
          ArraySegment<byte> rest = tupledArg.Item2;
          return new System.Tuple<Formula, ArraySegment<byte>>(new Composite(items), rest);
        }
        
        internal static readonly BuildComposite Instance = new BuildComposite();
      }
      
      /// <summary>
      /// Decodes one formula after its tag has been read: tag 0 means an element stored by symbol
      /// name, tag 1 a composite stored as a list of pairs, and any other tag yields the Error
      /// "Invalid union tag".
      /// </summary>
      [global::System.Serializable()]
      internal sealed class DecodeFormulaByTag : FSharpFunc<System.Tuple<ulong, ArraySegment<byte>>, FSharpResult<System.Tuple<Formula, ArraySegment<byte>>, string>> {
        public FormulaEncoding @this;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal DecodeFormulaByTag(FormulaEncoding @this) {
          this.@this = @this;
        }

        public override FSharpResult<System.Tuple<Formula, ArraySegment<byte>>, string> Invoke(System.Tuple<ulong, ArraySegment<byte>> tupledArg) {
          ulong tag = tupledArg.Item1;
          ArraySegment<byte> rest = tupledArg.Item2;
          if ((tag == 0)) {
            // If symbol.Decode fails, Result.Map passes its Error through unchanged and
            // DecodeElementByName never runs.
            return ResultModule.Map<System.Tuple<string, ArraySegment<byte>>, System.Tuple<Formula, ArraySegment<byte>>, string>(new DecodeElementByName(this.@this), this.@this.symbol.Decode(rest));
          }
          else {
            if ((tag == 1)) {
              // Same pattern for composites: items.Decode reads the pairs, and BuildComposite
              // wraps them only on success.
              return ResultModule.Map<System.Tuple<IEnumerable<System.Tuple<Formula, double>>, ArraySegment<byte>>, System.Tuple<Formula, ArraySegment<byte>>, string>(BuildComposite.Instance, this.@this.items.Decode(rest));
            }
          }
          return FSharpResult<System.Tuple<Formula, ArraySegment<byte>>, string>.NewError("Invalid union tag");
        }
      }
    }
}

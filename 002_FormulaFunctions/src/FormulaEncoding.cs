using System;
using System.Collections.Generic;
using System.Linq;
using FormulaFunctions;
using Microsoft.FSharp.Core;
using Zaldaren.ByteString.Bare;

namespace EoS.Chemistry
{
    /// <summary>
    /// The BARE encoding of a Formula, as a union: tag 0 then the symbol for an Element, tag 1
    /// then the (formula, f64 amount) items for a Composite, each formula encoded the same way.
    /// A Context makes it by name from the attribute on Formula.
    /// </summary>
    public class FormulaEncoding : Encoding<Formula>
    {
        /// <summary>
        /// Where a decoded symbol is looked up as a public static property.
        /// </summary>
        internal Type ElementModule;

        /// <summary>
        /// The symbol of an Element.
        /// </summary>
        internal Encoding<string> symbol;

        internal Encoding<IEnumerable<Tuple<Formula, double>>> items;

        public FormulaEncoding()
        {
            name = "Formula";
            ElementModule = typeof(global::EoS.Chemistry.ElementModule);
            symbol = EncodingModule.ofString;
            Encoding<object>[] fields = new Encoding<object>[] { ToErased(), EncodingModule.ofFloat64.ToErased() };
            items = EncodingModule.ofSeq(EncodingModule.ofTuple<Tuple<Formula, double>>(
                string.Join(" * ", fields.Select(field => field.Name)),
                FormulaTupleFunctions.ToObjectArray.Instance,
                FormulaTupleFunctions.FromObjectArray.Instance,
                fields));
        }

        public override FSharpResult<Tuple<Formula, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
        {
            return ResultModule.Bind(new FormulaTupleFunctions.DecodeFormulaByTag(this), EncodingModule.ofUInt.Decode(inp));
        }

        public override void Encode(List<byte> output, Formula value)
        {
            if (value is Element element)
            {
                EncodingModule.ofUInt.Encode(output, 0UL);
                symbol.Encode(output, element.Symbol);
            }
            else
            {
                EncodingModule.ofUInt.Encode(output, 1UL);
                items.Encode(output, (Composite)value);
            }
        }
    }
}

/*
 * Builds BARE encoders and decoders for CLR and F# types by reflection, each held in two linked
 * views: an object-valued erased encoding and a typed Encoding<T> stored in typedValue.
 * Context.CreateEncoding chooses an encoding from the type's shape and calls GetEncoding for
 * element, field and case types. It passes composite results through ensureTyped so that a typed
 * view exists. GetEncoding<T> then hands out that typed view through ToTyped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;

namespace Zaldaren.ByteString.Bare
{
    public abstract class Encoding<T>
    {
        internal string name;
        internal object reserved;
        /// <summary>
        /// Kept as object so one field can hold the view for any TTarget; ensureTyped fills it in
        /// and ToTyped casts it back.
        /// </summary>
        internal object typedValue;

        public abstract FSharpResult<Tuple<T, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp);

        public abstract void Encode(List<byte> output, T value);

        public string Name => name;

        public override string ToString() => name;

        public Type GetValueType() => typeof(T);

        /// <summary>
        /// The object-valued view of this encoding, whose typed view is this encoding.
        /// </summary>
        public Encoding<object> ToErased() => new ErasedEncoding<T>(this);

        /// <summary>
        /// Throws InvalidCastException when no view is attached, and the cast throws it too when
        /// the view is for another type than TTarget; ensureTyped relies on this as its check.
        /// </summary>
        internal Encoding<TTarget> ToTyped<TTarget>()
        {
            if (typedValue == null)
                throw new InvalidCastException("Typed encoding is not available");
            return (Encoding<TTarget>)typedValue;
        }
    }

    internal partial class ErasedEncoding<T> : Encoding<object>
    {
        internal Encoding<T> typed;

        public override FSharpResult<Tuple<object, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
        {
            // Boxes the value on success so the result fits Encoding<object>. An Error passes
            // through unchanged.
            return ResultModule.Map(
                FuncConvert.FromFunc((Tuple<T, ArraySegment<byte>> decoded) => Tuple.Create((object)decoded.Item1, decoded.Item2)),
                typed.Decode(inp));
        }
    }

    internal partial class TypedEncoding<T> : Encoding<T>
    {
        internal Encoding<object> erased;

        public override FSharpResult<Tuple<T, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
        {
            // If the erased decoder yields an object of another type, this cast throws
            // InvalidCastException instead of producing an Error.
            return ResultModule.Map(
                FuncConvert.FromFunc((Tuple<object, ArraySegment<byte>> decoded) => Tuple.Create((T)decoded.Item1, decoded.Item2)),
                erased.Decode(inp));
        }
    }

    public class EncodingAttribute : Attribute
    {
        internal string encodingTypeName;

        public EncodingAttribute(string typeName)
        {
            encodingTypeName = typeName;
        }

        public string EncodingTypeName => encodingTypeName;
    }

    public partial class Context
    {
        /// <summary>
        /// ToTyped is non-public and generic, so ensureTyped closes it over a type known only at
        /// run time.
        /// </summary>
        internal static MethodInfo toTypedMethod = typeof(Encoding<object>).GetMethod("ToTyped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        internal Dictionary<Type, Encoding<object>> encodings;

        internal IDictionary<Type, Encoding<object>> UnsafeEncodings => encodings;

        internal Encoding<object> CreateEncoding(Type typ)
        {
            // This check comes first, so exactly one EncodingAttribute with a non-empty name
            // overrides the enum, array, tuple, record and union handling below.
            object[] attributes = typ.GetCustomAttributes(typeof(EncodingAttribute), false);
            if (attributes != null && attributes.Length == 1
                && attributes[0] is EncodingAttribute attribute
                && !string.IsNullOrEmpty(attribute.EncodingTypeName))
            {
                // GetType with true throws when the named type cannot be loaded. ToErased is
                // invoked by reflection because the source's type parameter is unknown here.
                object encodingSource = Activator.CreateInstance(Type.GetType(attribute.EncodingTypeName, true));
                return ensureTyped(typ, (Encoding<object>)encodingSource.GetType().GetMethod("ToErased").Invoke(encodingSource, null));
            }

            if (typ.IsEnum)
                return EncodingModule.ofEnumErased(typ);

            if (typ.IsArray)
            {
                Type elemTyp = typ.GetElementType();
                // A byte[] is encoded as one data blob, not as an array of one-byte elements.
                if (elemTyp == typeof(byte))
                    return EncodingModule.ofData.ToErased();
                return EncodingModule.ofArrayErased(GetEncoding(elemTyp));
            }

            Type genericTyp = typ.IsGenericType ? typ.GetGenericTypeDefinition() : null;
            if (genericTyp == typeof(FSharpOption<>))
                return EncodingModule.ofOptionErased(GetEncoding(typ.GenericTypeArguments[0]));
            if (genericTyp == typeof(FSharpList<>))
                return EncodingModule.ofListErased(GetEncoding(typ.GenericTypeArguments[0]));
            // Only an exact IEnumerable<X> matches. A List<int> has the definition List<>, so it
            // falls through to the exception.
            if (genericTyp == typeof(IEnumerable<>))
                return EncodingModule.ofSeqErased(GetEncoding(typ.GenericTypeArguments[0]));
            if (genericTyp == typeof(FSharpMap<,>))
                return EncodingModule.ofMapErased(GetEncoding(typ.GenericTypeArguments[0]), GetEncoding(typ.GenericTypeArguments[1]));

            FSharpOption<BindingFlags> bindingFlags = FSharpOption<BindingFlags>.None;

            if (FSharpType.IsTuple(typ))
            {
                FSharpFunc<object, object[]> reader = FSharpValue.PreComputeTupleReader(typ);
                FSharpFunc<object[], object> constructor = FSharpValue.PreComputeTupleConstructor(typ);
                Encoding<object>[] encs = FSharpType.GetTupleElements(typ).Select(t => GetEncoding(t)).ToArray();
                // For element encodings named A and B, the name is "A * B".
                string name = string.Join(" * ", encs.Select(enc => enc.Name));
                return ensureTyped(typ, EncodingModule.ofTuple<object>(name, reader, constructor, encs));
            }

            if (FSharpType.IsRecord(typ, bindingFlags))
            {
                FSharpFunc<object, object[]> reader = FSharpValue.PreComputeRecordReader(typ, bindingFlags);
                FSharpFunc<object[], object> constructor = FSharpValue.PreComputeRecordConstructor(typ, bindingFlags);
                // Field encodings follow GetRecordFields order, which is the order the reader
                // returns values in and the constructor takes them in, so the arrays line up by
                // index.
                Encoding<object>[] encs = FSharpType.GetRecordFields(typ, bindingFlags).Select(rf => GetEncoding(rf.PropertyType)).ToArray();
                return ensureTyped(typ, EncodingModule.ofTuple<object>(typ.Name, reader, constructor, encs));
            }

            if (FSharpType.IsUnion(typ, bindingFlags))
            {
                UnionCaseInfo[] unionCases = FSharpType.GetUnionCases(typ, bindingFlags);
                FSharpFunc<object, int> tagReader = FSharpValue.PreComputeUnionTagReader(typ, bindingFlags);
                // Keys each case's field encodings, reader and constructor by its tag, which
                // tagReader yields for a value.
                var cases = MapModule.OfArray(unionCases
                    .Select(uc => Tuple.Create(
                        uc.Tag,
                        Tuple.Create(
                            uc.GetFields().Select(rf => GetEncoding(rf.PropertyType)).ToArray(),
                            FSharpValue.PreComputeUnionReader(uc, bindingFlags),
                            FSharpValue.PreComputeUnionConstructor(uc, bindingFlags))))
                    .ToArray());
                return ensureTyped(typ, EncodingModule.ofUnion<object>(typ.Name, tagReader, cases));
            }

            throw new Exception(string.Format("Cannot infer BARE encoding for type {0}", typ));
        }

        /// <summary>
        /// Throws InvalidCastException when the cached encoding carries no view for T.
        /// </summary>
        public Encoding<T> GetEncoding<T>() => GetEncoding(typeof(T)).ToTyped<T>();

        /// <summary>
        /// Attaches a TypedEncoding for typ over the erased encoding when no typed view is attached
        /// yet, then checks that the typed view is one for typ; it throws otherwise.
        /// </summary>
        internal static Encoding<object> ensureTyped(Type typ, Encoding<object> encoding)
        {
            if (encoding.typedValue == null)
                encoding.typedValue = Activator.CreateInstance(typeof(TypedEncoding<>).MakeGenericType(typ), encoding);
            // Invoked only for the check. A mismatch surfaces as a TargetInvocationException
            // wrapping the cast failure.
            toTypedMethod.MakeGenericMethod(typ).Invoke(encoding, null);
            return encoding;
        }
    }
}

/*
 * Builds shared encoders for primitive and common .NET types in the registry's static constructor
 * and keeps them, with reflection handles to the module's builder methods, in static readonly
 * fields. Some encoders are module classes created directly. Others come from transform, which
 * layers two conversion functions over a base encoding such as ofUInt8, ofDataN(16) or ofString.
 * Builder methods are found by name on EncodingModule.Self, a ToTyped handle is stored on Context,
 * and only then is Context.staticInitState set to 1. The nested function classes convert a (value,
 * ArraySegment<byte>) pair between typed and object form, or read an encoding's Name.
 */
namespace Zaldaren.Bindings {
    using Microsoft.FSharp.Core;
    using System;
    using System.Diagnostics;
    using System.Numerics;
    using System.Reflection;
    using System.Threading;

    internal static class EncodingRegistry {
        /// <summary>
        /// Every field here is hidden from debugger variable windows by this attribute. The module
        /// type is resolved by its full name from the executing assembly, not through a typeof
        /// reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Type EncodingModuleType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<Microsoft.FSharp.Core.Unit> UnitEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<System.Numerics.BigInteger> BigIntegerEncoding;
        /// <summary>
        /// ulong and long each have two encoders. This one and Int64VarintEncoding are built from
        /// UIntEncoding and IntEncoding, while UInt64Encoding and Int64Encoding come from classes
        /// of those names, so the two in each pair are separate encoder classes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<ulong> UInt64VarintEncoding;
        /// <summary>
        /// Handles like this one are looked up by name alone on EncodingModule.Self.
        /// GetMethod(string) searches public methods; it returns null if none has the name and
        /// throws AmbiguousMatchException if the name is overloaded.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MethodInfo OfEnumMethod;
        /// <summary>
        /// Differs from BigIntegerEncoding: it is a transform named "bigint" over ofUBigInteger,
        /// with values passing through the ZigzagDecode and ZigzagEncode pair.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<System.Numerics.BigInteger> BigIntegerWireEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<long> Int64VarintEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<byte> ByteEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<sbyte> SByteEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<bool> BoolEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<System.Guid> GuidEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<ushort> UInt16Encoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<short> Int16Encoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<uint> UInt32Encoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<int> Int32Encoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<ulong> UInt64Encoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<long> Int64Encoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<float> SingleEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<double> DoubleEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<byte[]> BytesEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<string> StringEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<DateTime> DateTimeEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly global::Zaldaren.ByteString.Bare.Encoding<DateTimeOffset> DateTimeOffsetEncoding;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MethodInfo OfOptionMethod;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MethodInfo OfArrayNMethod;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MethodInfo OfArrayMethod;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MethodInfo OfListNMethod;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MethodInfo OfListMethod;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MethodInfo OfSeqNMethod;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MethodInfo OfSeqMethod;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly MethodInfo OfMapMethod;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int InitCount;
        /// <summary>
        /// Turns a (value, ArraySegment&lt;byte&gt;) pair into one whose first item is typed
        /// object, passing the segment through unchanged. It holds no state, so the single Instance
        /// per T is shared.
        /// </summary>
        [Serializable]
        internal sealed class TupleBoxer<T> : FSharpFunc<Tuple<T, ArraySegment<byte>>, Tuple<object, ArraySegment<byte>>> {
            [DebuggerNonUserCode]
            internal TupleBoxer() { }
            public override Tuple<object, ArraySegment<byte>> Invoke(Tuple<T, ArraySegment<byte>> tupledArg) {
                T a = tupledArg.Item1;
                ArraySegment<byte> b = tupledArg.Item2;
                // For a value type T this boxes a. ArraySegment is a struct, so b is copied by
                // value but still refers to the same underlying array.
                return new Tuple<object, ArraySegment<byte>>(a, b);
            }
            internal static readonly EncodingRegistry.TupleBoxer<T> Instance = new EncodingRegistry.TupleBoxer<T>();
        }
        /// <summary>
        /// Inverse of TupleBoxer: F#'s UnboxGeneric casts the object back to T, so an item of
        /// another type makes Invoke throw instead of returning.
        /// </summary>
        [Serializable]
        internal sealed class TupleUnboxer<T> : FSharpFunc<Tuple<object, ArraySegment<byte>>, Tuple<T, ArraySegment<byte>>> {
            [DebuggerNonUserCode]
            internal TupleUnboxer() { }
            public override Tuple<T, ArraySegment<byte>> Invoke(Tuple<object, ArraySegment<byte>> tupledArg) {
                object a = tupledArg.Item1;
                ArraySegment<byte> b = tupledArg.Item2;
                return new Tuple<T, ArraySegment<byte>>(Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.UnboxGeneric<T>(a), b);
            }
            internal static readonly EncodingRegistry.TupleUnboxer<T> Instance = new EncodingRegistry.TupleUnboxer<T>();
        }
        /// <summary>
        /// Stateless function object returning the Name of an object-typed encoding; one shared
        /// Instance suffices.
        /// </summary>
        [Serializable]
        internal sealed class EncodingNameSelector : FSharpFunc<global::Zaldaren.ByteString.Bare.Encoding<object>, string> {
            [DebuggerNonUserCode]
            internal EncodingNameSelector() { }
            public override string Invoke(global::Zaldaren.ByteString.Bare.Encoding<object> value) {
                return value.Name;
            }
            internal static readonly EncodingRegistry.EncodingNameSelector Instance = new EncodingRegistry.EncodingNameSelector();
        }
        static EncodingRegistry() {
            // Passing true makes GetType throw TypeLoadException when the name doesn't resolve.
            // Thrown in a static constructor, it reaches callers as TypeInitializationException,
            // and later uses of the registry throw the same way.
            EncodingModuleType = Assembly.GetExecutingAssembly().GetType("Zaldaren.ByteString.Bare.EncodingModule", true);
            UnitEncoding = new global::Zaldaren.ByteString.Bare.EncodingModule.UnitEncoding();
            BigIntegerEncoding = new global::Zaldaren.ByteString.Bare.EncodingModule.UBigIntegerEncoding();
            UInt64VarintEncoding = new global::Zaldaren.ByteString.Bare.EncodingModule.UIntEncoding();
            OfEnumMethod = global::Zaldaren.ByteString.Bare.EncodingModule.Self.GetMethod("ofEnum");
            // transform takes a name, a function from the base type to the new type, one back, and
            // the base encoding. Here both types are BigInteger, so only the value mapping and the
            // name differ from ofUBigInteger.
            BigIntegerWireEncoding = global::Zaldaren.ByteString.Bare.EncodingModule.transform<BigInteger, BigInteger>("bigint", global::Zaldaren.ByteString.Bare.EncodingModule.ZigzagDecode.Instance, global::Zaldaren.ByteString.Bare.EncodingModule.ZigzagEncode.Instance, global::Zaldaren.ByteString.Bare.EncodingModule.ofUBigInteger);
            Int64VarintEncoding = new global::Zaldaren.ByteString.Bare.EncodingModule.IntEncoding();
            ByteEncoding = new global::Zaldaren.ByteString.Bare.EncodingModule.UInt8Encoding();
            // An sbyte is carried as a byte by ofUInt8: ByteToSByte maps the base byte to sbyte
            // and SByteToByte maps back.
            SByteEncoding = global::Zaldaren.ByteString.Bare.EncodingModule.transform<byte, sbyte>("i8", global::Zaldaren.ByteString.Bare.EncodingModule.ByteToSByte.Instance, global::Zaldaren.ByteString.Bare.EncodingModule.SByteToByte.Instance, global::Zaldaren.ByteString.Bare.EncodingModule.ofUInt8);
            BoolEncoding = new global::Zaldaren.ByteString.Bare.EncodingModule.BoolEncoding();
            // The base is ofDataN(16), matching the 16 bytes of a Guid, with BytesToGuid and
            // GuidToBytes converting between the byte array and the Guid.
            GuidEncoding = global::Zaldaren.ByteString.Bare.EncodingModule.transform<byte[], Guid>("Guid", global::Zaldaren.ByteString.Bare.EncodingModule.BytesToGuid.Instance, global::Zaldaren.ByteString.Bare.EncodingModule.GuidToBytes.Instance, global::Zaldaren.ByteString.Bare.EncodingModule.ofDataN(16));
            UInt16Encoding = new global::Zaldaren.ByteString.Bare.EncodingModule.UInt16Encoding();
            Int16Encoding = new global::Zaldaren.ByteString.Bare.EncodingModule.Int16Encoding();
            UInt32Encoding = new global::Zaldaren.ByteString.Bare.EncodingModule.UInt32Encoding();
            Int32Encoding = new global::Zaldaren.ByteString.Bare.EncodingModule.Int32Encoding();
            UInt64Encoding = new global::Zaldaren.ByteString.Bare.EncodingModule.UInt64Encoding();
            Int64Encoding = new global::Zaldaren.ByteString.Bare.EncodingModule.Int64Encoding();
            SingleEncoding = new global::Zaldaren.ByteString.Bare.EncodingModule.Float32Encoding();
            DoubleEncoding = new global::Zaldaren.ByteString.Bare.EncodingModule.Float64Encoding();
            BytesEncoding = new global::Zaldaren.ByteString.Bare.EncodingModule.DataEncoding();
            StringEncoding = new global::Zaldaren.ByteString.Bare.EncodingModule.StringEncoding();
            // DateTime, and DateTimeOffset below, are carried as strings over ofString; the Parse
            // and Format function pairs decide the text form.
            DateTimeEncoding = global::Zaldaren.ByteString.Bare.EncodingModule.transform<string, DateTime>("DateTime", global::Zaldaren.ByteString.Bare.EncodingModule.ParseDateTime.Instance, global::Zaldaren.ByteString.Bare.EncodingModule.FormatDateTime.Instance, global::Zaldaren.ByteString.Bare.EncodingModule.ofString);
            DateTimeOffsetEncoding = global::Zaldaren.ByteString.Bare.EncodingModule.transform<string, DateTimeOffset>("DateTimeOffset", global::Zaldaren.ByteString.Bare.EncodingModule.ParseDateTimeOffset.Instance, global::Zaldaren.ByteString.Bare.EncodingModule.FormatDateTimeOffset.Instance, global::Zaldaren.ByteString.Bare.EncodingModule.ofString);
            // These eight container builders are fetched the same way as OfEnumMethod, by name on
            // EncodingModule.Self.
            OfOptionMethod = global::Zaldaren.ByteString.Bare.EncodingModule.Self.GetMethod("ofOption");
            OfArrayNMethod = global::Zaldaren.ByteString.Bare.EncodingModule.Self.GetMethod("ofArrayN");
            OfArrayMethod = global::Zaldaren.ByteString.Bare.EncodingModule.Self.GetMethod("ofArray");
            OfListNMethod = global::Zaldaren.ByteString.Bare.EncodingModule.Self.GetMethod("ofListN");
            OfListMethod = global::Zaldaren.ByteString.Bare.EncodingModule.Self.GetMethod("ofList");
            OfSeqNMethod = global::Zaldaren.ByteString.Bare.EncodingModule.Self.GetMethod("ofSeqN");
            OfSeqMethod = global::Zaldaren.ByteString.Bare.EncodingModule.Self.GetMethod("ofSeq");
            OfMapMethod = global::Zaldaren.ByteString.Bare.EncodingModule.Self.GetMethod("ofMap");
            // The flags let GetMethod find a non-public ToTyped too. Encoding<object> is a closed
            // type, so the handle is for that instantiation, and it is written into Context's
            // static field rather than kept here.
            global::Zaldaren.ByteString.Bare.Context.toTypedMethod = typeof(global::Zaldaren.ByteString.Bare.Encoding<object>).GetMethod("ToTyped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Must stay last: the flag turns to 1 only after every field above and
            // Context.toTypedMethod are set. Volatile.Write keeps those earlier stores from moving
            // after it, so a thread that reads the flag with a volatile read and sees 1 also sees
            // them.
            Volatile.Write(ref global::Zaldaren.ByteString.Bare.Context.staticInitState, 1);
        }
    }
}

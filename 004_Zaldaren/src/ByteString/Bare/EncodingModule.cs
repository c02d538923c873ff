/*
 * Gives every BARE wire type as an Encoding<T> whose Decode takes an ArraySegment and returns
 * either Ok with the value and the bytes left after it, or Error with a message, and whose Encode
 * appends to a List<byte>. Decoders chain by passing each one's leftover segment to the next, and
 * composite encodings (option, list, struct, union, map, transform) hold their inner encodings and
 * defer to them. The public of... properties return instances held by EncodingRegistry, and the
 * ...Erased builders use reflection to call the generic builders for types known only at run time,
 * working through the typed view held in typedValue.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Zaldaren.Bindings;

namespace Zaldaren.ByteString.Bare
{
    /// <summary>
    /// BARE encodings: uint is a LEB128 varint and int its zigzag form, fixed-size integers and
    /// floats are little-endian, string and data are a uint length then the bytes, optional is one
    /// byte 0 or 1 then the value, list and map a uint count then the items, union a uint tag then
    /// the fields of its case, and a struct its fields in order.
    /// </summary>
    public static class EncodingModule
    {
        public static Type Self => EncodingRegistry.EncodingModuleType;
        /// <summary>
        /// Lengths, list counts and union tags are all read through ofUInt, while the matching
        /// writers call WriteVarint directly, so whatever the registry holds for ofUInt fixes how
        /// those prefixes are read.
        /// </summary>
        public static Encoding<Unit> ofUnit => EncodingRegistry.UnitEncoding;
        public static Encoding<BigInteger> ofUBigInteger => EncodingRegistry.BigIntegerEncoding;
        public static Encoding<ulong> ofUInt => EncodingRegistry.UInt64VarintEncoding;
        public static Encoding<BigInteger> ofBigInteger => EncodingRegistry.BigIntegerWireEncoding;
        public static Encoding<long> ofInt => EncodingRegistry.Int64VarintEncoding;
        public static Encoding<byte> ofUInt8 => EncodingRegistry.ByteEncoding;
        public static Encoding<sbyte> ofInt8 => EncodingRegistry.SByteEncoding;
        public static Encoding<bool> ofBool => EncodingRegistry.BoolEncoding;
        public static Encoding<Guid> ofGuid => EncodingRegistry.GuidEncoding;
        public static Encoding<ushort> ofUInt16 => EncodingRegistry.UInt16Encoding;
        public static Encoding<short> ofInt16 => EncodingRegistry.Int16Encoding;
        public static Encoding<uint> ofUInt32 => EncodingRegistry.UInt32Encoding;
        public static Encoding<int> ofInt32 => EncodingRegistry.Int32Encoding;
        public static Encoding<ulong> ofUInt64 => EncodingRegistry.UInt64Encoding;
        public static Encoding<long> ofInt64 => EncodingRegistry.Int64Encoding;
        public static Encoding<float> ofFloat32 => EncodingRegistry.SingleEncoding;
        public static Encoding<double> ofFloat64 => EncodingRegistry.DoubleEncoding;
        public static Encoding<byte[]> ofData => EncodingRegistry.BytesEncoding;
        public static Encoding<string> ofString => EncodingRegistry.StringEncoding;
        public static Encoding<DateTime> ofDateTime => EncodingRegistry.DateTimeEncoding;
        public static Encoding<DateTimeOffset> ofDateTimeOffset => EncodingRegistry.DateTimeOffsetEncoding;

        /// <summary>
        /// Shared message for every decoder that finds fewer bytes than it needs.
        /// </summary>
        internal const string EndOfInput = "Unexpected end of input";

        /// <summary>
        /// The rest segment is where the next decoder starts, so nested decoders chain without
        /// tracking offsets.
        /// </summary>
        internal static FSharpResult<Tuple<T, ArraySegment<byte>>, string> Ok<T>(T value, ArraySegment<byte> rest)
            => FSharpResult<Tuple<T, ArraySegment<byte>>, string>.NewOk(Tuple.Create(value, rest));

        internal static FSharpResult<Tuple<T, ArraySegment<byte>>, string> Error<T>(string message)
            => FSharpResult<Tuple<T, ArraySegment<byte>>, string>.NewError(message);

        /// <summary>
        /// Reads groups of 7 bits, lowest first, until a byte below 0x80 ends the number; there is
        /// no length cap, so the result may exceed 64 bits. Example: 0xAC 0x02 gives 0x2C + (0x02
        /// &lt;&lt; 7) = 44 + 256 = 300, and the rest starts after 0x02. Running out before a final
        /// byte, including on an empty segment, gives EndOfInput.
        /// </summary>
        internal static FSharpResult<Tuple<BigInteger, ArraySegment<byte>>, string> ReadVarint(ArraySegment<byte> inp)
        {
            BigInteger value = BigInteger.Zero;
            for (int i = 0; i < inp.Count; i++)
            {
                value |= (BigInteger)(inp[i] & 0x7F) << (7 * i);
                if (inp[i] < 0x80)
                    return Ok(value, inp.Slice(i + 1));
            }
            return Error<BigInteger>(EndOfInput);
        }

        /// <summary>
        /// Writes the low 7 bits with the continuation bit 0x80 set while the value needs more than
        /// 7 bits: 300 becomes 0xAC, then 300 &gt;&gt; 7 = 2 becomes the final 0x02. The value must
        /// not be negative: the loop is then skipped and the byte conversion of a negative
        /// BigInteger throws OverflowException.
        /// </summary>
        internal static void WriteVarint(List<byte> output, BigInteger value)
        {
            while (value >= 0x80)
            {
                output.Add((byte)((value & 0x7F) | 0x80));
                value >>= 7;
            }
            output.Add((byte)value);
        }

        /// <summary>
        /// Reads a uint length and splits off that many bytes.
        /// </summary>
        internal static FSharpResult<Tuple<ArraySegment<byte>, ArraySegment<byte>>, string> ReadLengthPrefixed(ArraySegment<byte> inp)
        {
            var length = ofUInt.Decode(inp);
            if (length.IsError)
                return Error<ArraySegment<byte>>(length.ErrorValue);
            (ulong count, ArraySegment<byte> rest) = length.ResultValue;
            // Since count is no larger than rest.Count, an int, the int casts that follow keep its
            // value; a declared length past the end of input gives EndOfInput instead of a short
            // slice.
            if ((ulong)rest.Count < count)
                return Error<ArraySegment<byte>>(EndOfInput);
            return Ok(rest.Slice(0, (int)count), rest.Slice((int)count));
        }

        /// <summary>
        /// Decodes one field per encoding, in order, each from the bytes the previous one left. The
        /// first error is returned at once and the fields already read are dropped; an empty
        /// encodings array yields an empty array with the input untouched.
        /// </summary>
        internal static FSharpResult<Tuple<object[], ArraySegment<byte>>, string> DecodeFields(Encoding<object>[] encodings, ArraySegment<byte> inp)
        {
            object[] fields = new object[encodings.Length];
            for (int i = 0; i < encodings.Length; i++)
            {
                var field = encodings[i].Decode(inp);
                if (field.IsError)
                    return Error<object[]>(field.ErrorValue);
                (fields[i], inp) = field.ResultValue;
            }
            return Ok(fields, inp);
        }

        /// <summary>
        /// fields is read by index alongside encodings, so it needs at least as many entries; extra
        /// entries are ignored.
        /// </summary>
        internal static void EncodeFields(List<byte> output, Encoding<object>[] encodings, object[] fields)
        {
            for (int i = 0; i < encodings.Length; i++)
                encodings[i].Encode(output, fields[i]);
        }

        /// <summary>
        /// Base for encodings of a known byte count: subclasses set size and convert exactly that
        /// many bytes, while the base does the bounds check and the slicing.
        /// </summary>
        internal abstract class FixedSize<T> : Encoding<T>
        {
            internal int size;

            internal FixedSize(string name, int size)
            {
                this.name = name;
                this.size = size;
            }

            internal abstract T Read(ReadOnlySpan<byte> bytes);

            internal abstract void Write(Span<byte> bytes, T value);

            public override FSharpResult<Tuple<T, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
                => inp.Count < size ? Error<T>(EndOfInput) : Ok(Read(inp.AsSpan(0, size)), inp.Slice(size));

            public override void Encode(List<byte> output, T value)
            {
                // The buffer starts zeroed, so any bytes Write leaves untouched go out as zero.
                byte[] bytes = new byte[size];
                Write(bytes, value);
                output.AddRange(bytes);
            }
        }

        internal sealed class UnitEncoding : Encoding<Unit>
        {
            public UnitEncoding() { name = "void"; }

            /// <summary>
            /// F# represents unit as null, so Decode returns null and consumes no bytes, and Encode
            /// writes nothing.
            /// </summary>
            public override FSharpResult<Tuple<Unit, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp) => Ok<Unit>(null, inp);

            public override void Encode(List<byte> output, Unit value) { }
        }

        /// <summary>An unsigned BigInteger as a varint of any length.</summary>
        internal sealed class UBigIntegerEncoding : Encoding<BigInteger>
        {
            public UBigIntegerEncoding() { name = "ubigint"; }

            /// <summary>
            /// Unlike UIntEncoding, this keeps every bit of the varint, however long.
            /// </summary>
            public override FSharpResult<Tuple<BigInteger, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp) => ReadVarint(inp);

            /// <summary>
            /// value goes straight to WriteVarint, so a negative value throws there.
            /// </summary>
            public override void Encode(List<byte> output, BigInteger value) => WriteVarint(output, value);
        }

        internal sealed class UIntEncoding : Encoding<ulong>
        {
            public UIntEncoding() { name = "uint"; }

            public override FSharpResult<Tuple<ulong, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
            {
                var result = ReadVarint(inp);
                // Masking with ulong.MaxValue keeps the low 64 bits, so a longer varint decodes to
                // those bits alone: 2^64 + 5 gives 5.
                return result.IsError ? Error<ulong>(result.ErrorValue) : Ok((ulong)(result.ResultValue.Item1 & ulong.MaxValue), result.ResultValue.Item2);
            }

            /// <summary>
            /// ulong widens implicitly to BigInteger, so every ulong fits the varint writer.
            /// </summary>
            public override void Encode(List<byte> output, ulong value) => WriteVarint(output, value);
        }

        internal sealed class IntEncoding : Encoding<long>
        {
            public IntEncoding() { name = "int"; }

            public override FSharpResult<Tuple<long, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
            {
                var result = ofUInt.Decode(inp);
                if (result.IsError)
                    return Error<long>(result.ErrorValue);
                ulong u = result.ResultValue.Item1;
                // Zigzag decode: u >> 1 carries the magnitude and -(u & 1) is all ones for odd u,
                // flipping it. u = 3 gives 1 ^ -1 = -2; u = 4 gives 2 ^ 0 = 2.
                return Ok((long)(u >> 1) ^ -(long)(u & 1), result.ResultValue.Item2);
            }

            /// <summary>
            /// value &gt;&gt; 63 is an arithmetic shift, all ones for negatives, so -2 gives -4 ^
            /// -1 = 3 and 2 gives 4 ^ 0 = 4; small magnitudes of either sign stay short as varints.
            /// </summary>
            public override void Encode(List<byte> output, long value) => ofUInt.Encode(output, (ulong)((value << 1) ^ (value >> 63)));
        }

        internal sealed class UInt8Encoding : FixedSize<byte>
        {
            public UInt8Encoding() : base("u8", 1) { }
            internal override byte Read(ReadOnlySpan<byte> bytes) => bytes[0];
            internal override void Write(Span<byte> bytes, byte value) => bytes[0] = value;
        }

        internal sealed class BoolEncoding : Encoding<bool>
        {
            public BoolEncoding() { name = "bool"; }

            public override FSharpResult<Tuple<bool, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
            {
                if (inp.Count < 1)
                    return Error<bool>(EndOfInput);
                // Bytes other than 0 and 1 are rejected, so each bool has exactly one encoding.
                if (inp[0] > 1)
                    return Error<bool>("Invalid bool value");
                return Ok(inp[0] == 1, inp.Slice(1));
            }

            public override void Encode(List<byte> output, bool value) => output.Add(value ? (byte)1 : (byte)0);
        }

        internal sealed class UInt16Encoding : FixedSize<ushort>
        {
            public UInt16Encoding() : base("u16", 2) { }
            /// <summary>
            /// BinaryPrimitives fixes little-endian order whatever the host's byte order; the
            /// signed and float subclasses below follow the same pattern with their own sizes.
            /// </summary>
            internal override ushort Read(ReadOnlySpan<byte> bytes) => BinaryPrimitives.ReadUInt16LittleEndian(bytes);
            internal override void Write(Span<byte> bytes, ushort value) => BinaryPrimitives.WriteUInt16LittleEndian(bytes, value);
        }

        internal sealed class Int16Encoding : FixedSize<short>
        {
            public Int16Encoding() : base("i16", 2) { }
            internal override short Read(ReadOnlySpan<byte> bytes) => BinaryPrimitives.ReadInt16LittleEndian(bytes);
            internal override void Write(Span<byte> bytes, short value) => BinaryPrimitives.WriteInt16LittleEndian(bytes, value);
        }

        internal sealed class UInt32Encoding : FixedSize<uint>
        {
            public UInt32Encoding() : base("u32", 4) { }
            internal override uint Read(ReadOnlySpan<byte> bytes) => BinaryPrimitives.ReadUInt32LittleEndian(bytes);
            internal override void Write(Span<byte> bytes, uint value) => BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
        }

        internal sealed class Int32Encoding : FixedSize<int>
        {
            public Int32Encoding() : base("i32", 4) { }
            internal override int Read(ReadOnlySpan<byte> bytes) => BinaryPrimitives.ReadInt32LittleEndian(bytes);
            internal override void Write(Span<byte> bytes, int value) => BinaryPrimitives.WriteInt32LittleEndian(bytes, value);
        }

        internal sealed class UInt64Encoding : FixedSize<ulong>
        {
            public UInt64Encoding() : base("u64", 8) { }
            internal override ulong Read(ReadOnlySpan<byte> bytes) => BinaryPrimitives.ReadUInt64LittleEndian(bytes);
            internal override void Write(Span<byte> bytes, ulong value) => BinaryPrimitives.WriteUInt64LittleEndian(bytes, value);
        }

        internal sealed class Int64Encoding : FixedSize<long>
        {
            public Int64Encoding() : base("i64", 8) { }
            internal override long Read(ReadOnlySpan<byte> bytes) => BinaryPrimitives.ReadInt64LittleEndian(bytes);
            internal override void Write(Span<byte> bytes, long value) => BinaryPrimitives.WriteInt64LittleEndian(bytes, value);
        }

        internal sealed class Float32Encoding : FixedSize<float>
        {
            public Float32Encoding() : base("f32", 4) { }
            /// <summary>
            /// The float's raw IEEE 754 bits are written and read, not a text form.
            /// </summary>
            internal override float Read(ReadOnlySpan<byte> bytes) => BinaryPrimitives.ReadSingleLittleEndian(bytes);
            internal override void Write(Span<byte> bytes, float value) => BinaryPrimitives.WriteSingleLittleEndian(bytes, value);
        }

        internal sealed class Float64Encoding : FixedSize<double>
        {
            public Float64Encoding() : base("f64", 8) { }
            internal override double Read(ReadOnlySpan<byte> bytes) => BinaryPrimitives.ReadDoubleLittleEndian(bytes);
            internal override void Write(Span<byte> bytes, double value) => BinaryPrimitives.WriteDoubleLittleEndian(bytes, value);
        }

        internal sealed class DataEncoding : Encoding<byte[]>
        {
            public DataEncoding() { name = "data"; }

            public override FSharpResult<Tuple<byte[], ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
            {
                var result = ReadLengthPrefixed(inp);
                // ToArray copies, so the returned array does not share the input buffer.
                return result.IsError ? Error<byte[]>(result.ErrorValue) : Ok(result.ResultValue.Item1.ToArray(), result.ResultValue.Item2);
            }

            public override void Encode(List<byte> output, byte[] value)
            {
                // The prefix is the byte count, written with WriteVarint rather than through
                // ofUInt.
                WriteVarint(output, value.Length);
                output.AddRange(value);
            }
        }

        internal sealed class StringEncoding : Encoding<string>
        {
            /// <summary>
            /// No byte order mark, and throwOnInvalidBytes set: invalid bytes make GetString throw
            /// DecoderFallbackException, caught below, and a lone surrogate makes GetBytes throw
            /// EncoderFallbackException, which Encode does not catch.
            /// </summary>
            internal static readonly UTF8Encoding Utf8 = new UTF8Encoding(false, true);

            public StringEncoding() { name = "string"; }

            public override FSharpResult<Tuple<string, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
            {
                var result = ReadLengthPrefixed(inp);
                if (result.IsError)
                    return Error<string>(result.ErrorValue);
                try
                {
                    return Ok(Utf8.GetString(result.ResultValue.Item1), result.ResultValue.Item2);
                }
                catch (DecoderFallbackException)
                {
                    return Error<string>("Invalid UTF-8 string");
                }
            }

            public override void Encode(List<byte> output, string value)
            {
                byte[] bytes = Utf8.GetBytes(value);
                // The prefix counts UTF-8 bytes, not chars: "é" is one char but two bytes.
                WriteVarint(output, bytes.Length);
                output.AddRange(bytes);
            }
        }

        internal sealed class DataN : FixedSize<byte[]>
        {
            /// <summary>
            /// Exactly length bytes with no prefix; the name shows the length, e.g. data&lt;16&gt;.
            /// </summary>
            public DataN(int length) : base(string.Format("data<{0}>", length), length) { }
            internal override byte[] Read(ReadOnlySpan<byte> bytes) => bytes.ToArray();
            /// <summary>
            /// A value longer than length throws ArgumentException from CopyTo; a shorter one
            /// leaves the zeroed tail of the buffer.
            /// </summary>
            internal override void Write(Span<byte> bytes, byte[] value) => value.CopyTo(bytes);
        }

        /// <summary>Decodes the zigzag form: even values are non-negative, odd ones negative.</summary>
        internal sealed class ZigzagDecode : FSharpFunc<BigInteger, BigInteger>
        {
            internal static readonly ZigzagDecode Instance = new ZigzagDecode();
            /// <summary>
            /// u = 4 gives 2; u = 3 gives -((3 + 1) &gt;&gt; 1) = -2. Same mapping as IntEncoding
            /// but on BigInteger, so there is no 64-bit limit.
            /// </summary>
            public override BigInteger Invoke(BigInteger u) => u.IsEven ? u >> 1 : -((u + 1) >> 1);
        }

        internal sealed class ZigzagEncode : FSharpFunc<BigInteger, BigInteger>
        {
            internal static readonly ZigzagEncode Instance = new ZigzagEncode();
            /// <summary>
            /// s = -2 gives -(-4) - 1 = 3 and s = 2 gives 4, the inverse of ZigzagDecode.
            /// </summary>
            public override BigInteger Invoke(BigInteger s) => s.Sign >= 0 ? s << 1 : -(s << 1) - 1;
        }

        internal sealed class ByteToSByte : FSharpFunc<byte, sbyte>
        {
            internal static readonly ByteToSByte Instance = new ByteToSByte();
            /// <summary>
            /// Reinterprets the bits: byte 255 becomes sbyte -1, and SByteToByte maps it back.
            /// </summary>
            public override sbyte Invoke(byte b) => unchecked((sbyte)b);
        }

        internal sealed class SByteToByte : FSharpFunc<sbyte, byte>
        {
            internal static readonly SByteToByte Instance = new SByteToByte();
            public override byte Invoke(sbyte b) => unchecked((byte)b);
        }

        internal sealed class BytesToGuid : FSharpFunc<byte[], Guid>
        {
            internal static readonly BytesToGuid Instance = new BytesToGuid();
            /// <summary>
            /// The array must hold 16 bytes or the Guid constructor throws; the byte order is the
            /// one ToByteArray produces, so the two converters round-trip.
            /// </summary>
            public override Guid Invoke(byte[] bytes) => new Guid(bytes);
        }

        internal sealed class GuidToBytes : FSharpFunc<Guid, byte[]>
        {
            internal static readonly GuidToBytes Instance = new GuidToBytes();
            public override byte[] Invoke(Guid guid) => guid.ToByteArray();
        }

        internal sealed class ParseDateTime : FSharpFunc<string, DateTime>
        {
            internal static readonly ParseDateTime Instance = new ParseDateTime();
            /// <summary>
            /// RoundtripKind with the "o" text from FormatDateTime keeps DateTime.Kind across a
            /// round trip: a trailing Z comes back as Utc.
            /// </summary>
            public override DateTime Invoke(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        internal sealed class FormatDateTime : FSharpFunc<DateTime, string>
        {
            internal static readonly FormatDateTime Instance = new FormatDateTime();
            public override string Invoke(DateTime value) => value.ToString("o", CultureInfo.InvariantCulture);
        }

        internal sealed class ParseDateTimeOffset : FSharpFunc<string, DateTimeOffset>
        {
            internal static readonly ParseDateTimeOffset Instance = new ParseDateTimeOffset();
            public override DateTimeOffset Invoke(string text) => DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        internal sealed class FormatDateTimeOffset : FSharpFunc<DateTimeOffset, string>
        {
            internal static readonly FormatDateTimeOffset Instance = new FormatDateTimeOffset();
            public override string Invoke(DateTimeOffset value) => value.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// decode runs only after inner succeeds; exceptions thrown by decode or encode are not
        /// turned into Error results and propagate to the caller.
        /// </summary>
        internal sealed class Transform<TWire, T> : Encoding<T>
        {
            internal FSharpFunc<TWire, T> decode;
            internal FSharpFunc<T, TWire> encode;
            internal Encoding<TWire> inner;

            public override FSharpResult<Tuple<T, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
            {
                var result = inner.Decode(inp);
                return result.IsError ? Error<T>(result.ErrorValue) : Ok(decode.Invoke(result.ResultValue.Item1), result.ResultValue.Item2);
            }

            public override void Encode(List<byte> output, T value) => inner.Encode(output, encode.Invoke(value));
        }

        internal sealed class Optional<T> : Encoding<FSharpOption<T>>
        {
            internal Encoding<T> some;

            public override FSharpResult<Tuple<FSharpOption<T>, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
            {
                if (inp.Count < 1)
                    return Error<FSharpOption<T>>(EndOfInput);
                // Tag 0 gives None and consumes only that byte; tag 1 is followed by the value;
                // any other tag is an error.
                if (inp[0] == 0)
                    return Ok(FSharpOption<T>.None, inp.Slice(1));
                if (inp[0] > 1)
                    return Error<FSharpOption<T>>("Invalid option tag");
                var result = some.Decode(inp.Slice(1));
                return result.IsError ? Error<FSharpOption<T>>(result.ErrorValue) : Ok(FSharpOption<T>.Some(result.ResultValue.Item1), result.ResultValue.Item2);
            }

            public override void Encode(List<byte> output, FSharpOption<T> value)
            {
                // F# represents None as null, so a null value is written as tag 0 with no payload.
                output.Add(value == null ? (byte)0 : (byte)1);
                if (value != null)
                    some.Encode(output, value.Value);
            }
        }

        /// <summary>A list: a uint count then the items, or exactly length items when length is not negative.</summary>
        internal sealed class Items<T> : Encoding<T[]>
        {
            internal Encoding<T> item;
            internal int length;

            public override FSharpResult<Tuple<T[], ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
            {
                // A non-negative length fixes the count; -1, set by ofArray, means the count is
                // read from the input instead.
                ulong count = (ulong)length;
                if (length < 0)
                {
                    var counted = ofUInt.Decode(inp);
                    if (counted.IsError)
                        return Error<T[]>(counted.ErrorValue);
                    (count, inp) = counted.ResultValue;
                }
                // Items are added one by one, so a count read from input never sizes an allocation
                // up front; a count larger than the input holds fails once an item runs out of
                // bytes.
                var items = new List<T>();
                for (ulong i = 0; i < count; i++)
                {
                    var result = item.Decode(inp);
                    if (result.IsError)
                        return Error<T[]>(result.ErrorValue);
                    items.Add(result.ResultValue.Item1);
                    inp = result.ResultValue.Item2;
                }
                return Ok(items.ToArray(), inp);
            }

            public override void Encode(List<byte> output, T[] value)
            {
                // The fixed form writes no count; the reader takes length items by position alone.
                if (length < 0)
                    WriteVarint(output, value.Length);
                foreach (T x in value)
                    item.Encode(output, x);
            }
        }

        internal sealed class Struct<T> : Encoding<T>
        {
            /// <summary>
            /// reader splits a value into fields for Encode and constructor rebuilds one from
            /// decoded fields; both must follow the order of encodings.
            /// </summary>
            internal FSharpFunc<T, object[]> reader;
            internal FSharpFunc<object[], T> constructor;
            internal Encoding<object>[] encodings;

            public override FSharpResult<Tuple<T, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
            {
                var result = DecodeFields(encodings, inp);
                return result.IsError ? Error<T>(result.ErrorValue) : Ok(constructor.Invoke(result.ResultValue.Item1), result.ResultValue.Item2);
            }

            public override void Encode(List<byte> output, T value) => EncodeFields(output, encodings, reader.Invoke(value));
        }

        internal sealed class Union<T> : Encoding<T>
        {
            internal FSharpFunc<T, int> tagReader;
            /// <summary>
            /// Each case is keyed by its tag and holds the field encodings, a reader splitting a
            /// value into fields, and a constructor rebuilding it.
            /// </summary>
            internal FSharpMap<int, Tuple<Encoding<object>[], FSharpFunc<T, object[]>, FSharpFunc<object[], T>>> cases;

            public override FSharpResult<Tuple<T, ArraySegment<byte>>, string> Decode(ArraySegment<byte> inp)
            {
                var tag = ofUInt.Decode(inp);
                if (tag.IsError)
                    return Error<T>(tag.ErrorValue);
                // Tags above int.MaxValue cannot be map keys, so they and tags absent from cases
                // both give Invalid union tag; the cast runs only after the range check.
                if (tag.ResultValue.Item1 > int.MaxValue || !cases.TryGetValue((int)tag.ResultValue.Item1, out var unionCase))
                    return Error<T>("Invalid union tag");
                var result = DecodeFields(unionCase.Item1, tag.ResultValue.Item2);
                return result.IsError ? Error<T>(result.ErrorValue) : Ok(unionCase.Item3.Invoke(result.ResultValue.Item1), result.ResultValue.Item2);
            }

            public override void Encode(List<byte> output, T value)
            {
                int tag = tagReader.Invoke(value);
                // Indexing the F# map throws KeyNotFoundException when tagReader returns a tag
                // with no case.
                var unionCase = cases[tag];
                // The tag goes out before the fields, mirroring Decode, which needs the tag to
                // choose the case's field encodings.
                WriteVarint(output, tag);
                EncodeFields(output, unionCase.Item1, unionCase.Item2.Invoke(value));
            }
        }

        /// <summary>
        /// Reads values of T through inner, turning them with decode, and writes them back through
        /// encode.
        /// </summary>
        public static Encoding<T> transform<TWire, T>(string name, FSharpFunc<TWire, T> decode, FSharpFunc<T, TWire> encode, Encoding<TWire> inner)
            => new Transform<TWire, T> { name = name, decode = decode, encode = encode, inner = inner };

        public static Encoding<byte[]> ofDataN(int length) => new DataN(length);

        /// <summary>
        /// Enum.ToObject does not check the number against the enum's named members, so any decoded
        /// uint becomes a value; the encoding's name is the enum's bare type name.
        /// </summary>
        public static Encoding<T> ofEnum<T>()
            => transform(typeof(T).Name, FuncConvert.FromFunc((ulong u) => (T)Enum.ToObject(typeof(T), u)), FuncConvert.FromFunc((T value) => Convert.ToUInt64(value)), ofUInt);

        public static Encoding<FSharpOption<T>> ofOption<T>(Encoding<T> encoding)
            => new Optional<T> { name = string.Format("optional<{0}>", encoding.name), some = encoding };

        /// <summary>
        /// The name carries the fixed count, e.g. list&lt;u8&gt;[4].
        /// </summary>
        public static Encoding<T[]> ofArrayN<T>(int length, Encoding<T> encoding)
            => new Items<T> { name = string.Format("list<{0}>[{1}]", encoding.name, length), item = encoding, length = length };

        public static Encoding<T[]> ofArray<T>(Encoding<T> encoding)
            => new Items<T> { name = string.Format("list<{0}>", encoding.name), item = encoding, length = -1 };

        public static Encoding<FSharpList<T>> ofListN<T>(int length, Encoding<T> encoding)
            => asList(ofArrayN(length, encoding));

        public static Encoding<FSharpList<T>> ofList<T>(Encoding<T> encoding) => asList(ofArray(encoding));

        /// <summary>
        /// The list view reuses the array encoding's name and converts with ListModule.OfArray and
        /// ToArray around it.
        /// </summary>
        internal static Encoding<FSharpList<T>> asList<T>(Encoding<T[]> items)
            => transform(items.name, FuncConvert.FromFunc<T[], FSharpList<T>>(ListModule.OfArray), FuncConvert.FromFunc<FSharpList<T>, T[]>(ListModule.ToArray), items);

        public static Encoding<IEnumerable<T>> ofSeqN<T>(int length, Encoding<T> encoding)
            => asSeq(ofArrayN(length, encoding));

        public static Encoding<IEnumerable<T>> ofSeq<T>(Encoding<T> encoding) => asSeq(ofArray(encoding));

        /// <summary>
        /// Decode returns the decoded array itself as the sequence; Encode copies any sequence into
        /// an array first.
        /// </summary>
        internal static Encoding<IEnumerable<T>> asSeq<T>(Encoding<T[]> items)
            => transform(items.name, FuncConvert.FromFunc<T[], IEnumerable<T>>(array => array), FuncConvert.FromFunc<IEnumerable<T>, T[]>(Enumerable.ToArray), items);

        /// <summary>A uint count, then each key followed by its value.</summary>
        public static Encoding<FSharpMap<TKey, TValue>> ofMap<TKey, TValue>(Encoding<TKey> keys, Encoding<TValue> values)
        {
            // Each entry is a two-field struct, key then value, each through its erased encoding.
            var pair = ofTuple(
                string.Format("{0} * {1}", keys.name, values.name),
                FuncConvert.FromFunc((Tuple<TKey, TValue> kv) => new object[] { kv.Item1, kv.Item2 }),
                FuncConvert.FromFunc((object[] kv) => Tuple.Create((TKey)kv[0], (TValue)kv[1])),
                new[] { keys.ToErased(), values.ToErased() });
            // Map.toArray yields entries in ascending key order, so equal maps encode to equal
            // bytes; on decode, Map.ofArray lets a later duplicate key replace an earlier one.
            return transform(
                string.Format("map<{0}><{1}>", keys.name, values.name),
                FuncConvert.FromFunc<Tuple<TKey, TValue>[], FSharpMap<TKey, TValue>>(MapModule.OfArray),
                FuncConvert.FromFunc<FSharpMap<TKey, TValue>, Tuple<TKey, TValue>[]>(MapModule.ToArray),
                ofArray(pair));
        }

        public static Encoding<T> ofTuple<T>(string name, FSharpFunc<T, object[]> reader, FSharpFunc<object[], T> constructor, Encoding<object>[] encodings)
            => new Struct<T> { name = name, reader = reader, constructor = constructor, encodings = encodings };

        public static Encoding<T> ofUnion<T>(string name, FSharpFunc<T, int> tagReader, FSharpMap<int, Tuple<Encoding<object>[], FSharpFunc<T, object[]>, FSharpFunc<object[], T>>> cases)
            => new Union<T> { name = name, tagReader = tagReader, cases = cases };

        /// <summary>The value type of the typed view of an erased encoding.</summary>
        internal static Type typedValueType(Encoding<object> encoding)
            => (Type)encoding.typedValue.GetType().GetMethod("GetValueType").Invoke(encoding.typedValue, null);

        /// <summary>
        /// Calls ToErased by reflection, because the encoding's type parameter is known only at run
        /// time.
        /// </summary>
        internal static Encoding<object> erase(object encoding)
            => (Encoding<object>)encoding.GetType().GetMethod("ToErased").Invoke(encoding, null);

        /// <summary>
        /// ofEnum&lt;T&gt; takes no arguments, so only the enum type is supplied.
        /// </summary>
        public static Encoding<object> ofEnumErased(Type typ)
            => erase(EncodingRegistry.OfEnumMethod.MakeGenericMethod(typ).Invoke(null, null));

        /// <summary>
        /// Each Erased builder gets the inner value type from typedValueType, which calls
        /// GetValueType on typedValue by reflection, closes the generic builder over it and passes
        /// typedValue as the typed encoding it needs; for an erased encoding whose value type is
        /// int, ofArrayErased calls ofArray&lt;int&gt;. Exceptions from the builder arrive wrapped
        /// in TargetInvocationException.
        /// </summary>
        public static Encoding<object> ofOptionErased(Encoding<object> encoding)
            => erase(EncodingRegistry.OfOptionMethod.MakeGenericMethod(typedValueType(encoding)).Invoke(null, new[] { encoding.typedValue }));

        public static Encoding<object> ofArrayErased(Encoding<object> encoding)
            => erase(EncodingRegistry.OfArrayMethod.MakeGenericMethod(typedValueType(encoding)).Invoke(null, new[] { encoding.typedValue }));

        public static Encoding<object> ofListErased(Encoding<object> encoding)
            => erase(EncodingRegistry.OfListMethod.MakeGenericMethod(typedValueType(encoding)).Invoke(null, new[] { encoding.typedValue }));

        public static Encoding<object> ofSeqErased(Encoding<object> encoding)
            => erase(EncodingRegistry.OfSeqMethod.MakeGenericMethod(typedValueType(encoding)).Invoke(null, new[] { encoding.typedValue }));

        public static Encoding<object> ofMapErased(Encoding<object> keys, Encoding<object> values)
            => erase(EncodingRegistry.OfMapMethod.MakeGenericMethod(typedValueType(keys), typedValueType(values)).Invoke(null, new[] { keys.typedValue, values.typedValue }));
    }
}

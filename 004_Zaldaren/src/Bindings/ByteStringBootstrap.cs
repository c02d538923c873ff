/*
 * Builds the shared empty ByteString and the encoding Context that ByteString uses, in a static
 * constructor that runs once per process, and marks each stage in ByteString.staticInitState. The
 * nested classes are F# function objects: converters between byte arrays and ByteString for the
 * encoding, byte predicates and bitwise operators, folders that feed bytes into
 * ByteString.popcount, and a rotating hash step. Each stateless one is kept in a static Instance
 * field, so callers reuse one object instead of allocating a closure on every call.
 */
using System;
using System.Threading;
using Microsoft.FSharp.Core;

#nullable enable

namespace Zaldaren.Bindings;

using Zaldaren.ByteString;
using Zaldaren.ByteString.Bare;

/// Sets up the shared empty `ByteString` and the encoding context that
/// converts between `ByteString` and raw byte arrays.
internal static class ByteStringBootstrap
{
    static ByteStringBootstrap()
    {
        ByteString.empty = new ByteString(Array.Empty<byte>());
        // Volatile.Write keeps the store of empty ahead of the state value 3, so a thread that
        // reads 3 with a volatile read also sees empty.
        Volatile.Write(ref ByteString.staticInitState, 3);
        // The encoding is named "bytes" and is built on the raw-array encoding ofData.
        // ToByteStringFunc converts on the way in and ToBytesFunc on the way out.
        Encoding<ByteString> encoding = EncodingModule.transform<byte[], ByteString>("bytes", ToByteStringFunc.Instance, ToBytesFunc.Instance, EncodingModule.ofData);
        Context context = new Context(null);
        context.AddEncoding<ByteString>(encoding);
        ByteString.context = context;
        // State 4 is written only after context has been assigned.
        Volatile.Write(ref ByteString.staticInitState, 4);
    }

    internal sealed class ToByteStringFunc : FSharpFunc<byte[], ByteString>
    {
        internal static readonly ToByteStringFunc Instance = new ToByteStringFunc();

        public override ByteString Invoke(byte[] raw) => ByteString.Unsafe(raw);
    }

    internal sealed class ToBytesFunc : FSharpFunc<ByteString, byte[]>
    {
        internal static readonly ToBytesFunc Instance = new ToBytesFunc();

        public override byte[] Invoke(ByteString bytes) => bytes.UnsafeBuffer;
    }

    internal sealed class IsNonZeroByte : FSharpFunc<byte, bool>
    {
        internal static readonly IsNonZeroByte Instance = new IsNonZeroByte();

        public override bool Invoke(byte y) => y != 0;
    }

    internal sealed class PopCountAccumulator : OptimizedClosures.FSharpFunc<int, byte, int>
    {
        internal static readonly PopCountAccumulator Instance = new PopCountAccumulator();

        public override int Invoke(int acc, byte b) => ByteString.popcount(acc, b);
    }

    internal sealed class BitwiseAndOp : OptimizedClosures.FSharpFunc<byte, byte, byte>
    {
        internal static readonly BitwiseAndOp Instance = new BitwiseAndOp();

        public override byte Invoke(byte x, byte y) => (byte)(x & y);
    }

    internal sealed class BitwiseOrOp : OptimizedClosures.FSharpFunc<byte, byte, byte>
    {
        internal static readonly BitwiseOrOp Instance = new BitwiseOrOp();

        public override byte Invoke(byte x, byte y) => (byte)(x | y);
    }

    internal sealed class BitwiseXorOp : OptimizedClosures.FSharpFunc<byte, byte, byte>
    {
        internal static readonly BitwiseXorOp Instance = new BitwiseXorOp();

        public override byte Invoke(byte x, byte y) => (byte)(x ^ y);
    }

    internal sealed class PopCountFolder : OptimizedClosures.FSharpFunc<int, byte, int>
    {
        internal static readonly PopCountFolder Instance = new PopCountFolder();

        public override int Invoke(int acc, byte b) => ByteString.popcount(acc, b);
    }

    internal sealed class PopCountReducer : OptimizedClosures.FSharpFunc<int, byte, int>
    {
        internal static readonly PopCountReducer Instance = new PopCountReducer();

        public override int Invoke(int acc, byte b) => ByteString.popcount(acc, b);
    }

    internal sealed class XorPopCountClosure : OptimizedClosures.FSharpFunc<int, int, int>
    {
        public ByteString first;
        public ByteString second;
        public int offsetA;
        public int offsetB;

        internal XorPopCountClosure(ByteString first, ByteString second, int offsetA, int offsetB)
        {
            this.first = first;
            this.second = second;
            this.offsetA = offsetA;
            this.offsetB = offsetB;
        }

        /// <summary>
        /// idx counts from zero for both buffers, so byte offsetA+idx of first is paired with byte
        /// offsetB+idx of second. Their XOR has a 1 bit exactly where the two bytes differ, and
        /// that byte goes to popcount along with the running total acc. Both offsets plus idx must
        /// stay inside their buffers.
        /// </summary>
        public override int Invoke(int acc, int idx)
            => ByteString.popcount(acc, (byte)(first.buffer[offsetA + idx] ^ second.buffer[offsetB + idx]));
    }

    internal sealed class ByteEqualityOp : OptimizedClosures.FSharpFunc<byte, byte, bool>
    {
        internal static readonly ByteEqualityOp Instance = new ByteEqualityOp();

        public override bool Invoke(byte x, byte y) => x == y;
    }

    internal sealed class RotateXorHashOp : OptimizedClosures.FSharpFunc<int, byte, int>
    {
        internal static readonly RotateXorHashOp Instance = new RotateXorHashOp();

        /// <summary>
        /// Shifts acc left by one byte and ORs in its old top byte XORed with b. Example: acc
        /// 0x01000000 and b 0x05 give 0x00000000 | (0x01 ^ 0x05) = 0x04.
        /// </summary>
        public override int Invoke(int acc, byte b) => (acc << 8) | ((acc >> 24) ^ b);
    }

    internal sealed class IsNonZeroInt : FSharpFunc<int, bool>
    {
        internal static readonly IsNonZeroInt Instance = new IsNonZeroInt();

        public override bool Invoke(int y) => y != 0;
    }

    internal sealed class BitMaskPredicate : FSharpFunc<int, bool>
    {
        public byte mask;

        internal BitMaskPredicate(byte mask)
        {
            this.mask = mask;
        }

        /// <summary>
        /// i is 1-based, so i 1 tests bit 0 and i 8 tests bit 7, and &amp; 7 wraps i 9 back to bit
        /// 0. Example: with mask 0b00000101, i 1 is true, i 2 is false and i 3 is true.
        /// </summary>
        public override bool Invoke(int i) => ((mask >> ((i - 1) & 7)) & 1) != 0;
    }
}

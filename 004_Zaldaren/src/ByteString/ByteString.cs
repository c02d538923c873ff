using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Zaldaren.Bindings;

namespace Zaldaren.ByteString
{
    /// <summary>
    /// An immutable string of bytes. The shared empty value and the encoding context are set by
    /// ByteStringBootstrap, which the static constructor runs.
    /// </summary>
    public class ByteString
    {
        internal static ByteString empty;
        internal static Bare.Context context;
        internal static int staticInitState;

        internal byte[] buffer;

        static ByteString()
        {
            RuntimeHelpers.RunClassConstructor(typeof(ByteStringBootstrap).TypeHandle);
        }

        private ByteString()
        {
        }

        /// <summary>
        /// Copies the array, so later changes to it do not reach this value.
        /// </summary>
        public ByteString(byte[] bytes)
        {
            buffer = (byte[])bytes.Clone();
        }

        public static ByteString Empty => empty;

        public static Bare.Context Context => context;

        /// <summary>
        /// Wraps the array without copying it.
        /// </summary>
        public static ByteString Unsafe(byte[] bytes) => new ByteString { buffer = bytes };

        public byte[] UnsafeBuffer => buffer;

        /// <summary>
        /// Copies count bytes from offset; None reads from 0 and to the end of the array.
        /// </summary>
        public static ByteString FromArray(byte[] array, FSharpOption<int> offset, FSharpOption<int> count)
        {
            int start = offset == null ? 0 : offset.Value;
            int length = count == null ? array.Length - start : count.Value;
            byte[] bytes = new byte[length];
            Array.Copy(array, start, bytes, 0, length);
            return Unsafe(bytes);
        }

        internal static int popcount(int acc, byte b) => acc + BitOperations.PopCount(b);

        public bool IsZero => !ArrayModule.Exists(ByteStringBootstrap.IsNonZeroByte.Instance, buffer);

        public int PopCount => ArrayModule.Fold(ByteStringBootstrap.PopCountAccumulator.Instance, 0, buffer);

        public ByteString And(ByteString other) => Unsafe(ArrayModule.Map2(ByteStringBootstrap.BitwiseAndOp.Instance, buffer, other.buffer));

        public ByteString Or(ByteString other) => Unsafe(ArrayModule.Map2(ByteStringBootstrap.BitwiseOrOp.Instance, buffer, other.buffer));

        public ByteString Xor(ByteString other) => Unsafe(ArrayModule.Map2(ByteStringBootstrap.BitwiseXorOp.Instance, buffer, other.buffer));

        /// <summary>
        /// Counts the bits that differ between count bytes of a from offsetA and of b from offsetB.
        /// </summary>
        public static int HammingDistance(ByteString a, int offsetA, ByteString b, int offsetB, int count)
        {
            var closure = new ByteStringBootstrap.XorPopCountClosure(a, b, offsetA, offsetB);
            return SeqModule.Fold(closure, 0, Operators.OperatorIntrinsics.RangeInt32(0, 1, count - 1));
        }

        public override bool Equals(object obj)
            => obj is ByteString other
               && other.buffer.Length == buffer.Length
               && ArrayModule.ForAll2(ByteStringBootstrap.ByteEqualityOp.Instance, buffer, other.buffer);

        public override int GetHashCode() => ArrayModule.Fold(ByteStringBootstrap.RotateXorHashOp.Instance, 0, buffer);
    }
}

/*
 * Sets the nonce and tag lengths of AesCcmBox and AesGcmBox once from the AesCcm and AesGcm size
 * tables, marking each step in staticInitState. It also holds helpers for the symmetric boxes:
 * building a box from a cipher/keyed-hash name, reading a CryptoStream until a segment or tag is
 * full, and F# function objects for byte folding and for filtering nonce sizes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Zaldaren.Security.Cryptography;

#nullable enable

namespace Zaldaren.Bindings;

internal static class CipherHelpers
{
    static CipherHelpers()
    {
        AesCcmBox.ivLength = LargestNonceSize(AesCcm.NonceByteSizes, FitsBlockPredicate.Instance);
        // Each state value is published only after the length it follows has been stored.
        Volatile.Write(ref AesCcmBox.staticInitState, 1);
        AesCcmBox.tagLength = AesCcm.TagByteSizes.MaxSize;
        Volatile.Write(ref AesCcmBox.staticInitState, 2);
        AesGcmBox.ivLength = LargestNonceSize(AesGcm.NonceByteSizes, FitsBlockPredicateGcm.Instance);
        Volatile.Write(ref AesGcmBox.staticInitState, 1);
        AesGcmBox.tagLength = AesGcm.TagByteSizes.MaxSize;
        Volatile.Write(ref AesGcmBox.staticInitState, 2);
    }

    /// Picks the largest supported nonce size that still leaves room for a
    /// 32-bit counter inside a 16-byte block.
    private static int LargestNonceSize(KeySizes sizes, FSharpFunc<int, bool> fits)
    {
        // Lists sizes from MinSize to MaxSize in steps of SkipSize and keeps the ascending prefix
        // that fits. Example: 7 to 13 in steps of 1 keeps 7 through 12, because 13 + 4 > 16, so
        // the result is 12. If MinSize already fails, the list is empty and ListModule.Max throws.
        FSharpList<int> candidates = ListModule.TakeWhile(fits, SeqModule.ToList(Operators.OperatorIntrinsics.RangeInt32(sizes.MinSize, sizes.SkipSize, sizes.MaxSize)));
        return ListModule.Max(candidates);
    }

    /// Creates a symmetric box from a composite name of the form
    /// `cipher/keyedhash`.
    internal static SymmetricBox CreateFromComposite(String name, Unit unitVar)
    {
        // Splits only at the first slash: for "a/b/c" the cipher name is "a" and "b/c" goes to
        // createKeyedHash.
        var ss = name.IndexOf('/');
        if (ss >= 0) {
            var salg = Algorithm.createSymmetric(name.Substring(0, ss));
            var hash = Algorithm.createKeyedHash(name.Substring(ss + 1));
            return new SymmetricBoxManaged(salg, hash);
        }
        else {
            // No subcomposition for inner or outer auth method available
            throw new ArgumentException("Invalid composite algorithm name", "name");
        }
    }

    internal static void ReadFullSegment(ArraySegment<byte> output, CryptoStream src, CryptoStream @out, Int32 offset, Int32 count) {
        // offset indexes output.Array directly, and count must equal the bytes left before the
        // segment ends. Example: for a segment at 4 with length 10, a read of 6 leaves offset 10
        // and count 4, and a read of 4 ends the loop at 14. A read that returns nothing before the
        // end throws.
        while (offset < output.Offset + output.Count) {
            Int32 read = src.Read(output.Array!, offset, count);
            if (read <= 0) throw new EndOfStreamException();
            @out.Write(output.Array!, offset, read);
            offset += read;
            count -= read;
        }
    }

    internal static void ReadFullTag(Byte[] tag, CryptoStream src, Int32 offset) {
        // The tag bytes are only collected here and are not copied to another stream.
        while (offset < tag.Length) {
            Int32 read = src.Read(tag, offset, tag.Length - offset);
            if (read <= 0) throw new EndOfStreamException();
            offset += read;
        }
    }

    internal sealed class CombineBytesOp : OptimizedClosures.FSharpFunc<byte, byte, byte, byte>
    {
        internal static readonly CombineBytesOp Instance = new CombineBytesOp();

        /// <summary>
        /// When folded over byte pairs, the result stays 0 only if every pair matched, and every
        /// pair is visited whatever came before.
        /// </summary>
        public override byte Invoke(byte acc, byte a, byte b) => (byte)(acc | (a ^ b));
    }

    internal sealed class FitsBlockPredicate : FSharpFunc<int, bool>
    {
        internal static readonly FitsBlockPredicate Instance = new FitsBlockPredicate();

        /// <summary>
        /// sizeof(int) stands for the 4 counter bytes, so only sizes up to 12 pass.
        /// </summary>
        public override bool Invoke(int size) => size + sizeof(int) <= 16;
    }

    internal sealed class FitsBlockPredicateGcm : FSharpFunc<int, bool>
    {
        internal static readonly FitsBlockPredicateGcm Instance = new FitsBlockPredicateGcm();

        public override bool Invoke(int size) => size + sizeof(int) <= 16;
    }
}

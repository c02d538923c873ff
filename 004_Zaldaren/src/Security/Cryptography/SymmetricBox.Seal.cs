/*
 * Authenticated boxes that derive keys from a pre-key with HKDF-SHA256 over Salt, then seal
 * plaintext into ciphertext plus tag and open it again. The managed box pairs a counter-mode
 * cipher with a keyed hash, encrypt-then-MAC, while the CCM and GCM boxes hold an AES object
 * rebuilt on every re-key. SetPreKey comes first, and Seal and Open need the same IV, since the
 * counter and the tag both start from it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Microsoft.FSharp.Collections;
using Zaldaren.Bindings;

namespace Zaldaren.Security.Cryptography
{
    public abstract partial class SymmetricBox
    {
        public void Dispose()
        {
            Clear();
        }
    }

    public partial class SymmetricBoxManaged
    {
        /// <summary>
        /// The IV is one cipher block less the 4 counter bytes; the tag is the whole keyed hash.
        /// </summary>
        public SymmetricBoxManaged(SymmetricAlgorithm senc, KeyedHashAlgorithm hmac)
        {
            this.senc = senc;
            this.hmac = hmac;
            sencKeyLength = senc.KeySize / 8;
            hmacKeyLength = hmac.HashSize / 8;
            // For AES the 16-byte block leaves a 12-byte IV, and the last 4 bytes are the counter
            // that CTRModeTransform increments.
            ivLength = senc.BlockSize / 8 - 4;
            tagLength = hmac.HashSize / 8;
        }

        public override void SetPreKey(byte[] key)
        {
            // One HKDF output is split: with AES-256 and HMACSHA256, 64 bytes give 32 for
            // encryption and the next 32 for authentication.
            byte[] keys = HKDF.DeriveKey(HashAlgorithmName.SHA256, key, sencKeyLength + hmacKeyLength, Salt);
            EncryptionKey = keys.AsSpan(0, sencKeyLength).ToArray();
            AuthenticationKey = keys.AsSpan(sencKeyLength).ToArray();
        }

        /// <summary>
        /// Encrypt-then-MAC: the output is the CTR ciphertext followed by the keyed hash of the IV
        /// and the ciphertext, cut to tagLength.
        /// </summary>
        public override void Seal(ArraySegment<byte> output, ArraySegment<byte> input)
        {
            // The ciphertext fills output at input's length and the tag follows it, so output
            // needs input.Count plus tagLength bytes.
            var body = new ArraySegment<byte>(output.Array, output.Offset, input.Count);
            using (var ctr = new Algorithm.CTRModeTransform(senc))
            using (var src = new CryptoStream(new MemoryStream(input.Array, input.Offset, input.Count), ctr, CryptoStreamMode.Read))
            using (var mac = new CryptoStream(Stream.Null, hmac, CryptoStreamMode.Write)) {
                // The IV is hashed first so the tag covers it; hmac.Hash is complete only after
                // FlushFinalBlock, so it is read after this block.
                mac.Write(IV);
                CipherHelpers.ReadFullSegment(body, src, mac, body.Offset, body.Count);
                mac.FlushFinalBlock();
            }
            Array.Copy(hmac.Hash, 0, output.Array, output.Offset + input.Count, tagLength);
        }

        /// <summary>
        /// Checks the tag over the IV and the ciphertext before anything is decrypted, and throws
        /// CryptographicException on a mismatch.
        /// </summary>
        public override void Open(ArraySegment<byte> output, ArraySegment<byte> input)
        {
            int ciphertextLength = input.Count - tagLength;
            using (var mac = new CryptoStream(Stream.Null, hmac, CryptoStreamMode.Write)) {
                mac.Write(IV);
                mac.Write(input.Array, input.Offset, ciphertextLength);
                mac.FlushFinalBlock();
            }
            byte[] expected = hmac.Hash.AsSpan(0, tagLength).ToArray();
            byte[] tag = input.Slice(ciphertextLength, tagLength).ToArray();
            // Each byte pair is folded into one value, and any nonzero result counts as a
            // mismatch, so nothing is decrypted for a bad tag.
            if (ArrayModule.Fold2(CipherHelpers.CombineBytesOp.Instance, (byte)0, expected, tag) != 0)
                throw new CryptographicException("Authentication tag mismatch");
            // A fresh transform restarts the counter from the IV, so it produces the same
            // keystream Seal used.
            using (var ctr = new Algorithm.CTRModeTransform(senc))
            using (var dst = new CryptoStream(new MemoryStream(output.Array, output.Offset, output.Count), ctr, CryptoStreamMode.Write))
                dst.Write(input.Array, input.Offset, ciphertextLength);
        }
    }

    public partial class AesCcmBox
    {
        internal static int staticInitState;

        /// <summary>
        /// CipherHelpers' static constructor sets ivLength and tagLength, so it runs before the
        /// first box is made.
        /// </summary>
        static AesCcmBox()
        {
            RuntimeHelpers.RunClassConstructor(typeof(CipherHelpers).TypeHandle);
        }

        public AesCcmBox()
        {
            iv = new byte[ivLength];
        }

        public override void SetPreKey(byte[] key)
        {
            byte[] k = HKDF.DeriveKey(HashAlgorithmName.SHA256, key, 32, Salt);
            // The previous object, absent on the first call, is disposed before a new one takes
            // the freshly derived 32-byte key.
            impl?.Dispose();
            impl = new AesCcm(k);
        }
    }

    public partial class AesGcmBox
    {
        internal static int staticInitState;

        static AesGcmBox()
        {
            RuntimeHelpers.RunClassConstructor(typeof(CipherHelpers).TypeHandle);
        }

        public AesGcmBox()
        {
            iv = new byte[ivLength];
        }

        public override void SetPreKey(byte[] key)
        {
            byte[] k = HKDF.DeriveKey(HashAlgorithmName.SHA256, key, 32, Salt);
            impl?.Dispose();
            // The GCM object uses the box's tagLength as its tag size.
            impl = new AesGcm(k, tagLength);
        }
    }
}

/*
 * Offers authenticated symmetric encryption behind the abstract SymmetricBox, which Create returns
 * by algorithm name. The AES-CCM and AES-GCM boxes keep a nonce in an iv array and pass it, with
 * spans over the caller's segments, to the platform AesCcm and AesGcm classes. A managed variant
 * wraps a SymmetricAlgorithm and a keyed hash. Clear releases the underlying objects.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using Zaldaren.Bindings;

namespace Zaldaren.Security.Cryptography
{
    public abstract partial class SymmetricBox : IDisposable
    {
        public static byte[] Salt => new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static SymmetricBox Create(string name)
        {
            // Names are matched exactly and case-sensitively. Any other name, such as "aes/gcm",
            // goes to CipherHelpers.CreateFromComposite.
            if (name == "AES/CCM" || name == "Rijndael/CCM") return new AesCcmBox();
            if (name == "AES/GCM" || name == "Rijndael/GCM") return new AesGcmBox();
            return CipherHelpers.CreateFromComposite(name, null);
        }

        public abstract void SetPreKey(byte[] key);
        public abstract int IVLength { get; }
        public abstract byte[] IV { get; set; }
        public abstract int AuthenticationTagLength { get; }
        public abstract void Seal(ArraySegment<byte> output, ArraySegment<byte> input);
        public abstract void Open(ArraySegment<byte> output, ArraySegment<byte> input);
        public abstract void Clear();
    }

    public partial class SymmetricBoxManaged : SymmetricBox
    {
        internal SymmetricAlgorithm senc;
        internal KeyedHashAlgorithm hmac;
        internal int sencKeyLength;
        internal int hmacKeyLength;
        internal int ivLength;
        internal int tagLength;

        public int EncryptionKeyLength => sencKeyLength;

        public byte[] EncryptionKey
        {
            get => senc.Key;
            set => senc.Key = value;
        }

        public int AuthenticationKeyLength => hmacKeyLength;

        public byte[] AuthenticationKey
        {
            get => hmac.Key;
            set => hmac.Key = value;
        }

        public override int IVLength => ivLength;

        public override byte[] IV
        {
            get
            {
                // Returns at most the first ivLength bytes of the cipher's IV. Math.Max turns a
                // negative ivLength into an empty array.
                byte[] current = senc.IV;
                int count = Math.Max(Math.Min(ivLength, current.Length), 0);
                byte[] result = new byte[count];
                Array.Copy(current, result, count);
                return result;
            }
            set
            {
                // The cipher needs a block-size IV, so only the first ivLength bytes are copied
                // and the rest stay zero. With a 128-bit block and ivLength 12, bytes 12 to 15 are
                // zero. value must hold at least ivLength bytes.
                byte[] iv = new byte[senc.BlockSize / 8];
                for (int i = 0; i < ivLength; i++)
                    iv[i] = value[i];
                senc.IV = iv;
            }
        }

        public override int AuthenticationTagLength => tagLength;

        public override void Clear()
        {
            senc.Clear();
            hmac.Clear();
        }
    }

    public partial class AesCcmBox : SymmetricBox
    {
        /// <summary>
        /// Static, so all AesCcmBox instances share one nonce length and tag length.
        /// </summary>
        internal static int ivLength;
        internal static int tagLength;
        internal AesCcm impl;
        internal byte[] iv;

        public override int IVLength => ivLength;

        public override byte[] IV
        {
            get => (byte[])iv.Clone();
            // Copies iv.Length bytes into the existing buffer, so value must be at least that long
            // and the nonce length never changes.
            set => Array.Copy(value, 0, iv, 0, iv.Length);
        }

        public override int AuthenticationTagLength => tagLength;

        public override void Seal(ArraySegment<byte> output, ArraySegment<byte> input)
        {
            // output must be exactly input.Count + tagLength bytes: the ciphertext is as long as
            // the plaintext, and the tag takes the last tagLength bytes. For example, 10 input
            // bytes with a 16-byte tag need 26 output bytes.
            impl.Encrypt(
                new ReadOnlySpan<byte>(iv),
                new ReadOnlySpan<byte>(input.Array, input.Offset, input.Count),
                new Span<byte>(output.Array, output.Offset, output.Count - tagLength),
                new Span<byte>(output.Array, output.Offset + output.Count - tagLength, tagLength));
        }

        public override void Open(ArraySegment<byte> output, ArraySegment<byte> input)
        {
            // input is ciphertext followed by the tag, so output.Count must equal input.Count -
            // tagLength. A tag that does not verify makes AesCcm throw CryptographicException.
            impl.Decrypt(
                new ReadOnlySpan<byte>(iv),
                new ReadOnlySpan<byte>(input.Array, input.Offset, input.Count - tagLength),
                new ReadOnlySpan<byte>(input.Array, input.Offset + input.Count - tagLength, tagLength),
                new Span<byte>(output.Array, output.Offset, output.Count));
        }

        public override void Clear()
        {
            // Nulling impl makes a second Clear do nothing, but Seal and Open cannot run
            // afterwards.
            if (impl != null)
            {
                impl.Dispose();
                impl = null;
            }
        }
    }

    public partial class AesGcmBox : SymmetricBox
    {
        internal static int ivLength;
        internal static int tagLength;
        internal AesGcm impl;
        internal byte[] iv;

        public override int IVLength => ivLength;

        public override byte[] IV
        {
            get => (byte[])iv.Clone();
            set => Array.Copy(value, 0, iv, 0, iv.Length);
        }

        public override int AuthenticationTagLength => tagLength;

        public override void Seal(ArraySegment<byte> output, ArraySegment<byte> input)
        {
            // Same layout as AesCcmBox.Seal: the ciphertext first, then the tag in the last
            // tagLength bytes.
            impl.Encrypt(
                new ReadOnlySpan<byte>(iv),
                new ReadOnlySpan<byte>(input.Array, input.Offset, input.Count),
                new Span<byte>(output.Array, output.Offset, output.Count - tagLength),
                new Span<byte>(output.Array, output.Offset + output.Count - tagLength, tagLength));
        }

        public override void Open(ArraySegment<byte> output, ArraySegment<byte> input)
        {
            // Expects ciphertext then tag, mirroring Seal. A failed tag check makes AesGcm throw
            // CryptographicException.
            impl.Decrypt(
                new ReadOnlySpan<byte>(iv),
                new ReadOnlySpan<byte>(input.Array, input.Offset, input.Count - tagLength),
                new ReadOnlySpan<byte>(input.Array, input.Offset + input.Count - tagLength, tagLength),
                new Span<byte>(output.Array, output.Offset, output.Count));
        }

        public override void Clear()
        {
            if (impl != null)
            {
                impl.Dispose();
                impl = null;
            }
        }
    }
}

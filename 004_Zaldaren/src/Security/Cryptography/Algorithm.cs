using System;
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace Zaldaren.Security.Cryptography;

public static partial class Algorithm
{
    /// Creates a block cipher in ECB mode without padding, the raw block
    /// function that `CTRModeTransform` runs over its counter.
    internal static SymmetricAlgorithm createSymmetric(string name)
    {
        SymmetricAlgorithm salg;
        switch (name) {
            case "AES":
            case "Rijndael":
                salg = Aes.Create();
                break;
            case "TripleDES":
                salg = TripleDES.Create();
                break;
            default:
                throw new ArgumentException("Unknown symmetric algorithm: " + name, "name");
        }
        salg.Mode = CipherMode.ECB;
        salg.Padding = PaddingMode.None;
        return salg;
    }

    internal static KeyedHashAlgorithm createKeyedHash(string name)
    {
        switch (name) {
            case "HMACSHA1": return new HMACSHA1();
            case "HMACSHA256": return new HMACSHA256();
            case "HMACSHA384": return new HMACSHA384();
            case "HMACSHA512": return new HMACSHA512();
            case "HMACMD5": return new HMACMD5();
            default: throw new ArgumentException("Unknown keyed hash algorithm: " + name, "name");
        }
    }

    public partial class CTRModeTransform
    {
        /// <summary>
        /// The cipher must already be in ECB mode; the counter starts from the cipher's IV.
        /// </summary>
        public CTRModeTransform(SymmetricAlgorithm salg)
        {
            this.salg = salg;
            encryptor = salg.CreateEncryptor();
            counter = new byte[salg.BlockSize / 8];
            keystream = new byte[salg.BlockSize / 8];
            ctrInit();
        }

        /// <summary>
        /// Adds n to the big-endian 32-bit counter in the last 4 bytes, wrapping past 2^32 - 1.
        /// </summary>
        internal void ctrIncr(int n)
        {
            Span<byte> ctr = counter.AsSpan(counter.Length - 4);
            BinaryPrimitives.WriteUInt32BigEndian(ctr, unchecked(BinaryPrimitives.ReadUInt32BigEndian(ctr) + (uint)n));
        }

        /// <summary>
        /// The input holds whole blocks only, as ICryptoTransform callers pass them.
        /// </summary>
        public int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
            int bs = BlockSize;
            for (int i = 0; i < inputCount; i += bs)
                transform1(input, inputOffset + i, output, outputOffset + i, bs);
            return inputCount;
        }

        /// <summary>
        /// The last block may be partial; it uses only the front of its keystream block.
        /// </summary>
        public byte[] TransformFinalBlock(byte[] input, int inputOffset, int inputCount)
        {
            byte[] output = new byte[inputCount];
            int bs = BlockSize;
            for (int i = 0; i < inputCount; i += bs)
                transform1(input, inputOffset + i, output, i, Math.Min(bs, inputCount - i));
            return output;
        }
    }
}

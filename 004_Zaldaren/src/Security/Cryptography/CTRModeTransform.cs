/*
 * Runs a SymmetricAlgorithm's encryptor in counter mode. counter holds an IV prefix followed by a
 * 4-byte block counter, each keystream block is the encryption of counter, and input bytes are
 * XORed with that block. Initialize resets counter from salg.IV through ctrInit. Dispose releases
 * the encryptor and zero-fills both buffers.
 */
using System;
using System.Security.Cryptography;

namespace Zaldaren.Security.Cryptography;

public static partial class Algorithm
{
    /// Allows a `SymmetricAlgorithm` to run in `CTR' block cipher mode.
    [Serializable]
    public partial class CTRModeTransform : ICryptoTransform
    {
        internal SymmetricAlgorithm salg;
        internal ICryptoTransform encryptor;
        internal byte[] counter;
        internal byte[] keystream;

        public void Initialize()
        {
            ctrInit();
        }

        public int BlockSize => encryptor.OutputBlockSize;

        public void Dispose()
        {
            encryptor.Dispose();
            Array.Fill(counter, (byte)0, 0, counter.Length);
            Array.Fill(keystream, (byte)0, 0, keystream.Length);
        }

        bool ICryptoTransform.CanReuseTransform => true;

        bool ICryptoTransform.CanTransformMultipleBlocks => true;

        int ICryptoTransform.InputBlockSize => encryptor.OutputBlockSize;

        int ICryptoTransform.OutputBlockSize => encryptor.OutputBlockSize;

        int ICryptoTransform.TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
            => TransformBlock(input, inputOffset, inputCount, output, outputOffset);

        byte[] ICryptoTransform.TransformFinalBlock(byte[] input, int inputOffset, int inputCount)
            => TransformFinalBlock(input, inputOffset, inputCount);

        void IDisposable.Dispose()
        {
            Dispose();
        }

        internal void ctrInit()
        {
            // Example: a 128-bit block gives 16 - 4 = 12 IV bytes copied and bytes 12 to 15
            // zeroed. counter must be at least one block long, and salg.IV must hold at least
            // prefixLength bytes.
            int prefixLength = salg.BlockSize / 8 - 4;
            Array.Copy(salg.IV, 0, counter, 0, prefixLength);
            Array.Fill(counter, (byte)0, prefixLength, 4);
        }

        internal void transform1(byte[] input, int inputOffset, byte[] output, int outputOffset, int count)
        {
            // The keystream block is made and ctrIncr(1) is called before any byte is XORed, so a
            // count shorter than a block still uses up a whole counter value. count must not
            // exceed the length of keystream.
            encryptor.TransformBlock(counter, 0, counter.Length, keystream, 0);
            ctrIncr(1);
            for (int i = 0; i < count; i++) {
                output[outputOffset + i] = (byte)(input[inputOffset + i] ^ keystream[i]);
            }
        }
    }
}

/*
 * Tests SymmetricBox, an authenticated encryption box created from a cipher/authenticator name,
 * keyed from a pre-key and given an IV. Seal and Open copy through array segments at non-zero
 * offsets. The tests check IV and tag lengths per name, round trips between boxes with the same
 * pre-key, failure on a wrong key or altered data, use after disposal and rejection of unknown
 * names. A further test checks the CTR transform against a keystream built by hand with AES-ECB.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Xunit;
using Zaldaren.Security.Cryptography;

public class SymmetricBoxTests
{
    /// <summary>
    /// The message is 37 bytes, which is not a multiple of a cipher block, so partial final blocks
    /// are exercised.
    /// </summary>
    static readonly byte[] Message = Enumerable.Range(0, 37).Select(i => (byte)(i * 7 + 1)).ToArray();

    static SymmetricBox Make(string name, byte preKey)
    {
        var box = SymmetricBox.Create(name);
        // Boxes made with the same name and pre-key byte share key material, and each gets the IV
        // 1, 2, 3 and so on, so they agree on it too.
        box.SetPreKey(Enumerable.Repeat(preKey, 20).ToArray());
        box.IV = Enumerable.Range(1, box.IVLength).Select(i => (byte)i).ToArray();
        return box;
    }

    // Seals Message into a segment starting at index 5 of a larger array.
    static ArraySegment<byte> Seal(SymmetricBox box)
    {
        var src = new byte[Message.Length + 3];
        Message.CopyTo(src, 3);
        // The output segment starts at index 5 inside a larger array and holds the ciphertext plus
        // the tag, so output written at offset 0 or outside the window would not be read back.
        var sealedBuf = new ArraySegment<byte>(new byte[Message.Length + box.AuthenticationTagLength + 9], 5, Message.Length + box.AuthenticationTagLength);
        box.Seal(sealedBuf, new ArraySegment<byte>(src, 3, Message.Length));
        return sealedBuf;
    }

    static byte[] Open(SymmetricBox box, ArraySegment<byte> sealedBuf)
    {
        // Open writes into a window at offset 4, and only those bytes are returned.
        var plain = new byte[Message.Length + 6];
        box.Open(new ArraySegment<byte>(plain, 4, Message.Length), sealedBuf);
        return plain.Skip(4).Take(Message.Length).ToArray();
    }

    [Theory]
    [InlineData("AES/CCM", 12, 16)]
    [InlineData("Rijndael/GCM", 12, 16)]
    [InlineData("AES/HMACSHA256", 12, 32)]
    [InlineData("TripleDES/HMACSHA1", 4, 20)]
    public void RoundTripAcrossBoxesWithSamePreKeyOnly(string name, int ivLength, int tagLength)
    {
        using var a = Make(name, 1);
        using var b = Make(name, 1);
        // other uses pre-key byte 2 and must fail to open. It is disposed by hand later, so it has
        // no using.
        var other = Make(name, 2);
        Assert.Equal(ivLength, a.IVLength);
        Assert.Equal(tagLength, a.AuthenticationTagLength);

        var sealedBuf = Seal(a);
        Assert.NotEqual(Message, sealedBuf.Slice(0, Message.Length).ToArray());
        Assert.Equal(Message, Open(b, sealedBuf));
        Assert.Equal(Message, Open(a, Seal(b)));
        Assert.ThrowsAny<CryptographicException>(() => Open(other, sealedBuf));

        other.Dispose();
        // After Dispose, sealing with that box must throw.
        Assert.ThrowsAny<Exception>(() => Seal(other));
    }

    [Theory]
    [InlineData("AES/CCM")]
    [InlineData("AES/GCM")]
    [InlineData("AES/HMACSHA256")]
    public void TamperedCiphertextTagOrIVFailsToOpen(string name)
    {
        using var box = Make(name, 3);
        var sealedBuf = Seal(box);

        var ct = sealedBuf.ToArray();
        // Byte 20 lies inside the ciphertext and the last byte lies inside the tag. Flipping
        // either one, or one IV bit, must make Open throw. The arrays convert implicitly to
        // segments covering the whole array.
        ct[20] ^= 1;
        Assert.ThrowsAny<CryptographicException>(() => Open(box, ct));

        var tag = sealedBuf.ToArray();
        tag[^1] ^= 0x80;
        Assert.ThrowsAny<CryptographicException>(() => Open(box, tag));

        var iv = box.IV;
        iv[0] ^= 1;
        box.IV = iv;
        Assert.ThrowsAny<CryptographicException>(() => Open(box, sealedBuf));
    }

    [Fact]
    public void CtrTransformXorsEcbOfIVPrefixAndCounters()
    {
        using var aes = Aes.Create();
        aes.Mode = CipherMode.ECB;
        aes.Padding = PaddingMode.None;
        aes.IV = Enumerable.Range(100, 16).Select(i => (byte)i).ToArray();

        var blocks = new byte[48];
        // Each expected counter block is the first 12 IV bytes, then zeros, then the block index k
        // in the last byte. Three blocks cover the 37 bytes.
        for (int k = 0; k < 3; k++) {
            Array.Copy(aes.IV, 0, blocks, k * 16, 12);
            blocks[k * 16 + 15] = (byte)k;
        }
        var keystream = aes.EncryptEcb(blocks, PaddingMode.None);
        var expected = Message.Select((m, i) => (byte)(m ^ keystream[i])).ToArray();

        using var ctr = new Algorithm.CTRModeTransform(aes);
        var output = new byte[Message.Length];
        // TransformBlock takes the two whole blocks and reports 32 bytes, and the last 5 bytes use
        // the start of the third keystream block.
        Assert.Equal(32, ctr.TransformBlock(Message, 0, 32, output, 0));
        ctr.TransformFinalBlock(Message, 32, 5).CopyTo(output, 32);
        Assert.Equal(expected, output);

        using var ctr2 = new Algorithm.CTRModeTransform(aes);
        // A new transform starts its counter from zero again, so a single final call over the
        // whole message gives the same output.
        Assert.Equal(expected, ctr2.TransformFinalBlock(Message, 0, Message.Length));
    }

    /// <summary>
    /// Blowfish is not an accepted cipher, SHA256 is not an accepted authenticator and a bare
    /// cipher name has no second part. Each must throw ArgumentException.
    /// </summary>
    [Theory]
    [InlineData("Blowfish/HMACSHA256")]
    [InlineData("AES/SHA256")]
    [InlineData("AES")]
    public void CreateRejectsUnknownNames(string name)
    {
        Assert.Throws<ArgumentException>(() => SymmetricBox.Create(name));
    }
}

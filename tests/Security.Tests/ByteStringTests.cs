/*
 * Exercises the ByteString library. Three text codecs (hexadecimal, Escaped and Speak64) are
 * checked by fixed outputs and round trips, and malformed text must raise FormatException.
 * ByteString values are checked for equality, slicing and bitwise operations. The ByteStringIO
 * helpers write and read raw bytes, netstrings and length-prefixed data on streams, memory-mapped
 * views and files.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Xunit;
using Zaldaren.ByteString;

namespace Security.Tests;

public class ByteStringTests
{
    /// <summary>
    /// Sample mixes zero, the 0x7F and 0x80 boundary, 0xFF, a quote, a backslash, a newline and a
    /// letter, so every escaping rule below is hit.
    /// </summary>
    private static readonly byte[] Sample = { 0, 1, 0x7F, 0x80, 0xFF, 0x22, 0x5C, 0x0A, 0x41 };

    [Fact]
    public void TextEncodingsRoundTrip()
    {
        Assert.Equal("00017f80ff225c0a41", Hexadecimal.encode(Sample));
        Assert.Equal(Sample, Hexadecimal.decode(Hexadecimal.encode(Sample)));
        // An odd count of hex digits is accepted with an implied leading zero, so "abc" gives
        // 0x0A, 0xBC.
        Assert.Equal(new byte[] { 0x0A, 0xBC }, Hexadecimal.decode("abc"));
        // Escaped writes each non-printable byte, 0x7F included, as \x plus two lowercase hex
        // digits. It puts a backslash before a quote or a backslash, writes a newline as \n and
        // leaves A unchanged.
        Assert.Equal("\\x00\\x01\\x7f\\x80\\xff\\\"\\\\\\nA", Escaped.encode(Sample));
        Assert.Equal(Sample, Escaped.decode(Escaped.encode(Sample)));
        // Every prefix length from 0 to 9 is tried, so each leftover count after whole three-byte
        // groups round-trips, and so does the empty input.
        for (int n = 0; n <= Sample.Length; n++)
        {
            byte[] bytes = Sample[..n];
            Assert.Equal(bytes, Speak64.decode(Speak64.encode(bytes)));
        }
    }

    [Fact]
    public void Speak64RunsTrailingBytesAndAliases()
    {
        // Three zero bytes followed by three 0xFF bytes come out as only two letters, and decoding
        // restores all six bytes.
        Assert.Equal("ao", Speak64.encode(new byte[] { 0, 0, 0, 0xFF, 0xFF, 0xFF }));
        Assert.Equal(new byte[] { 0, 0, 0, 0xFF, 0xFF, 0xFF }, Speak64.decode("ao"));
        // 0x010203 is 000000 010000 001000 000011: four syllables, high bits first.
        Assert.Equal("bakefobo", Speak64.encode(new byte[] { 1, 2, 3 }));
        // One trailing byte takes two syllables and two take three, the spare low bits zero.
        Assert.Equal("zuto", Speak64.encode(new byte[] { 0xFF }));
        Assert.Equal("fabake", Speak64.encode(new byte[] { 0x14, 0x04 }));
        Assert.Equal(new byte[] { 0x14, 0x04 }, Speak64.decode("fabake"));
        // Decoding treats r and l, and y and j, as the same letters, so both spellings give equal
        // bytes.
        Assert.Equal(Speak64.decode("rareriroruyayeyiyoyu"), Speak64.decode("lalelilolujajejijoju"));
    }

    /// <summary>
    /// The bad inputs are "zz", which is not hex, \q, an unknown escape, and a trailing lone
    /// backslash. A raw control character is also bad, since Escaped itself would write it as \x01.
    /// Speak64 must reject "bawu".
    /// </summary>
    [Theory]
    [InlineData("hex", "zz")]
    [InlineData("escaped", "\\q")]
    [InlineData("escaped", "ab\\")]
    [InlineData("escaped", "\u0001")]
    [InlineData("speak64", "bawu")]
    public void BadTextThrowsFormatException(string encoding, string text)
    {
        Func<string, byte[]> decode = encoding switch
        {
            "hex" => Hexadecimal.decode,
            "escaped" => Escaped.decode,
            _ => Speak64.decode,
        };
        Assert.Throws<FormatException>(() => decode(text));
    }

    [Fact]
    public void ValuesCompareSliceAndCombine()
    {
        var a = new ByteString(new byte[] { 0xF0, 0x0F, 0x01 });
        var b = new ByteString(new byte[] { 0xFF, 0x00, 0x01 });
        // FromArray with offset Some 1 and no second value drops the leading 9, and the result
        // equals a, so equality compares contents, not backing arrays.
        Assert.Equal(a, ByteString.FromArray(new byte[] { 9, 0xF0, 0x0F, 0x01 }, FSharpOption<int>.Some(1), FSharpOption<int>.None));
        Assert.Equal(a.GetHashCode(), new ByteString(a.UnsafeBuffer).GetHashCode());
        Assert.NotEqual(a, b);
        // Some 2 as the second argument yields a slice that does not cover all of a, and that
        // slice must compare unequal.
        Assert.NotEqual(a, ByteString.FromArray(a.UnsafeBuffer, FSharpOption<int>.None, FSharpOption<int>.Some(2)));
        // The bitwise operations work byte by byte: F0&FF=F0, 0F&00=00 and 01&01=01.
        Assert.Equal(new byte[] { 0xF0, 0x00, 0x01 }, a.And(b).UnsafeBuffer);
        Assert.Equal(new byte[] { 0xFF, 0x0F, 0x01 }, a.Or(b).UnsafeBuffer);
        Assert.Equal(new byte[] { 0x0F, 0x0F, 0x00 }, a.Xor(b).UnsafeBuffer);
        Assert.True(new ByteString(new byte[3]).IsZero);
        Assert.False(a.IsZero);
        // PopCount counts set bits: 4 in F0, 4 in 0F and 1 in 01 give 9.
        Assert.Equal(9, a.PopCount);
        // HammingDistance takes an offset into each value and a byte count. Over all three bytes
        // the XOR is 0F 0F 00, which is eight bits. a[1]=0x0F against b[0]=0xFF differs in the
        // four high bits.
        Assert.Equal(8, ByteString.HammingDistance(a, 0, b, 0, 3));
        Assert.Equal(4, ByteString.HammingDistance(a, 1, b, 0, 1));
        Assert.Empty(ByteString.Empty.UnsafeBuffer);
    }

    [Fact]
    public void StreamsWriteAndReadBytesAndNetstrings()
    {
        var hello = new ByteString(new byte[] { 104, 105 });
        var stream = new MemoryStream();
        ByteStringIO.WriteBytes(stream, hello);
        ByteStringIO.WriteNetstring(stream, hello);
        FSharpAsync.RunSynchronously(ByteStringIO.WriteNetstringAsync(stream, hello), null, null);
        // WriteBytes adds no framing. A netstring is the decimal length, a colon, the data and a
        // comma.
        Assert.Equal("hi2:hi,2:hi,", System.Text.Encoding.ASCII.GetString(stream.ToArray()));
        stream.Position = 0;
        // The reads start from position 0 and run in the same order as the writes.
        Assert.Equal(hello, ByteStringIO.ReadBytes(stream, 2));
        Assert.Equal(hello, ByteStringIO.ReadNetstring(stream));
        Assert.Equal(hello, FSharpAsync.RunSynchronously(ByteStringIO.ReadNetstringAsync(stream), null, null));
        // Two bytes requested from a one-byte stream throw EndOfStreamException. "2:hi;" has the
        // wrong terminator and "2x" has a non-digit where the colon belongs, and both throw
        // IOException. The async reader must fail on "2x" and on "2:h", which is shorter than its
        // stated length.
        Assert.Throws<EndOfStreamException>(() => ByteStringIO.ReadBytes(new MemoryStream(new byte[1]), 2));
        Assert.Throws<IOException>(() => ByteStringIO.ReadNetstring(new MemoryStream(new byte[] { 50, 58, 104, 105, 59 })));
        Assert.Throws<IOException>(() => ByteStringIO.ReadNetstring(new MemoryStream(new byte[] { 50, 120 })));
        Assert.ThrowsAny<Exception>(() => FSharpAsync.RunSynchronously(ByteStringIO.ReadNetstringAsync(new MemoryStream(new byte[] { 50, 120 })), null, null));
        Assert.ThrowsAny<Exception>(() => FSharpAsync.RunSynchronously(ByteStringIO.ReadNetstringAsync(new MemoryStream(new byte[] { 50, 58, 104 })), null, null));
    }

    [Fact]
    public void WritersAndFiles()
    {
        var bytes = new ByteString(new byte[] { 1, 2, 3 });
        var stream = new MemoryStream();
        ByteStringIO.WriteLengthPrefixed(new BinaryWriter(stream), bytes);
        // The length prefix is the four-byte little-endian int 3, written ahead of the data.
        Assert.Equal(new byte[] { 3, 0, 0, 0, 1, 2, 3 }, stream.ToArray());
        using (var file = MemoryMappedFile.CreateNew(null, 8))
        using (var accessor = file.CreateViewAccessor())
        {
            // Writing at offset 4 of an eight-byte view puts the value's second byte, 2, at
            // position 5.
            ByteStringIO.WriteBytesAt(accessor, 4, bytes);
            Assert.Equal(2, accessor.ReadByte(5));
        }
        string path = Path.GetTempFileName();
        ByteStringIO.SaveBytes(path, bytes);
        // SaveBytes writes exactly the bytes, with no prefix.
        Assert.Equal(bytes.UnsafeBuffer, File.ReadAllBytes(path));
        File.Delete(path);
    }
}

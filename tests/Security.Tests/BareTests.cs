/*
 * Tests the Bare binary encoding obtained from a Context. Encode writes a value into a byte list.
 * RoundTrip decodes those bytes back and requires that the decoder read every byte. The facts pin
 * exact wire bytes for built-in values, containers, tuples, unions and an enum, then compare
 * decoded values with the originals. The theory feeds truncated or malformed bytes and expects an
 * error result with a fixed message, not an exception.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Xunit;
using Zaldaren.ByteString;
using Zaldaren.ByteString.Bare;

namespace Security.Tests;

public class BareTests
{
    public enum Colour { Red, Green, Blue }

    /// <summary>
    /// One context serves every test, and each helper call fetches the encoding for its type from
    /// it.
    /// </summary>
    private static readonly Context Context = new Context(null);

    private static byte[] Encode<T>(T value)
    {
        var output = new List<byte>();
        Context.GetEncoding<T>().Encode(output, value);
        return output.ToArray();
    }

    private static T RoundTrip<T>(T value)
    {
        byte[] bytes = Encode(value);
        var result = Context.GetEncoding<T>().Decode(new ArraySegment<byte>(bytes));
        Assert.True(result.IsOk, result.IsOk ? null : result.ErrorValue);
        // Item2 is the unread remainder of the input, so an empty remainder shows the decoder
        // stopped exactly where the encoder ended.
        Assert.Equal(0, result.ResultValue.Item2.Count);
        return result.ResultValue.Item1;
    }

    [Fact]
    public void BuiltInValuesRoundTripInTheWireFormat()
    {
        // Expected bytes: -2 is four little-endian two's-complement bytes. A string is a length
        // byte followed by its UTF-8, where é is C3 A9. A byte array is its length followed by the
        // raw bytes, and true is 1.
        Assert.Equal(new byte[] { 0xFE, 0xFF, 0xFF, 0xFF }, Encode(-2));
        Assert.Equal(new byte[] { 2, 0xC3, 0xA9 }, Encode("é"));
        Assert.Equal(new byte[] { 3, 1, 2, 3 }, Encode(new byte[] { 1, 2, 3 }));
        Assert.Equal(new byte[] { 1 }, Encode(true));
        Assert.Equal(BitConverter.GetBytes(1.5), Encode(1.5));
        // These BigInteger bytes match a zig-zag varint. 128 maps to 256, which is written as 0x80
        // (low seven bits zero, continuation set) and then 0x02, while -1 maps to 1.
        Assert.Equal(new byte[] { 0x80, 0x02 }, Encode(new BigInteger(128)));
        Assert.Equal(new byte[] { 0x01 }, Encode(new BigInteger(-1)));
        // Some is tag 1 followed by the value, and an enum is written as its ordinal, so Blue is
        // 2.
        Assert.Equal(new byte[] { 0x01, 0x07 }, Encode(FSharpOption<sbyte>.Some(7)));
        Assert.Equal(new byte[] { 0x02 }, Encode(Colour.Blue));
        Assert.Equal(-2, RoundTrip(-2));
        Assert.Equal("é", RoundTrip("é"));
        Assert.Equal(new byte[] { 1, 2, 3 }, RoundTrip(new byte[] { 1, 2, 3 }));
        Assert.False(RoundTrip(false));
        Assert.Equal(1.5, RoundTrip(1.5));
        // (-7)^41 is negative and far wider than 64 bits, so this round trip needs a long
        // multi-byte integer that keeps its sign.
        var big = BigInteger.Pow(-7, 41);
        Assert.Equal(big, RoundTrip(big));
        var guid = Guid.NewGuid();
        Assert.Equal(guid, RoundTrip(guid));
        var now = DateTime.UtcNow;
        // DateTime equality compares ticks, so the encoding must keep full tick precision.
        Assert.Equal(now, RoundTrip(now));
        Assert.Equal(Colour.Green, RoundTrip(Colour.Green));
    }

    [Fact]
    public void ContainersRoundTrip()
    {
        // None is the single tag byte 0 and decodes to null, which is how an F# None appears in
        // .NET.
        Assert.Equal(new byte[] { 0 }, Encode(FSharpOption<string>.None));
        Assert.Null(RoundTrip(FSharpOption<string>.None));
        Assert.Equal("x", RoundTrip(FSharpOption<string>.Some("x")).Value);
        var list = ListModule.OfArray(new[] { 1L, -1L });
        // A list is its count followed by each long as eight little-endian bytes, so 1 is 01 and
        // seven zeros, and -1 is all 0xFF.
        Assert.Equal(new byte[] { 2, 1, 0, 0, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, Encode(list));
        Assert.Equal(list, RoundTrip(list));
        Assert.Equal(new[] { "a", "b" }, RoundTrip(new[] { "a", "b" }));
        var map = MapModule.OfArray(new[] { Tuple.Create("one", 1), Tuple.Create("two", 2) });
        // Only the first nine bytes are pinned: count 2, then key "one" as length 3 plus its ASCII
        // bytes, then its value 1 as four bytes. An F# map iterates keys in order, so "one" comes
        // before "two".
        Assert.Equal(new byte[] { 2, 3, 111, 110, 101, 1, 0, 0, 0 }, Encode(map)[..9]);
        Assert.Equal(map, RoundTrip(map));
    }

    [Fact]
    public void TuplesRecordsAndUnionsRoundTrip()
    {
        var tuple = Tuple.Create(7, "seven");
        // Tuple fields are written back to back with no header: 7 as four bytes, then "seven"
        // preceded by its length 5.
        Assert.Equal(new byte[] { 7, 0, 0, 0, 5, 115, 101, 118, 101, 110 }, Encode(tuple));
        Assert.Equal(tuple, RoundTrip(tuple));
        Assert.Equal(9, RoundTrip(new FSharpRef<int>(9)).Value);
        var choice = FSharpChoice<int, string>.NewChoice2Of2("b");
        // A choice is written as its zero-based case tag, 1 for Choice2Of2, followed by the
        // payload: length 1 and 'b' (98).
        Assert.Equal(new byte[] { 1, 1, 98 }, Encode(choice));
        Assert.Equal(choice, RoundTrip(choice));
        // This value nests an option, a tuple and a union in one encoding.
        var nested = FSharpOption<Tuple<FSharpChoice<int, string>, bool>>.Some(Tuple.Create(choice, true));
        Assert.Equal(nested.Value, RoundTrip(nested).Value);
    }

    [Fact]
    public void ByteStringContextEncodesAByteStringAsData()
    {
        // ByteString.Context is a separate context in which a ByteString is written like a byte
        // array, as length 2 followed by its bytes.
        var encoding = ByteString.Context.GetEncoding<ByteString>();
        var output = new List<byte>();
        encoding.Encode(output, new ByteString(new byte[] { 5, 6 }));
        Assert.Equal(new byte[] { 2, 5, 6 }, output.ToArray());
        Assert.Equal(new ByteString(new byte[] { 5, 6 }), encoding.Decode(new ArraySegment<byte>(output.ToArray())).ResultValue.Item1);
    }

    /// <summary>
    /// An int needs four bytes but gets three, and a string claims four bytes but has one. 0xFF is
    /// not valid UTF-8, a bool must be 0 or 1, and tag 2 is past the two choice cases. A list of
    /// two ints holds only one. Each case must produce an error result.
    /// </summary>
    [Theory]
    [InlineData(typeof(int), new byte[] { 1, 2, 3 }, "Unexpected end of input")]
    [InlineData(typeof(string), new byte[] { 4, 97 }, "Unexpected end of input")]
    [InlineData(typeof(string), new byte[] { 1, 0xFF }, "Invalid UTF-8 string")]
    [InlineData(typeof(bool), new byte[] { 2 }, "Invalid bool value")]
    [InlineData(typeof(FSharpChoice<int, string>), new byte[] { 2, 0 }, "Invalid union tag")]
    [InlineData(typeof(FSharpList<int>), new byte[] { 2, 1, 0, 0, 0 }, "Unexpected end of input")]
    public void BadInputDecodesToError(Type type, byte[] bytes, string message)
    {
        var result = Context.GetEncoding(type).Decode(new ArraySegment<byte>(bytes));
        Assert.True(result.IsError);
        Assert.Equal(message, result.ErrorValue);
    }
}

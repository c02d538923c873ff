/*
 * Shows two encodings. It converts a byte array to Speak64 text and back, printing both in hex. It
 * also BARE-encodes a (string, optional int) pair into a byte list and decodes it again.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Zaldaren.ByteString;
using Zaldaren.ByteString.Bare;

internal static class ByteStringExample
{
    internal static void Run()
    {
        byte[] bytes = { 0, 0, 0, 0x12, 0x34, 0x56, 0xFF };
        string spoken = Speak64.encode(bytes);
        Console.WriteLine("speak64 of {0}: {1} (back: {2})", Hexadecimal.encode(bytes), spoken, Hexadecimal.encode(Speak64.decode(spoken)));

        var encoding = new Context(null).GetEncoding<Tuple<string, FSharpOption<int>>>();
        var output = new List<byte>();
        // Encode appends to the list. Decode takes an ArraySegment, so the list is copied to an
        // array first.
        encoding.Encode(output, Tuple.Create("answer", FSharpOption<int>.Some(42)));
        var decoded = encoding.Decode(new ArraySegment<byte>(output.ToArray())).ResultValue.Item1;
        Console.WriteLine("BARE {0}: {1} -> ({2}, {3})", encoding.Name, Hexadecimal.encode(output.ToArray()), decoded.Item1, decoded.Item2.Value);
    }
}

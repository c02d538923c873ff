/*
 * Converts byte arrays to and from hexadecimal text. encode appends each byte as two lowercase hex
 * digits through an F# printf function bound to a StringBuilder. decode parses each pair of
 * characters with ReadHexByte and treats an odd-length string as if it had a leading zero.
 */
using Microsoft.FSharp.Core;
using System;
using System.Diagnostics;
using System.Text;

namespace Zaldaren.ByteString {
    public static class Hexadecimal {
        public static string encode(byte[] data) {
            var builder = new StringBuilder(data.Length * 2);
            var printHexByte = PrintfModule.PrintFormatToStringBuilder<FSharpFunc<byte, Unit>>(builder, new PrintfFormat<FSharpFunc<byte, Unit>, StringBuilder, Unit, Unit, byte>("%02x"));
            var format = new ByteFormatter(printHexByte);
            foreach (var value in data) {
                format.Invoke(value);
            }
            return builder.ToString();
        }

        internal static byte ReadHexByte(string data, int delta, int idx) {
            // For odd lengths delta is 1, which shifts the window left so the first byte reads a
            // single character. For "abc", index 0 has start -1 and reads "a" (0x0a), and index 1
            // reads "bc".
            var start = 2 * idx - delta;
            var first = start > 0 ? start : 0;
            var last = start + 1 < data.Length ? start + 1 : data.Length - 1;
            var len = last - first + 1;
            return Convert.ToByte(len <= 0 ? string.Empty : data.Substring(first, len), 16);
        }

        public static byte[] decode(string data) {
            var delta = data.Length % 2;
            var byteCount = (data.Length + delta) / 2;
            var bytes = new byte[byteCount];
            for (var i = 0; i < byteCount; ++i) {
                bytes[i] = ReadHexByte(data, delta, i);
            }
            return bytes;
        }

        [Serializable]
        internal sealed class ByteFormatter : FSharpFunc<byte, Unit> {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<byte, Unit> Formatter;

            [DebuggerNonUserCode]
            internal ByteFormatter(FSharpFunc<byte, Unit> formatter) {
                this.Formatter = formatter;
            }

            public override Unit Invoke(byte value) {
                return Formatter.Invoke(value);
            }
        }
    }
}

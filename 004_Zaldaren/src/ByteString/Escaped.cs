/*
 * Converts byte arrays to and from a printable ASCII text form. In that form, quote, apostrophe
 * and backslash get a backslash prefix, backspace, tab, newline and carriage return become letter
 * escapes, and other bytes outside 0x20–0x7E become \xNN hex escapes. encode builds the text in
 * one pass. decode passes the string to WriteUnescaped, which appends each decoded byte to a
 * MemoryStream that decode then copies out as an array.
 */
using Microsoft.FSharp.Core;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Zaldaren.ByteString {
    public static class Escaped {
        public static string encode(byte[] data) {
            // The capacity only covers unescaped output, so escapes make the builder grow past it.
            var builder = new StringBuilder(data.Length);
            for (var i = 0; i < data.Length; ++i) {
                var c = data[i];
                switch (c) {
                    case 8:
                        builder.Append("\\b");
                        break;
                    case 9:
                        builder.Append("\\t");
                        break;
                    case 10:
                        builder.Append("\\n");
                        break;
                    case 13:
                        builder.Append("\\r");
                        break;
                    // Double quote, apostrophe and backslash keep their own character after the
                    // backslash, so byte 34 becomes a backslash followed by a double quote.
                    case 34:
                    case 39:
                    case 92:
                        builder.Append('\\').Append((char)c);
                        break;
                    default:
                        // Bytes 0x20 through 0x7E are printable ASCII and pass through unchanged.
                        // 0x7F and the remaining control and high bytes fall to the hex escape.
                        if (0x1F < c && c < 0x7F) {
                            builder.Append((char)c);
                        } else {
                            // The F# format writes a backslash, an x and two lowercase hex digits
                            // straight into the builder, so byte 0 gives \x00 and byte 200 gives
                            // \xc8.
                            PrintfModule.PrintFormatToStringBuilder<FSharpFunc<byte, Unit>>(builder, new PrintfFormat<FSharpFunc<byte, Unit>, StringBuilder, Unit, Unit, byte>("\\x%02x")).Invoke(c);
                        }
                        break;
                }
            }
            return builder.ToString();
        }

        public static byte[] decode(string data) {
            var stream = new MemoryStream();
            WriteUnescaped(data, stream, 0);
            return stream.ToArray();
        }

        /// <summary>
        /// Walks data from index i. It advances by one for a plain character, by two for a
        /// two-character escape and by four for a hex escape, and returns only once i reaches the
        /// end. Unknown escapes, a trailing lone backslash and characters outside printable ASCII
        /// throw FormatException.
        /// </summary>
        internal static void WriteUnescaped(string data, MemoryStream stream, int i) {
            while (true) {
                if (i >= data.Length) {
                    return;
                } else {
                    var c = data[i];
                    if (c == '\\') {
                        if (i + 1 < data.Length) {
                            var c2 = data[i + 1];
                            switch (c2) {
                                case 'b':
                                    stream.WriteByte((byte)'\b');
                                    i += 2;
                                    break;
                                case 't':
                                    stream.WriteByte((byte)'\t');
                                    i += 2;
                                    break;
                                case 'n':
                                    stream.WriteByte((byte)'\n');
                                    i += 2;
                                    break;
                                case 'r':
                                    stream.WriteByte((byte)'\r');
                                    i += 2;
                                    break;
                                case '"':
                                case '\'':
                                case '\\':
                                    stream.WriteByte((byte)c2);
                                    i += 2;
                                    break;
                                case 'x':
                                    // The hex escape needs two characters after the x.
                                    // Convert.ToByte parses them in base 16 in either case, so
                                    // \x4A and \x4a both give 74.
                                    if (i + 3 < data.Length) {
                                        stream.WriteByte(Convert.ToByte(data.Substring(i + 2, 2), 16));
                                        i += 4;
                                        break;
                                    } else {
                                        throw new FormatException("Invalid escape sequence");
                                    }
                                default:
                                    throw new FormatException("Invalid escape sequence");
                            }
                        } else {
                            throw new FormatException("Unexpected end of string");
                        }
                    } else if (0x1F < c && c < 0x7F) {
                        stream.WriteByte((byte)c);
                        ++i;
                    } else {
                        throw new FormatException("Character out of range");
                    }
                }
            }
        }
    }
}

/*
 * Moves ByteString values between files, streams, binary writers and unmanaged memory, as raw
 * bytes, as a 32-bit length prefix plus bytes, or as netstrings of the form "<decimal
 * length>:<payload>,". The synchronous members work directly on the stream. Most Async members
 * return a delayed F# Async that does no I/O until it is run. The async members are chains of
 * small nested function objects: a step object starts one stream read or write, a Bind object
 * passes its result to the next step, and a Return object completes the chain with the final
 * value. Netstring reading parses the length one byte at a time, then reads the payload and its
 * trailing comma. Netstring writing emits the "N:" header, then the payload, then the comma.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;

namespace Zaldaren.ByteString
{
    /// <summary>Functions for interacting with streams of <see cref="ByteString"/></summary>
    [AutoOpen]
    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class ByteStringIO
    {
        /// <summary>
        /// Writes the ByteString's backing buffer to the file at path with no framing, creating the
        /// file or overwriting an existing one.
        /// </summary>
        public static void SaveBytes(
            string path,
            ByteString bytes)
        {
            File.WriteAllBytes(path, bytes.buffer);
        }

        /// <summary>
        /// Fills buffer from the stream, starting at offset, until offset reaches count, so count
        /// is an end position in the buffer rather than a number of bytes still to read. With
        /// offset 0 and count 10 it keeps reading until ten bytes have arrived, however many Read
        /// calls that takes. Stream.Read may return fewer bytes than asked, which is why it loops.
        /// A return of 0 means the stream ended early and raises EndOfStreamException. The result
        /// wraps the whole buffer through ByteString.Unsafe, including any bytes before the
        /// starting offset.
        /// </summary>
        internal static ByteString ReadBytesExact(
            Stream @this,
            int count,
            byte[] buffer,
            int offset)
        {
            while (offset < count)
            {
                // Asks only for the bytes still missing, count minus offset.
                int read = @this.Read(buffer, offset, count - offset);
                if (read > 0)
                {
                    offset = offset + read;
                }
                else
                {
                    throw new EndOfStreamException("Failed to read enough bytes from the stream");
                }
            }
            return ByteString.Unsafe(buffer);
        }

        /// <summary>
        /// Returns a delayed Async, so the stream is not touched until the Async runs. Then
        /// ReadBytesAsyncStep reads count bytes with AsyncReadBytes and wraps them in a ByteString.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpAsync<ByteString> ReadBytesAsync(
            Stream @this,
            int count)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<ByteString>(new ByteStringIO.ReadBytesAsyncStep(@this, count));
        }

        /// <summary>
        /// Writes the whole backing buffer in one Stream.Write call, with no length or delimiter,
        /// so a reader must learn the length some other way.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static void WriteBytes(
            Stream @this,
            ByteString bytes)
        {
            @this.Write(bytes.buffer, 0, bytes.buffer.Length);
        }

        /// <summary>
        /// Starts an asynchronous write of the full buffer from offset 0. Unlike the Delay-wrapped
        /// members, it reads the buffer reference and its length from bytes when this method is
        /// called, not when the Async runs.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpAsync<Unit> WriteBytesAsync(
            Stream @this,
            ByteString bytes)
        {
            byte[] buffer = bytes.buffer;
            FSharpOption<int> offset = FSharpOption<int>.Some(0);
            FSharpOption<int> length = FSharpOption<int>.Some(bytes.buffer.Length);
            return CommonExtensions.AsyncWrite(@this, buffer, offset, length);
        }

        /// <summary>
        /// Parses the decimal length at the start of a netstring, reading one byte at a time and
        /// adding each digit to acc until the ':' separator, then returns acc. For input "12:" with
        /// acc 0 it goes 0, 1, 12 and returns 12 on ':'. Any other byte raises IOException, as does
        /// a length that would not fit in an int. End of stream raises EndOfStreamException. A
        /// header with no digits, such as ":" alone, returns acc unchanged.
        /// </summary>
        internal static int ReadNetstringLength(
            Stream @this,
            int acc)
        {
            while (true)
            {
                int next = @this.ReadByte();
                // 48 to 57 are the ASCII codes of '0' to '9', so next - 48 is the digit's value.
                if (48 <= next && next <= 57)
                {
                    // Rejects the digit if acc * 10 + digit would exceed int.MaxValue. The test
                    // runs before multiplying so the test itself cannot overflow. With acc
                    // 214748364 and digit 7, (2147483647 - 7) / 10 = 214748364, which acc does not
                    // exceed, so 2147483647 is accepted. With digit 8 the bound is 214748363,
                    // which acc exceeds, so it throws.
                    if (acc > (int.MaxValue - (next - 48)) / 10)
                    {
                        throw new IOException("Invalid netstring encoding");
                    }
                    acc = acc * 10 + (next - 48);
                }
                else if (next == -1)
                {
                    throw new EndOfStreamException("Failed to read enough bytes from the stream");
                }
                else if (next == 58)
                {
                    // 58 is ':'. The separator is consumed, leaving the stream at the first
                    // payload byte.
                    return acc;
                }
                else
                {
                    throw new IOException("Invalid netstring encoding");
                }
            }
        }

        /// <summary>
        /// Reads a whole netstring synchronously. It reads the length header, then requests that
        /// many payload bytes through ReadBytes, then reads one more byte, which must be ',' (ASCII
        /// 44). For input "3:abc," the result holds "abc". A missing terminator raises
        /// EndOfStreamException and any other byte raises IOException.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 0 })]
        public static ByteString ReadNetstring(
            Stream a)
        {
            int length = ByteStringIO.ReadNetstringLength(a, 0);
            ByteString payload = ByteStringIO.ReadBytes(a, length);
            // ReadByte returns -1 at end of stream. This is checked before the comma test, so
            // truncation is reported as end of stream rather than as bad encoding.
            int terminator = a.ReadByte();
            if (terminator == -1)
            {
                throw new EndOfStreamException("Failed to read enough bytes from the stream");
            }
            if (terminator == 44)
            {
                return payload;
            }
            throw new IOException("Invalid netstring encoding");
        }

        /// <summary>
        /// Async counterpart of ReadNetstringLength. Each run reads one byte, and ParseDigitStep
        /// either recurses with the updated accumulator or returns it on ':'. Because it is wrapped
        /// in Delay, building this Async does no I/O; the one-byte read happens only when it is
        /// run.
        /// </summary>
        internal static FSharpAsync<int> ReadNetstringLengthAsync(
            Stream @this,
            int acc)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<int>(new ByteStringIO.ReadLengthDigitAsync(@this, acc));
        }

        /// <summary>
        /// Returns a delayed Async that runs NetstringReadStep. That step parses the length
        /// asynchronously, then reads the payload and trailing comma in one read of length + 1
        /// bytes.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 0 })]
        public static FSharpAsync<ByteString> ReadNetstringAsync(
            Stream a)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<ByteString>(new ByteStringIO.NetstringReadStep(a));
        }

        /// <summary>
        /// Builds the ASCII text "N:,", where N is the payload length in decimal. It writes every
        /// frame byte but the last, then the payload, then the last frame byte. For a 5-byte
        /// payload the frame is "5:,", and the stream receives "5:", the five bytes and ",". An
        /// empty payload produces "0:,".
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static void WriteNetstring(
            Stream @this,
            ByteString bytes)
        {
            byte[] frame = Encoding.ASCII.GetBytes(string.Format("{0}:,", bytes.buffer.Length));
            @this.Write(frame, 0, frame.Length - 1);
            @this.Write(bytes.buffer, 0, bytes.buffer.Length);
            @this.Write(frame, frame.Length - 1, 1);
        }

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpAsync<Unit> WriteNetstringAsync(
            Stream @this,
            ByteString bytes)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new ByteStringIO.WriteNetstringStep(@this, bytes));
        }

        /// <summary>
        /// Writes the payload length as BinaryWriter's 4-byte little-endian int, then the raw
        /// bytes, so a reader must read the int before it knows how many bytes follow.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static void WriteLengthPrefixed(
            BinaryWriter @this,
            ByteString bytes)
        {
            @this.Write(bytes.buffer.Length);
            @this.Write(bytes.buffer);
        }

        /// <summary>
        /// Copies the whole buffer into the accessor's memory starting at the given byte position.
        /// The accessor must be writable and have room for buffer.Length bytes from that position.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 2 })]
        public static void WriteBytesAt(
            UnmanagedMemoryAccessor @this,
            long position,
            ByteString bytes)
        {
            @this.WriteArray(position, bytes.buffer, 0, bytes.buffer.Length);
        }

        /// <summary>
        /// Last step of ReadBytesAsync's chain: completes the Async with the stored ByteString.
        /// </summary>
        [Serializable]
        internal sealed class ReturnBytes : FSharpFunc<AsyncActivation<ByteString>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ByteString value;

            [DebuggerNonUserCode]
            internal ReturnBytes(
                ByteString value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<ByteString> ctxt)
            {
                return AsyncActivation<ByteString>.Success(ctxt, value);
            }
        }

        /// <summary>
        /// Continuation that turns the array read by AsyncReadBytes into a ByteString with
        /// ByteString.Unsafe, then returns it as a finished Async through ReturnBytes. It holds no
        /// state, so one shared Instance serves every call.
        /// </summary>
        [Serializable]
        internal sealed class BufferToByteString : FSharpFunc<byte[], FSharpAsync<ByteString>>
        {
            internal static readonly ByteStringIO.BufferToByteString Instance = new ByteStringIO.BufferToByteString();

            [DebuggerNonUserCode]
            internal BufferToByteString()
            {
            }

            public override FSharpAsync<ByteString> Invoke(
                byte[] buffer)
            {
                ByteString byteString = ByteString.Unsafe(buffer);
                return AsyncPrimitives.MakeAsync<ByteString>(new ByteStringIO.ReturnBytes(byteString));
            }
        }

        /// <summary>
        /// Links the array-reading Async to its binder. When computation finishes, its array goes
        /// to binder, whose Async supplies the ByteString result to ctxt.
        /// </summary>
        [Serializable]
        internal sealed class BindBytes : FSharpFunc<AsyncActivation<ByteString>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<byte[]> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<byte[], FSharpAsync<ByteString>> binder;

            [DebuggerNonUserCode]
            internal BindBytes(
                FSharpAsync<byte[]> computation,
                FSharpFunc<byte[], FSharpAsync<ByteString>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<ByteString> ctxt)
            {
                return AsyncPrimitives.Bind<ByteString, byte[]>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class ReadBytesAsyncStep : FSharpFunc<Unit, FSharpAsync<ByteString>>
        {
            /// <summary>
            /// Stream the bytes are read from.
            /// </summary>
            public Stream @this;

            /// <summary>
            /// Number of bytes requested from AsyncReadBytes.
            /// </summary>
            public int count;

            /// <summary>
            /// Runs when the delayed Async starts: requests count bytes, then BufferToByteString
            /// wraps them.
            /// </summary>
            public override FSharpAsync<ByteString> Invoke(
                Unit unitVar)
            {
                return AsyncPrimitives.MakeAsync<ByteString>(new ByteStringIO.BindBytes(CommonExtensions.AsyncReadBytes(this.@this, this.count), ByteStringIO.BufferToByteString.Instance));
            }
        }

        /// <summary>
        /// Completes the async length parse with acc, the value accumulated before the ':'
        /// separator.
        /// </summary>
        [Serializable]
        internal sealed class ReturnInt : FSharpFunc<AsyncActivation<int>, AsyncReturn>
        {
            public int acc;

            [DebuggerNonUserCode]
            internal ReturnInt(
                int acc)
            {
                this.acc = acc;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<int> ctxt)
            {
                return AsyncActivation<int>.Success(ctxt, acc);
            }
        }

        /// <summary>
        /// Completes an int-valued Async with the stored value, in the same way as ReturnInt.
        /// </summary>
        [Serializable]
        internal sealed class ReturnIntValue : FSharpFunc<AsyncActivation<int>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int value;

            [DebuggerNonUserCode]
            internal ReturnIntValue(
                int value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<int> ctxt)
            {
                return AsyncActivation<int>.Success(ctxt, value);
            }
        }

        [Serializable]
        internal sealed partial class ParseDigitStep : FSharpFunc<byte[], FSharpAsync<int>>
        {
            /// <summary>
            /// Stream passed on to the next recursive length step.
            /// </summary>
            public Stream @this;

            /// <summary>
            /// Length accumulated from the digits read so far.
            /// </summary>
            public int acc;

            /// <summary>
            /// Handles one byte read by the async length parser. A digit extends acc and starts
            /// another one-byte read through ReadNetstringLengthAsync, ':' ends the header and
            /// returns acc, and anything else fails. Unlike the synchronous parser, bad bytes and
            /// overflow raise FormatException instead of IOException, so async callers see a
            /// different exception type.
            /// </summary>
            public override FSharpAsync<int> Invoke(
                byte[] buf)
            {
                // buf holds the single byte requested by ReadLengthDigitAsync, so only index 0 is
                // read.
                int next = buf[0];
                if (48 <= next && next <= 57)
                {
                    // Same overflow test as ReadNetstringLength. For example, acc 214748365
                    // followed by any digit is rejected, because (2147483647 - d) / 10 is at most
                    // 214748364.
                    if (this.acc > (int.MaxValue - (next - 48)) / 10)
                    {
                        throw new FormatException("Invalid netstring encoding");
                    }
                    return ByteStringIO.ReadNetstringLengthAsync(this.@this, this.acc * 10 + (next - 48));
                }
                else if (next == 58)
                {
                    return AsyncPrimitives.MakeAsync<int>(new ByteStringIO.ReturnInt(this.acc));
                }
                else
                {
                    throw new FormatException("Invalid netstring encoding");
                }
            }
        }

        /// <summary>
        /// Links the one-byte read to ParseDigitStep, which receives the array that was read.
        /// </summary>
        [Serializable]
        internal sealed class BindInt : FSharpFunc<AsyncActivation<int>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<byte[]> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<byte[], FSharpAsync<int>> binder;

            [DebuggerNonUserCode]
            internal BindInt(
                FSharpAsync<byte[]> computation,
                FSharpFunc<byte[], FSharpAsync<int>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<int> ctxt)
            {
                return AsyncPrimitives.Bind<int, byte[]>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class ReadLengthDigitAsync : FSharpFunc<Unit, FSharpAsync<int>>
        {
            /// <summary>
            /// Stream the next length byte is read from.
            /// </summary>
            public Stream @this;

            /// <summary>
            /// Length accumulated so far, handed on to ParseDigitStep.
            /// </summary>
            public int acc;

            /// <summary>
            /// Requests one byte, then lets ParseDigitStep decide whether to continue, so each
            /// header digit costs one asynchronous read.
            /// </summary>
            public override FSharpAsync<int> Invoke(
                Unit unitVar)
            {
                return AsyncPrimitives.MakeAsync<int>(new ByteStringIO.BindInt(CommonExtensions.AsyncReadBytes(this.@this, 1), new ByteStringIO.ParseDigitStep(this.@this, this.acc)));
            }
        }

        /// <summary>
        /// Completes the async netstring read with the payload taken from the buffer.
        /// </summary>
        [Serializable]
        internal sealed class ReturnParsedBytes : FSharpFunc<AsyncActivation<ByteString>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ByteString value;

            [DebuggerNonUserCode]
            internal ReturnParsedBytes(
                ByteString value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<ByteString> ctxt)
            {
                return AsyncActivation<ByteString>.Success(ctxt, value);
            }
        }

        /// <summary>
        /// Completes a ByteString-valued Async with the stored value, in the same way as
        /// ReturnParsedBytes.
        /// </summary>
        [Serializable]
        internal sealed class ReturnDecodedBytes : FSharpFunc<AsyncActivation<ByteString>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public ByteString value;

            [DebuggerNonUserCode]
            internal ReturnDecodedBytes(
                ByteString value)
            {
                this.value = value;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<ByteString> ctxt)
            {
                return AsyncActivation<ByteString>.Success(ctxt, value);
            }
        }

        /// <summary>
        /// Checks and trims the len + 1 bytes read for a netstring body. The last byte must be ','
        /// (ASCII 44), and the first len bytes become the result.
        /// </summary>
        [Serializable]
        internal sealed class ParseNetstringBytes : FSharpFunc<byte[], FSharpAsync<ByteString>>
        {
            /// <summary>
            /// Payload length from the header. The buffer holds one extra byte, for the comma.
            /// </summary>
            public int len;

            [DebuggerNonUserCode]
            internal ParseNetstringBytes(
                int len)
            {
                this.len = len;
            }

            public override FSharpAsync<ByteString> Invoke(
                byte[] buf)
            {
                // Null or empty arrays are rejected with argument exceptions before the last
                // element is read.
                if (buf == null)
                {
                    throw new ArgumentNullException("array");
                }
                if (buf.Length == 0)
                {
                    throw new ArgumentException(LanguagePrimitives.ErrorStrings.InputArrayEmptyString, "array");
                }
                // For "3:abc," the buffer is "abc,", len is 3 and the last byte is ','. FromArray
                // then takes offset 0 and length 3, giving "abc".
                if (buf[buf.Length - 1] == 44)
                {
                    ByteString byteString = ByteString.FromArray(buf, FSharpOption<int>.Some(0), FSharpOption<int>.Some(this.len));
                    return AsyncPrimitives.MakeAsync<ByteString>(new ByteStringIO.ReturnParsedBytes(byteString));
                }
                // Any other final byte means the declared length does not match the data, so the
                // read fails with IOException.
                throw new IOException("Invalid netstring encoding");
            }
        }

        /// <summary>
        /// Links the len + 1 byte read to ParseNetstringBytes.
        /// </summary>
        [Serializable]
        internal sealed class BindNetstringBytes : FSharpFunc<AsyncActivation<ByteString>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<byte[]> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<byte[], FSharpAsync<ByteString>> binder;

            [DebuggerNonUserCode]
            internal BindNetstringBytes(
                FSharpAsync<byte[]> computation,
                FSharpFunc<byte[], FSharpAsync<ByteString>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<ByteString> ctxt)
            {
                return AsyncPrimitives.Bind<ByteString, byte[]>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class ReadNetstringPayload : FSharpFunc<int, FSharpAsync<ByteString>>
        {
            /// <summary>
            /// Stream the payload is read from after the header.
            /// </summary>
            public Stream @this;

            /// <summary>
            /// Receives the parsed length and starts the body read. It requests len + 1 bytes so
            /// the trailing comma arrives in the same read. int.MaxValue is rejected first because
            /// len + 1 would overflow to a negative count, and negative lengths are refused too.
            /// </summary>
            public override FSharpAsync<ByteString> Invoke(
                int len)
            {
                if (len < 0 || len == int.MaxValue)
                {
                    throw new IOException("Invalid netstring encoding");
                }
                return AsyncPrimitives.MakeAsync<ByteString>(new ByteStringIO.BindNetstringBytes(CommonExtensions.AsyncReadBytes(this.@this, len + 1), new ByteStringIO.ParseNetstringBytes(len)));
            }
        }

        /// <summary>
        /// Links the async length parse to ReadNetstringPayload, passing the parsed int on.
        /// </summary>
        [Serializable]
        internal sealed class BindLengthToBytes : FSharpFunc<AsyncActivation<ByteString>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<int> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<int, FSharpAsync<ByteString>> binder;

            [DebuggerNonUserCode]
            internal BindLengthToBytes(
                FSharpAsync<int> computation,
                FSharpFunc<int, FSharpAsync<ByteString>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<ByteString> ctxt)
            {
                return AsyncPrimitives.Bind<ByteString, int>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class NetstringReadStep : FSharpFunc<Unit, FSharpAsync<ByteString>>
        {
            /// <summary>
            /// Stream the whole netstring is read from.
            /// </summary>
            public Stream @this;

            /// <summary>
            /// Runs when the delayed Async starts: parses the header from accumulator 0, then hands
            /// the length to ReadNetstringPayload.
            /// </summary>
            public override FSharpAsync<ByteString> Invoke(
                Unit unitVar)
            {
                return AsyncPrimitives.MakeAsync<ByteString>(new ByteStringIO.BindLengthToBytes(ByteStringIO.ReadNetstringLengthAsync(this.@this, 0), new ByteStringIO.ReadNetstringPayload(this.@this)));
            }
        }

        /// <summary>
        /// Completes a unit Async. It holds no value, so one shared Instance serves every write
        /// chain.
        /// </summary>
        [Serializable]
        internal sealed class ReturnUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            internal static readonly ByteStringIO.ReturnUnit Instance = new ByteStringIO.ReturnUnit();

            [DebuggerNonUserCode]
            internal ReturnUnit()
            {
            }

            public override AsyncReturn Invoke(
                AsyncActivation<Unit> ctxt)
            {
                // F# represents the unit value as null in .NET, hence the null result.
                return AsyncActivation<Unit>.Success(ctxt, null);
            }
        }

        /// <summary>
        /// Last continuation of the netstring write chain: once the comma is written, it returns an
        /// Async that completes at once through ReturnUnit.
        /// </summary>
        [Serializable]
        internal sealed class UnitAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            internal static readonly ByteStringIO.UnitAsync Instance = new ByteStringIO.UnitAsync();

            [DebuggerNonUserCode]
            internal UnitAsync()
            {
            }

            public override FSharpAsync<Unit> Invoke(
                Unit unitVar)
            {
                return AsyncPrimitives.MakeAsync<Unit>(ByteStringIO.ReturnUnit.Instance);
            }
        }

        /// <summary>
        /// Links the comma write to UnitAsync, so the netstring write finishes only after the comma
        /// has been written.
        /// </summary>
        [Serializable]
        internal sealed class BindUnit : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindUnit(
                FSharpAsync<Unit> computation,
                FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class WriteTrailingComma : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Stream the comma is written to.
            /// </summary>
            public Stream @this;

            /// <summary>
            /// ASCII "N:," frame built by WriteNetstringStep. Only its last byte, the comma, is
            /// written here.
            /// </summary>
            public byte[] frame;

            /// <summary>
            /// Third and last write of WriteNetstringAsync: one byte at offset frame.Length - 1,
            /// the final byte of the frame.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(
                Unit unitVar)
            {
                return AsyncPrimitives.MakeAsync<Unit>(new ByteStringIO.BindUnit(CommonExtensions.AsyncWrite(this.@this, this.frame, FSharpOption<int>.Some(this.frame.Length - 1), FSharpOption<int>.Some(1)), ByteStringIO.UnitAsync.Instance));
            }
        }

        /// <summary>
        /// Links the payload write to WriteTrailingComma, so the comma is written only after the
        /// payload.
        /// </summary>
        [Serializable]
        internal sealed class BindUnitThen : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindUnitThen(
                FSharpAsync<Unit> computation,
                FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class WriteNetstringPayload : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Stream the payload is written to.
            /// </summary>
            public Stream @this;

            /// <summary>
            /// Payload whose whole buffer is written.
            /// </summary>
            public ByteString bytes;

            /// <summary>
            /// Frame passed on unchanged to WriteTrailingComma.
            /// </summary>
            public byte[] frame;

            /// <summary>
            /// Second write of WriteNetstringAsync: the whole payload buffer from offset 0,
            /// followed by WriteTrailingComma.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(
                Unit unitVar)
            {
                byte[] buffer = this.bytes.buffer;
                FSharpOption<int> offset = FSharpOption<int>.Some(0);
                FSharpOption<int> length = FSharpOption<int>.Some(this.bytes.buffer.Length);
                return AsyncPrimitives.MakeAsync<Unit>(new ByteStringIO.BindUnitThen(CommonExtensions.AsyncWrite(this.@this, buffer, offset, length), new ByteStringIO.WriteTrailingComma(this.@this, this.frame)));
            }
        }

        /// <summary>
        /// Links the header write to WriteNetstringPayload, so the payload bytes follow "N:" in
        /// order.
        /// </summary>
        [Serializable]
        internal sealed class BindUnitSequence : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindUnitSequence(
                FSharpAsync<Unit> computation,
                FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(
                AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed partial class WriteNetstringStep : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// Stream the netstring is written to.
            /// </summary>
            public Stream @this;

            /// <summary>
            /// Payload whose length forms the header.
            /// </summary>
            public ByteString bytes;

            /// <summary>
            /// First step, run when the delayed Async starts. It builds the same "N:," frame as
            /// WriteNetstring, writes all but its last byte, then continues with
            /// WriteNetstringPayload. The frame is built once here and passed to the later steps,
            /// so the comma comes from the same array. For a 12-byte payload the frame is "12:,"
            /// and this step writes "12:".
            /// </summary>
            public override FSharpAsync<Unit> Invoke(
                Unit unitVar)
            {
                byte[] frame = Encoding.ASCII.GetBytes(string.Format("{0}:,", this.bytes.buffer.Length));
                FSharpOption<int> offset = FSharpOption<int>.Some(0);
                FSharpOption<int> length = FSharpOption<int>.Some(frame.Length - 1);
                return AsyncPrimitives.MakeAsync<Unit>(new ByteStringIO.BindUnitSequence(CommonExtensions.AsyncWrite(this.@this, frame, offset, length), new ByteStringIO.WriteNetstringPayload(this.@this, this.bytes, frame)));
            }
        }
    }
}

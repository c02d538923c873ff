/*
 * Holds the synchronous exact-length read and the constructors of ByteStringIO's step classes.
 * Each constructor only copies its arguments into the same-named fields. The fields are the
 * stream, plus any of these: a count, an int accumulator, a frame array, or the ByteString being
 * written. Every step keeps its own stream reference and shares no static state.
 */
using System;
using System.IO;

namespace Zaldaren.ByteString
{
    public static partial class ByteStringIO
    {
        /// <summary>
        /// Gives ReadBytesExact a new array sized to count and a start offset of 0. A count of 0
        /// gives an empty array, and a negative count throws when the array is created.
        /// </summary>
        public static ByteString ReadBytes(Stream @this, int count)
        {
            return ReadBytesExact(@this, count, new byte[count], 0);
        }

        internal sealed partial class ReadBytesAsyncStep
        {
            internal ReadBytesAsyncStep(Stream @this, int count)
            {
                this.@this = @this;
                this.count = count;
            }
        }

        internal sealed partial class ParseDigitStep
        {
            internal ParseDigitStep(Stream @this, int acc)
            {
                this.@this = @this;
                this.acc = acc;
            }
        }

        internal sealed partial class ReadLengthDigitAsync
        {
            internal ReadLengthDigitAsync(Stream @this, int acc)
            {
                this.@this = @this;
                this.acc = acc;
            }
        }

        internal sealed partial class ReadNetstringPayload
        {
            internal ReadNetstringPayload(Stream @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class NetstringReadStep
        {
            internal NetstringReadStep(Stream @this)
            {
                this.@this = @this;
            }
        }

        internal sealed partial class WriteTrailingComma
        {
            /// <summary>
            /// Takes the same frame array that WriteNetstringPayload holds, so one frame can be
            /// handed from that step to this one.
            /// </summary>
            internal WriteTrailingComma(Stream @this, byte[] frame)
            {
                this.@this = @this;
                this.frame = frame;
            }
        }

        internal sealed partial class WriteNetstringPayload
        {
            /// <summary>
            /// Holds both the ByteString and the frame. WriteNetstringStep holds only the
            /// ByteString and WriteTrailingComma holds only the frame.
            /// </summary>
            internal WriteNetstringPayload(Stream @this, ByteString bytes, byte[] frame)
            {
                this.@this = @this;
                this.bytes = bytes;
                this.frame = frame;
            }
        }

        internal sealed partial class WriteNetstringStep
        {
            internal WriteNetstringStep(Stream @this, ByteString bytes)
            {
                this.@this = @this;
                this.bytes = bytes;
            }
        }
    }
}

/*
 * Keeps, for each context, a map from a .NET type to an object-typed encoding, and provides the
 * wrappers that move an encoding between its typed form and that object-typed form. A root context
 * is seeded with the scalar encodings; GetEncoding answers from the map and stores what it builds
 * on a miss.
 */
using System;
using System.Collections.Generic;

namespace Zaldaren.ByteString.Bare
{
    internal partial class ErasedEncoding<T>
    {
        public ErasedEncoding(Encoding<T> typed)
        {
            this.typed = typed;
            name = typed.name;
            typedValue = typed;
        }

        /// <summary>
        /// The cast unboxes value to T, so an object of another type throws InvalidCastException,
        /// and null throws NullReferenceException when T is a value type.
        /// </summary>
        public override void Encode(List<byte> output, object value) => typed.Encode(output, (T)value);
    }

    internal partial class TypedEncoding<T>
    {
        public TypedEncoding(Encoding<object> erased)
        {
            this.erased = erased;
            name = erased.name;
        }

        /// <summary>
        /// A T value is boxed to object here and handed to the erased encoding unchanged.
        /// </summary>
        public override void Encode(List<byte> output, T value) => erased.Encode(output, value);
    }

    public partial class Context
    {
        internal static int staticInitState;

        /// <summary>
        /// A context without a parent starts with the built-in encodings; one with a parent starts
        /// from a copy of the parent's, so encodings added here do not reach the parent.
        /// </summary>
        public Context(Context parent)
        {
            if (parent != null)
            {
                encodings = new Dictionary<Type, Encoding<object>>(parent.encodings);
                return;
            }
            encodings = new Dictionary<Type, Encoding<object>>();
            AddEncoding(EncodingModule.ofUnit);
            AddEncoding(EncodingModule.ofBool);
            AddEncoding(EncodingModule.ofUInt8);
            AddEncoding(EncodingModule.ofInt8);
            AddEncoding(EncodingModule.ofUInt16);
            AddEncoding(EncodingModule.ofInt16);
            AddEncoding(EncodingModule.ofUInt32);
            AddEncoding(EncodingModule.ofInt32);
            AddEncoding(EncodingModule.ofUInt64);
            AddEncoding(EncodingModule.ofInt64);
            AddEncoding(EncodingModule.ofFloat32);
            AddEncoding(EncodingModule.ofFloat64);
            AddEncoding(EncodingModule.ofString);
            AddEncoding(EncodingModule.ofBigInteger);
            AddEncoding(EncodingModule.ofGuid);
            AddEncoding(EncodingModule.ofDateTime);
            AddEncoding(EncodingModule.ofDateTimeOffset);
        }

        public void AddEncoding<T>(Encoding<T> encoding)
        {
            // Keyed by the static T, not by the runtime type of values; registering a second
            // encoding for the same T replaces the first.
            encodings[typeof(T)] = encoding.ToErased();
        }

        /// <summary>
        /// Returns the encoding registered for typ, or builds one with CreateEncoding and keeps it.
        /// </summary>
        public Encoding<object> GetEncoding(Type typ)
        {
            if (!encodings.TryGetValue(typ, out Encoding<object> encoding))
            {
                // When CreateEncoding throws, nothing is stored, so the next call for typ tries
                // again; in a child context the built encoding goes only into the child's map.
                encoding = CreateEncoding(typ);
                encodings[typ] = encoding;
            }
            return encoding;
        }
    }
}

/*
 * Internal signature that writes an object to a stream, given a serialization mode and a type.
 */
using System;
using System.IO;

namespace BRARETEC.Serialization
{
    internal delegate void SerializeDelegate(Stream s, object o, SerializationMode mode, Type xmltype);
}

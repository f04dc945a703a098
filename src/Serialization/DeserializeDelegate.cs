/*
 * Internal signature that reads an object from a stream, given a serialization mode and a type.
 */
using System;
using System.IO;

namespace BRARETEC.Serialization
{
    internal delegate object DeserializeDelegate(Stream s, SerializationMode mode, Type xmltype);
}

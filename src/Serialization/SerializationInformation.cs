/*
 * Internal holder pairing a settable serialize delegate with a settable stream.
 */
namespace BRARETEC.Serialization
{
    using System.IO;

    internal class SerializationInformation
    {
        public SerializeDelegate Del { get; set; }

        public Stream Serialized { get; set; }
    }
}

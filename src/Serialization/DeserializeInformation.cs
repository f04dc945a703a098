/*
 * Internal holder that wraps one settable deserialize delegate in an object.
 */
namespace BRARETEC.Serialization
{
    internal class DeserializeInformation
    {
        public DeserializeDelegate Del { get; set; }
    }
}

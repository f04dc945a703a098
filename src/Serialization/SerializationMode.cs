/*
 * Selects a stream serialization: a named text encoding, binary, one of the XML variants, Json, or
 * None.
 */
namespace BRARETEC.Serialization
{
    public enum SerializationMode
    {
        ANSI,
        ASCII,
        UTF8,
        UTF7,
        UTF32,
        Unicode,
        BigEndianUnicode,
        Binary,
        XML,
        DataContractXML,
        Json,
        None
    }
}

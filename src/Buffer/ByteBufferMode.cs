/*
 * Selects how a byte buffer marks message boundaries: an end signature, start and end signatures,
 * or none.
 */
namespace BRARETEC.Buffer
{
    public enum ByteBufferMode
    {
        EndSignature,
        StartEndSignature,
        None
    }
}

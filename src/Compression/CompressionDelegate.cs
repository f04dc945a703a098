/*
 * Internal signature that reads a stream and returns a resulting byte array.
 */
using System.IO;

namespace BRARETEC.Compression
{
    internal delegate byte[] CompressionDelegate(Stream s);
}

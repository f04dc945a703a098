/*
 * Signature that takes a received byte count and returns the extracted byte-array objects.
 */
using System.Collections.Generic;

namespace BRARETEC.Buffer
{
    public delegate List<byte[]> ByteBufferAnalyzeDelegate(int bytesreceived);
}

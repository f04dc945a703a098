/*
 * Callback signature that receives the list of byte arrays an analysis produced.
 */
using System.Collections.Generic;

namespace BRARETEC.Buffer
{
    public delegate void ByteBufferAnalyzeCompletedDelegate(List<byte[]> objects);
}

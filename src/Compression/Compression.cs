/*
 * Compresses and decompresses stream contents with GZip into byte arrays. The Begin methods run
 * the same work on a delegate's asynchronous call and pass that delegate as the async state, so
 * the matching End method can cast it back and call EndInvoke. Each Begin call therefore needs the
 * End call of the same kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BRARETEC.Exceptions;

namespace BRARETEC.Compression {

    public class Compression {

        /// <summary>
        /// The callback receives an IAsyncResult whose AsyncState is this delegate; pass it to
        /// EndCompress to get the bytes.
        /// </summary>
        public void BeginCompress(Stream s, AsyncCallback callback) {
            CompressionDelegate del = new CompressionDelegate(Compress);
            del.BeginInvoke(s, callback, del);
        }

        public void BeginDecompress(Stream s, AsyncCallback callback) {
            CompressionDelegate del = new CompressionDelegate(Decompress);
            del.BeginInvoke(s, callback, del);
        }

        /// <summary>
        /// Rewinds the source, so the whole stream is compressed whatever its position and it must
        /// be seekable. leaveOpen keeps ms usable after the GZip stream is disposed, and that
        /// disposal writes the final GZip data before ToArray.
        /// </summary>
        public byte[] Compress(Stream s) {
            MemoryStream ms = new MemoryStream();
            using (GZipStream compressed = new GZipStream(ms, CompressionMode.Compress, true)) {
                s.Position = 0;
                s.CopyTo(compressed);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// The GZip stream owns the source and disposes it. A failure is reported to
        /// ExceptionHandler and yields an empty array, so an empty result can mean either an error
        /// or empty content.
        /// </summary>
        public byte[] Decompress(Stream s) {
            s.Position = 0;
            byte[] uncompressed = new byte[0];
            try {
                using (GZipStream compressed = new GZipStream(s, CompressionMode.Decompress)) {
                    MemoryStream ms = new MemoryStream();
                    compressed.CopyTo(ms);
                    uncompressed = ms.ToArray();
                }
            } catch (Exception ex) {
                ExceptionHandler.HandleException(ex, "Error while decompressing Stream", this);
                uncompressed = new byte[0];
            }
            return uncompressed;
        }

        /// <summary>
        /// Exceptions thrown by Compress or Decompress surface here through EndInvoke.
        /// </summary>
        public byte[] EndCompress(IAsyncResult result) {
            return ((CompressionDelegate)result.AsyncState).EndInvoke(result);
        }

        public byte[] EndDecompress(IAsyncResult result) {
            return ((CompressionDelegate)result.AsyncState).EndInvoke(result);
        }
    }
}

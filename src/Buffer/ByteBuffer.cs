/*
 * Cuts a received byte stream into frames and adds signatures to outgoing frames, both according
 * to the shared Settings. On each Analyze call it reads the first receivedbytes bytes of
 * ReceiveBuffer, which the caller fills before the call. In None mode those bytes become one frame
 * straight away. In the signature modes they are appended to an accumulating buffer, which is
 * scanned for the end signature; complete frames are returned and the unterminated tail is kept
 * for the next call. StartEndSignature mode then trims each of those frames at its start
 * signature. The static helpers copy and join arrays into new arrays and never change their
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRARETEC.UITypeEditors;

namespace BRARETEC.Buffer {
    public class ByteBuffer : IDisposable {
        /// <summary>
        /// Capacity of the receive array, so receivedbytes passed to Analyze can be at most 32768.
        /// </summary>
        private const int _bufferlength = 32768;
        /// <summary>
        /// Bytes received in the signature modes that do not yet end in a signature. Starts empty
        /// and is replaced by a new array on every append or trim.
        /// </summary>
        private byte[] _buffer = new byte[0];
        private byte[] _receivebuffer = new byte[_bufferlength];

        public ByteBuffer(ByteBufferSettings settings) {
            Settings = settings;
        }

        /// <summary>
        /// Chooses the parser from Settings.Mode on each call; a mode without a branch returns an
        /// empty list and consumes nothing.
        /// </summary>
        public List<byte[]> Analyze(int receivedbytes) {
            if (Settings.Mode == ByteBufferMode.None) return AnalyzeModeNone(receivedbytes);
            if (Settings.Mode == ByteBufferMode.EndSignature)
                return AnalyzeEndSignature(receivedbytes);
            if (Settings.Mode == ByteBufferMode.StartEndSignature)
                return AnalyzeStartEndSignature(receivedbytes);
            else return new List<byte[]>();
        }

        private List<byte[]> AnalyzeEndSignature(int receivedbytes) {
            List<byte[]> completedcmds = new List<byte[]>();
            // Old length of the accumulated data, remembered so the search can skip bytes that
            // were already scanned on earlier calls.
            int start = _buffer.Length;
            _buffer = AppendBytes(_buffer, _receivebuffer, receivedbytes);

            // Backs up by one more than the signature length so a signature split across two
            // receives is still found. Example: 10 old bytes and a 5-byte signature start the
            // search at index 4.
            var s = FindSequence(_buffer, Settings.Signature.ToArray(), Math.Max(0, start - Settings.Signature.Count() - 1));
            int segmentstart = 0, segmentend = 0;
            bool found = false;
            // Match indexes arrive in ascending order. Each match closes the frame that runs from
            // segmentstart up to that match.
            foreach (int i in s) {
                // A match that starts inside the signature just cut off is no new signature.
                if (i < segmentstart) continue;
                byte[] v = null;
                // With a signature [9,9] found at index 2 in [1,2,9,9], cutting off gives [1,2]
                // and keeping it gives [1,2,9,9]. Two adjacent signatures yield an empty frame
                // when cutting off.
                if (Settings.CutOffSignature) v = GetBufferSequence(_buffer, segmentstart, i - segmentstart);
                else v = GetBufferSequence(_buffer, segmentstart, i + Settings.Signature.Count() - segmentstart);
                // The next frame begins right after the signature, whether or not the signature
                // was kept in the frame.
                segmentstart = i + Settings.Signature.Count();
                if (v != null) {
                    completedcmds.Add(v);
                }
                segmentend = segmentstart;
                found = true;
            }

            // Without any match the whole buffer is kept to grow on the next call. Otherwise
            // everything through the last signature is dropped, so only the unterminated tail
            // remains.
            if (found) {
                _buffer = GetBufferSequence(_buffer, segmentend, _buffer.Length - segmentend);
            }

            return completedcmds;
        }

        private List<byte[]> AnalyzeStartEndSignature(int receivedbytes) {
            // Splitting on the end signature runs first, over the same accumulated buffer, so the
            // start signature is only looked for inside frames that are already complete.
            List<byte[]> plain = AnalyzeEndSignature(receivedbytes);
            // With no start signature this mode gives the same frames as EndSignature.
            if (Settings.StartSignature == null || Settings.StartSignature.Length == 0)
                return plain;
            List<byte[]> clean = new List<byte[]>();
            int p = Settings.StartSignature.Count();
            // Frames that contain no start signature are dropped. Bytes before the first start
            // signature are discarded.
            foreach (byte[] frame in plain) {
                var ss = FindSequence(frame, Settings.StartSignature.ToArray(), 0);
                if (ss.Any()) {
                    if (ss[0] == 0) {
                        if (Settings.CutOffSignature)
                            clean.Add(GetBufferSequence(frame, p, frame.Length - p));
                        else
                            clean.Add(frame);
                    } else {
                        // Example with start signature [5,6] found at index 2 of [7,8,5,6,1]:
                        // cutting off gives [1]; otherwise the result is [5,6,1].
                        if (Settings.CutOffSignature)
                            clean.Add(GetBufferSequence(frame, ss[0] + p, frame.Length - ss[0] - p));
                        else
                            clean.Add(GetBufferSequence(frame, ss[0], frame.Length - ss[0]));
                    }

                }
            }
            return clean;
        }

        /// <summary>
        /// Nothing is accumulated here. Zero received bytes give an empty list rather than an empty
        /// frame.
        /// </summary>
        private List<byte[]> AnalyzeModeNone(int receivedbytes) {
            List<byte[]> completedcmds = new List<byte[]>();
            byte[] buffer = GetBufferSequence(_receivebuffer, 0, receivedbytes);
            if (buffer != null && buffer.Length > 0) completedcmds.Add(buffer);
            return completedcmds;
        }

        public byte[] AppendEndSignature(byte[] arr) {
            return AppendEndSignature(this.Settings, arr);
        }

        /// <summary>
        /// Returns a new array with the whole Signature added at the end when AppendSignature is
        /// set. Null settings or AppendSignature off return arr unchanged.
        /// </summary>
        public static byte[] AppendEndSignature(ByteBufferSettings settings, byte[] arr) {
            if (settings == null) return arr;
            if (settings.AppendSignature)
                return AppendBytes(arr, settings.Signature, settings.Signature.Length);
            return arr;
        }

        public byte[] AppendStartEndSignature(byte[] arr) {
            return AppendStartEndSignature(this.Settings, arr);
        }

        /// <summary>
        /// Puts StartSignature in front and Signature at the end, in a new array.
        /// </summary>
        public static byte[] AppendStartEndSignature(ByteBufferSettings settings, byte[] arr) {
            if (settings == null) return arr;
            if (settings.AppendSignature)
                return AppendBytes(PrependBytes(arr, settings.StartSignature, settings.StartSignature.Length), settings.Signature, settings.Signature.Length);
            return arr;
        }

        public byte[] AppendSignature(byte[] arr) {
            return AppendSignature(this.Settings, arr);
        }

        /// <summary>
        /// Picks the matching append by Mode; None and any other mode return arr unchanged.
        /// </summary>
        public static byte[] AppendSignature(ByteBufferSettings settings, byte[] arr) {
            if (settings == null) return arr;
            switch (settings.Mode) {
                case ByteBufferMode.EndSignature:
                    return AppendEndSignature(settings, arr);
                case ByteBufferMode.StartEndSignature:
                    return AppendStartEndSignature(settings, arr);
                default: return arr;
            }
        }

        public bool NeedsSignatureAppending() {
            return NeedsSignatureAppending(this.Settings);
        }

        /// <summary>
        /// True only when AppendSignature is set and the mode is one of the two signature modes.
        /// </summary>
        public static bool NeedsSignatureAppending(ByteBufferSettings settings) {
            if (settings.AppendSignature) {
                switch (settings.Mode) {
                    case ByteBufferMode.EndSignature: return true;
                    case ByteBufferMode.StartEndSignature: return true;
                }
            }
            return false;
        }

        /// <summary>
        /// After this, Buffer and ReceiveBuffer return null.
        /// </summary>
        public void Dispose() {
            _buffer = null;
            _receivebuffer = null;
        }

        /// <summary>
        /// Jumps with Array.IndexOf to each occurrence of the pattern's first byte and compares a
        /// copied window. It stops once fewer than pattern.Length bytes remain. Overlapping matches
        /// are all reported: [1,1,1] with pattern [1,1] gives [0,1].
        /// </summary>
        public List<int> FindSequence(byte[] buffer, byte[] pattern, int startIndex) {
            List<int> result = new List<int>();
            // iterate through array starting at startindex 
            for (int currentIndex = Array.IndexOf(buffer, pattern[0], startIndex);
                      currentIndex >= 0 && currentIndex <= buffer.Length - pattern.Length;
                       currentIndex = Array.IndexOf(buffer, pattern[0], currentIndex + 1)) {
                // check the next values in the buffer array one by one and compare them to pattern array values
                byte[] subset = new byte[pattern.Length];
                System.Buffer.BlockCopy(buffer, currentIndex, subset, 0, pattern.Length);
                if (subset.SequenceEqual(pattern)) {
                    result.Add(currentIndex);
                }
            }
            return result;
        }

        /// <summary>
        /// Copies length bytes starting at position into a new array; a length of 0 gives an empty
        /// array.
        /// </summary>
        public static byte[] GetBufferSequence(byte[] data, int position, int length) {
            byte[] sequence = new byte[length];
            System.Buffer.BlockCopy(data, position, sequence, 0, length);
            return sequence;
        }

        /// <summary>
        /// New array holding all of dest followed by the first count bytes of arr.
        /// </summary>
        public static byte[] AppendBytes(byte[] dest, byte[] arr, int count) {
            byte[] d = new byte[dest.Length + count];
            System.Buffer.BlockCopy(dest, 0, d, 0, dest.Length);
            System.Buffer.BlockCopy(arr, 0, d, dest.Length, count);
            return d;
        }

        /// <summary>
        /// New array holding the first count bytes of arr followed by all of dest.
        /// </summary>
        public static byte[] PrependBytes(byte[] dest, byte[] arr, int count) {
            byte[] d = new byte[dest.Length + count];
            System.Buffer.BlockCopy(arr, 0, d, 0, count);
            System.Buffer.BlockCopy(dest, 0, d, count, dest.Length);
            return d;
        }

        /// <summary>
        /// Creates Array Segments from a Byte Array
        /// </summary>
        /// <param name="arr">Byte Array</param>
        /// <returns>Collection containing the segments</returns>
        public static List<byte[]> Split(byte[] arr, int segmentlength) {
            List<byte[]> buffers = new List<byte[]>();
            // Example: 10 bytes with a segment length of 4 give ceil(2.5) = 3 segments of 4, 4 and
            // 2 bytes. An empty array gives no segments.
            double segments = Math.Ceiling((double)arr.Length / segmentlength);
            try {
                for (int i = 0; i < segments; i++) {
                    int start = i * segmentlength;
                    // start is computed before segmentlength is shortened, so only the last
                    // segment's length changes.
                    if (i == segments - 1) {
                        segmentlength = arr.Length - (i * segmentlength);
                    }
                    byte[] segment = new byte[segmentlength];
                    System.Buffer.BlockCopy(arr, start, segment, 0, segmentlength);
                    buffers.Add(segment);
                }
            } catch (Exception ex) {
                // Segments made before the failure are still returned.
                Exceptions.ExceptionHandler.HandleException(ex, "Split");
            }
            return buffers;
        }

        /// <summary>
        /// Unconsumed bytes awaiting an end signature, and the array the caller writes received
        /// data into.
        /// </summary>
        public byte[] Buffer { get { return _buffer; } }
        public byte[] ReceiveBuffer { get { return _receivebuffer; } }

        /// <summary>
        /// Read on every Analyze and append call. Changing it mid-stream leaves already accumulated
        /// bytes in Buffer.
        /// </summary>
        public ByteBufferSettings Settings { get; set; }

    }
}

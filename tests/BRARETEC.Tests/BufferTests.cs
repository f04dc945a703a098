/*
 * Tests ByteBuffer framing in each mode, and its static helpers, by feeding bytes the way a
 * receiver would. Whatever a receive leaves in Buffer carries over and is joined to the next one.
 * The settings tests check the text each mode shows and the editor the property grid picks for a
 * signature.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Xunit;
using BRARETEC.Buffer;
using BRARETEC.UITypeEditors;

namespace BRARETEC.Tests
{
    public class ByteBufferTests
    {
        /// <summary>
        /// Bytes go to the start of ReceiveBuffer and their count goes to Analyze; the result holds
        /// only the frames this receive completed.
        /// </summary>
        private static List<byte[]> Receive(ByteBuffer buffer, params byte[] bytes)
        {
            Array.Copy(bytes, buffer.ReceiveBuffer, bytes.Length);
            return buffer.Analyze(bytes.Length);
        }

        /// <summary>
        /// The two-byte signature lets the tests show overlapping matches and a signature split
        /// between receives.
        /// </summary>
        private static ByteBufferSettings EndSettings(bool cutOff)
        {
            return new ByteBufferSettings { Signature = new byte[] { 9, 9 }, CutOffSignature = cutOff };
        }

        [Fact]
        public void EndSignatureCutsFramesAndKeepsTheRemainder()
        {
            var buffer = new ByteBuffer(EndSettings(true));
            // Trace: 1,2 | 9,9 | 3 | 9,9 | 4 gives the frames {1,2} and {3}; 4 has no signature
            // yet and stays in Buffer.
            var frames = Receive(buffer, 1, 2, 9, 9, 3, 9, 9, 4);
            Assert.Equal(new[] { new byte[] { 1, 2 }, new byte[] { 3 } }, frames);
            Assert.Equal(new byte[] { 4 }, buffer.Buffer);

            // The kept 4 is joined to 5,9,9, which completes {4,5} and empties Buffer.
            Assert.Equal(new[] { new byte[] { 4, 5 } }, Receive(buffer, 5, 9, 9));
            Assert.Empty(buffer.Buffer);
        }

        [Fact]
        public void EndSignatureWithoutCutOffKeepsTheSignature()
        {
            var buffer = new ByteBuffer(EndSettings(false));
            var frames = Receive(buffer, 1, 2, 9, 9, 3, 9, 9);
            // Without cut-off, each frame ends with the signature that closed it.
            Assert.Equal(new[] { new byte[] { 1, 2, 9, 9 }, new byte[] { 3, 9, 9 } }, frames);
        }

        [Fact]
        public void OverlappingSignatureOccurrenceStartsNoNewFrame()
        {
            var buffer = new ByteBuffer(EndSettings(true));
            // 9,9 matches at index 1, and again at index 2 where it overlaps the first match, so
            // that second match is ignored; the third 9 then starts the frame {9,5}.
            var frames = Receive(buffer, 1, 9, 9, 9, 5, 9, 9);
            Assert.Equal(new[] { new byte[] { 1 }, new byte[] { 9, 5 } }, frames);
            Assert.Empty(buffer.Buffer);
        }

        [Fact]
        public void SignatureSplitAcrossTwoReceivesIsFound()
        {
            var buffer = new ByteBuffer(EndSettings(true));
            // The trailing 9 may be the first half of a signature, so no frame is emitted and all
            // three bytes stay buffered until 9,3 arrives.
            Assert.Empty(Receive(buffer, 1, 2, 9));
            Assert.Equal(new byte[] { 1, 2, 9 }, buffer.Buffer);
            Assert.Equal(new[] { new byte[] { 1, 2 } }, Receive(buffer, 9, 3));
            Assert.Equal(new byte[] { 3 }, buffer.Buffer);
        }

        [Fact]
        public void StartEndSignatureDropsFramesWithoutStartAndBytesBeforeIt()
        {
            var settings = EndSettings(true);
            settings.Mode = ByteBufferMode.StartEndSignature;
            settings.StartSignature = new byte[] { 7 };
            // 5 comes before any start signature and is dropped; 1 lies between 7 and 9,9; 2 ends
            // with 9,9 but has no start, so it is dropped; 7,3,9,9 gives {3}.
            var frames = Receive(new ByteBuffer(settings), 5, 7, 1, 9, 9, 2, 9, 9, 7, 3, 9, 9);
            Assert.Equal(new[] { new byte[] { 1 }, new byte[] { 3 } }, frames);

            settings.CutOffSignature = false;
            frames = Receive(new ByteBuffer(settings), 5, 7, 1, 9, 9, 2, 9, 9, 7, 3, 9, 9);
            // Without cut-off, both the start and end signatures stay in each frame.
            Assert.Equal(new[] { new byte[] { 7, 1, 9, 9 }, new byte[] { 7, 3, 9, 9 } }, frames);
        }

        [Fact]
        public void ModeNonePassesEachReceiveThrough()
        {
            var buffer = new ByteBuffer(new ByteBufferSettings { Mode = ByteBufferMode.None });
            // In mode None each receive is one frame as it stands, and a zero-byte receive gives
            // no frame.
            Assert.Equal(new[] { new byte[] { 1, 9, 9 } }, Receive(buffer, 1, 9, 9));
            Assert.Empty(buffer.Analyze(0));
        }

        [Fact]
        public void AppendSignatureFollowsTheMode()
        {
            var settings = new ByteBufferSettings { Signature = new byte[] { 9 }, StartSignature = new byte[] { 7 } };
            byte[] data = { 1, 2 };
            // With the mode left at its default, only the end signature is appended.
            Assert.Equal(new byte[] { 1, 2, 9 }, ByteBuffer.AppendSignature(settings, data));
            settings.Mode = ByteBufferMode.StartEndSignature;
            Assert.Equal(new byte[] { 7, 1, 2, 9 }, new ByteBuffer(settings).AppendSignature(data));
            settings.Mode = ByteBufferMode.None;
            // When nothing is appended, the very same array comes back, and the last assert shows
            // the input is left unchanged.
            Assert.Same(data, ByteBuffer.AppendSignature(settings, data));
            Assert.False(ByteBuffer.NeedsSignatureAppending(settings));
            settings.Mode = ByteBufferMode.EndSignature;
            settings.AppendSignature = false;
            Assert.Same(data, ByteBuffer.AppendSignature(settings, data));
            Assert.Equal(new byte[] { 1, 2 }, data);
        }

        [Fact]
        public void SplitCutsSegmentsWithAShorterLastOne()
        {
            // Ten bytes in segments of 4 give lengths 4, 4 and 2; empty input gives no segments at
            // all.
            var segments = ByteBuffer.Split(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, 4);
            Assert.Equal(new[] { new byte[] { 0, 1, 2, 3 }, new byte[] { 4, 5, 6, 7 }, new byte[] { 8, 9 } }, segments);
            Assert.Empty(ByteBuffer.Split(new byte[0], 4));
        }

        [Fact]
        public void FindSequenceFindsOverlappingMatches()
        {
            var buffer = new ByteBuffer(new ByteBufferSettings());
            // Every start index is returned, overlapping ones included; the last argument is the
            // index the search starts from, so the match at 0 in the second call is skipped.
            Assert.Equal(new[] { 0, 1 }, buffer.FindSequence(new byte[] { 5, 5, 5 }, new byte[] { 5, 5 }, 0));
            Assert.Equal(new[] { 3 }, buffer.FindSequence(new byte[] { 5, 5, 1, 5, 5 }, new byte[] { 5, 5 }, 1));
        }
    }

    public class ByteBufferSettingsTests
    {
        [Fact]
        public void ToStringShowsEachMode()
        {
            var settings = new ByteBufferSettings();
            // The default settings show the end-signature mode with its default bytes.
            Assert.Equal("EOPSequence { 99 66 99 66 99 }", settings.ToString());
            settings.Mode = ByteBufferMode.StartEndSignature;
            settings.StartSignature = new byte[] { 7 };
            settings.Signature = new byte[] { 1, 2 };
            Assert.Equal("SEOPSequence { 7 } { 1 2 }", settings.ToString());
            settings.Mode = ByteBufferMode.None;
            Assert.Equal("None", settings.ToString());
        }

        [Fact]
        public void SignaturesAreEditedWithTheByteArrayEditor()
        {
            // The editor is resolved through TypeDescriptor, so the test checks the attribute on
            // Signature as a property grid would see it.
            var property = TypeDescriptor.GetProperties(typeof(ByteBufferSettings))["Signature"];
            var editor = property.GetEditor(typeof(UITypeEditor));
            Assert.IsType<ByteArrayEditor>(editor);
            Assert.Equal(UITypeEditorEditStyle.Modal, ((UITypeEditor)editor).GetEditStyle());
        }
    }
}

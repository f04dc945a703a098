/*
 * Holds the framing configuration that ByteBuffer reads: the mode, the end signature, an optional
 * start signature, and switches for stripping signatures from received frames and adding them to
 * outgoing ones. The class is serializable, and the type converter and editor attributes let it be
 * edited as an expandable object with a byte-array editor for the signatures. ToString renders the
 * mode and signature bytes as a short summary.
 */
using System;
using System.ComponentModel;
using System.Linq;
using BRARETEC.UITypeEditors;

namespace BRARETEC.Buffer {
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ByteBufferSettings {
        /// <summary>
        /// Defaults to end-signature framing with a five-byte end signature. The start signature is
        /// empty, so switching to StartEndSignature alone changes nothing when analyzing.
        /// </summary>
        public ByteBufferSettings() {
            this.Mode = ByteBufferMode.EndSignature;
            this.Signature = new byte[] { 99, 66, 99, 66, 99 };
            this.StartSignature = new byte[0];
            CutOffSignature = true;
            AppendSignature = true;
        }

        /// <summary>
        /// Removes Signatures from Frames if set to true
        /// </summary>
        public bool CutOffSignature { get; set; }

        /// <summary>
        /// True if the Signature will automatically be appended to the end of an Outgoing Frame
        /// </summary>
        public bool AppendSignature { get; set; }

        /// <summary>
        /// Selects which ByteBuffer parser and which append method are used.
        /// </summary>
        public ByteBufferMode Mode { get; set; }

        /// <summary>
        /// Lets design-time property editors use ByteArrayEditor for these arrays.
        /// </summary>
        [Editor(typeof(ByteArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public byte[] Signature { get; set; }
        [Editor(typeof(ByteArrayEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public byte[] StartSignature { get; set; }

        /// <summary>
        /// Example: EndSignature mode with Signature [1,2] gives "EOPSequence { 1 2 }".
        /// StartEndSignature mode with StartSignature [3] adds a second braced group, giving
        /// "SEOPSequence { 3 } { 1 2 }".
        /// </summary>
        public override string ToString() {
            switch (Mode) {
                case ByteBufferMode.EndSignature:
                    string str = "EOPSequence { ";
                    foreach (byte f in Signature) {
                        str = str + f.ToString() + " ";
                    }
                    return str + "}";
                case ByteBufferMode.StartEndSignature:
                    string ss = "SEOPSequence { ";
                    foreach (byte f in StartSignature) {
                        ss = ss + f.ToString() + " ";
                    }
                    ss = ss + "} { ";
                    foreach (byte f in Signature) {
                        ss = ss + f.ToString() + " ";
                    }
                    return ss + "}";
                case ByteBufferMode.None:
                    return "None";
                default: return "";
            }
        }
    }

}

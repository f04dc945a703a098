using System.ComponentModel.Design;

namespace BRARETEC.UITypeEditors
{
    /// <summary>
    /// Property grid editor for a byte[]: the framework's array editor, made for byte arrays.
    /// </summary>
    public class ByteArrayEditor : ArrayEditor
    {
        public ByteArrayEditor() : base(typeof(byte[]))
        {
        }
    }
}

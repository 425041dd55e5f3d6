using System.IO;
using System.Text;

namespace CymeTec
{
    /// <summary>
    /// Acts as a BinaryReader, but allows you to specify the endianness of the reader.
    /// </summary>
    public class CMBinaryReader : BinaryReader
    {
        /// <summary>
        /// False by default, which gives BinaryReader's little-endian reads. The ASCII encoding
        /// passed to the base governs ReadChar and ReadString.
        /// </summary>
        public bool FlipBytes;

        /// <summary>
        /// Creates a default instance of CMBinaryReader. Matches BinaryReader behavior.
        /// </summary>
        /// <param name="input"></param>
        public CMBinaryReader(Stream input) : base(input, Encoding.ASCII) { }
    }
}

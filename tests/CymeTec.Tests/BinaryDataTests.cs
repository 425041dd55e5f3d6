/*
 * Tests of CMDataDictionary, a map from four-character keys to raw byte values. It is parsed from
 * records of key, int32 length and value, or from a run of such blocks each led by its size, and
 * typed readers turn the bytes into scalars, strings, colors, vectors, matrices, images and WPF
 * geometry, each with its own rule for a missing key. CMBinaryReader's byte-order switch and
 * CMStreamWriter's invariant number output are checked as well.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CymeTec;
using Xunit;

namespace CymeTec.Tests
{
    public class BinaryDataTests
    {
        /// <summary>
        /// A record is four ASCII key bytes, a 32-bit length in the machine's byte order, then the
        /// value; passing length lets a record claim more bytes than follow it.
        /// </summary>
        private static byte[] Record(string key, byte[] value, int? length = null)
        {
            return Encoding.ASCII.GetBytes(key).Concat(BitConverter.GetBytes(length ?? value.Length)).Concat(value).ToArray();
        }

        private static byte[] Doubles(params double[] values)
        {
            return values.SelectMany(BitConverter.GetBytes).ToArray();
        }

        private static byte[] Strings(params string[] values)
        {
            // A string list is a uint count followed, per string, by its UTF-8 byte count and
            // bytes, so "γ" is stored with a length of 2.
            IEnumerable<byte> bytes = BitConverter.GetBytes((uint)values.Length);
            foreach (string s in values)
                bytes = bytes.Concat(BitConverter.GetBytes((uint)Encoding.UTF8.GetByteCount(s))).Concat(Encoding.UTF8.GetBytes(s));
            return bytes.ToArray();
        }

        [Fact]
        public void FromDataReadsRecordsAndTheirTypedValues()
        {
            byte[] block = Record("NAME", Encoding.UTF8.GetBytes("Quartz"))
                .Concat(Record("CELL", Doubles(4.9, 4.9, 5.4)))
                .Concat(Record("SIZE", BitConverter.GetBytes(42)))
                .Concat(Record("TAIL", new byte[] { 1, 2 }, 10)).ToArray();

            CMDataDictionary d = CMDataDictionary.FromData(block);
            Assert.Equal(new[] { "NAME", "CELL", "SIZE", "TAIL" }, d.Keys);
            Assert.Equal("Quartz", d.ReadString("NAME"));
            Assert.Equal("4.900, 4.900, 5.400", d.ReadVector("CELL").ToString());
            Assert.Equal(42, d.ReadInt("SIZE"));
            // TAIL claims 10 bytes though only 2 remain, and the test expects just those 2 instead
            // of a failure.
            Assert.Equal(new byte[] { 1, 2 }, d["TAIL"]);
        }

        [Fact]
        public void SplitDataGivesOneDictionaryPerSizedBlock()
        {
            byte[] first = Record("AAAA", BitConverter.GetBytes(1));
            byte[] second = Record("BBBB", BitConverter.GetBytes(2)).Concat(Record("CCCC", BitConverter.GetBytes(3))).ToArray();
            // Each block is led by its int32 size, 12 bytes for the first: 4 of key, 4 of length
            // and 4 of value.
            byte[] data = BitConverter.GetBytes(first.Length).Concat(first).Concat(BitConverter.GetBytes(second.Length)).Concat(second).ToArray();

            List<CMDataDictionary> blocks = CMDataDictionary.SplitData(data).ToList();
            Assert.Equal(2, blocks.Count);
            Assert.Equal(1, blocks[0].ReadInt("AAAA"));
            Assert.Equal(3, blocks[1].ReadInt("CCCC"));
        }

        [Fact]
        public void ScalarReadersUseDefaultsForMissingKeys()
        {
            CMDataDictionary d = new CMDataDictionary
            {
                { "BOOL", new byte[] { 2 } }, { "UINT", BitConverter.GetBytes(7u) }, { "FLOT", BitConverter.GetBytes(1.5f) },
                { "DBLE", BitConverter.GetBytes(2.5) }, { "CHAR", new byte[] { 65 } }, { "RTF ", Encoding.Default.GetBytes("{\\rtf1}") }
            };
            // A byte of 2 must read as true, not only a byte of 1.
            Assert.True(d.ReadBoolean("BOOL"));
            Assert.Equal(7u, d.ReadUInt("UINT"));
            Assert.Equal(1.5f, d.ReadFloat("FLOT"));
            Assert.Equal(2.5, d.ReadDouble("DBLE"));
            Assert.Equal('A', d.ReadChar("CHAR"));
            Assert.Equal("{\\rtf1}", d.ReadRTF("RTF "));

            Assert.False(d.ReadBoolean("none", false));
            Assert.Equal(-1, d.ReadInt("none", -1));
            // Without a default, missing keys split two ways: ReadUInt and ReadFloat fall back to
            // 0 and ReadString to null, while ReadInt and ReadDouble throw a plain Exception,
            // which Assert.Throws matches only by exact type.
            Assert.Equal(0u, d.ReadUInt("none"));
            Assert.Equal(0f, d.ReadFloat("none"));
            Assert.Equal(9.0, d.ReadDouble("none", 9.0));
            Assert.Equal('z', d.ReadChar("none", 'z'));
            Assert.Equal("dflt", d.ReadRTF("none", "dflt"));
            Assert.Null(d.ReadString("none"));
            Assert.Throws<Exception>(() => d.ReadInt("none"));
            Assert.Throws<Exception>(() => d.ReadDouble("none"));
        }

        [Fact]
        public void StringListsCheckTheirCount()
        {
            CMDataDictionary d = new CMDataDictionary
            {
                { "STRS", Strings("alpha", "", "γ") },
                { "BAD ", BitConverter.GetBytes(3u).Concat(BitConverter.GetBytes(0u)).ToArray() }
            };
            Assert.Equal(new[] { "alpha", "", "γ" }, d.ReadStrings("STRS"));
            Assert.Empty(d.ReadStrings("none"));
            // BAD announces 3 strings but ends after one empty one, which must raise
            // InvalidDataException rather than give a short list.
            Assert.Throws<InvalidDataException>(() => d.ReadStrings("BAD "));
        }

        [Fact]
        public void StructuredReaders()
        {
            CMDataDictionary d = new CMDataDictionary
            {
                { "COLR", new[] { 0.25f, 0.5f, 0.75f, 1f }.SelectMany(BitConverter.GetBytes).ToArray() },
                { "IVEC", new[] { 1, -2, 3 }.SelectMany(BitConverter.GetBytes).ToArray() },
                { "MATX", Doubles(1, 2, 3, 4, 5, 6, 7, 8, 9) },
                { "REFL", Doubles(0.1, 0.2, 0.3).Concat(BitConverter.GetBytes(12)).ToArray() },
                { "RANG", Doubles(2, 8) },
                { "PNT ", Doubles(1.5, -2) },
                { "SIZE", Doubles(3, 4) },
                { "RECT", Doubles(1, 2, 3, 4) }
            };
            Assert.True(CMColor.AreEqual(new CMColor(0.25, 0.5, 0.75), d.ReadColor("COLR")));
            Assert.True(d.ReadIntVector("IVEC").AreEqual(new CMIntVector(1, -2, 3)));
            // Nine doubles fill a 3 × 3 matrix row by row, so [2, 1] is the eighth value, 8.
            Assert.Equal(8.0, d.ReadMatrix("MATX")[2, 1]);
            // The three doubles come first and the int32 focus last.
            Assert.True(d.ReadReflectivity("REFL").AreEqual(new CMReflectivity(0.1, 0.2, 0.3, 12)));
            CMRange range = d.ReadRange("RANG");
            Assert.Equal(new[] { 2.0, 8.0 }, new[] { range.Min, range.Max });
            Assert.Equal(new System.Windows.Point(1.5, -2), d.ReadPoint("PNT "));
            Assert.Equal(new System.Windows.Size(3, 4), d.ReadSize("SIZE"));
            Assert.Equal(new System.Windows.Rect(1, 2, 3, 4), d.ReadRect("RECT"));

            CMColor white = new CMColor(1.0, 1.0, 1.0);
            Assert.Same(white, d.ReadColor("none", white));
            Assert.Throws<Exception>(() => d.ReadColor("none"));
            Assert.True(d.ReadVector("none").IsZero());
            Assert.True(d.ReadIntVector("none").AreEqual(new CMIntVector(0, 0, 0)));
            Assert.True(d.ReadMatrix("none").IsEmpty());
            Assert.Throws<Exception>(() => d.ReadReflectivity("none"));
            CMReflectivity shiny = new CMReflectivity();
            Assert.Same(shiny, d.ReadReflectivity("none", shiny));
            // A missing range falls back to a default whose Max is 1; passing null as that default
            // makes the read throw.
            Assert.Equal(1.0, d.ReadRange("none").Max);
            Assert.Throws<Exception>(() => d.ReadRange("none", null));
            Assert.Equal(new System.Windows.Point(0, 0), d.ReadPoint("none"));
            Assert.Equal(new System.Windows.Size(0, 0), d.ReadSize("none"));
            // Only ReadRect lets the dictionary's KeyNotFoundException through for a missing key.
            Assert.Throws<KeyNotFoundException>(() => d.ReadRect("none"));
        }

        [Fact]
        public void ImagesAreReadFromPngBytes()
        {
            byte[] png;
            using (Bitmap bitmap = new Bitmap(3, 2))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.SetPixel(2, 1, Color.FromArgb(255, 10, 200, 30));
                bitmap.Save(stream, ImageFormat.Png);
                png = stream.ToArray();
            }
            CMDataDictionary d = new CMDataDictionary { { "IMAG", png } };
            using (Bitmap image = d.ReadImage("IMAG"))
            {
                Assert.Equal(3, image.Width);
                Assert.Equal(200, image.GetPixel(2, 1).G);
            }
            // ReadImageStream hands back the stored PNG bytes at full length while ReadImage
            // decodes them; both give null for a missing key.
            Assert.Equal(png.Length, d.ReadImageStream("IMAG").Length);
            Assert.Null(d.ReadImage("none"));
            Assert.Null(d.ReadImageStream("none"));
        }

        [Fact]
        public void BinaryReaderFollowsFlipBytes()
        {
            byte[] data = { 0, 0, 1, 2, 0, 3, 0x3F, 0xF0, 0, 0, 0, 0, 0, 0, 0x80, 0, 0x40, 0, 0xFF, 0xFF };
            using (CMBinaryReader reader = CMDataDictionary.ByteArrayToBinaryReader(data))
            {
                reader.FlipBytes = true;
                // With FlipBytes set, values are read most significant byte first, so the first
                // four bytes give 0x102; unflipped, the same bytes give 0x02010000.
                Assert.Equal(0x102, reader.ReadEndiannessInt32());
                Assert.Equal(3, reader.ReadEndiannessInt16());
                Assert.Equal(1.0, reader.ReadEndiannessDouble());
                // ReadColor takes three 16-bit channels and divides each by 65535, so 0x8000
                // becomes 32768 / 65535.
                CMColor color = reader.ReadColor();
                Assert.True(color.AreWithinTolerance(new CMColor(32768 / 65535.0, 16384 / 65535.0, 1.0), 1e-6));
                // The reported text encoding follows FlipBytes too: big-endian UTF-16 when set,
                // little-endian otherwise.
                Assert.Equal(Encoding.BigEndianUnicode, reader.GetEncoding());
            }
            using (CMBinaryReader reader = CMDataDictionary.ByteArrayToBinaryReader(data))
            {
                Assert.Equal(0x02010000, reader.ReadEndiannessInt32());
                Assert.Equal(0x0300, reader.ReadEndiannessUInt16());
                Assert.Equal(Encoding.Unicode, reader.GetEncoding());
            }
        }

        [Fact]
        public void StreamWriterWritesInvariantNumbers()
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // This proves the switched culture writes a decimal comma, so the points checked
                // below come from the writer itself.
                Assert.Equal("1,5", 1.5.ToString());
                MemoryStream stream = new MemoryStream();
                using (CMStreamWriter writer = new CMStreamWriter(stream, new UTF8Encoding(false)))
                {
                    writer.Write(1.5);
                    writer.Write(" {0} {1:F2}", 2.25, 1234.5);
                }
                // The F2 format is applied invariantly as well, giving 1234.50 with no group
                // separator.
                Assert.Equal("1.5 2.25 1234.50", Encoding.UTF8.GetString(stream.ToArray()));
            }
            finally
            {
                // The culture is put back so later tests on this thread keep theirs.
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}

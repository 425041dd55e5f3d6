/*
 * Parses tagged binary blocks into a dictionary of byte arrays keyed by four-character codes, and
 * reads typed values back out of those arrays. FromData walks one block of records. SplitData
 * walks a sequence of size-prefixed blocks and parses each one through FromData. The extension
 * methods decode single entries with BitConverter at fixed offsets, in the machine's byte order
 * with no flipping, unlike the CMBinaryReader extension readers. When a key is missing, some
 * methods return a default or zero value, some return null, and the rest throw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace CymeTec
{
    /// <summary>
    /// The CMDataDictionary is a dictionary (std::map in C++, Dictionary in .NET) of byte arrays. They are indexed by what amounts to a 4-character code.
    /// The dictionary itself defines several convenience methods to read items of various types.
    /// </summary>
    public class CMDataDictionary : Dictionary<string, Byte[]>
    {
        /// <summary>
        /// Read a CMDataDictionary from a Byte[] contained by a SurfaceData or ScanData instance.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static CMDataDictionary FromData(Byte[] data)
        {
            // Each record is four ASCII characters, then a little-endian Int32 length, then that
            // many bytes. A length that runs past the end is cut to the bytes left. For example,
            // "NAME", 3, 'a', 'b', 'c' adds the key "NAME" with a three-byte value.
            CMDataDictionary dictionary = new CMDataDictionary();

            using (BinaryReader reader = ByteArrayToBinaryReader(data))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    string cc = new string(reader.ReadChars(4));
                    Int32 length = reader.ReadInt32();
                    Byte[] b = reader.ReadBytes((int)Math.Min(length, reader.BaseStream.Length - reader.BaseStream.Position));
                    // Add throws if the same code appears twice in one block, so a duplicate key
                    // aborts the whole parse.
                    dictionary.Add(cc, b);
                }

                return dictionary;
            }
        }

        /// <summary>
        /// Reads a Byte[] into a BinaryReader, resetting the position to zero.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static CMBinaryReader ByteArrayToBinaryReader(Byte[] data)
        {
            // The reader wraps the array without copying it and starts with FlipBytes false.
            return new CMBinaryReader(new MemoryStream(data)) { BaseStream = { Position = 0 } };
        }

        /// <summary>
        /// Returns a list of dictionaries
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static IEnumerable<CMDataDictionary> SplitData(Byte[] data)
        {
            // The data is a series of blocks, each an Int32 size followed by that many bytes,
            // which are parsed as one dictionary. A short last block is cut to the remaining
            // bytes. All blocks are parsed before the list is returned.
            List <CMDataDictionary> dictionaries = new List<CMDataDictionary>();

            BinaryReader reader = ByteArrayToBinaryReader(data);

            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                Int32 size = reader.ReadInt32();
                Byte[] bytes = reader.ReadBytes((int)Math.Min(size, reader.BaseStream.Length - reader.BaseStream.Position));
                dictionaries.Add(CMDataDictionary.FromData(bytes));
            }

            return dictionaries;
        }
    }
    /// <summary>
    /// Convenience extensions to the CMDataDictionary, to read the data out of it. In the C++ code, this is not the case, as the C++ code needs to know how
    /// to read the data out of it, as well. In other words, who knows what is inside the byte array.
    /// </summary>
    public static class CMDataDictionaryExtensions
    {
        /// <summary>
        /// Reads the first byte, where any nonzero value means true. A missing key returns
        /// defaultValue when one is given and otherwise throws.
        /// </summary>
        public static bool ReadBoolean(this CMDataDictionary dictionary, string key, bool? defaultValue = null)
        {
            if (dictionary.ContainsKey(key))
            {
                return BitConverter.ToBoolean(dictionary[key], 0);
            }
                if (defaultValue != null)
                {
                    return defaultValue.Value;
                }

                throw new Exception(String.Format("Cannot find {0} in dictionary", key));

        }
        /// <summary>
        /// Reads a 4-byte Int32 from the start of the entry. A missing key uses defaultValue, or
        /// throws if there is none.
        /// </summary>
        public static int ReadInt(this CMDataDictionary dictionary, string key, int? defaultValue = null)
        {
            if (dictionary.ContainsKey(key))
            {
                return BitConverter.ToInt32(dictionary[key], 0);
            }
                if (defaultValue != null)
                {
                    return defaultValue.Value;
                }

                throw new Exception(String.Format("Cannot find {0} in dictionary", key));

        }
        /// <summary>
        /// Unlike ReadInt, a missing key gives 0 rather than an exception, and there is no default
        /// parameter.
        /// </summary>
        public static UInt32 ReadUInt(this CMDataDictionary dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                return BitConverter.ToUInt32(dictionary[key], 0);
            }
            return 0;
        }

        /// <summary>
        /// A missing key gives 0.
        /// </summary>
        public static float ReadFloat(this CMDataDictionary dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                return BitConverter.ToSingle(dictionary[key], 0);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads an 8-byte double from the start of the entry. A missing key uses defaultValue, or
        /// throws if there is none.
        /// </summary>
        public static double ReadDouble(this CMDataDictionary dictionary, string key, double? defaultValue = null)
        {
            if (dictionary.ContainsKey(key))
            {
                return BitConverter.ToDouble(dictionary[key], 0);
            }
                if (defaultValue != null)
                {
                    return defaultValue.Value;
                }

                throw new Exception(String.Format("Cannot find {0} in dictionary", key));

        }

        /// <summary>
        /// Decodes the whole entry as UTF-8. A missing key gives null.
        /// </summary>
        public static String ReadString(this CMDataDictionary dictionary, String key)
        {
            if (dictionary.ContainsKey(key))
            {
                byte[] strBytes = dictionary[key];

                return Encoding.UTF8.GetString(strBytes);

            }

            return null;
        }

        /// <summary>
        /// Decodes with Encoding.Default rather than UTF-8, so the resulting text depends on the
        /// platform's default encoding.
        /// </summary>
        public static String ReadRTF(this CMDataDictionary dictionary, String key, String defaultValue = null)
        {
            if (dictionary.ContainsKey(key))
            {
                byte[] strBytes = dictionary[key];

                return Encoding.Default.GetString(strBytes);

            }
                if (defaultValue != null)
                {
                    return defaultValue;
                }
            
                throw new Exception(String.Format("Cannot find {0} in dictionary", key));

        }

        public static char ReadChar(this CMDataDictionary dictionary, string key, char? defaultValue = null)
        {
            if (dictionary.ContainsKey(key))
            {
                byte[] b = dictionary[key];
                // Only the first byte is used, so the result is a character in 0..255.
                return (char)b[0];
            }
                if (defaultValue != null)
                {
                    return defaultValue.Value;
                }
                throw new Exception(String.Format("Cannot find {0} in dictionary", key));

        }

        /// <summary>
        /// There is no key check here, so a missing key throws KeyNotFoundException from the
        /// indexer. The entry holds four doubles in 32 bytes: x, y, width and height.
        /// </summary>
        public static Rect ReadRect(this CMDataDictionary dictionary, string key)
        {
            Byte[] data = dictionary[key];
            double x = BitConverter.ToDouble(data, 0);
            double y = BitConverter.ToDouble(data, 8);
            double width = BitConverter.ToDouble(data, 16);
            double height = BitConverter.ToDouble(data, 24);

            return new Rect(x, y, width, height);
        }

        public static string[] ReadStrings(this CMDataDictionary dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                Byte[] data = dictionary[key];

                // The layout is a UInt32 count, then for each string a UInt32 byte size followed
                // by that many UTF-8 bytes.
                UInt32 numStrings = BitConverter.ToUInt32(data, 0);
                // Every string is preceded by a 4-byte size, so the count cannot exceed what the data can hold.
                if (numStrings > (data.Length - 4) / 4)
                {
                    throw new InvalidDataException(String.Format("Invalid string count for {0} in dictionary", key));
                }
                string[] strings = new string[numStrings];
                int offset = 4;

                for (int i = 0; i < numStrings; i++)
                {
                    UInt32 stringSize = BitConverter.ToUInt32(data, offset);
                    offset+=4;
                    // Take stops at the end of the array, so a size larger than the bytes left
                    // gives a shorter string, and any later size read past the end throws.
                    string str = Encoding.UTF8.GetString(data.Skip(offset).Take((int) stringSize).ToArray());
                    strings[i] = str;
                    offset+= (int) stringSize;
                }

                return strings;
            }
            // A missing key gives an empty array rather than null.
            return new string[0];
        }

        /// <summary>
        /// Expects 16 bytes: red, green, blue and alpha as four floats at offsets 0, 4, 8 and 12.
        /// </summary>
        public static CMColor ReadColor(this CMDataDictionary dictionary, string key, CMColor defaultValue = null)
        {
            if (dictionary.ContainsKey(key))
            {
                Byte[] data = dictionary[key];
                float r = BitConverter.ToSingle(data, 0);
                float g = BitConverter.ToSingle(data, 4);
                float b = BitConverter.ToSingle(data, 8);
                float a = BitConverter.ToSingle(data, 12);

                return new CMColor(r,g,b,a);

            }
                if (defaultValue != null)
                {
                    return defaultValue;
                }
                throw new Exception(String.Format("Cannot find {0} in dictionary", key));

        }


        /// <summary>
        /// A missing key gives the point (0, 0). The entry holds two doubles, x then y.
        /// </summary>
        public static Point ReadPoint(this CMDataDictionary dictionary, string key)
        {
            double x = 0, y = 0;
            if (dictionary.ContainsKey(key))
            {
                Byte[] data = dictionary[key];
                x = BitConverter.ToDouble(data, 0);
                y = BitConverter.ToDouble(data, 8);
            }
            return new Point( x, y );
        }

        /// <summary>
        /// Like ReadPoint, reads two doubles, here as width then height, and a missing key gives a
        /// zero size.
        /// </summary>
        public static Size ReadSize(this CMDataDictionary dictionary, string key)
        {
            double width = 0, height = 0;
            if (dictionary.ContainsKey(key))
            {
                Byte[] data = dictionary[key];
                width = BitConverter.ToDouble(data, 0);
                height = BitConverter.ToDouble(data, 8);
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Reads three doubles from 24 bytes. A missing key gives the zero vector.
        /// </summary>
        public static CMVector ReadVector(this CMDataDictionary dictionary, string key)
        {
            double x = 0, y = 0, z = 0;
            if (dictionary.ContainsKey(key))
            {
                Byte[] data = dictionary[key];
                x = BitConverter.ToDouble(data, 0);
                y = BitConverter.ToDouble(data, 8);
                z = BitConverter.ToDouble(data, 16);
            }
            return new CMVector(x, y, z);

        }

        /// <summary>
        /// Reads three Int32 values from 12 bytes, a different layout from ReadVector's doubles. A
        /// missing key gives (0, 0, 0).
        /// </summary>
        public static CMIntVector ReadIntVector(this CMDataDictionary dictionary, string key)
        {
            int x = 0, y = 0, z = 0;
            if (dictionary.ContainsKey(key))
            {
                Byte[] data = dictionary[key];
                x = BitConverter.ToInt32(data, 0);
                y = BitConverter.ToInt32(data, 4);
                z = BitConverter.ToInt32(data, 8);
            }
            return new CMIntVector(x, y, z);

        }

        /// <summary>
        /// Reads nine doubles from 72 bytes and passes them to the constructor in stored order. A
        /// missing key gives a default-constructed matrix.
        /// </summary>
        public static CMMatrix ReadMatrix(this CMDataDictionary dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                byte[] data = dictionary[key];

                return new CMMatrix(BitConverter.ToDouble(data, 0),
                    BitConverter.ToDouble(data, 8),
                    BitConverter.ToDouble(data, 16),
                    BitConverter.ToDouble(data, 24),
                    BitConverter.ToDouble(data, 32),
                    BitConverter.ToDouble(data, 40),
                    BitConverter.ToDouble(data, 48),
                    BitConverter.ToDouble(data, 56),
                    BitConverter.ToDouble(data, 64));
            }
            return new CMMatrix();
        }

        public static CMReflectivity ReadReflectivity(this CMDataDictionary dictionary, string key , CMReflectivity defaultValue = null)
        {
            if (dictionary.ContainsKey(key))
            {
                Byte[] data = dictionary[key];

                // The entry is three doubles followed by an Int32, 28 bytes in all, passed to the
                // constructor in the order read.
                double kd = BitConverter.ToDouble(data, 0);
                double ka = BitConverter.ToDouble(data, 8);
                double ks = BitConverter.ToDouble(data, 16);
                int shine = BitConverter.ToInt32(data, 24);

                return new CMReflectivity(kd, ka, ks, shine);
            }
                if (defaultValue != null)
                {
                    return defaultValue;
                }
                throw new Exception(String.Format("Cannot find {0} in dictionary", key));

        }

        /// <summary>
        /// A two-argument call binds to this overload, because C# prefers the overload that needs
        /// no omitted optional argument. A missing key therefore gives CMRange(0, 1) instead of
        /// throwing.
        /// </summary>
        public static CMRange ReadRange(this CMDataDictionary dictionary, string key)
        {
            return ReadRange(dictionary, key, new CMRange(0, 1));

        }

        /// <summary>
        /// Reads location then length as doubles. With a null default, a missing key throws.
        /// </summary>
        public static CMRange ReadRange(this CMDataDictionary dictionary, string key, CMRange defaultValue = null)
        {
            if (dictionary.ContainsKey(key))
            {
                byte[] data = dictionary[key];
                Double location = BitConverter.ToDouble(data, 0);
                Double length = BitConverter.ToDouble(data, 8);

                return new CMRange(location, length);

            }
                if (defaultValue != null)
                {
                    return defaultValue;
                }
                throw new Exception(String.Format("Cannot find {0} in dictionary", key));

        }
        
        /// <summary>
        /// A missing key gives null, and bytes that do not form an image make Image.FromStream
        /// throw.
        /// </summary>
        public static Bitmap ReadImage(this CMDataDictionary dictionary, string key)
        {
            Bitmap image = null;
            if (dictionary.ContainsKey(key))
            {
                // The bitmap reads from its stream for as long as it lives, so the stream stays open.
                MemoryStream memStream = new MemoryStream(dictionary[key]);
                image = (Bitmap) Image.FromStream(memStream);
            }
            return image;
        }

        /// <summary>
        /// The stream wraps the stored array without copying it, so writing through the stream
        /// changes the dictionary entry. A missing key gives null.
        /// </summary>
        public static MemoryStream ReadImageStream(this CMDataDictionary dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                return new MemoryStream(dictionary[key]);
            }
            return null;
        }
    }

}

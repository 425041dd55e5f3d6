using System;

namespace CymeTec
{
    /// <summary>
    /// Readers whose byte order depends on CMBinaryReader.FlipBytes. When it is set, each value's
    /// bytes are reversed and passed to BitConverter, which reads in the machine's own order.
    /// Otherwise the plain BinaryReader read is used.
    /// </summary>
    public static class CMBinaryReaderExtension
    {
        /// <summary>
        /// Reads a binary intger, flipping endianness if needed.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static int ReadEndiannessInt32(this CMBinaryReader file)
        {
            if (file.FlipBytes)
            {
                // ReadBytes returns fewer bytes at the end of the stream, so here BitConverter
                // throws ArgumentException. The unflipped path throws EndOfStreamException
                // instead.
                byte[] bytes = file.ReadBytes(sizeof(Int32));
                Array.Reverse(bytes);
                return BitConverter.ToInt32(bytes, 0);
            }
            else
            {
                return file.ReadInt32();
            }
        }
        /// <summary>
        /// Reads a binary intger, flipping endianness if needed.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static Int16 ReadEndiannessInt16(this CMBinaryReader file)
        {
            if (file.FlipBytes)
            {
                // Same rule as the 32-bit read, applied to two bytes.
                byte[] bytes = file.ReadBytes(2);
                Array.Reverse(bytes);
                return BitConverter.ToInt16(bytes, 0);
            }
            else
            {
                return file.ReadInt16();
            }
        }
        /// <summary>
        /// Reads a binary intger, flipping endianness if needed.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static UInt32 ReadEndiannessUInt32(this CMBinaryReader file)
        {
            if (file.FlipBytes)
            {
                byte[] bytes = file.ReadBytes(4);
                Array.Reverse(bytes);
                return BitConverter.ToUInt32(bytes, 0);
            }
            else
            {
                return file.ReadUInt32();
            }
        }
        /// <summary>
        /// Reads a binary intger, flipping endianness if needed.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static UInt16 ReadEndiannessUInt16(this CMBinaryReader file)
        {
            if (file.FlipBytes)
            {
                byte[] bytes = file.ReadBytes(2);
                Array.Reverse(bytes);
                return BitConverter.ToUInt16(bytes, 0);
            }
            else
            {
                return file.ReadUInt16();
            }
        }
        /// <summary>
        /// Reads a binary float, flipping endianness if needed.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static float ReadEndiannessSingle(this CMBinaryReader file)
        {
            if (file.FlipBytes)
            {
                byte[] bytes = file.ReadBytes(4);
                Array.Reverse(bytes);
                return BitConverter.ToSingle(bytes, 0);
            }
            else
            {
                return file.ReadSingle();
            }
        }
        /// <summary>
        /// Reads a binary float, flipping endianness if needed.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static double ReadEndiannessDouble(this CMBinaryReader file)
        {
            if (file.FlipBytes)
            {
                byte[] bytes = file.ReadBytes(8);
                Array.Reverse(bytes);
                return BitConverter.ToDouble(bytes, 0);
            }
            else
            {
                return file.ReadDouble();
            }
        }

        /// <summary>
        /// Read three floats assuming the proper endianness of the vector.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static CMVector ReadVector(this CMBinaryReader file)
        {
            // Reads 12 bytes in X, Y, Z order, and each component obeys FlipBytes.
            return new CMVector()
            {
                X = file.ReadEndiannessSingle(),
                Y = file.ReadEndiannessSingle(),
                Z = file.ReadEndiannessSingle()
            };
        }

        /// <summary>
        /// Read three doubles, assuming the proper endianness of the vector.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static CMVector ReadDoubleVector(this CMBinaryReader file)
        {
            // Reads 24 bytes in X, Y, Z order, and each component obeys FlipBytes.
            return new CMVector()
            {
                X = file.ReadEndiannessDouble(),
                Y = file.ReadEndiannessDouble(),
                Z = file.ReadEndiannessDouble()
            };
        }

        /// <summary>
        /// Read a color in R, G, B encoded as three 2-byte unsigned shorts.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static CMColor ReadColor(this CMBinaryReader file)
        {
            // 65535 maps to 1.0, e.g. 32768 gives about 0.5. Six bytes are read and alpha is
            // always 1.
            const float kRGBMax = 65535.0f; /* max map value for full color */

            float red = file.ReadEndiannessUInt16() / kRGBMax;
            float green = file.ReadEndiannessUInt16() / kRGBMax;
            float blue = file.ReadEndiannessUInt16() / kRGBMax;
 
            return new CMColor() { Red = red, Green = green, Blue = blue, Alpha = 1.0f };
        }
        
        /// <summary>
        /// Read Reflectivity values. 3 floats and 1 short.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static CMReflectivity ReadReflectivity(this CMBinaryReader file)
        {
            // Stream order is specular, emission, diffuse, then a 16-bit glossiness widened to
            // int, 14 bytes in all.
            float ks = file.ReadEndiannessSingle();	// specular
            float ke = file.ReadEndiannessSingle(); // emission
            float kd = file.ReadEndiannessSingle(); // diffuse
            int gloss = file.ReadEndiannessInt16(); // glossiness

            return new CMReflectivity(ke, ks, kd, gloss);
        }

        /// <summary>
        /// Swift looks at an internal flag that is external to the system and can change over time (CM-1203, stored as an NSUserDefaults variable)
        /// This reader (even though it is little endian) forces the Big/Little swap... and thus sets its endianness as swapped.
        /// There is an analagous flag in CMPointCloud (CM-1203) that handles reading points maps.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static System.Text.Encoding GetEncoding(this CMBinaryReader file)
        {
            // Unicode is UTF-16 little-endian, and flipped readers get the big-endian form. This
            // only returns an encoding for callers to use. The reader's own ReadChars and
            // ReadString stay ASCII.
            if (file.FlipBytes)
            {
                return System.Text.Encoding.BigEndianUnicode;
            }
            else
            {
                return System.Text.Encoding.Unicode;
            }
        }
    }
}

/*
 * Holds a color as four double channels, normally in 0..1, and builds colors from vectors, bytes,
 * HSV or HSL values. BlendColors mixes two colors channel by channel, and AreEqual and
 * AreWithinTolerance compare only red, green and blue. ToGrayscale reduces a color to one
 * brightness value. FromHSL passes each channel through GetRGB and then GetScRGB, so its output is
 * linear rather than gamma-encoded. Clone gives a separate copy, which BlendColors uses for its
 * end cases.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace CymeTec
{
    [Serializable]
    public class CMColor : CMIClone<CMColor>
    {
        public double Red { get; set; }
        public double Green { get; set; }
        public double Blue { get; set; }
        public double Alpha { get; set; }

        /// <summary>
        /// Maps the vector's X, Y and Z straight to red, green and blue with no scaling, and makes
        /// the color opaque.
        /// </summary>
        public CMColor(CMVector vector)
        {
            Red = vector.X;
            Green = vector.Y;
            Blue = vector.Z;
            Alpha = 1.0;
        }
        public CMColor()
        {
            Red = Green = Blue = 0.0f;
            Alpha = 1.0;
        }
        public CMColor(double x, double y, double z, double alpha = 1.0)
        {
            Red = x;
            Green = y;
            Blue = z;
            Alpha = alpha;
        }
        
        /// <summary>
        /// Byte channels are scaled to 0..1, so 255 gives 1.0 and 128 gives about 0.502; alpha is
        /// 1.0.
        /// </summary>
        public CMColor(byte r, byte g, byte b)
        {
            Red = r / 255.0;
            Green = g / 255.0;
            Blue = b / 255.0;
            Alpha = 1.0;
        }

        public CMColor(byte r, byte g, byte b, byte a)
        {
            Red = r / 255.0;
            Green = g / 255.0;
            Blue = b / 255.0;
            Alpha = a / 255.0;
        }

        /// <summary>
        /// Alpha is ignored, so two colors that differ only in opacity count as equal. Each channel
        /// must differ by strictly less than 0.001.
        /// </summary>
        public static bool AreEqual(CMColor color1, CMColor color2)
        {
            const double epsilon = 0.001;
            if ((Math.Abs(color1.Red - color2.Red) < epsilon) &&
                (Math.Abs(color1.Green - color2.Green) < epsilon) &&
                (Math.Abs(color1.Blue - color2.Blue) < epsilon))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// fraction1 is the weight of color1 and 1 - fraction1 is the weight of color2. Values at
        /// or below 0 return a copy of color2, and values at or above 1 return a copy of color1.
        /// For example, fraction1 = 0.25 with reds 1.0 and 0.0 gives red 0.25.
        /// </summary>
        public static CMColor BlendColors(CMColor color1, CMColor color2, double fraction1)
        {
            CMColor finalColor = new CMColor();

            if (fraction1 <= 0)
            {
                finalColor = color2.Clone();
            }
            else if (fraction1 >= 1.0)
            {
                finalColor = color1.Clone();
            }
            else
            {
                finalColor.Red = fraction1 * color1.Red + (1 - fraction1) * color2.Red;
                finalColor.Green = fraction1 * color1.Green + (1 - fraction1) * color2.Green;
                finalColor.Blue = fraction1 * color1.Blue + (1 - fraction1) * color2.Blue;
                finalColor.Alpha = fraction1 * color1.Alpha + (1 - fraction1) * color2.Alpha;
            }

            return finalColor;
        }
        /// <summary>
        /// Creates a CMColor from HSV, where H is given in degrees and 0 &lt;= S,V &lt;= 1; with H adjusted to the nearest circular color wheel value.
        /// </summary>
        /// <param name="h"></param>
        /// <param name="S"></param>
        /// <param name="V"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        public static CMColor FromHSV(double h, double S, double V, double a)
        {
            double r;
            double g;
            double b;

            // Normalize your Hue, because it's in degrees; and the circular wheel doesn't go out of bounds.
            double H = h;
            // The two loops wrap the hue into 0 up to but not including 360, so -30 becomes 330
            // and 725 becomes 5.
            for (; H < 0; H += 360) { }
            for (; H >= 360; H -= 360) { }

            if (V <= 0)
            {
                r = g = b = 0;
            }
            else if (S <= 0)
            {
                // Totally desaturate
                r = g = b = V;
            }
            else
            {
                // Each 60-degree sector picks which channel equals V, and f is the position inside
                // that sector. For H = 90, S = 1, V = 1: hf = 1.5, i = 1, f = 0.5, pv = 0 and qv =
                // tv = 0.5, giving red 0.5, green 1 and blue 0.
                double hf = H / 60.0;
                int i = (int)Math.Floor(hf);
                double f = hf - i;
                double pv = V * (1 - S);
                double qv = V * (1 - S * f);
                double tv = V * (1 - S * (1 - f));

                switch (i)
                {
                    // Red is the dominant color
                    case 0:
                        r = V;
                        g = tv;
                        b = pv;
                        break;

                    // Green is the dominant color
                    case 1:
                        r = qv;
                        g = V;
                        b = pv;
                        break;
                    case 2:
                        r = pv;
                        g = V;
                        b = tv;
                        break;

                    // Blue is the dominant color
                    case 3:
                        r = pv;
                        g = qv;
                        b = V;
                        break;
                    case 4:
                        r = tv;
                        g = pv;
                        b = V;
                        break;

                    // Red is the dominant color
                    case 5:
                        r = V;
                        g = pv;
                        b = qv;
                        break;
                    // Cases 6 and -1 repeat cases 0 and 5, the sectors on either side of the point
                    // where the wheel wraps.
                    case 6:
                        r = V;
                        g = tv;
                        b = pv;
                        break;
                    case -1:
                        r = V;
                        g = pv;
                        b = qv;
                        break;

                    // Any other sector value falls back to a gray of brightness V.
                    default:
                        r = g = b = V;

                        break;
                }
            }

            return new CMColor(r, g, b, a);
        }

        private static int Clamp(int i)
        {
            if (i < 0)
            {
                return 0;
            }
            else if (i > 255)
            {
                return 255;
            }
            else
            {
                return i;
            }
        }

        /// <summary>
        /// Create a color represented by the provided values:
        /// \param hue  From the HSL color space, rendered through a cone.
        /// \param saturation  From the HSL color space, rendered through a cone.
        /// \param brightness  From the HSL color space, rendered through a cone.
        /// \return  CMColor with the appropriate RGB-value equivalents. The HSL color space is described in detail at Wikipedia's
        /// HSL and HSV page: http://en.wikipedia.org/wiki/HSV_color_space
        /// </summary>
        public static CMColor FromHSL(double hue, double saturation, double brightness, double alpha)
        {
            // Hue is in degrees and is clamped, not wrapped, to 0..360, so 400 acts as 360 and -20
            // acts as 0. Saturation, brightness and alpha are percentages from 0 to 100, scaled to
            // 0..1.
            double h = Math.Min(Math.Max(0.0, hue * (1.0 / 360.0)), 1.0);
            double s = Math.Min(Math.Max(0.0, saturation * (1.0 / 100.0)), 1.0);
            double l = Math.Min(Math.Max(0.0, brightness * (1.0 / 100.0)), 1.0);
            float a = Math.Min(Math.Max(0.0f, (float)(alpha * 0.01)), 1.0f);

            double red;
            double green;
            double blue;

            // Algorithm taken from W3 spec: http://www.w3.org/TR/2003/CR-css3-color-20030514/#hsl-color

            if (s < double.Epsilon)
            {
                // achromatic
                red = l;
                green = l;
                blue = l;
            }
            else
            {
                double v1;
                double v2;

                // v2 and v1 are the upper and lower bounds of the channel values for this
                // lightness and saturation, and v1 + v2 always equals 2 * l.
                if (l < 0.5)
                {
                    v2 = l * (1 + s);
                }
                else
                {
                    v2 = (l + s) - (l * s);
                }

                v1 = 2 * l - v2;

                // The channels read the hue at offsets of +1/3, 0 and -1/3 of the wheel, wrapped
                // into 0..1. For hue 120, saturation 100 and brightness 50: h = 1/3, v2 = 1 and v1
                // = 0, so red reads 2/3 and gets 0, green reads 1/3 and gets 1, and blue reads 0
                // and gets 0.
                red = h + (1.0 / 3.0);
                if (red > 1.0)
                {
                    --red;
                }
                green = h;
                blue = h - (1.0 / 3.0);
                if (blue < 0.0)
                {
                    ++blue;
                }

                red = GetRGB(red, v1, v2);
                green = GetRGB(green, v1, v2);
                blue = GetRGB(blue, v1, v2);
            }
            float fRed = GetScRGB(red);
            float fGreen = GetScRGB(green);
            float fBlue = GetScRGB(blue);

            return new CMColor(fRed, fGreen, fBlue, a);
        }

        /// <summary>
        /// Maps a wheel position in 0..1 to a channel value. The value rises linearly from tmp1 to
        /// tmp2 below 1/6, holds at tmp2 up to 1/2, falls back to tmp1 by 2/3, and stays at tmp1
        /// after that.
        /// </summary>
        private static double GetRGB(double v, double tmp1, double tmp2)
        {
            if (v < (1.0 / 6.0))
            {
                return tmp1 + ((tmp2 - tmp1) * 6 * v);
            }
            else if (v < 0.5f)
            {
                return tmp2;
            }
            else if (v < (2.0 / 3.0))
            {
                return tmp1 + ((tmp2 - tmp1) * ((2.0 / 3) - v) * 6);
            }
            return tmp1;
        }

        /// <summary>
        /// Converts a gamma-encoded sRGB channel to linear light. Values up to 0.04045 are divided
        /// by 12.92, and higher values use ((c + 0.055) / 1.055) raised to 2.4, so 0.5 becomes
        /// about 0.214. Inputs below double.Epsilon give 0, and inputs of 1 or more give 1.
        /// </summary>
        private static float GetScRGB(double rgb)
        {
            if (rgb < double.Epsilon)
            {
                return 0.0f;
            }
            else if (rgb <= 0.04045)
            {
                const double kRGBConvertLow = 1.0 / 12.92;
                return (float)(rgb * kRGBConvertLow);
            }
            else if (rgb < 1)
            {
                const double kRGBConvertHigh = 1.0 / 1.055;
                return (float)Math.Pow((rgb + 0.055) * kRGBConvertHigh, 2.4);
            }
            else
            {
                return 1.0f;
            }
        }
       

        /// <summary>
        /// Works like AreEqual but with a tolerance chosen by the caller. Alpha is again ignored,
        /// and each difference must be strictly below delta.
        /// </summary>
        public bool AreWithinTolerance(CMColor color2, double delta)
        {
            if ((Math.Abs(Red - color2.Red) < delta) &&
                (Math.Abs(Green - color2.Green) < delta) &&
                (Math.Abs(Blue - color2.Blue) < delta))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Channels must lie in 0..1, because Color.FromArgb accepts only 0..255 per component. The
        /// casts truncate, so 0.999 maps to 254. The weights sum to 1, so pure red gives 0.299 and
        /// white gives 1.0.
        /// </summary>
        public double ToGrayscale()
        {
            var rgb = System.Drawing.Color.FromArgb(
                     (int) (Alpha * 255.0),
                     (int) (Red * 255.0),
                     (int) (Green * 255.0),
                     (int) (Blue * 255.0));
        
                double grayscale = (0.299*rgb.R +
                                    0.587*rgb.G +
                                    0.114*rgb.B)/255.0;
            return grayscale;
        }

        /// <summary>
        /// MemberwiseClone copies the four double channels, so the copy changes independently of
        /// the original.
        /// </summary>
        public CMColor Clone()
        {
            return (CMColor)this.MemberwiseClone();
        }

        /// <summary>
        /// Invariant culture keeps the decimal separator a period in every locale, giving for
        /// example "1 0.5 0 1".
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", Red, Green, Blue, Alpha);
        }
    }
}

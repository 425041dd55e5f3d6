/*
 * Static numeric helpers: unit conversion factors, clamping, and greatest common divisors of
 * integers and of decimals to three places.
 */
namespace CymeTec
{
    public class CMMath
    {
        public static double DegToRad = 0.0174532925199433;
        public static double RadToDeg = 57.29577951308232;

        public static double BohrToAngstrom = 0.529177210859;
        /// <summary>
        /// Clamps to max first, then to min, so when min exceeds max the result is min.
        /// </summary>
        public static float Clamp(float v, float min, float max)
        {
            v = v > max ? max : v;
            return (v < min ? min : v);
        }

        /// <summary>
        /// Euclid's algorithm: GCD(12, 18) passes through (18, 12), (12, 6) and (6, 0) and returns
        /// 6. Two zeros return 0.
        /// </summary>
        public static int GreatestCommonDivisor(int a, int b)
        {
            int temp;
            while (b != 0)
            {
                temp = a % b;
                a = b;
                b = temp;
            }
            return a;
        }

        /// <summary>
        /// Works in thousandths. Example: 0.5 and 0.75 become 500 and 750, whose divisor 250 gives
        /// 0.25; finer digits are rounded away.
        /// </summary>
        public static double DGreatestCommonDivisor(double a, double b)
        {
            const int scale = 1000;
            // Rounded, not truncated: 1.001 * 1000 gives 1000.9999...
            int x = (int)System.Math.Round(scale * a);
            int y = (int)System.Math.Round(scale * b);

            return ((1.0 * GreatestCommonDivisor(x, y)) / scale);
        }
    }
}

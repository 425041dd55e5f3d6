using System;

namespace CymeTec
{
    public class AxisUtilities
    {
        //*************************************************************
        //
        //	AxisUtilities::GetMantissaAndPowerOfTen
        //
        //	Description:
        //	Returns a value with a mantissa between 1.0 and 10.0
        //*************************************************************
        public static Tuple <double, int> GetMantissaAndPowerOfTen(double d)
        {
            // Log10 of zero is negative infinity, so zero is returned as (0, 0) directly.
            if (d == 0)
            {
                return new Tuple<double, int>(0, 0);
            }
            else
            {
                // The sign stays in the mantissa: -0.035 gives (-3.5, -2).
                int powerOfTen = (int)(Math.Floor(Math.Log10(Math.Abs(d))));
                return new Tuple<double, int>(d / Math.Pow(10, powerOfTen), powerOfTen);
            }
        }

        //*************************************************************
        //
        //	AxisUtilities::AxisInterval
        //
        //	Description:
        //	Computes a (hopefully) aesthetically pleasing interval between
        //  axis labels (and labeled dashmarks).
        //  Axis labels are on intervals that are the product of
        //  powers of ten with 1,2, or 5.
        //*************************************************************
        public static double AxisInterval(double axisLength, double scale)
        {
            // Picks a multiple of one tenth of the axis length's power of ten. The chosen
            // multiple's on-screen length is nearest 100 pixels, no longer than the whole axis,
            // and at least kMinPixelsPerDivision. Example: axisLength 250 and scale 2 give a base
            // of 10 and candidates of 20, 40, 100, 200, 400 and 1000 pixels, so the interval is
            // 50.
            double targetLength = 100;
            int[] majorDivisions = { 1, 2, 5, 10, 20, 50 };
            double scaledLength = axisLength * scale;
            double delta;
            double axisResult = 0.0;
            double smallestDelta = double.MaxValue;
            int deltaPerPowerOfTen = 0;
            double divisionLength;

            var tpl = GetMantissaAndPowerOfTen(axisLength); // Gets the power of ten that the axis is in.
            int powerOfTen = tpl.Item2;
            axisResult = 0.1 * Math.Pow(10, powerOfTen);

            foreach (var majorDivision in majorDivisions)
            {
                divisionLength = axisResult * scale * majorDivision;
                delta = Math.Abs(divisionLength - targetLength);

                if (delta < smallestDelta &&
                    divisionLength <= scaledLength &&
                    divisionLength >= kMinPixelsPerDivision)
                {
                    smallestDelta = delta;
                    deltaPerPowerOfTen = majorDivision;
                }
            }

            // If no candidate qualifies, the multiplier stays 0 and the interval returned is 0.
            axisResult *= deltaPerPowerOfTen;
            return axisResult;

        }
        private static double kMinPixelsPerDivision = 4;

        //*************************************************************
        //
        // AxisUtilities::SubDivide
        //
        //	Description:
        //	Divies an axis into a number of equal divisions (dependeing
        //  on the targetPixels argument)
        //*************************************************************
        public static double SubDivide(double length, double scale, int targetPixels)
        {
            // Works like AxisInterval, but aims at targetPixels and only considers steps that
            // divide length with no remainder. Example: length 30, scale 4, target 50. Step 5
            // gives 20 pixels and step 10 gives 40, while 20 and larger leave a remainder, so the
            // result is 10. Returns 0 when nothing fits.
            double[] subdivisions = { 0.1, 0.2, 0.5, 1.0, 2.0, 5.0, 10.0 };
            double subdividedLength;
            double resultSubdivisions = 0.0;
            double smallestDelta = double.MaxValue;
            double delta;
            double scaledLength = length * scale;
            int powerOfTen;
            double baseSubdivision;
            double stepCount;

            var tpl = GetMantissaAndPowerOfTen(length); // Gets the power of ten that the axis is in.
            powerOfTen = tpl.Item2;

            baseSubdivision = Math.Pow(10, powerOfTen);

            foreach (var subdivision in subdivisions)
            {
                double test_subdivision = subdivision * baseSubdivision;
                // The quotient is rounded and the remainder allowed a rounding error, as steps
                // below 1 are not exact in binary: 0.6 / 0.1 gives 5.999...
                stepCount = Math.Round(length / test_subdivision);

                if (Math.Abs(length - stepCount * test_subdivision) > 1e-9 * length)
                {
                    continue;
                }

                subdividedLength = test_subdivision * scale;
                delta = Math.Abs(subdividedLength - targetPixels);

                if (delta < smallestDelta &&
                    subdividedLength <= scaledLength &&
                    subdividedLength >= kMinPixelsPerDivision)
                {
                    smallestDelta = delta;
                    resultSubdivisions = subdivision * baseSubdivision;
                }
            }

            return resultSubdivisions;
        }

    }
}

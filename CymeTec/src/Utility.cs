/*
 * Standalone numeric helpers in the global namespace. They include a generic int- or char-to-enum
 * converter that falls back to the enum's zero value, and MathExtension with rounding, tolerance
 * tests, unit-cell wrapping, fraction formatting and parsing, and degree-based trigonometry.
 * DataPoint with PointsExtension interpolates linearly over points sorted by X. IsZero depends on
 * MachineEpsilon, which stays 0 until SetMachineEpsilon has run, so that call must come first.
 * StringForFraction falls back to DoubleToFrac for fractions it has no glyph for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CymeTec;

#region Control enum converter  ////////////////////////////////////////////////////////////
public static class EnumConverter<T> where T : struct
{
    /// <summary>
    /// Values not defined in T, for example 7 for an enum whose members are 0 to 3, return new T(),
    /// which is the zero value even if zero is not a member. A flags combination such as 3 also
    /// counts as undefined unless it is declared as its own member, because IsDefined only checks
    /// named values.
    /// </summary>
    public static T ToEnum(int intToConvert)
    {
        try
        {
            if (Enum.IsDefined(typeof(T), intToConvert))
            {
                return (T)Enum.ToObject(typeof(T), intToConvert);
            }
        }
        catch (ArgumentException)
        {
            /*dec to bin not in enum*/
        }
        catch (InvalidCastException)
        {
            /*dec to bin not valid*/
        }

        return new T();
    }

    public static T ToEnum(Char charToConvert)
    {
        try
        {
            // The character's UTF-16 code is used, not its digit value, so '1' maps to 49 and 'A'
            // to 65.
            int intToConvert = Convert.ToInt32(charToConvert);
            if (Enum.IsDefined(typeof(T), intToConvert))
            {
                return (T)Enum.ToObject(typeof(T), intToConvert);
            }
        }
        catch (ArgumentException)
        {
            /*dec to bin not in enum*/
        }
        catch (InvalidCastException)
        {
            /*dec to bin not valid*/
        }

        return new T();
    }
}
#endregion ////////////////////////////////////////////////////////////

#region Math Extension  ////////////////////////////////////////////////////////////
public static class MathExtension
{
    public const double AlmostZero = 0.00001;
    /// <summary>
    /// Remains 0 until SetMachineEpsilon runs, and IsZero compares against 512 times this value.
    /// </summary>
    public static double MachineEpsilon;

    // Convert from Degrees to radians
    public static double DegreesToRadians(double degrees)
    {
        return Math.PI * degrees / 180.0;
    }

    // Find nearest integer where -0.5 -> -1 & 0.49 -> 0
    public static int NearestInteger(double x)
    {
        // The (int) cast truncates toward zero, so the fraction keeps x's sign and halves round
        // away from zero. Example: 2.5 gives |0.5|, which is not below 0.5, so the result is 3;
        // -2.7 truncates to -2, and |-0.7| leads to -2 - 1 = -3.
        if (Math.Abs(x - (int) x) < 0.5)
        {
            return (int) x;
        }
        return (int) x + (x > 0 ? 1 : 0) - (x < 0 ? 1 : 0);
    }

    public static long NearestLong(double x)
    {
        // The same rule as NearestInteger, on long, for values beyond the int range.
        if (Math.Abs(x-(long)x) < 0.5)
        {
            return (long)x;
        }
        return (long)x + (x > 0 ? 1 : 0) - (x < 0 ? 1 : 0);
    }

    public static bool IsOdd(int x)
    {
        // x % 2 is -1 for negative odd numbers, so testing against 0 keeps -3 odd.
        if ((x % 2) == 0)
        {
            return false;
        }
        return true;
    }

    public static bool IsInteger(double fNum)
    {
        const double fTol = MathExtension.AlmostZero;
        // The tolerance is absolute: 3.000009 counts as an integer, while 3.00002 does not.
        return (Math.Abs(fNum - NearestInteger(fNum)) < fTol);
    }

    // Limit a number, X, to stay between min and max
    public static double Clip(double x, double xmin, double xmax)
    {
        if (x < xmin) return xmin;
        if (x > xmax) return xmax;
        return x;
    }

    public static void SetMachineEpsilon()
    {
        double epsilon = 1.0;
        double epsilonPlus = 1.1; // just a value > 1.0
        // Halves until 1 + epsilon rounds back to 1. The stored value is the first epsilon that is
        // lost, which is half the gap above 1.0: 2^-53, about 1.1e-16, for IEEE doubles.
        while (epsilonPlus > 1.0)
        {
            epsilon *= 0.5; // if epsilon = 2e-16, almost zero
            epsilonPlus = epsilon + 1.0;
        }
        MachineEpsilon = epsilon;
    }

    public static bool IsZero(double x)
    {
        // With epsilon at 2^-53, the threshold is 512 × 2^-53 = 2^-44, about 5.7e-14.
        if (Math.Abs(x) < MachineEpsilon * 512.0)
            return true;
        return false;
    }

    // Move a value into Unit cell coordinates
    public static double MoveIntoCell(double xValue)
    {
        double xNormed;
        // Wraps a fractional coordinate into [0, 1): 2.3 gives 0.3 and -0.25 gives 1 - 0.25 =
        // 0.75. Results within 1e-5 of 0 or above 0.99999 snap to 0, so 1.0 and -3.0 both give 0.
        if (xValue > 1.0)
        {
            xNormed = (xValue - (long)xValue);
        }
        else if (xValue < 0.0)
        {
            xNormed = (xValue - (long)xValue + 1.0);
        }
        else
        {
            xNormed = xValue;
        }
        if (xNormed > 0.99999 || xNormed < AlmostZero)
        {
            xNormed = 0.0;
        }
        return xNormed;
    }

    // Find smallest of 3, for shortest edge for dot maps
    public static double SmallestOfThree(double a, double b, double c)
    {
        if (a < b)
        {
            if (a < c)
                return a;
            return c;
        }
        if (b < c)
            return b;
        return c;
    }

    public static int SmallestOfThree(int a, int b, int c)
    {
        if (a < b)
        {
            if (a < c)
                return a;
            return c;
        }
        if (b < c)
            return b;
        return c;
    }

    // This gives the larger of 3 numbers, a,b,or c
    public static double LargestOfThree(int a, int b, int c)
    {
        // The int overload compares as ints and widens the winner to double.
        return (a > b ? (a > c ? a : c) : (b > c ? b : c));
    }

    public static double LargestOfThree(double a, double b, double c)
    {
        if (a > b)
        {
            if (a > c)
            {
                return a;
            }
            return c;
        }
        if (b > c)
        {
            return b;
        }
        return c;
    }

    // Convert real number into a fraction as a string.
    public static string RealToFrac(double rnum)
    {
        double fProd, fTes;
        short lnum = 0;
        short ldnom;
        char sign;

        if (rnum < 0.0)
        {
            sign = '-';
            rnum *= -1.0;
        }
        else if(rnum > 0.0)
        {
            sign = ' ';
        }
        else
        {
            return string.Format("  0 ");
        }

        // Only the fractional part is formatted and the whole part is dropped, so 2.75 gives "
        // 3/4".
        if (rnum >= 1.0)
        {
            rnum -= (short)rnum;
        }

        // Searches denominators 2 to 1000 for the first whose product lies within 1e-4 of a whole
        // number. If none matches, the loop ends with ldnom 1001 and lnum 0, giving "0/1001" with
        // the sign character.
        for (ldnom = 2; ldnom <= 1000; ldnom++)
        {
            fProd = ldnom * rnum;
            fTes = Math.Abs((short)fProd - fProd);
            if (fTes < 0.0001)
            {
                lnum = (short)fProd;
                break;
            }
            // A product just below a whole number rounds up: 0.333333 × 3 = 0.999999 gives lnum 1,
            // so " 1/3".
            if (fTes > 0.9999)
            {
                lnum = (short)((short)fProd + 1);
                break;
            }
        }
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}/{2}", sign, lnum, ldnom);
    }

    public static string DoubleToFrac(double aNumber)
    {
        int iNum = 0;
        char sign;

        if (aNumber < 0.0)
        {
            sign = '-';
            aNumber *= -1.0;
        }
        else if (aNumber > 0.0)
        {
            sign = ' ';
        }
        else
        {
            return string.Format("  0 ");
        }
        double tmpValue = aNumber;
        if (tmpValue >= 1.0)
        {
            tmpValue -= (int)tmpValue;
        }

        int iDenom;
        for (iDenom = 2; iDenom <= 1000; iDenom++)
        {
            double fProd = iDenom * tmpValue;
            double fTes = Math.Abs((short)fProd - fProd);
            if (fTes < 0.0001)
            {
                iNum = (short)fProd;
                break;
            }
            if (fTes > 0.9999)
            {
                iNum = (short)((short)fProd + 1);
                break;
            }
        }
        // Unlike RealToFrac, the whole part is folded into an improper fraction. For 2.75 the
        // search finds 3/4, then 2 × 4 + 3 = 11 gives " 11/4". A whole number such as 2.0 matches
        // at denominator 2 and gives " 4/2".
        int intPart = (int)Math.Abs(aNumber);
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}/{2}", sign, intPart * iDenom + iNum, iDenom);
    }

    // Modulo the fractional part of the number as a double
    public static double Modf(double number)
    {
        // Uses Floor, so negative numbers give a positive fraction: -1.25 gives 0.75.
        return (number - Math.Floor(number));
    }

    /// <summary>
    /// Parse double from character string, may be piece-wise constant.
    /// </summary>
    /// <param name="cs"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public static bool CharsToDouble(string cs, out double value)
    {
        value = 0.0;
        int index = 0;
        for (int i = 0; i < cs.Length; i++)
        {
            if (cs[i] == '/')
            {
                index = i;
                break;
            }
        }
        // A '/' at index 0 leaves index at 0, so the whole string goes to double.TryParse.
        // Otherwise both sides must parse as int: "3/4" gives 0.75. A zero denominator yields
        // infinity or NaN and still returns true. The plain parse uses the current culture's
        // decimal separator.
        if (index > 0)
        {
            string cs1 = string.Empty;
            string cs2 = string.Empty;
            for (int i = 0; i < index; i++)
            {
                cs1 += cs[i].ToString();
            }
            for (int i = (index+1); i < cs.Length; i++)
            {
                cs2 += cs[i].ToString();
            }
            int tempValue1;
            int tempValue2;
            bool bResult1 = int.TryParse(cs1, out tempValue1);
            bool bResult2 = int.TryParse(cs2, out tempValue2);
            if (bResult1 && bResult2)
            {
                value = 1.0 * tempValue1 / (1.0 * tempValue2);
                return true;
            }
            return false;
        }
        if (double.TryParse(cs, out value))
        {                        
            return true;
        }
        return false;
    }

    // Return true if the number has a real fractional part
    // that is associated with BCC or FCC type crystals
    public static bool NumberHasCrystalFraction(double aNumber)
    {
        int[] allowed = new int[]
            {0, 125, 167, 200, 250, 333, 375, 400, 500,
             600, 625, 667, 675, 750, 833, 875};
        int intpart = (int)aNumber;
        // The fraction is compared in rounded thousandths, ignoring sign: 0.3333 becomes 333 and
        // -2.125 becomes 125, and both match.
        double num = Math.Abs(aNumber - intpart);
        int nu = NearestInteger(1000.0 * num);
        int i;
        for (i = 0; i < allowed.Length; i++)
        {
            if (nu == allowed[i])
            {
                return true;
            }
        }
        return false;
    }

    // Return string representing fraction
    public static string StringForFraction(double aNumber)
    {
        string str = null;
        int intpart = (int)aNumber;
        double num = Math.Abs(aNumber - intpart);
        int nu = NearestInteger(1000.0 * num);
        // A whole number, or a fraction under 0.0005, prints only the integer part, so -0.0001
        // prints "0".
        if (nu == 0)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", 
                intpart);
        }
        switch (nu)
        {
            case 0: str = "0"; break;
            case 125: str = "⅛"; break;
            case 167: str = "⅙"; break;
            case 200: str = "⅕"; break;
            case 250: str = "¼"; break;
            case 333: str = "⅓"; break;
            case 375: str = "⅜"; break;
            case 400: str = "⅖"; break;
            case 500: str = "½"; break;
            case 600: str = "⅗"; break;
            case 625: str = "⅝"; break;
            case 667: str = "⅔"; break;
            case 750: str = "¾"; break;
            case 833: str = "⅚"; break;
            case 875: str = "⅞"; break;
            // A fraction that rounds up to one whole gives the next integer, so 2.9999 gives "3".
            case 1000: return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}",
                intpart + Math.Sign(aNumber));
            default:
                break;
        }
        // Fractions without a glyph fall back to an improper fraction, so 1.1 (nu 100) gives "
        // 11/10".
        if (string.IsNullOrEmpty(str))
        {
            return DoubleToFrac(aNumber);
        }
        // For -2.5 the integer part is -2 and carries the sign, giving "-2½". With integer part 0
        // the minus has to be added by hand, so -0.5 gives "-½".
        if (intpart == 0)
        {
            if (aNumber < 0.0)
            {
                str = string.Format(System.Globalization.CultureInfo.InvariantCulture, "-{0}", 
                    str);
            }
        }
        else
        {
            str = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", 
                intpart, str);
        }
        return str;
    }

    //sind() cosd() tand() asind() acosd() atand()
    public static double Sind(double a)
    {
        // Converts with CMMath.DegToRad. The inverse functions below return degrees, so Asind(0.5)
        // is 30.
        return Math.Sin(CMMath.DegToRad * a);
    }

    public static double Cosd(double a)
    {
        return Math.Cos(CMMath.DegToRad * a);
    }

    public static double Tand(double a)
    {
        return Math.Tan(CMMath.DegToRad * a);
    }

    public static double Asind(double a)
    {
        return (CMMath.RadToDeg * Math.Asin(a));
    }

    public static double Acosd(double a)
    {
        return (CMMath.RadToDeg * Math.Acos(a));
    }

    public static double Atand(double a)
    {
        return (CMMath.RadToDeg * Math.Atan(a));
    }
}
#endregion ////////////////////////////////////////////////////////////

#region Point Extension  ////////////////////////////////////////////////////////////
[Serializable]
public class DataPoint : ICloneable
{
    public double X { get; set; }
    public double Y { get; set; }
    
    public DataPoint() : this(0.0, 0.0)
    { }
    public DataPoint(double x, double y)
    {
        X = x;
        Y = y;
    }
    public override string ToString()
    {
        return (X + " : " + Y);
    }

    /// <summary>
    /// To make a deep copy of the plot data object.
    /// </summary>
    /// <returns>Deep copy of the plot data.</returns>
    public object Clone()
    {
        // MemberwiseClone gives an independent copy here because both members are doubles.
        return this.MemberwiseClone();
    }
}

public static class PointsExtension
{
    /// <summary>
    /// Requires at least one point and X values ascending. Below the first X the first segment is
    /// extrapolated. At or beyond the last X the last Y is returned.
    /// </summary>
    public static double GetYValue(IList<DataPoint> points, double x)
    {
        //x should be sorted from small to large!
        DataPoint ptFirst = points.First();
        DataPoint ptLast = points.Last();
        int cnt = points.Count;
        // The index is estimated from the X range as if the points were evenly spaced, then
        // clamped to the list bounds, then moved until it starts the segment that holds x.
        int ifirst = (int)Math.Floor((x - ptFirst.X) / ((ptLast.X - ptFirst.X) / (cnt - 1)));
        if (ifirst < 0)
        {
            ifirst = 0;
        }
        if (ifirst >= cnt)
        {
            ifirst = cnt - 1;
        }
        // These loops correct the guess when points are unevenly spaced. The second loop stops at
        // cnt - 2 so that a following point remains for the segment.
        while (ifirst > 0 && points[ifirst].X > x)
            ifirst--;
        while (ifirst < cnt - 2 && points[ifirst + 1].X < x)
            ifirst++;
		
        DataPoint ptR1 = points[ifirst];
        ifirst++;
        double yFinal = 0.0;
        // ifirst equals cnt only when the last point's X is at or below x. Example with (0,0),
        // (1,10), (3,30) and x = 2: the guess is floor(2 / 1.5) = 1, the segment runs from (1,10)
        // to (3,30), the ratio is 0.5, and the result is 20.
        if (ifirst < cnt)
        {
            DataPoint ptR2 = points[ifirst];
            double ratio = (x - ptR1.X) / (ptR2.X - ptR1.X);	//divide by zero if two points at the same location
	        yFinal = ptR1.Y + ratio * (ptR2.Y - ptR1.Y);	//fractional part of number
        }
        else
        {
            yFinal = ptR1.Y;
        }		
        return yFinal;
    }
}
#endregion ////////////////////////////////////////////////////////////

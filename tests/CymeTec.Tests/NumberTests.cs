/*
 * Pins down the number helpers of MathExtension, CMMath, EnumConverter and PointsExtension with
 * worked values. These cover fraction text, rounding, wrapping into a unit cell, parsing, degree
 * trigonometry, common divisors, enum fallback and interpolation along a point list. Each fact is
 * independent and uses only literal inputs.
 */
using System;
using System.Collections.Generic;
using CymeTec;
using Xunit;

namespace CymeTec.Tests
{
    public class NumberTests
    {
        private enum Shade { None = 0, Light = 2, Dark = 65 }

        [Fact]
        public void FractionsAsText()
        {
            // RealToFrac keeps only the fractional part behind a sign column: 2.5 gives " 1/2",
            // 1.0 gives " 0/2" and 0 gives a padded 0. DoubleToFrac keeps the whole value, so 2.5
            // gives " 5/2".
            Assert.Equal(" 1/2", MathExtension.RealToFrac(2.5));
            Assert.Equal("-1/3", MathExtension.RealToFrac(-0.33333));
            Assert.Equal(" 0/2", MathExtension.RealToFrac(1.0));
            Assert.Equal("  0 ", MathExtension.RealToFrac(0));
            Assert.Equal(" 5/2", MathExtension.DoubleToFrac(2.5));
            Assert.Equal("-3/2", MathExtension.DoubleToFrac(-1.5));
            Assert.Equal(" 2/2", MathExtension.DoubleToFrac(1.0));
            // StringForFraction uses a single fraction glyph when the fractional part matches one,
            // and 2.9999 snaps to 3. Otherwise it falls back to a spaced tenths fraction, as 2.3
            // gives " 23/10".
            Assert.Equal("1½", MathExtension.StringForFraction(1.5));
            Assert.Equal("-¼", MathExtension.StringForFraction(-0.25));
            Assert.Equal("-2⅔", MathExtension.StringForFraction(-2.6667));
            Assert.Equal("3", MathExtension.StringForFraction(3.0));
            Assert.Equal("3", MathExtension.StringForFraction(2.9999));
            Assert.Equal(" 23/10", MathExtension.StringForFraction(2.3));
            Assert.True(MathExtension.NumberHasCrystalFraction(-0.125));
            Assert.False(MathExtension.NumberHasCrystalFraction(0.3));
        }

        [Fact]
        public void RoundingCellsAndParsing()
        {
            // Halves round away from zero: 2.5 goes to 3, -2.5 to -3 and -0.5 to -1.
            Assert.Equal(new[] { 3, -3, 0, -1, 2 }, new[] { 2.5, -2.5, 0.49, -0.5, 2.4 }.ConvertAll(MathExtension.NearestInteger));
            Assert.Equal(0.25, MathExtension.MoveIntoCell(1.25), 12);
            // MoveIntoCell wraps into [0, 1): -1.25 becomes 0.75, and 0.999995 lies close enough
            // to 1 to give 0.
            Assert.Equal(0.75, MathExtension.MoveIntoCell(-1.25), 12);
            Assert.Equal(0.0, MathExtension.MoveIntoCell(1.0));
            Assert.Equal(0.0, MathExtension.MoveIntoCell(0.999995));

            Assert.True(MathExtension.CharsToDouble("3/4", out double frac));
            Assert.Equal(0.75, frac);
            Assert.True(MathExtension.CharsToDouble("1.5", out double plain));
            Assert.Equal(1.5, plain);
            // A fraction needs a numerator that parses, so a missing or non-numeric one makes
            // CharsToDouble return false.
            Assert.False(MathExtension.CharsToDouble("/4", out double _));
            Assert.False(MathExtension.CharsToDouble("a/4", out double _));
        }

        [Fact]
        public void DegreeFunctionsAndDivisors()
        {
            Assert.Equal(0.5, MathExtension.Sind(30), 12);
            Assert.Equal(0.5, MathExtension.Cosd(60), 12);
            Assert.Equal(45.0, MathExtension.Atand(1), 9);
            Assert.Equal(Math.PI / 180, CMMath.DegToRad, 15);
            Assert.Equal(180.0, CMMath.RadToDeg * Math.PI, 12);
            Assert.Equal(6, CMMath.GreatestCommonDivisor(18, 24));
            Assert.Equal(7, CMMath.GreatestCommonDivisor(7, 0));
            Assert.Equal(0.25, CMMath.DGreatestCommonDivisor(0.75, 0.5));
            // 1.001 is 143 times 0.007, so the common divisor of the pair is 0.007 itself.
            Assert.Equal(0.007, CMMath.DGreatestCommonDivisor(1.001, 0.007));
        }

        [Fact]
        public void EnumConverterFallsBackToTheZeroValue()
        {
            Assert.Equal(Shade.Light, EnumConverter<Shade>.ToEnum(2));
            // Values not defined in the enum give the zero member. 'A' converts to 65, which is
            // Dark, while 'B' gives 66, which is undefined.
            Assert.Equal(Shade.None, EnumConverter<Shade>.ToEnum(3));
            Assert.Equal(Shade.Dark, EnumConverter<Shade>.ToEnum('A'));
            Assert.Equal(Shade.None, EnumConverter<Shade>.ToEnum('B'));
            // With a non-enum type argument the zero value comes back as well.
            Assert.Equal(0, EnumConverter<int>.ToEnum(5));
        }

        [Fact]
        public void GetYValueInterpolatesBetweenTheBracketingPoints()
        {
            List<DataPoint> squares = new List<DataPoint>();
            for (int x = 0; x <= 4; x++)
                squares.Add(new DataPoint(x, x * x));
            // 2.5 lies halfway between (2, 4) and (3, 9), giving 6.5. Below the first point the
            // first segment is extended, giving -0.5.
            Assert.Equal(6.5, PointsExtension.GetYValue(squares, 2.5), 12);
            Assert.Equal(12.5, PointsExtension.GetYValue(squares, 3.5), 12);
            Assert.Equal(16.0, PointsExtension.GetYValue(squares, 4.0), 12);
            Assert.Equal(-0.5, PointsExtension.GetYValue(squares, -0.5), 12);

            List<DataPoint> uneven = new List<DataPoint> { new DataPoint(0, 0), new DataPoint(9, 9), new DataPoint(10, 100) };
            Assert.Equal(5.0, PointsExtension.GetYValue(uneven, 5), 12);
            uneven[1] = new DataPoint(1, 1);
            // With the middle point moved to (1, 1), x = 4 falls between (1, 1) and (10, 100): the
            // slope is 99/9 = 11, so y = 1 + 3 × 11 = 34.
            Assert.Equal(34.0, PointsExtension.GetYValue(uneven, 4), 12);
        }
    }

    internal static class ArrayExtension
    {
        /// <summary>
        /// Lets the rounding test call ConvertAll on an array with a method group, forwarding to
        /// Array.ConvertAll.
        /// </summary>
        public static TOut[] ConvertAll<TIn, TOut>(this TIn[] values, Converter<TIn, TOut> converter)
        {
            return Array.ConvertAll(values, converter);
        }
    }
}
